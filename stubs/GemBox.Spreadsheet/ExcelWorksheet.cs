// Stand-in for the GemBox.Spreadsheet package (not served here): worksheets, rows and cells, read-only.
using System;
using System.Collections.Generic;

namespace GemBox.Spreadsheet
{
    /// <summary>
    /// Worksheets, rows or cells: Count is the number read. An index past them gives an empty item
    /// where one is given (rows, cells), and throws otherwise (worksheets).
    /// </summary>
    public sealed class ExcelCollection<T>
    {
        private readonly IList<T> _items;
        private readonly Func<T> _empty;

        internal ExcelCollection(IList<T> items, Func<T> empty = null)
        {
            _items = items;
            _empty = empty;
        }

        public int Count => _items.Count;

        public T this[int index]
        {
            get
            {
                if (index < 0 || (index >= _items.Count && _empty == null))
                {
                    throw new ArgumentOutOfRangeException(nameof(index), index, "No item at this index.");
                }

                return index < _items.Count ? _items[index] : _empty();
            }
        }
    }

    /// <summary>One worksheet: its rows of cells.</summary>
    public sealed class ExcelWorksheet
    {
        internal ExcelWorksheet(string name, ExcelCollection<ExcelRow> rows)
        {
            Name = name;
            Rows = rows;
        }

        public string Name { get; }

        public ExcelCollection<ExcelRow> Rows { get; }
    }

    /// <summary>One row of a worksheet.</summary>
    public sealed class ExcelRow
    {
        internal ExcelRow(ExcelCollection<ExcelCell> cells)
        {
            Cells = cells;
        }

        public ExcelCollection<ExcelCell> Cells { get; }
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
