using System;
using SpssToCSharp.Spss;

namespace SpssToCSharp
{
    class Program
    {
        /// <summary>
        /// Create the SPSS SAV file.
        /// Then process it by calculating som columns.
        /// Write the out put to another SPSS SAV file.
        /// Then read the source file and write it to console.
        /// </summary>
        /// <param name="args">Not using it.</param>
        static void Main(string[] args)
        {
            Console.WriteLine("Start processing...");
            try
            {
                // Order matters here. The calculator reads People.sav, so the creator must first
                // write and close it.
                SavCreator creator = new SavCreator("People.sav");
                creator.Create();

                SavCalculator calculator = new SavCalculator("People.sav", "PeopleCalc.sav");
                calculator.Calculate();

                // The tester reads the calculator's output file and expects the three extra
                // columns that the calculator adds.
                SavTester test = new SavTester("PeopleCalc.sav");
                test.Test();
            }
            catch(Exception err)
            {
                // Any failure in the three steps ends up here. The program still reaches the final
                // prompt.
                Console.WriteLine(err.Message+err.StackTrace);
            }
            Console.WriteLine("Finished processing. Press any key to end.");
            Console.ReadKey();
        }
    }
}
