// Stand-in for the Galvelin.Common spreadsheet service: WorksheetColumnMap, header titles to column indexes.
using System;
using System.Collections.Generic;
using GemBox.Spreadsheet;

namespace Galvelin.Common.Services.SpreadsheetService
{
    /// <summary>Finds a column of a worksheet by the title in its header row.</summary>
    public class WorksheetColumnMap
    {
        private readonly ExcelWorksheet _worksheet;
        private readonly int _widestRow;
        private readonly Dictionary<string, int> _found = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

        public WorksheetColumnMap(ExcelWorksheet worksheet)
        {
            _worksheet = worksheet ?? throw new ArgumentNullException(nameof(worksheet));

            for (var i = 0; i < worksheet.Rows.Count; i++)
            {
                _widestRow = Math.Max(_widestRow, worksheet.Rows[i].Cells.Count);
            }
        }

        /// <summary>
        /// The index of the first column whose title matches <paramref name="columnTitle"/>
        /// (trimmed, case ignored), looking through the first <paramref name="headerRowCount"/>
        /// rows (1: the header is row 0). An unknown title gives the index just past the widest
        /// row of the sheet, so every cell read there is empty (Value null), as for a blank column.
        /// </summary>
        public int GetColumnIndex(string columnTitle, int headerRowCount = 1)
        {
            if (columnTitle == null)
            {
                throw new ArgumentNullException(nameof(columnTitle));
            }

            var title = columnTitle.Trim();
            var key = title + "\n" + headerRowCount;
            if (_found.TryGetValue(key, out var index))
            {
                return index;
            }

            index = Find(title, headerRowCount);
            if (index < 0)
            {
                index = _widestRow;
                LoggingService.Log.Warn("Column '" + title + "' is not in the worksheet header; its cells read as empty.");
            }

            _found[key] = index;
            return index;
        }

        private int Find(string title, int headerRowCount)
        {
            var rows = Math.Min(headerRowCount, _worksheet.Rows.Count);
            for (var r = 0; r < rows; r++)
            {
                var cells = _worksheet.Rows[r].Cells;
                for (var c = 0; c < cells.Count; c++)
                {
                    var text = Convert.ToString(cells[c].Value, System.Globalization.CultureInfo.InvariantCulture);
                    if (text != null && string.Equals(text.Trim(), title, StringComparison.OrdinalIgnoreCase))
                    {
                        return c;
                    }
                }
            }

            return -1;
        }
    }
}
