// Stand-in for the GemBox.Spreadsheet package (not served here): load options, CSV only.
namespace GemBox.Spreadsheet
{
    /// <summary>Options for <see cref="ExcelFile.Load(System.IO.Stream, LoadOptions)"/>.</summary>
    public abstract class LoadOptions
    {
        /// <summary>CSV options (comma separated, UTF-8 with or without a byte order mark,
        /// numbers parsed). A new object each time, so changing it affects only that caller.</summary>
        public static CsvLoadOptions CsvDefault => new CsvLoadOptions();
    }

    /// <summary>Options for loading comma-separated text.</summary>
    public sealed class CsvLoadOptions : LoadOptions
    {
        /// <summary>When true (the default), a cell whose text is a number holds a double;
        /// when false, every non-empty cell holds its text unchanged.</summary>
        public bool ParseNumbers { get; set; } = true;
    }
}
