/*
 * Runs the SavCreator, SavCalculator and SavTester jobs on .sav files in a temporary folder, then
 * reopens their output with SpssDataDocument to check variables, labels and cases. CreatePeople
 * writes People.sav, and Calculate turns a source into PeopleCalc.sav while swallowing the
 * calculator's console output. CaptureConsole swaps Console.Out for a StringWriter and restores it
 * even when the action throws. The calculator tests pin down the derived columns AgeIn2010,
 * NumberHouseholdMembers and IsAdult.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Spss;
using SpssToCSharp.Spss;
using Xunit;

namespace SpssToCSharp.Tests
{
    /// <summary>
    /// The program's three jobs and the rules they rest on, each in a temporary folder.
    /// Kept in one class: the tests that read the console must not run at once.
    /// </summary>
    public class SavJobTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own folder, and the
        /// fixed file names inside it cannot clash.
        /// </summary>
        private readonly string folder = Directory.CreateTempSubdirectory("SpssToCSharp").FullName;

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        [Fact]
        public void CreatorWritesVariablesAndRowsOfConstants()
        {
            string people = CreatePeople();

            using (SpssDataDocument document = SpssDataDocument.Open(people, SpssFileAccess.Append))
            {
                Assert.Equal(new[] { "YearOfBirth", "Firstname", "Lastname", "Gender", "City", "HouseholdID" }, document.Variables.Select(variable => variable.Name));
                Assert.Equal(new[] { "Year of birth", "First name", "Last name", "Male of female", "City", "An ID identifying a household" }, document.Variables.Select(variable => variable.Label));
                SpssNumericVariable gender = (SpssNumericVariable)document.Variables[3];
                Assert.Equal(new Dictionary<double, string> { { 0, "Male" }, { 1, "Female" } }, gender.ValueLabels);
                Assert.Equal(255, ((SpssStringVariable)document.Variables[2]).Length);
                Assert.Equal(Constants.Col0Years.Count, document.Cases.Count);
                for (int i = 0; i < document.Cases.Count; i++)
                {
                    SpssCase row = document.Cases[i];
                    Assert.Equal((double)Constants.Col0Years[i], row[0]);
                    // String values come back padded with spaces to the variable's length, so they
                    // are trimmed before comparing.
                    Assert.Equal(Constants.Col1FirstNames[i], ((string)row[1]).Trim());
                    Assert.Equal(Constants.Col2LastNames[i], ((string)row["Lastname"]).Trim());
                    Assert.Equal((double)Constants.Col3Gender[i], row[3]);
                    Assert.Equal(Constants.Col4City[i], ((string)row[4]).Trim());
                    Assert.Equal((double)Constants.Col5HouseholdID[i], row[5]);
                }
            }
        }

        [Fact]
        public void CalculatorAddsAgeHouseholdMembersAndAdult()
        {
            string calc = Calculate(CreatePeople());

            using (SpssDataDocument document = SpssDataDocument.Open(calc, SpssFileAccess.Append))
            {
                Assert.Equal(9, document.Variables.Count);
                // AgeIn2010 is 2010 minus the year of birth: 1980 gives 30 and 1991 gives 19.
                Assert.Equal(new double[] { 30, 15, 19, 50, 17 }, document.Cases.Select(row => (double)row["AgeIn2010"]));
                // Rows 0 and 1 share one household and rows 2 to 4 share another, so each row gets
                // the size of its group.
                Assert.Equal(new double[] { 2, 2, 3, 3, 3 }, document.Cases.Select(row => (double)row["NumberHouseholdMembers"]));
                // IsAdult is 1 even for ages 15 and 17 in 2010, because it is measured against the
                // current year, as the neighbouring-rows test shows.
                Assert.Equal(new double[] { 1, 1, 1, 1, 1 }, document.Cases.Select(row => (double)row["IsAdult"]));
                Assert.Equal("Female", ((SpssNumericVariable)document.Variables[3]).ValueLabels[1]);
                Assert.Equal("Paris", ((string)document.Cases[2]["City"]).Trim());
            }
        }

        [Fact]
        public void TesterPrintsEachRow()
        {
            string calc = Calculate(CreatePeople());

            // RemoveEmptyEntries drops the empty piece after the final newline.
            string[] lines = CaptureConsole(() => new SavTester(calc).Test()).Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries);

            Assert.Equal(5, lines.Length);
            Assert.Equal("1980,Firstname A,Lastname A,0,Stockholm,11,30,2,1", lines[0]);
            // The third row's last name is empty, which gives two commas in a row, and numbers
            // print without decimals.
            Assert.Equal("1991,Firstname C,,0,Paris,13,19,3,1", lines[2]);
        }

        [Fact]
        public void CalculatorCountsOnlyNeighbouringHouseholdRowsAndMinors()
        {
            string source = Path.Combine(folder, "Source.sav");
            int year = DateTime.Today.Year;
            SpssDataDocument document = SpssDataDocument.Create(source);
            foreach (string name in new[] { "YearOfBirth", "B", "C", "D", "E", "HouseholdID" })
            {
                document.Variables.Add(new SpssNumericVariable() { Name = name });
            }
            document.CommitDictionary();
            // Household 8 sits between the two rows of household 7, so each row counts as a
            // household of 1. The row born 17 years ago is the only one that is not an adult.
            foreach (int[] values in new[] { new[] { year - 18, 7 }, new[] { year - 17, 8 }, new[] { 2000, 7 } })
            {
                SpssCase row = document.Cases.New();
                row[0] = values[0];
                row[5] = values[1];
                row.Commit();
            }
            // Close writes the file. Without it, the calculator would find nothing to read.
            document.Close();

            using (SpssDataDocument calc = SpssDataDocument.Open(Calculate(source), SpssFileAccess.Append))
            {
                Assert.Equal(new double[] { 1, 1, 1 }, calc.Cases.Select(row => (double)row["NumberHouseholdMembers"]));
                Assert.Equal(new double[] { 1, 0, 1 }, calc.Cases.Select(row => (double)row["IsAdult"]));
                // Variables that are never set are written as system-missing and read back as
                // null.
                Assert.Null(calc.Cases[0]["B"]);
            }
        }

        [Fact]
        public void CalculatorOnMissingFilePrintsErrorAndWritesNothing()
        {
            string calc = Path.Combine(folder, "PeopleCalc.sav");

            string output = CaptureConsole(() => new SavCalculator(Path.Combine(folder, "Missing.sav"), calc).Calculate());

            Assert.Contains("Missing.sav", output);
            // A missing source produces an error message and no output file.
            Assert.False(File.Exists(calc));
        }

        private string CreatePeople()
        {
            string people = Path.Combine(folder, "People.sav");
            new SavCreator(people).Create();
            return people;
        }

        private string Calculate(string source)
        {
            string calc = Path.Combine(folder, "PeopleCalc.sav");
            CaptureConsole(() => new SavCalculator(source, calc).Calculate());
            return calc;
        }

        private static string CaptureConsole(Action action)
        {
            TextWriter original = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(original);
            }
            return output.ToString();
        }
    }
}
