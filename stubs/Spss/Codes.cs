// Stand-in for the SPSS .NET library: the codes that its callers use.
namespace Spss
{
    /// <summary> How a variable is measured, as the display record stores it. </summary>
    public enum MeasurementLevelCode
    {
        SPSS_MLVL_NOM = 1
    }

    /// <summary> How a variable's values are aligned in a column, as the display record stores it. </summary>
    public enum AlignmentCode
    {
        SPSS_ALIGN_RIGHT = 1
    }

    /// <summary> How a document is opened. </summary>
    public enum SpssFileAccess
    {
        Append
    }

    /// <summary> The type of a print or write format, as a variable record stores it. </summary>
    public enum FormatTypeCode
    {
        SPSS_FMT_A = 1,
        SPSS_FMT_F = 5
    }

    /// <summary> The kind of missing values that a variable has. </summary>
    public enum MissingValueFormatCode
    {
        SPSS_NO_MISSVAL = 0
    }
}
