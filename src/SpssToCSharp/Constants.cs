/*
 * Sample data for the generated SPSS file, held as six parallel lists where index i in every list
 * together forms row i. SavCreator reads them by position. Household IDs that repeat in adjacent
 * rows are what SavCalculator counts as members of one household.
 */
using System.Collections.Generic;

namespace SpssToCSharp
{
    public static class Constants
    {
        /// <summary>
        /// FillColumns loops to this list's Count and indexes every other list with the same index,
        /// so each list needs at least as many entries as this one.
        /// </summary>
        public static readonly List<int> Col0Years = 
            new List<int> 
            { 
                1980,
                1995,
                1991,
                1960,
                1993
            };

        public static readonly List<string> Col1FirstNames = 
            new List<string>
            { 
                "Firstname A",
                "Firstname B",
                "Firstname C",
                "D",
                "E"
            };

        public static readonly List<string> Col2LastNames = 
            new List<string>
            { 
                "Lastname A",
                "Lastname B",
                "",
                "D",
                "E"
            };

        /// <summary>
        /// Values 0 and 1 match the Male and Female value labels that SavCreator attaches to the
        /// Gender variable.
        /// </summary>
        public static readonly List<int> Col3Gender = 
            new List<int>
            { 
                0,
                1,
                0,
                1,
                1
            };

        public static readonly List<string> Col4City = 
            new List<string>
            {
                "Stockholm",
                "London",
                "Paris",
                "Madrid",
                "New York"
            };

        /// <summary>
        /// Equal IDs must sit in consecutive rows to be counted together, because the household
        /// count compares each row only with its neighbours. Here the first two rows form one
        /// household and the last three form another.
        /// </summary>
        public static readonly List<int> Col5HouseholdID =
            new List<int>
            { 
                11,
                11,
                13,
                13,
                13
            };
    }
}
