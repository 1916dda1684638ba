using System;
using Spss;

namespace SpssToCSharp.Spss
{
    public class SavTester
    {
        /// <summary> The source SPSS file to read data to. </summary>
        private SpssDataDocument sourceDoc = null;

        public SavTester(string sourceFilename)
        {
           LoadSource(sourceFilename);
        }

        public void Test()
        {
            // Output the header
            Console.WriteLine("");

            // Output base columns
            foreach (SpssCase row in sourceDoc.Cases)
            {
                // OutputCalc reads indexes 6 to 8, so the file must hold at least nine variables.
                // That means it must be the calculator's output, not the file written by
                // SavCreator.
                OutputCalc(row);
            }
        }

        /// <summary>
        /// Load SPS file
        /// </summary>
        /// <param name="sourceFilename">An absolute path to a SPS file.</param>
        private void LoadSource(string sourceFilename)
        {
            this.sourceDoc = SpssDataDocument.Open(sourceFilename, SpssFileAccess.Append);
        }

        private void OutputBase(SpssCase row)
        {
            Console.WriteLine(row[0] + "," + ObjectToString(row[1]) + "," + ObjectToString(row[2]) + "," + row[3] + "," + ObjectToString(row[4]) + "," + row[5]);
        }

        private void OutputCalc(SpssCase row)
        {
            Console.WriteLine(row[0] + "," + ObjectToString(row[1]) + "," + ObjectToString(row[2]) + "," + row[3] + "," + ObjectToString(row[4]) + "," + row[5] + "," + row[6] + "," + row[7] + "," + row[8]);
        }

        /// <summary>
        /// The value must be a non-null string. Trim strips surrounding whitespace before the value
        /// is printed.
        /// </summary>
        private string ObjectToString(object value)
        {
            return (value as string).Trim();        
        }
    }
}
