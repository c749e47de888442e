// Stand-in for Excel's Range, Font and table (ListObject, ListRows, ListRow, ListColumns) objects
// of Microsoft.Office.Interop.Excel, working on the cells a worksheet holds in memory.
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace Microsoft.Office.Interop.Excel
{
    public class Range
    {
        internal readonly WorksheetClass Sheet;
        internal int R1, C1, R2, C2;
        readonly int kind; // 0 cells, 1 rows

        internal Range(WorksheetClass sheet, int r1, int c1, int r2, int c2, int kind = 0)
        {
            if (r1 < 1 || c1 < 1 || r2 > sheet.MaxRow || c2 > sheet.MaxColumn || r2 < r1 || c2 < c1) throw Xl.Com("The range is outside the worksheet.");
            Sheet = sheet; R1 = r1; C1 = c1; R2 = r2; C2 = c2; this.kind = kind;
            sheet.Track(this);
        }

        /// <summary>Follows its cells, as Excel's ranges do, when n blank rows (or columns) are inserted over rows
        /// r1..r2 and columns c1..c2: a range past the block moves, one the block cuts into grows, one that would
        /// leave the sheet stays.</summary>
        internal void Follow(int r1, int c1, int r2, int c2, bool right, int n)
        {
            if (right) { if (R1 < r1 || R2 > r2 || C2 < c1 || C2 + n > Sheet.MaxColumn) return; if (C1 >= c1) C1 += n; C2 += n; }
            else { if (C1 < c1 || C2 > c2 || R2 < r1 || R2 + n > Sheet.MaxRow) return; if (R1 >= r1) R1 += n; R2 += n; }
        }

        internal static Range Parse(WorksheetClass sheet, string address)
        {
            var m = Regex.Match(address ?? "", @"^\$?([A-Za-z]{1,3})\$?(\d+)(?::\$?([A-Za-z]{1,3})\$?(\d+))?$");
            if (!m.Success) throw Xl.Com("Method 'Range' of object '_Worksheet' failed");
            int r1 = int.Parse(m.Groups[2].Value), c1 = ColumnNumber(m.Groups[1].Value);
            int r2 = m.Groups[3].Success ? int.Parse(m.Groups[4].Value) : r1, c2 = m.Groups[3].Success ? ColumnNumber(m.Groups[3].Value) : c1;
            return new Range(sheet, Math.Min(r1, r2), Math.Min(c1, c2), Math.Max(r1, r2), Math.Max(c1, c2));
        }

        static int ColumnNumber(string letters) { return letters.ToUpperInvariant().Aggregate(0, (n, ch) => n * 26 + ch - 'A' + 1); }
        static string ColumnLetters(int c) { string s = ""; for (; c > 0; c = (c - 1) / 26) s = (char)('A' + (c - 1) % 26) + s; return s; }

        public Worksheet Worksheet { get { return Sheet; } }
        public int Count { get { return checked(kind == 1 ? R2 - R1 + 1 : (R2 - R1 + 1) * (C2 - C1 + 1)); } }
        public string Address { get { string a = "$" + ColumnLetters(C1) + "$" + R1; return R1 == R2 && C1 == C2 ? a : a + ":$" + ColumnLetters(C2) + "$" + R2; } }
        public Range Rows { get { return new Range(Sheet, R1, C1, R2, C2, 1); } }
        public Range EntireColumn { get { return new Range(Sheet, 1, C1, Sheet.MaxRow, C2); } }
        public Font Font { get { return new Font(this); } }

        /// <summary>With one index: the n-th row or cell (row by row); with two: the cell at that row and column.</summary>
        [System.Runtime.CompilerServices.IndexerName("_Default")]
        public object this[object RowIndex, object ColumnIndex = null] { get { return get_Item(RowIndex, ColumnIndex); } }
        public object get_Item(object RowIndex, object ColumnIndex = null)
        {
            int i = Convert.ToInt32(RowIndex);
            if (Xl.Given(ColumnIndex)) return new Range(Sheet, R1 + i - 1, C1 + Convert.ToInt32(ColumnIndex) - 1, R1 + i - 1, C1 + Convert.ToInt32(ColumnIndex) - 1);
            if (kind == 1) return new Range(Sheet, R1 + i - 1, C1, R1 + i - 1, C2);
            int width = C2 - C1 + 1;
            return new Range(Sheet, R1 + (i - 1) / width, C1 + (i - 1) % width, R1 + (i - 1) / width, C1 + (i - 1) % width);
        }

        public Range get_Resize(object RowSize = null, object ColumnSize = null)
        {
            int rows = Xl.Given(RowSize) ? Convert.ToInt32(RowSize) : R2 - R1 + 1, cols = Xl.Given(ColumnSize) ? Convert.ToInt32(ColumnSize) : C2 - C1 + 1;
            return new Range(Sheet, R1, C1, R1 + rows - 1, C1 + cols - 1);
        }

        public Range get_Offset(object RowOffset = null, object ColumnOffset = null)
        {
            int rows = Xl.Given(RowOffset) ? Convert.ToInt32(RowOffset) : 0, cols = Xl.Given(ColumnOffset) ? Convert.ToInt32(ColumnOffset) : 0;
            return new Range(Sheet, R1 + rows, C1 + cols, R2 + rows, C2 + cols);
        }

        /// <summary>One cell: its value; more: a 1-based two-dimensional array, as Excel gives.</summary>
        public object Value { get { return Get(); } set { Set(value); } }

        object Get()
        {
            Func<int, int, object> at = (r, c) =>
            {
                var cell = Sheet.CellAt(r, c, false);
                return cell == null ? null : cell.Value;
            };
            if (R1 == R2 && C1 == C2) return at(R1, C1);
            var values = (object[,])Array.CreateInstance(typeof(object), new[] { R2 - R1 + 1, C2 - C1 + 1 }, new[] { 1, 1 });
            for (int r = R1; r <= R2; r++)
                for (int c = C1; c <= C2; c++) values[r - R1 + 1, c - C1 + 1] = at(r, c);
            return values;
        }

        void Set(object value)
        {
            var array = value as Array;
            if (array != null && array.Rank == 2)
            {
                int lr = array.GetLowerBound(0), lc = array.GetLowerBound(1);
                for (int r = 0; r < Math.Min(array.GetLength(0), R2 - R1 + 1); r++)
                    for (int c = 0; c < Math.Min(array.GetLength(1), C2 - C1 + 1); c++) Put(R1 + r, C1 + c, array.GetValue(lr + r, lc + c));
            }
            else ForEach((r, c) => Put(r, c, value));
            Sheet.Book.Dirty();
        }

        void Put(int r, int c, object value)
        {
            if (value is string && (string)value == "") value = null;
            if (value == null && Sheet.CellAt(r, c, false) == null) return;
            Sheet.CellAt(r, c, true).Value = value;
        }

        internal void ForEach(Action<int, int> action)
        {
            for (int r = R1; r <= R2; r++)
                for (int c = C1; c <= C2; c++) action(r, c);
        }

        public object HorizontalAlignment
        {
            set { ForEach((r, c) => Sheet.CellAt(r, c, true).HorizontalAlignment = (XlHAlign)Convert.ToInt32(value)); Sheet.Book.Dirty(); }
        }

        /// <summary>Sets each column of whole columns to fit its longest text, in characters.</summary>
        public object AutoFit()
        {
            if (!(R1 == 1 && R2 == Sheet.MaxRow)) throw Xl.Com("AutoFit method of Range class failed");
            for (int c = C1; c <= C2; c++)
            {
                int column = c;
                var texts = Sheet.Store.Where(p => (int)(p.Key & 0xFFFFF) == column && p.Value.Value != null).Select(p => Convert.ToString(p.Value.Value).Length).ToList();
                if (texts.Count > 0) Sheet.Widths[c] = texts.Max() + 0.71; else Sheet.Widths.Remove(c);
            }
            return true;
        }

        public object Insert(object Shift = null, object CopyOrigin = null)
        {
            bool right = Xl.Given(Shift) && Convert.ToInt32(Shift) == (int)XlInsertShiftDirection.xlShiftToRight;
            Sheet.Shift(R1, C1, R2, C2, right);
            return true;
        }
    }

    public class Font
    {
        readonly Range range;
        internal Font(Range range) { this.range = range; }
        public object Bold
        {
            set { range.ForEach((r, c) => range.Sheet.CellAt(r, c, true).Bold = Convert.ToBoolean(value)); range.Sheet.Book.Dirty(); }
        }
    }

    public class ListObjects
    {
        readonly WorksheetClass sheet;
        internal ListObjects(WorksheetClass sheet) { this.sheet = sheet; }

        /// <summary>Makes a table of the Source range; with headers (unless xlNo) its first row is the header row,
        /// empty header cells get ColumnN, and a table of a header only gets one empty data row.</summary>
        public ListObject Add(XlListObjectSourceType SourceType = XlListObjectSourceType.xlSrcRange, object Source = null, object LinkSource = null,
            XlYesNoGuess XlListObjectHasHeaders = XlYesNoGuess.xlGuess, object Destination = null)
        {
            var range = Source as Range;
            if (range == null || range.Sheet != sheet) throw Xl.Com("Add method of ListObjects class failed");
            bool headers = XlListObjectHasHeaders != XlYesNoGuess.xlNo;
            var table = new ListObject(sheet, range.R1, range.C1, headers && range.R1 == range.R2 ? range.R2 + 1 : range.R2, range.C2, headers);
            if (sheet.Tables.Any(t => t.R1 <= table.R2 && table.R1 <= t.R2 && t.C1 <= table.C2 && table.C1 <= t.C2))
                throw Xl.Com("A table cannot overlap another table.");
            int n = 1;
            var book = sheet.Book;
            while (book.List.OfType<WorksheetClass>().Any(s => s.Tables.Any(t => Xl.Same(t.Name, "Table" + n)))) n++;
            table.Name = "Table" + n;
            if (headers)
                for (int c = table.C1; c <= table.C2; c++)
                {
                    var cell = sheet.CellAt(table.R1, c, true);
                    if (cell.Value == null) cell.Value = "Column" + (c - table.C1 + 1);
                }
            sheet.Tables.Add(table);
            book.Dirty();
            return table;
        }
    }

    /// <summary>A table: R1..R2 covers the header row (when shown), the data rows and the totals row (when shown).</summary>
    public class ListObject
    {
        internal readonly WorksheetClass Sheet;
        internal int R1, C1, R2, C2;
        readonly bool headers;
        bool totals;
        internal ListObject(WorksheetClass sheet, int r1, int c1, int r2, int c2, bool headers) { Sheet = sheet; R1 = r1; C1 = c1; R2 = r2; C2 = c2; this.headers = headers; }

        public string Name { get; set; }
        internal int BodyTop { get { return R1 + (headers ? 1 : 0); } }
        internal int BodyBottom { get { return R2 - (totals ? 1 : 0); } }
        public Range Range { get { return new Range(Sheet, R1, C1, R2, C2); } }
        public Range HeaderRowRange { get { return headers ? new Range(Sheet, R1, C1, R1, C2) : null; } }
        public Range DataBodyRange { get { return new Range(Sheet, BodyTop, C1, BodyBottom, C2); } }
        public Range TotalsRowRange { get { return totals ? new Range(Sheet, R2, C1, R2, C2) : null; } }
        /// <summary>Excel shows an insert row only while a new row is being typed, so there is none here.</summary>
        public Range InsertRowRange { get { return null; } }
        /// <summary>A table made from a range of the sheet is linked to no list.</summary>
        public string SharePointURL { get { return ""; } }
        public ListRows ListRows { get { return new ListRows(this); } }
        public ListColumns ListColumns { get { return new ListColumns(this); } }

        /// <summary>Showing the totals row adds a row under the data, hiding it removes that row.</summary>
        public bool ShowTotals
        {
            get { return totals; }
            set
            {
                if (value == totals) return;
                totals = value;
                R2 += value ? 1 : -1;
            }
        }

        /// <summary>The header row must stay where it is; the new range may not cut into another table.</summary>
        public void Resize(Range Range)
        {
            if (Range == null || Range.Sheet != Sheet || Range.R1 != R1 || Range.R2 - Range.R1 < (headers ? 1 : 0) + (totals ? 1 : 0)
                || Sheet.Tables.Any(t => t != this && t.R1 <= Range.R2 && Range.R1 <= t.R2 && t.C1 <= Range.C2 && Range.C1 <= t.C2))
                throw Xl.Com("Resize method of ListObject class failed");
            C1 = Range.C1; R2 = Range.R2; C2 = Range.C2;
            Sheet.Book.Dirty();
        }
    }

    public class ListRows
    {
        readonly ListObject table;
        internal ListRows(ListObject table) { this.table = table; }
        public int Count { get { return table.BodyBottom - table.BodyTop + 1; } }

        /// <summary>Inserts a blank data row at Position (default: after the last one), shifting the table's cells below it down.</summary>
        public ListRow Add(object Position = null)
        {
            int position = Xl.Given(Position) ? Convert.ToInt32(Position) : Count + 1;
            if (position < 1 || position > Count + 1) throw Xl.Com("Add method of ListRows class failed");
            int row = table.BodyTop + position - 1, bottom = table.R2;
            table.Sheet.Shift(row, table.C1, row, table.C2, false);
            if (table.R2 == bottom) table.R2++;
            return new ListRow(table, position);
        }
    }

    public class ListRow
    {
        readonly ListObject table;
        internal ListRow(ListObject table, int index) { this.table = table; Index = index; }
        public int Index { get; private set; }
        public Range Range { get { int row = table.BodyTop + Index - 1; return new Range(table.Sheet, row, table.C1, row, table.C2); } }
    }

    public class ListColumns
    {
        readonly ListObject table;
        internal ListColumns(ListObject table) { this.table = table; }
        public int Count { get { return table.C2 - table.C1 + 1; } }
    }
}
