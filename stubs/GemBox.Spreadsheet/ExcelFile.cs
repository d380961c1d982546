// Stand-in for the GemBox.Spreadsheet package (not served here): ExcelFile, loading CSV text into one worksheet.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace GemBox.Spreadsheet
{
    /// <summary>A workbook. Only CSV loading is supported: the text becomes one worksheet.</summary>
    public sealed class ExcelFile
    {
        private ExcelFile(ExcelCollection<ExcelWorksheet> worksheets)
        {
            Worksheets = worksheets;
        }

        /// <summary>The worksheets of the workbook (one for CSV).</summary>
        public ExcelCollection<ExcelWorksheet> Worksheets { get; }

        /// <summary>
        /// Loads CSV text from the stream: fields separated by commas, records by CR, LF or CRLF,
        /// quoted fields may hold commas, line breaks and doubled quotes. UTF-8, with or without
        /// a byte order mark. An empty field gives a cell whose value is null.
        /// </summary>
        public static ExcelFile Load(Stream stream, LoadOptions options)
        {
            if (stream == null)
            {
                throw new ArgumentNullException(nameof(stream));
            }

            if (options == null)
            {
                throw new ArgumentNullException(nameof(options));
            }

            if (!(options is CsvLoadOptions csvOptions))
            {
                throw new NotSupportedException("Only CSV loading is available in this build of the spreadsheet library.");
            }

            string text;
            using (var reader = new StreamReader(stream, new UTF8Encoding(false), true, 4096, true))
            {
                text = reader.ReadToEnd();
            }

            var rows = new List<ExcelRow>();
            foreach (var record in ParseCsv(text))
            {
                var cells = new List<ExcelCell>(record.Count);
                foreach (var field in record)
                {
                    cells.Add(new ExcelCell(ToCellValue(field, csvOptions.ParseNumbers)));
                }

                rows.Add(new ExcelRow(new ExcelCollection<ExcelCell>(cells, () => new ExcelCell(null))));
            }

            var worksheet = new ExcelWorksheet("Sheet1", new ExcelCollection<ExcelRow>(rows, () => new ExcelRow(new ExcelCollection<ExcelCell>(new List<ExcelCell>(), () => new ExcelCell(null)))));
            return new ExcelFile(new ExcelCollection<ExcelWorksheet>(new List<ExcelWorksheet> { worksheet }));
        }

        private static object ToCellValue(string field, bool parseNumbers)
        {
            if (string.IsNullOrEmpty(field))
            {
                return null;
            }

            if (parseNumbers)
            {
                var trimmed = field.Trim();
                if (trimmed.Length > 0 &&
                    double.TryParse(trimmed, NumberStyles.Float, CultureInfo.InvariantCulture, out var number) &&
                    !double.IsNaN(number) && !double.IsInfinity(number))
                {
                    return number;
                }
            }

            return field;
        }

        /// <summary>Splits CSV text into records of fields (RFC 4180, lenient about stray quotes).
        /// A line break at the very end does not start another record.</summary>
        private static List<List<string>> ParseCsv(string text)
        {
            var records = new List<List<string>>();
            var record = new List<string>();
            var field = new StringBuilder();
            var inQuotes = false;
            var recordStarted = false;
            var i = 0;

            while (i < text.Length)
            {
                var c = text[i];

                if (inQuotes)
                {
                    if (c == '"')
                    {
                        if (i + 1 < text.Length && text[i + 1] == '"')
                        {
                            field.Append('"');
                            i += 2;
                            continue;
                        }

                        inQuotes = false;
                    }
                    else
                    {
                        field.Append(c);
                    }

                    i++;
                    continue;
                }

                switch (c)
                {
                    case '"':
                        // A quote opens a quoted section; text around it is kept as it is.
                        inQuotes = true;
                        recordStarted = true;
                        break;
                    case ',':
                        record.Add(field.ToString());
                        field.Clear();
                        recordStarted = true;
                        break;
                    case '\r':
                    case '\n':
                        record.Add(field.ToString());
                        field.Clear();
                        records.Add(record);
                        record = new List<string>();
                        recordStarted = false;
                        if (c == '\r' && i + 1 < text.Length && text[i + 1] == '\n')
                        {
                            i++;
                        }

                        break;
                    default:
                        field.Append(c);
                        recordStarted = true;
                        break;
                }

                i++;
            }

            if (recordStarted || field.Length > 0 || record.Count > 0)
            {
                record.Add(field.ToString());
                records.Add(record);
            }

            return records;
        }
    }
}
