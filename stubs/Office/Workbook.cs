// Stand-in for Excel's Workbook, Sheets, Window and the sheet objects (worksheet, chart, dialog
// sheet; Excel 4 macro sheets are worksheets of their own type) of Microsoft.Office.Interop.Excel,
// with Excel's rules: unique valid sheet names, at least one visible sheet, the only sheet stays.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace Microsoft.Office.Interop.Excel
{
    public class WorkbookClass : Workbook
    {
        internal readonly ApplicationClass App;
        internal readonly List<SheetCore> List = new List<SheetCore>();
        readonly Dictionary<string, int> counters = new Dictionary<string, int>();
        internal SheetCore Current;
        internal int Stamp;
        string name, full;

        internal WorkbookClass(ApplicationClass app) { App = app; Window = new Window(this); Windows = new Windows(Window); }
        internal void SetName(string name, string full) { this.name = name; this.full = full; }

        public string Name { get { return name; } }
        public string FullName { get { return full ?? name; } }
        public Sheets Sheets { get { return new Sheets(this, null); } }
        public Sheets Worksheets { get { return new Sheets(this, XlSheetType.xlWorksheet); } }
        internal Window Window { get; private set; }
        public Windows Windows { get; private set; }
        public object ActiveSheet { get { return Current; } }
        public bool Saved { get; set; } = true;
        internal int VisibleCount { get { return List.Count(s => s.Vis == XlSheetVisibility.xlSheetVisible); } }

        public void Activate() { App.ActivateBook(this); }

        /// <summary>Saves to the workbook's file; one never saved asks for a file name first.</summary>
        public void Save()
        {
            if (full != null) { Write(full, name); return; }
            string file = Dialogs.AskFileName(false, name);
            if (file != null) SaveAs(file);
        }

        public void SaveAs(object Filename = null, object FileFormat = null, object Password = null, object WriteResPassword = null,
            object ReadOnlyRecommended = null, object CreateBackup = null, XlSaveAsAccessMode AccessMode = XlSaveAsAccessMode.xlNoChange,
            object ConflictResolution = null, object AddToMru = null, object TextCodepage = null, object TextVisualLayout = null, object Local = null)
        {
            // Only Filename is used. FileFormat, the passwords, AccessMode, ConflictResolution and
            // the other options are ignored, while Excel applies them.
            var file = Filename as string;
            if (string.IsNullOrWhiteSpace(file)) throw Xl.Com("SaveAs method of Workbook class failed");
            file = Workbooks.FullPath(System.IO.Path.HasExtension(file) ? file : file + ".xlsx");
            string newName = System.IO.Path.GetFileName(file);
            if (App.Books.Any(b => b != this && Xl.Same(b.Name, newName)))
                throw Xl.Com(string.Format("Cannot access '{0}'. A workbook with that name is open.", newName));
            Write(file, newName);
        }

        void Write(string file, string newName)
        {
            XlFile.Save(this, file);
            SetName(newName, file);
            Saved = true;
            App.RecentFiles.Add(file);
            App.OnAfterSave(this);
        }

        /// <summary>Asks BeforeClose, then about unsaved changes (unless SaveChanges says), then closes.</summary>
        public void Close(object SaveChanges = null, object Filename = null, object RouteWorkbook = null)
        {
            if (!App.BeforeClose(this)) return;
            bool save = false;
            if (Xl.Given(SaveChanges)) save = Convert.ToBoolean(SaveChanges);
            else if (!Saved)
            {
                var answer = Dialogs.Ask(string.Format("Do you want to save the changes you made to '{0}'?", name), MessageBoxButtons.YesNoCancel);
                if (answer == DialogResult.Cancel) return;
                save = answer == DialogResult.Yes;
            }
            if (save)
            {
                if (Xl.Given(Filename)) SaveAs(Filename); else Save();
                if (!Saved) return;
            }
            App.Remove(this);
        }

        internal void Dirty() { Saved = false; }

        internal SheetCore NewSheet(XlSheetType type, string sheetName = null)
        {
            SheetCore s = type == XlSheetType.xlChart ? new ChartClass() : type == XlSheetType.xlDialogSheet ? (SheetCore)new DialogSheetClass() : new WorksheetClass(type);
            s.Book = this;
            if (sheetName == null)
            {
                string prefix = type == XlSheetType.xlChart ? "Chart" : type == XlSheetType.xlDialogSheet ? "Dialog" : type == XlSheetType.xlWorksheet ? "Sheet" : "Macro";
                int n;
                counters.TryGetValue(prefix, out n);
                do n++; while (Find(prefix + n) != null);
                counters[prefix] = n;
                sheetName = prefix + n;
            }
            s.NameValue = sheetName;
            return s;
        }

        internal SheetCore Find(string sheetName) { return List.FirstOrDefault(s => Xl.Same(s.Name, sheetName)); }

        internal void CheckName(string value, SheetCore self)
        {
            // Excel also refuses the reserved name History, which passes this check.
            if (string.IsNullOrWhiteSpace(value) || value.Length > 31 || value.IndexOfAny(":\\/?*[]".ToCharArray()) >= 0 || value.StartsWith("'") || value.EndsWith("'"))
                throw Xl.Com("The sheet name is not valid: it must have 1 to 31 characters, none of : \\ / ? * [ ], and may not begin or end with an apostrophe.");
            var other = Find(value);
            if (other != null && other != self)
                throw Xl.Com("That name is already taken. Try a different one.");
        }

        /// <summary>A name free in this workbook: the given one, or it with " (2)", " (3)", ... as Excel names copies.</summary>
        internal string UniqueName(string value)
        {
            if (Find(value) == null) return value;
            string stem = Regex.Replace(value, @" \(\d+\)$", "");
            for (int n = 2; ; n++)
            {
                string tail = " (" + n + ")";
                string candidate = (stem.Length + tail.Length > 31 ? stem.Substring(0, 31 - tail.Length) : stem) + tail;
                if (Find(candidate) == null) return candidate;
            }
        }

        /// <summary>After the active sheet went away or was hidden: the next visible sheet from index i, else the one before.</summary>
        internal void PickActive(int i)
        {
            Current = List.Skip(i).FirstOrDefault(s => s.Vis == XlSheetVisibility.xlSheetVisible)
                ?? List.Take(i).LastOrDefault(s => s.Vis == XlSheetVisibility.xlSheetVisible);
            if (App.Active == this && Current != null) App.OnSheetActivate(Current);
        }

        internal void SetCurrent(SheetCore s)
        {
            if (Current == s) return;
            Current = s;
            if (App.Active == this) App.OnSheetActivate(s);
        }
    }

    public class Windows
    {
        readonly Window window;
        internal Windows(Window window) { this.window = window; }
        /// <summary>
        /// Each workbook has a single window here, so any index but 1 throws, while Excel can open
        /// further windows on one workbook.
        /// </summary>
        public Window this[object Index] { get { if (Convert.ToInt32(Index) != 1) throw Xl.BadIndex(); return window; } }
    }

    public class Window
    {
        readonly WorkbookClass book;
        bool visible = true;
        internal Window(WorkbookClass book) { this.book = book; }

        /// <summary>Hiding the active workbook's window activates another workbook; showing one activates it.</summary>
        public bool Visible
        {
            get { return visible; }
            set
            {
                if (visible == value) return;
                visible = value;
                if (value) book.Activate();
                else if (book.App.Active == book) book.App.ActivateBook(book.App.Recent(book));
            }
        }
    }

    public class Sheets : IEnumerable
    {
        readonly WorkbookClass book;
        readonly XlSheetType? kind;
        internal Sheets(WorkbookClass book, XlSheetType? kind) { this.book = book; this.kind = kind; }

        IEnumerable<SheetCore> Items { get { return kind == null ? book.List : book.List.Where(s => s.Kind == kind); } }
        public int Count { get { return Items.Count(); } }
        [System.Runtime.CompilerServices.IndexerName("_Default")]
        public object this[object Index] { get { return get_Item(Index); } }
        object get_Item(object Index)
        {
            var name = Index as string;
            var sheet = name != null ? Items.FirstOrDefault(s => Xl.Same(s.Name, name)) : Items.ElementAtOrDefault(Convert.ToInt32(Index) - 1);
            if (sheet == null) throw Xl.BadIndex();
            return sheet;
        }
        public IEnumerator GetEnumerator() { return Items.ToList().GetEnumerator(); }

        /// <summary>Adds Count sheets of Type (else this collection's kind) before or after the given sheet, in that
        /// sheet's workbook, else before the active sheet; the new sheet becomes the active one.</summary>
        public object Add(object Before = null, object After = null, object Count = null, object Type = null)
        {
            bool before = Xl.Given(Before);
            var anchor = (before ? Before : After) as SheetCore;
            if (anchor == null && (before || Xl.Given(After))) throw Xl.Com("Add method of Sheets class failed");
            var wb = anchor != null ? anchor.Book : book;
            // A Type given as a template path makes Convert.ToInt32 throw here, whereas Excel
            // accepts a template file name for Type.
            var type = Xl.Given(Type) ? (XlSheetType)Convert.ToInt32(Type) : kind ?? XlSheetType.xlWorksheet;
            SheetCore sheet = null;
            for (int n = Xl.Given(Count) ? Convert.ToInt32(Count) : 1; n > 0; n--)
            {
                sheet = wb.NewSheet(type);
                int at = anchor != null ? anchor.Index - (before ? 1 : 0) : wb.Current != null ? wb.Current.Index - 1 : 0;
                wb.List.Insert(at, sheet);
                wb.Dirty();
                sheet.Activate();
                wb.App.OnNewSheet(wb, sheet);
            }
            return sheet;
        }
    }

    /// <summary>What every sheet object shares. Visible also takes a bool through late binding, as Excel does.</summary>
    public abstract class SheetCore : _Sheet
    {
        internal WorkbookClass Book;
        internal string NameValue;
        internal XlSheetVisibility Vis = XlSheetVisibility.xlSheetVisible;
        internal abstract XlSheetType Kind { get; }
        internal abstract SheetCore Clone();
        internal virtual bool HasData { get { return false; } }
        string ClassName { get { return Kind == XlSheetType.xlChart ? "Chart" : Kind == XlSheetType.xlDialogSheet ? "DialogSheet" : "Worksheet"; } }

        public string Name
        {
            get { return NameValue; }
            set
            {
                if (value == NameValue) return;
                Book.CheckName(value, this);
                NameValue = value;
                Book.Dirty();
            }
        }

        public object Visible
        {
            get { return Vis; }
            set { SetVisible(value is bool ? ((bool)value ? XlSheetVisibility.xlSheetVisible : XlSheetVisibility.xlSheetHidden) : (XlSheetVisibility)Convert.ToInt32(value)); }
        }
        XlSheetVisibility _Sheet.Visible { get { return Vis; } set { SetVisible(value); } }

        void SetVisible(XlSheetVisibility value)
        {
            if (value == Vis) return;
            if (Vis == XlSheetVisibility.xlSheetVisible && Book.VisibleCount == 1)
                throw Xl.Com("Unable to set the Visible property of the " + ClassName + " class: a workbook must contain at least one visible sheet.");
            Vis = value;
            Book.Dirty();
            if (value != XlSheetVisibility.xlSheetVisible && Book.Current == this) Book.PickActive(Index - 1);
        }

        public int Index { get { return Book.List.IndexOf(this) + 1; } }

        public void Activate()
        {
            if (Vis != XlSheetVisibility.xlSheetVisible) throw Xl.Com("Activate method of " + ClassName + " class failed");
            Book.App.ActivateBook(Book);
            Book.SetCurrent(this);
        }

        public void Delete()
        {
            if (Book.List.Count == 1 || (Vis == XlSheetVisibility.xlSheetVisible && Book.VisibleCount == 1))
                throw Xl.Com("A workbook must contain at least one visible worksheet.");
            // The prompt comes whenever a cell holds a value. Excel leaves it out while
            // Application.DisplayAlerts is False, which has no counterpart here.
            if (HasData && Dialogs.Ask("Microsoft Excel will permanently delete this sheet. Do you want to continue?", MessageBoxButtons.OKCancel) != DialogResult.OK)
                return;
            int i = Book.List.IndexOf(this);
            Book.List.RemoveAt(i);
            Book.Dirty();
            if (Book.Current == this) Book.PickActive(i);
        }

        public void Move(object Before = null, object After = null) { Place(Before, After, false); }
        public void Copy(object Before = null, object After = null) { Place(Before, After, true); }

        /// <summary>Moves or copies this sheet next to a sheet of the same or another workbook; the placed
        /// sheet becomes active there. Very hidden sheets can't be moved or copied.</summary>
        void Place(object Before, object After, bool copy)
        {
            bool before = Xl.Given(Before);
            var anchor = (before ? Before : After) as SheetCore;
            string failed = (copy ? "Copy" : "Move") + " method of " + ClassName + " class failed";
            // With neither Before nor After this throws, while Excel then moves or copies the
            // sheet into a new workbook.
            if (anchor == null || Vis == XlSheetVisibility.xlSheetVeryHidden) throw Xl.Com(failed);
            var from = Book;
            var to = anchor.Book;
            SheetCore sheet = this;
            if (copy)
            {
                sheet = Clone();
                sheet.Vis = Vis;
                sheet.NameValue = to.UniqueName(NameValue);
            }
            else
            {
                if (anchor == this) return;
                if (to != from && (from.List.Count == 1 || (Vis == XlSheetVisibility.xlSheetVisible && from.VisibleCount == 1)))
                    throw Xl.Com(failed + ": a workbook must contain at least one visible sheet.");
                int i = from.List.IndexOf(this);
                from.List.RemoveAt(i);
                from.Dirty();
                if (to != from)
                {
                    if (from.Current == this) from.PickActive(i);
                    NameValue = to.UniqueName(NameValue);
                }
            }
            sheet.Book = to;
            to.List.Insert(anchor.Index - (before ? 1 : 0), sheet);
            to.Dirty();
            if (sheet.Vis == XlSheetVisibility.xlSheetVisible) sheet.Activate();
        }
    }

    public class WorksheetClass : SheetCore, Worksheet
    {
        readonly XlSheetType type;
        internal readonly Dictionary<long, Cell> Store = new Dictionary<long, Cell>();
        internal readonly Dictionary<int, double> Widths = new Dictionary<int, double>();
        internal readonly List<ListObject> Tables = new List<ListObject>();
        // The ranges handed out, which follow their cells when cells are inserted.
        readonly List<WeakReference<Range>> ranges = new List<WeakReference<Range>>();
        int pruneAt = 256;
        internal WorksheetClass(XlSheetType type) { this.type = type; }

        /// <summary>Late-bound property get of Activate activates the sheet, as a dispatch call does.</summary>
        public new object Activate { get { base.Activate(); return null; } }
        public XlSheetType Type { get { return type; } }
        internal override XlSheetType Kind { get { return type; } }
        internal override bool HasData { get { return Store.Values.Any(c => c.Value != null); } }
        internal int MaxRow { get { return Book.App.Major >= 12 ? 1048576 : 65536; } }
        internal int MaxColumn { get { return Book.App.Major >= 12 ? 16384 : 256; } }

        /// <summary>
        /// Tables are not carried into the copy, whereas Excel copies a sheet's tables under new
        /// names.
        /// </summary>
        internal override SheetCore Clone()
        {
            var copy = new WorksheetClass(type);
            foreach (var pair in Store) copy.Store[pair.Key] = pair.Value.Clone();
            foreach (var pair in Widths) copy.Widths[pair.Key] = pair.Value;
            return copy;
        }

        public Range Cells { get { return new Range(this, 1, 1, MaxRow, MaxColumn); } }

        /// <summary>The smallest range holding every cell with a value or a format; A1 on an empty sheet.</summary>
        public Range UsedRange
        {
            get
            {
                if (Store.Count == 0) return new Range(this, 1, 1, 1, 1);
                var rows = Store.Keys.Select(k => (int)(k >> 20)).ToList();
                var cols = Store.Keys.Select(k => (int)(k & 0xFFFFF)).ToList();
                return new Range(this, rows.Min(), cols.Min(), rows.Max(), cols.Max());
            }
        }

        public Range get_Range(object Cell1, object Cell2 = null)
        {
            var a = Cell1 as Range ?? Range.Parse(this, Cell1 as string);
            var b = Xl.Given(Cell2) ? Cell2 as Range ?? Range.Parse(this, Cell2 as string) : a;
            return new Range(this, Math.Min(a.R1, b.R1), Math.Min(a.C1, b.C1), Math.Max(a.R2, b.R2), Math.Max(a.C2, b.C2));
        }

        /// <summary>
        /// ProtectContents is always false here, as nothing sets it, while in Excel Protect sets
        /// it.
        /// </summary>
        public bool ProtectContents { get; }
        public ListObjects ListObjects { get { return new ListObjects(this); } }

        internal static long Key(int row, int column) { return ((long)row << 20) | (uint)column; }

        internal Cell CellAt(int row, int column, bool create)
        {
            Cell cell;
            if (!Store.TryGetValue(Key(row, column), out cell) && create) Store[Key(row, column)] = cell = new Cell();
            return cell;
        }

        internal void Track(Range range)
        {
            Range live;
            if (ranges.Count >= pruneAt)
            {
                ranges.RemoveAll(w => !w.TryGetTarget(out live));
                pruneAt = Math.Max(256, ranges.Count * 2);
            }
            ranges.Add(new WeakReference<Range>(range));
        }

        /// <summary>Inserts blank cells over the given block, shifting the cells in its columns down (or in its rows
        /// right); tables and ranges that the block cuts into grow, those beyond it move along.</summary>
        internal void Shift(int r1, int c1, int r2, int c2, bool right)
        {
            int n = right ? c2 - c1 + 1 : r2 - r1 + 1;
            var moved = Store.Where(p =>
            {
                int r = (int)(p.Key >> 20), c = (int)(p.Key & 0xFFFFF);
                return right ? r >= r1 && r <= r2 && c >= c1 : c >= c1 && c <= c2 && r >= r1;
            }).ToList();
            foreach (var p in moved) Store.Remove(p.Key);
            foreach (var p in moved)
            {
                int r = (int)(p.Key >> 20), c = (int)(p.Key & 0xFFFFF);
                if (right) c += n; else r += n;
                // Cells pushed past the last row or column are dropped silently, while Excel
                // refuses an insert that would shift nonblank cells off the sheet.
                if (r <= MaxRow && c <= MaxColumn) Store[Key(r, c)] = p.Value;
            }
            foreach (var t in Tables)
            {
                if (right ? t.R2 < r1 || t.R1 > r2 : t.C2 < c1 || t.C1 > c2) continue;
                if (right) { if (c1 > t.C1 && c1 <= t.C2) t.C2 += n; else if (c1 <= t.C1) { t.C1 += n; t.C2 += n; } }
                else { if (r1 > t.R1 && r1 <= t.R2) t.R2 += n; else if (r1 <= t.R1) { t.R1 += n; t.R2 += n; } }
            }
            Range range;
            foreach (var w in ranges) if (w.TryGetTarget(out range)) range.Follow(r1, c1, r2, c2, right, n);
            Book.Dirty();
        }
    }

    internal class Cell
    {
        public object Value;
        public bool Bold;
        public object HorizontalAlignment;
        public Cell Clone() { return (Cell)MemberwiseClone(); }
    }

    public class ChartClass : SheetCore, _Chart
    {
        public new object Activate { get { base.Activate(); return null; } }
        internal override XlSheetType Kind { get { return XlSheetType.xlChart; } }
        internal override SheetCore Clone() { return new ChartClass(); }
    }

    public class DialogSheetClass : SheetCore, DialogSheet
    {
        public new object Activate { get { base.Activate(); return null; } }
        internal override XlSheetType Kind { get { return XlSheetType.xlDialogSheet; } }
        internal override SheetCore Clone() { return new DialogSheetClass(); }
    }
}
