// Stand-in for Microsoft.Office.Interop.Excel: Excel does not run here. It holds only what ZenmeBex calls.
// Cells live in memory; formatting is only stored; Save() writes each sheet's cells as tab-separated text.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Microsoft.Office.Interop.Excel
{
    public enum XlDirection { xlUp = -4162 }
    public enum XlHAlign { xlHAlignCenter = -4108 }
    public enum XlVAlign { xlVAlignCenter = -4108 }
    public enum XlLineStyle { xlContinuous = 1 }

    public class Workbook
    {
        public Workbook(string fullName, params string[] sheetNames)
        {
            FullName = fullName;
            Sheets = new Sheets(sheetNames.Select(name => new Worksheet(name)).ToList());
        }

        public string FullName { get; }
        public Sheets Sheets { get; }

        public void Save()
        {
            // Real Excel saves the workbook in its own file format; this stub writes plain text
            // instead, a "[name]" line for each sheet followed by its cells as tab-separated rows.
            File.WriteAllLines(FullName, Sheets.All.SelectMany(sheet => new[] { "[" + sheet.Name + "]" }.Concat(sheet.Lines())));
        }
    }

    public class Sheets
    {
        internal readonly List<Worksheet> All;
        internal Sheets(List<Worksheet> sheets) { All = sheets; }
        public object this[int index] => All[index - 1];
    }

    public class Worksheet
    {
        internal const int MaxRows = 1048576, MaxColumns = 16384;
        readonly Dictionary<Tuple<int, int>, object> cells = new Dictionary<Tuple<int, int>, object>();
        readonly Dictionary<Tuple<int, int, int, int>, Range> ranges = new Dictionary<Tuple<int, int, int, int>, Range>();

        public Worksheet(string name) { Name = name; }

        public string Name { get; set; }
        public object AutoFilter { get; private set; }
        public bool AutoFilterMode { get { return AutoFilter != null; } set { if (!value) AutoFilter = null; } }
        public bool ProtectContents { get; private set; }
        public Range Cells => At(1, 1, MaxRows, MaxColumns);
        public Range Rows => Cells;
        public Range Columns => Cells;
        public Range Range => Cells;

        /// <summary>
        /// This range always starts at A1 in this stub; Excel's UsedRange starts at the first used
        /// cell.
        /// </summary>
        public Range UsedRange => At(1, 1, cells.Keys.Select(k => k.Item1).DefaultIfEmpty(1).Max(), cells.Keys.Select(k => k.Item2).DefaultIfEmpty(1).Max());

        /// <summary>The block between two corners, given in any order.</summary>
        public Range get_Range(object first, object last)
        {
            Range a = Cell(first), b = Cell(last);
            return At(Math.Min(a.row, b.row), Math.Min(a.column, b.column), Math.Max(a.lastRow, b.lastRow), Math.Max(a.lastColumn, b.lastColumn));
        }

        /// <summary>
        /// Protect and Unprotect ignore their arguments, so any password unprotects here; Excel
        /// rejects a wrong password.
        /// </summary>
        public void Protect(params object[] options) { ProtectContents = true; }
        public void Unprotect(object password) { ProtectContents = false; }

        Range Cell(object address)
        {
            if (address is Range) return (Range)address;
            string text = address.ToString().ToUpperInvariant();
            int digits = text.IndexOfAny("0123456789".ToCharArray());
            int column = text.Substring(0, digits).Aggregate(0, (n, letter) => n * 26 + letter - 'A' + 1);
            int row = int.Parse(text.Substring(digits));
            return At(row, column, row, column);
        }

        internal Range At(int row, int column, int lastRow, int lastColumn)
        {
            var key = Tuple.Create(row, column, lastRow, lastColumn);
            Range range;
            if (!ranges.TryGetValue(key, out range))
                ranges[key] = range = new Range(this, row, column, lastRow, lastColumn);
            return range;
        }

        internal object Get(int row, int column)
        {
            object value;
            return cells.TryGetValue(Tuple.Create(row, column), out value) ? value : null;
        }

        internal void Set(int row, int column, object value)
        {
            if (value == null || value as string == "") cells.Remove(Tuple.Create(row, column));
            else cells[Tuple.Create(row, column)] = value;
        }

        internal void DeleteRows(int first, int last)
        {
            var kept = cells.Where(c => c.Key.Item1 < first || c.Key.Item1 > last).ToList();
            cells.Clear();
            foreach (var c in kept)
                cells[c.Key.Item1 > last ? Tuple.Create(c.Key.Item1 - (last - first + 1), c.Key.Item2) : c.Key] = c.Value;
        }

        internal IEnumerable<string> Lines()
        {
            if (cells.Count == 0)
                yield break;
            Range used = UsedRange;
            for (int r = 1; r <= used.lastRow; r++)
                yield return string.Join("\t", Enumerable.Range(1, used.lastColumn).Select(c => Convert.ToString(Get(r, c))));
        }
    }

    public class Range
    {
        readonly Worksheet sheet;
        internal readonly int row, column, lastRow, lastColumn;

        internal Range(Worksheet sheet, int row, int column, int lastRow, int lastColumn)
        {
            this.sheet = sheet;
            this.row = row;
            this.column = column;
            this.lastRow = lastRow;
            this.lastColumn = lastColumn;
        }

        /// <summary>A cell by its row and column in this range, or the block between two cells or addresses.</summary>
        public Range this[object first, object second] => first is int
            ? sheet.At(row + (int)first - 1, column + (int)second - 1, row + (int)first - 1, column + (int)second - 1)
            : sheet.get_Range(first, second);

        /// <summary>The index-th row of this range.</summary>
        public Range this[int index] => sheet.At(row + index - 1, column, row + index - 1, lastColumn);

        public Range Cells => this;
        /// <summary>
        /// Rows and Columns both return the range itself, so Columns.Count gives the number of rows
        /// here; in Excel it counts columns.
        /// </summary>
        public Range Rows => this;
        public Range Columns => this;
        /// <summary>The number of rows (what Rows.Count asks).</summary>
        public int Count => lastRow - row + 1;
        public Range EntireRow => sheet.At(row, 1, lastRow, Worksheet.MaxColumns);

        /// <summary>
        /// The shift argument is ignored, and every row the range touches is deleted whole, with
        /// later rows moving up; Excel's Range.Delete removes only the range's own cells.
        /// </summary>
        public void Delete(object shift) { sheet.DeleteRows(row, lastRow); }

        public object Value { get { return Value2; } set { Value2 = value; } }

        public object Value2
        {
            get
            {
                if (row == lastRow && column == lastColumn) return sheet.Get(row, column);
                var block = new object[lastRow - row + 1, lastColumn - column + 1];
                for (int r = 0; r < block.GetLength(0); r++)
                    for (int c = 0; c < block.GetLength(1); c++)
                        block[r, c] = sheet.Get(row + r, column + c);
                return block;
            }
            set
            {
                var block = value as object[,];
                for (int r = 0; r <= lastRow - row; r++)
                    for (int c = 0; c <= lastColumn - column; c++)
                        sheet.Set(row + r, column + c, block == null ? value : r < block.GetLength(0) && c < block.GetLength(1) ? block[r, c] : null);
            }
        }

        public bool Hidden { get; set; }
        public bool WrapText { get; set; }
        public object RowHeight { get; set; }
        public object HorizontalAlignment { get; set; }
        public object VerticalAlignment { get; set; }
        public Font Font { get; } = new Font();
        public Interior Interior { get; } = new Interior();
        public Borders Borders { get; } = new Borders();

        /// <summary>
        /// This stub only turns off the underline; Excel removes the hyperlinks themselves.
        /// </summary>
        public void ClearHyperlinks() { Font.Underline = false; }
    }

    public class Font
    {
        public object Name { get; set; }
        public object Size { get; set; }
        public object Bold { get; set; }
        public object Color { get; set; }
        public object Underline { get; set; }
    }

    public class Interior { public object Color { get; set; } }

    public class Borders
    {
        public object Color { get; set; }
        public object LineStyle { get; set; }
    }
}
