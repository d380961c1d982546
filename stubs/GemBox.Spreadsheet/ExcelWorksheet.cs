// Stand-in for the GemBox.Spreadsheet package (not served here): worksheets, rows and cells, read-only.
using System;
using System.Collections;
using System.Collections.Generic;

namespace GemBox.Spreadsheet
{
    /// <summary>The worksheets of a workbook.</summary>
    public sealed class ExcelWorksheetCollection : IEnumerable<ExcelWorksheet>
    {
        private readonly IList<ExcelWorksheet> _worksheets;

        internal ExcelWorksheetCollection(IList<ExcelWorksheet> worksheets)
        {
            _worksheets = worksheets;
        }

        public int Count => _worksheets.Count;

        public ExcelWorksheet this[int index]
        {
            get
            {
                if (index < 0 || index >= _worksheets.Count)
                {
                    throw new ArgumentOutOfRangeException(nameof(index), index, "No worksheet at this index.");
                }

                return _worksheets[index];
            }
        }

        public IEnumerator<ExcelWorksheet> GetEnumerator() => _worksheets.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>One worksheet: its rows of cells.</summary>
    public sealed class ExcelWorksheet
    {
        internal ExcelWorksheet(string name, ExcelRowCollection rows)
        {
            Name = name;
            Rows = rows;
        }

        public string Name { get; }

        public ExcelRowCollection Rows { get; }
    }

    /// <summary>The rows of a worksheet. Count is the number of rows read; a row past them is empty.</summary>
    public sealed class ExcelRowCollection : IEnumerable<ExcelRow>
    {
        private readonly IList<ExcelRow> _rows;

        internal ExcelRowCollection(IList<ExcelRow> rows)
        {
            _rows = rows;
        }

        public int Count => _rows.Count;

        public ExcelRow this[int index]
        {
            get
            {
                if (index < 0)
                {
                    throw new ArgumentOutOfRangeException(nameof(index), index, "A row index may not be negative.");
                }

                return index < _rows.Count ? _rows[index] : new ExcelRow(new ExcelCellCollection(new List<ExcelCell>()));
            }
        }

        public IEnumerator<ExcelRow> GetEnumerator() => _rows.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>One row of a worksheet.</summary>
    public sealed class ExcelRow
    {
        internal ExcelRow(ExcelCellCollection cells)
        {
            Cells = cells;
        }

        public ExcelCellCollection Cells { get; }
    }

    /// <summary>The cells of a row. Count is the number of cells read; a cell past them is empty.</summary>
    public sealed class ExcelCellCollection : IEnumerable<ExcelCell>
    {
        private readonly IList<ExcelCell> _cells;

        internal ExcelCellCollection(IList<ExcelCell> cells)
        {
            _cells = cells;
        }

        public int Count => _cells.Count;

        public ExcelCell this[int index]
        {
            get
            {
                if (index < 0)
                {
                    throw new ArgumentOutOfRangeException(nameof(index), index, "A column index may not be negative.");
                }

                return index < _cells.Count ? _cells[index] : new ExcelCell(null);
            }
        }

        public IEnumerator<ExcelCell> GetEnumerator() => _cells.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>One cell: a string, a double (numbers parsed) or null (empty).</summary>
    public sealed class ExcelCell
    {
        internal ExcelCell(object value)
        {
            Value = value;
        }

        public object Value { get; }
    }
}
