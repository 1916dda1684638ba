/*
 * Writes a new SAV file whose six variables and five cases come from Constants. The constructor
 * replaces any file already at the path and creates the document. Create then defines the
 * variables, commits the dictionary, writes one case per row and finally closes and disposes the
 * document. Each instance therefore produces a single file.
 */
using System.IO;
using Spss;

namespace SpssToCSharp.Spss
{
    public class SavCreator
    {
        /// <summary> The destination SPSS file to write data to. </summary>
        private SpssDataDocument sourceDoc = null;

        public SavCreator(string sourceFilename)
        {
            // A file left at this path is deleted before the new document is created.
            if (File.Exists(sourceFilename)) { File.Delete(sourceFilename); }
            sourceDoc = SpssDataDocument.Create(sourceFilename); 
        }

        /// <summary>
        /// The order matters: the dictionary has to be committed before any case is added, and the
        /// document is only closed after all rows are written.
        /// </summary>
        public void Create()
        {
            CreateColumns();
            FillColumns();
            Close();
        }

        /// <summary>
        /// The order in which variables are added sets their column indexes, 0 to 5. FillColumns
        /// writes by these indexes, and SavCalculator reads year of birth at 0 and household ID at
        /// 5.
        /// </summary>
        private void CreateColumns()
        {
            // Column 0
            SpssNumericVariable col0YearOfBirth = new SpssNumericVariable();
            col0YearOfBirth.Name = "YearOfBirth";
            col0YearOfBirth.Label = "Year of birth";
            col0YearOfBirth.MeasurementLevel = MeasurementLevelCode.SPSS_MLVL_NOM;
            col0YearOfBirth.Alignment = AlignmentCode.SPSS_ALIGN_RIGHT;
            sourceDoc.Variables.Add(col0YearOfBirth);

            // Column 1
            SpssStringVariable col1Firstname = new SpssStringVariable();
            col1Firstname.Name = "Firstname";
            col1Firstname.Label = "First name";
            col1Firstname.MeasurementLevel = MeasurementLevelCode.SPSS_MLVL_NOM;
            col1Firstname.Alignment = AlignmentCode.SPSS_ALIGN_RIGHT;
            col1Firstname.Length = 253;
            sourceDoc.Variables.Add(col1Firstname);

            // Column 2
            SpssStringVariable col2Lastname = new SpssStringVariable();
            col2Lastname.Name = "Lastname";
            col2Lastname.Label = "Last name";
            col2Lastname.MeasurementLevel = MeasurementLevelCode.SPSS_MLVL_NOM;
            col2Lastname.Alignment = AlignmentCode.SPSS_ALIGN_RIGHT;
            col2Lastname.Length = 255;
            sourceDoc.Variables.Add(col2Lastname);

            // Column 3
            SpssNumericVariable col3Gender = new SpssNumericVariable();
            col3Gender.Name = "Gender";
            col3Gender.Label = "Male of female";
            col3Gender.MeasurementLevel = MeasurementLevelCode.SPSS_MLVL_NOM;
            // The labels give meaning to the 0 and 1 codes stored from Constants.Col3Gender.
            col3Gender.ValueLabels.Add(0, "Male");
            col3Gender.ValueLabels.Add(1, "Female");
            col3Gender.Alignment = AlignmentCode.SPSS_ALIGN_RIGHT;
            sourceDoc.Variables.Add(col3Gender);

            // Column 4
            SpssStringVariable col4City = new SpssStringVariable();
            col4City.Name = "City";
            col4City.Label = "City";
            col4City.MeasurementLevel = MeasurementLevelCode.SPSS_MLVL_NOM;
            col4City.Alignment = AlignmentCode.SPSS_ALIGN_RIGHT;
            col4City.Length = 255;
            sourceDoc.Variables.Add(col4City);

            // Column 5
            SpssNumericVariable col5HouseholdID = new SpssNumericVariable();
            col5HouseholdID.Name = "HouseholdID";
            col5HouseholdID.Label = "An ID identifying a household";
            col5HouseholdID.MeasurementLevel = MeasurementLevelCode.SPSS_MLVL_NOM;
            col5HouseholdID.Alignment = AlignmentCode.SPSS_ALIGN_RIGHT;
            sourceDoc.Variables.Add(col5HouseholdID);

            // All variables must be added before this call, since cases can only be written after
            // the dictionary is committed.
            sourceDoc.CommitDictionary();
        }

        private void FillColumns()
        {
            SpssCase row = null;
            // Only Col0Years bounds the loop. If any other list were shorter, indexing it would
            // throw ArgumentOutOfRangeException.
            for (int i = 0; i < Constants.Col0Years.Count; i++)
            {
                row = sourceDoc.Cases.New();
                row[0] = Constants.Col0Years[i];
                row[1] = Constants.Col1FirstNames[i];
                row[2] = Constants.Col2LastNames[i];
                row[3] = Constants.Col3Gender[i];
                row[4] = Constants.Col4City[i];
                row[5] = Constants.Col5HouseholdID[i];
                // Each case is committed before the next one is created with New.
                row.Commit();
            }
        }

        /// <summary>
        /// Close the source SPS file
        /// </summary>
        private void Close()
        {
            sourceDoc.Close();
            sourceDoc.Dispose();
        }
    }
}
