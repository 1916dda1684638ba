// Stand-in for the SPSS .NET library: an SPSS data file, held in memory and written as a .sav system file on Close.
using System;
using System.Collections.Generic;

namespace Spss
{
    /// <summary> An SPSS data file: its dictionary of variables and its cases. </summary>
    public class SpssDataDocument : IDisposable
    {
        private readonly string filename;
        /// <summary> Whether Close has the file to write: the document was created, or had cases committed. </summary>
        private bool changed;
        private bool closed;

        private SpssDataDocument(string filename, bool changed)
        {
            this.filename = filename;
            this.changed = changed;
            Variables = new List<SpssVariable>();
            Cases = new SpssCases(this);
        }

        public List<SpssVariable> Variables { get; private set; }

        public SpssCases Cases { get; private set; }

        /// <summary> A new, empty document, written to the file on Close. </summary>
        public static SpssDataDocument Create(string filename)
        {
            return new SpssDataDocument(filename, true);
        }

        /// <summary> Reads the dictionary and all cases of an existing file. </summary>
        public static SpssDataDocument Open(string filename, SpssFileAccess access)
        {
            // Access is ignored here and the file is read whole; the SPSS library opens it in the
            // given mode.
            SpssDataDocument document = new SpssDataDocument(filename, false);
            SavFile.Read(filename, document);
            return document;
        }

        /// <summary>
        /// Ends the dictionary: cases made from now on hold a value for each variable.
        /// The dictionary is written with the cases on Close.
        /// </summary>
        public void CommitDictionary()
        {
        }

        internal void CommitCase(SpssCase row)
        {
            Cases.Add(row);
            changed = true;
        }

        /// <summary> Writes the file if the document was created or changed. </summary>
        public void Close()
        {
            if (!closed && changed)
            {
                SavFile.Write(filename, this);
            }
            closed = true;
        }

        public void Dispose()
        {
            Close();
        }
    }
}
