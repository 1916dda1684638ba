using System;
using System.Collections.Generic;
using System.IO;
using Spss;

namespace SpssToCSharp.Spss
{
    /// <summary>
    /// Copies an SPSS file and appends three computed columns. The index fields assume the source
    /// has exactly six variables, year of birth first and household ID sixth, so the new columns
    /// land at indexes 6, 7 and 8.
    /// </summary>
    public class SavCalculator
    {
        private const int AdultAge = 18;
        private string sourceFilename = string.Empty;
        /// <summary> The source SPSS file to read data from. </summary>
        private SpssDataDocument sourceDoc = null;
        private string destinationFilename = string.Empty;
        /// <summary> The destination SPSS file to write data to. </summary>
        private SpssDataDocument destinationDoc = null;

        /// <summary> The new column AgeIn2010. </summary>
        private string ColAgeIn2010 = "AgeIn2010";
        /// <summary> The new column NumberHouseholdMembers. </summary>
        private string ColNumberHouseholdMembers = "NumberHouseholdMembers";
        /// <summary> The new column Adult. </summary>
        private string ColAdult = "IsAdult";

        /// <summary> Column index to year of birth holding values as integer. </summary>
        private int indexColYearOfBirth = 0;
        /// <summary> Column index to column holding a household ID, used by the new column NumberHouseholdMembers. </summary>
        private int indexColHouseholdID = 5;
        /// <summary> Column index to new column containing age. </summary>
        private int indexColAgeIn2010 = 6;
        /// <summary> Column index to new column containing NumberHouseholdMembers. </summary>
        private int indexColNumberHouseholdMembers = 7;
        /// <summary> Column index to new column containing info if the person is adult or not. </summary>
        private int indexColIsAdult = 8;

        public SavCalculator(string _sourceFilename, string _destinationFilename)
        {
            this.sourceFilename = _sourceFilename; 
            this.destinationFilename = _destinationFilename;
        }

        public void Calculate()
        {
            try
            {
                LoadSource();
                CreateDestination();
                CreateColumns();
                RecalcRows();
                Unload();
            }
            catch (Exception err)
            {
                // A failure is only written to the console; Unload is then skipped, so neither
                // document is closed.
                Console.WriteLine(err.Message + err.StackTrace);
            }
        }

        /// <summary>
        /// Load SPS file containing data
        /// </summary>
        private void LoadSource()
        {
            sourceDoc = SpssDataDocument.Open(sourceFilename, SpssFileAccess.Append);
        }

        /// <summary>
        /// Create SPS file to write to
        /// </summary>
        private void CreateDestination()
        {
            // An existing destination is removed so Create starts from an empty file.
            if (File.Exists(destinationFilename)) { File.Delete(destinationFilename); }
            destinationDoc = SpssDataDocument.Create(destinationFilename); 
        }

        /// <summary>
        /// Copy columns from source to destination
        /// and add columns containg the new columns
        /// </summary>
        private void CreateColumns()
        {
            SpssNumericVariable numericVariable = null;
            SpssStringVariable stringVariable = null;
            
            foreach (SpssVariable variable in sourceDoc.Variables)
            {
                // Exact type match: a variable of any other type, a subclass included, is not
                // copied, which would shift the index of the new columns.
                if (variable.GetType() == typeof(SpssNumericVariable))
                {
                    SpssNumericVariable original = (SpssNumericVariable)variable;
                    numericVariable = new SpssNumericVariable()
                    {
                        Name = original.Name,
                        Label = original.Label,
                        Alignment = original.Alignment,
                        ColumnWidth = original.ColumnWidth,
                        MeasurementLevel = original.MeasurementLevel,
                        MissingValueFormat = original.MissingValueFormat,
                        PrintDecimal = original.PrintDecimal,
                        PrintFormat = original.PrintFormat,
                        PrintWidth = original.PrintWidth,
                        WriteDecimal = original.WriteDecimal,
                        WriteFormat = original.WriteFormat,
                        WriteWidth = original.WriteWidth
                    };
                    foreach (KeyValuePair<double, string> originalValueLabel in original.ValueLabels)
                    {
                        numericVariable.ValueLabels.Add(originalValueLabel);    
                    }
                    destinationDoc.Variables.Add(numericVariable);
                }
                else if (variable.GetType() == typeof(SpssStringVariable))
                {
                    SpssStringVariable original = (SpssStringVariable)variable;
                    stringVariable = new SpssStringVariable()
                    {
                        Alignment = original.Alignment,
                        Label = original.Label,
                        Length = original.Length,
                        ColumnWidth = original.ColumnWidth,
                        Name = original.Name,
                        MeasurementLevel = original.MeasurementLevel
                    };
                    foreach (KeyValuePair<string, string> originalValueLabel in original.ValueLabels)
                    {
                        stringVariable.ValueLabels.Add(originalValueLabel);
                    }
                    destinationDoc.Variables.Add(stringVariable);
                }
            }

            // Add AgeIn2010 column
            SpssNumericVariable col6AgeIn2010 = new SpssNumericVariable();
            col6AgeIn2010.Name = ColAgeIn2010;
            col6AgeIn2010.Label = "Age in the year 2010";
            col6AgeIn2010.MeasurementLevel = MeasurementLevelCode.SPSS_MLVL_NOM;
            col6AgeIn2010.Alignment = AlignmentCode.SPSS_ALIGN_RIGHT;
            destinationDoc.Variables.Add(col6AgeIn2010);

            // Add NumberHouseholdMembers column
            SpssNumericVariable col7NumberHouseholdMembers = new SpssNumericVariable();
            col7NumberHouseholdMembers.Name = ColNumberHouseholdMembers;
            col7NumberHouseholdMembers.Label = "Number of household members";
            col7NumberHouseholdMembers.MeasurementLevel = MeasurementLevelCode.SPSS_MLVL_NOM;
            col7NumberHouseholdMembers.Alignment = AlignmentCode.SPSS_ALIGN_RIGHT;
            destinationDoc.Variables.Add(col7NumberHouseholdMembers);

            // Add Adult column
            SpssNumericVariable col8Adult = new SpssNumericVariable();
            col8Adult.Name = ColAdult;
            col8Adult.Label = "Is the person adult?";
            col8Adult.MeasurementLevel = MeasurementLevelCode.SPSS_MLVL_NOM;
            col8Adult.ValueLabels.Add(0, "Not adult");
            col8Adult.ValueLabels.Add(1, "Is adult");
            col8Adult.Alignment = AlignmentCode.SPSS_ALIGN_RIGHT;
            destinationDoc.Variables.Add(col8Adult);
            
            // All variables, copied and new, are added before this commit and before RecalcRows
            // makes any case.
            destinationDoc.CommitDictionary();
        }

        private void RecalcRows()
        {
            SpssCase destinationCase = null;
            // Index of sourceCase within sourceDoc.Cases. The household lookup reads neighbouring
            // rows by this index, so it is raised only after the case is done.
            int counter = 0;

            // Copy base columns
            foreach (SpssCase sourceCase in sourceDoc.Cases)
            {
                destinationCase = destinationDoc.Cases.New();
                foreach (SpssVariable variable in sourceDoc.Variables)
                {
                    // Copying by name works because CreateColumns kept the source names.
                    destinationCase[variable.Name] = sourceCase[variable.Name];
                }
                
                // Calc age
                destinationCase[this.indexColAgeIn2010] = CalcAgeInYear(sourceCase[this.indexColYearOfBirth]);

                // Calc Co habitant count
                destinationCase[this.indexColNumberHouseholdMembers] = CalculateHouseholdMembers(ObjectToInt(sourceCase[indexColHouseholdID]), counter);

                // Is adult
                destinationCase[this.indexColIsAdult] = CheckIsAdult(sourceCase[indexColYearOfBirth]);

                destinationCase.Commit();
                counter++;
                // The carriage return rewrites the progress count on one console line.
                Console.Write("\r{0}   ", counter);
            }
        }

        /// <summary>
        /// Calc the age from an input SPSS column containing values.
        /// </summary>
        /// <param name="yearOfBirth">The object to calc age from.</param>
        /// <returns>An integer containing the age.</returns>
        private int CalcAgeInYear(object yearOfBirth)
        {
            // Fixed reference year: 1980 gives 30. A missing or unreadable year becomes 0 and
            // gives 2010.
            return 2010 - ObjectToInt(yearOfBirth);
        }

        /// <summary>
        /// Check if a person born in the given year is adult in the current year.
        /// </summary>
        /// <param name="yearOfBirth">The year to check if is adult from.</param>
        /// <returns>1 if adult, otherwise 0.</returns>
        private int CheckIsAdult(object yearOfBirth)
        {
            // Measured against the current year, not 2010: adult when year of birth plus 18 is at
            // most this year, so someone turning 18 this year counts. A missing year becomes 0 and
            // counts as adult.
            return ObjectToInt(yearOfBirth) + AdultAge > DateTime.Today.Year ? 0 : 1;
        }

        /// <summary>
        /// Counts the run of adjacent rows sharing this household ID, the row itself included. Rows
        /// of one household must be consecutive, since equal IDs further away are not counted.
        /// Example: IDs 4, 4, 4 at index 1 give 1 before plus 2 after, 3 in all.
        /// </summary>
        private int CalculateHouseholdMembers(int householdID, int index)     
        {
            return CalculateHouseholdMembersBefore(householdID, index) + CalculateHouseholdMembersAfter(householdID, index);
        }

        private int CalculateHouseholdMembersBefore(int householdID, int index)
        {
            int tmpHouseholdID;
            if (index > 0)
            {
                tmpHouseholdID = ObjectToInt(sourceDoc.Cases[index - 1][indexColHouseholdID]);
                if (tmpHouseholdID == householdID)
                {
                    // One level of recursion per earlier member, and every row of a run walks the
                    // whole run again.
                    return CalculateHouseholdMembersBefore(tmpHouseholdID, index - 1) + 1;
                }
            }
            // 0 here because the row itself is counted by CalculateHouseholdMembersAfter.
            return 0;
        }

        private int CalculateHouseholdMembersAfter(int householdID, int index)
        {
            int tmpHouseholdID;
            if (index + 1 < sourceDoc.Cases.Count)
            {
                tmpHouseholdID = ObjectToInt(sourceDoc.Cases[index + 1][indexColHouseholdID]);
                if (tmpHouseholdID == householdID)
                {
                    return CalculateHouseholdMembersAfter(tmpHouseholdID, index + 1) + 1;
                }
            }
            // The last row of the run counts itself, so a household alone in its run gives 1.
            return 1;
        }

        /// <summary>
        /// Cast an object into an integer.
        /// </summary>
        /// <param name="obj">The object to cast. Works for a Double too.</param>
        /// <returns>An integer.</returns>
        private int ObjectToInt(object obj)
        {
            int result;
            if (obj != null)
            {
                // Numeric values arrive as doubles, and their text parses only when whole. So
                // 1980.5, a non-number or null gives 0, and rows with missing household IDs all
                // share ID 0.
                if (int.TryParse(obj.ToString(), out result))
                {
                    return result;
                }
            }
            return 0;
        }

        /// <summary>
        /// Cast an object into a double.
        /// </summary>
        /// <param name="obj">The object to cast. Works for a Double too.</param>
        /// <returns>A double.</returns>
        private double ObjectToDouble(object obj)
        {
            double result;
            if (obj != null)
            {
                if (double.TryParse(obj.ToString(), out result))
                {
                    return result;
                }
            }
            return 0.0;
        }

        /// <summary>
        /// Close the source and destination SPS files.
        /// </summary>
        private void Unload()
        {
            sourceDoc.Close();
            sourceDoc.Dispose();
            destinationDoc.Close();
            destinationDoc.Dispose();
        }
    } 
}
