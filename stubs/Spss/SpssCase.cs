// Stand-in for the SPSS .NET library: the cases (rows) of a document.
using System.Collections;
using System.Collections.Generic;

namespace Spss
{
    /// <summary> A case: one value for each variable of its document. </summary>
    public class SpssCase
    {
        private readonly SpssDataDocument document;
        private readonly object[] values;

        internal SpssCase(SpssDataDocument document)
        {
            this.document = document;
            this.values = new object[document.Variables.Count];
        }

        public object this[int index]
        {
            get { return values[index]; }
            set { values[index] = document.Variables[index].ToValue(value); }
        }

        public object this[string variableName]
        {
            get { return this[document.Variables.FindIndex(variable => variable.Name == variableName)]; }
            set { this[document.Variables.FindIndex(variable => variable.Name == variableName)] = value; }
        }

        /// <summary> Adds the case to its document. </summary>
        public void Commit()
        {
            // Adds the case only to memory here; the SPSS library writes it to the file on commit.
            document.CommitCase(this);
        }
    }

    /// <summary> The cases of a document, in their order. </summary>
    public class SpssCases : IEnumerable<SpssCase>
    {
        private readonly SpssDataDocument document;
        private readonly List<SpssCase> cases = new List<SpssCase>();

        internal SpssCases(SpssDataDocument document)
        {
            this.document = document;
        }

        public int Count
        {
            get { return cases.Count; }
        }

        public SpssCase this[int index]
        {
            get { return cases[index]; }
        }

        /// <summary> A new case of the document, added to it by its Commit. </summary>
        public SpssCase New()
        {
            return new SpssCase(document);
        }

        internal void Add(SpssCase row)
        {
            cases.Add(row);
        }

        public IEnumerator<SpssCase> GetEnumerator()
        {
            return cases.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
