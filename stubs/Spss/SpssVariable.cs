// Stand-in for the SPSS .NET library: the variables of a document's dictionary.
using System;
using System.Collections.Generic;

namespace Spss
{
    /// <summary> A variable (column) of a document. </summary>
    public abstract class SpssVariable
    {
        public string Name { get; set; }

        public string Label { get; set; }

        public MeasurementLevelCode MeasurementLevel { get; set; }

        public AlignmentCode Alignment { get; set; }

        public int ColumnWidth { get; set; } = 8;

        /// <summary> The number of 8-byte segments that a value takes in a case. </summary>
        internal abstract int Segments { get; }

        /// <summary> Turns a value set on a case into the value the variable holds. </summary>
        internal abstract object ToValue(object value);
    }

    /// <summary> A numeric variable: its values are doubles, null where system-missing. </summary>
    public class SpssNumericVariable : SpssVariable
    {
        public IDictionary<double, string> ValueLabels { get; private set; } = new Dictionary<double, string>();

        public MissingValueFormatCode MissingValueFormat { get; set; }

        public FormatTypeCode PrintFormat { get; set; } = FormatTypeCode.SPSS_FMT_F;

        public int PrintWidth { get; set; } = 8;

        public int PrintDecimal { get; set; } = 2;

        public FormatTypeCode WriteFormat { get; set; } = FormatTypeCode.SPSS_FMT_F;

        public int WriteWidth { get; set; } = 8;

        public int WriteDecimal { get; set; } = 2;

        internal override int Segments
        {
            get { return 1; }
        }

        internal override object ToValue(object value)
        {
            return value == null ? null : (object)Convert.ToDouble(value);
        }
    }

    /// <summary> A string variable: its values are padded with spaces to its length. </summary>
    public class SpssStringVariable : SpssVariable
    {
        public int Length { get; set; }

        public IDictionary<string, string> ValueLabels { get; private set; } = new Dictionary<string, string>();

        internal override int Segments
        {
            get { return (Length + 7) / 8; }
        }

        internal override object ToValue(object value)
        {
            return value == null ? null : value.ToString().PadRight(Length).Substring(0, Length);
        }
    }
}
