// Stand-in for Excel's Application object and what hangs off it (Microsoft.Office.Interop.Excel):
// the open workbooks, built-in dialogs, recent files and Protected View windows, held in memory,
// raising the application events when they change.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.Excel
{
    internal static class Xl
    {
        internal static bool Given(object o) { return o != null && !(o is System.Reflection.Missing); }
        internal static COMException Com(string message) { return new COMException(message, unchecked((int)0x800A03EC)); }
        internal static COMException BadIndex() { return new COMException("Invalid index. (Exception from HRESULT: 0x8002000B (DISP_E_BADINDEX))", unchecked((int)0x8002000B)); }
        internal static bool Same(string a, string b) { return string.Equals(a, b, StringComparison.OrdinalIgnoreCase); }
    }

    public class ApplicationClass : Application
    {
        internal readonly List<WorkbookClass> Books = new List<WorkbookClass>();
        internal WorkbookClass Active;
        internal int BookCounter;
        int stamp;

        public ApplicationClass(string version)
        {
            Version = version;
            Workbooks = new Workbooks(this);
            Dialogs = new Dialogs(this);
            ProtectedViewWindows = new ProtectedViewWindows(this);
            CommandBars.Add("Worksheet Menu Bar", MsoBarPosition.msoBarTop, true, false).Visible = true;
        }

        internal int Major { get { int m; int.TryParse((Version ?? "").Split('.')[0], out m); return m; } }
        public string Name { get { return "Microsoft Excel"; } }
        public string Version { get; private set; }
        /// <summary>
        /// This can be set here, while in Excel Hwnd is read-only and gives the handle of the main
        /// window.
        /// </summary>
        public int Hwnd { get; set; }
        public bool ScreenUpdating { get; set; } = true;
        public bool UserControl { get; set; } = true;
        /// <summary>
        /// This is the folder of the assembly holding this stub, not the folder where Excel is
        /// installed.
        /// </summary>
        public string Path { get; } = System.IO.Path.GetDirectoryName(typeof(ApplicationClass).Assembly.Location);
        public string PathSeparator { get { return System.IO.Path.DirectorySeparatorChar.ToString(); } }
        public string TemplatesPath { get; set; } = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Microsoft", "Templates") + System.IO.Path.DirectorySeparatorChar;
        public LanguageSettings LanguageSettings { get; } = new LanguageSettings();
        public Workbooks Workbooks { get; private set; }
        public Workbook ActiveWorkbook { get { return Active; } }
        public object ActiveSheet { get { return Active == null ? null : Active.Current; } }
        public Sheets Sheets { get { return Of(null); } }
        public Sheets Worksheets { get { return Of(XlSheetType.xlWorksheet); } }
        public Sheets Excel4MacroSheets { get { return Of(XlSheetType.xlExcel4MacroSheet); } }
        public Sheets Excel4IntlMacroSheets { get { return Of(XlSheetType.xlExcel4IntlMacroSheet); } }
        Sheets Of(XlSheetType? kind) { return Active == null ? null : new Sheets(Active, kind); }
        public Dialogs Dialogs { get; private set; }
        public RecentFiles RecentFiles { get; } = new RecentFiles();
        public CommandBars CommandBars { get; } = new CommandBars();
        public ProtectedViewWindows ProtectedViewWindows { get; private set; }
        internal ProtectedViewWindow ActiveProtectedViewWindow { get; set; }

        public event AppEvents_NewWorkbookEventHandler NewWorkbook;
        public event AppEvents_WorkbookOpenEventHandler WorkbookOpen;
        public event AppEvents_WorkbookActivateEventHandler WorkbookActivate;
        public event AppEvents_WorkbookDeactivateEventHandler WorkbookDeactivate;
        public event AppEvents_WorkbookBeforeCloseEventHandler WorkbookBeforeClose;
        public event AppEvents_WorkbookNewSheetEventHandler WorkbookNewSheet;
        public event AppEvents_WorkbookAfterSaveEventHandler WorkbookAfterSave;
        public event AppEvents_SheetActivateEventHandler SheetActivate;
        public event AppEvents_ProtectedViewWindowActivateEventHandler ProtectedViewWindowActivate;
        public event AppEvents_ProtectedViewWindowDeactivateEventHandler ProtectedViewWindowDeactivate;
        public event AppEvents_ProtectedViewWindowBeforeCloseEventHandler ProtectedViewWindowBeforeClose;

        /// <summary>Makes wb the active workbook (null: none); created 1 raises NewWorkbook, 2 WorkbookOpen.</summary>
        internal void ActivateBook(WorkbookClass wb, int created = 0)
        {
            if (ActiveProtectedViewWindow != null)
            {
                var pvw = ActiveProtectedViewWindow;
                ActiveProtectedViewWindow = null;
                ProtectedViewWindowDeactivate?.Invoke(pvw);
            }
            if (Active == wb) return;
            var old = Active;
            Active = wb;
            if (wb != null) wb.Stamp = ++stamp;
            if (old != null) WorkbookDeactivate?.Invoke(old);
            if (created == 1) NewWorkbook?.Invoke(wb);
            if (created == 2) WorkbookOpen?.Invoke(wb);
            if (wb != null) WorkbookActivate?.Invoke(wb);
        }

        /// <summary>The most recently active workbook with a visible window, other than except.</summary>
        internal WorkbookClass Recent(WorkbookClass except)
        {
            return Books.Where(b => b != except && b.Window.Visible).OrderBy(b => b.Stamp).LastOrDefault();
        }

        internal void ActivatePvw(ProtectedViewWindow pvw)
        {
            if (ActiveProtectedViewWindow == pvw) return;
            ActivateBook(null);
            ActiveProtectedViewWindow = pvw;
            ProtectedViewWindowActivate?.Invoke(pvw);
        }

        internal bool ClosePvw(ProtectedViewWindow pvw)
        {
            bool cancel = false;
            ProtectedViewWindowBeforeClose?.Invoke(pvw, XlProtectedViewCloseReason.xlProtectedViewCloseNormal, ref cancel);
            if (cancel) return false;
            ProtectedViewWindows.List.Remove(pvw);
            if (ActiveProtectedViewWindow == pvw)
                ActivateBook(Recent(null));
            return true;
        }

        internal bool BeforeClose(WorkbookClass wb)
        {
            bool cancel = false;
            WorkbookBeforeClose?.Invoke(wb, ref cancel);
            return !cancel;
        }

        internal void Remove(WorkbookClass wb)
        {
            if (Active == wb) ActivateBook(null);
            Books.Remove(wb);
            if (Active == null && ActiveProtectedViewWindow == null) ActivateBook(Recent(null));
        }

        internal void OnNewSheet(WorkbookClass wb, object sheet) { WorkbookNewSheet?.Invoke(wb, sheet); }
        internal void OnSheetActivate(object sheet) { SheetActivate?.Invoke(sheet); }
        /// <summary>
        /// Success is always passed as true here, while Excel passes false when the save did not
        /// succeed.
        /// </summary>
        internal void OnAfterSave(WorkbookClass wb) { WorkbookAfterSave?.Invoke(wb, true); }
    }

    public class Workbooks : IEnumerable
    {
        readonly ApplicationClass app;
        internal Workbooks(ApplicationClass app) { this.app = app; }

        public int Count { get { return app.Books.Count; } }
        [System.Runtime.CompilerServices.IndexerName("_Default")]
        public Workbook this[object Index] { get { return get_Item(Index); } }
        public Workbook get_Item(object Index)
        {
            var name = Index as string;
            var wb = name != null ? app.Books.FirstOrDefault(b => Xl.Same(b.Name, name)) : app.Books.ElementAtOrDefault(Convert.ToInt32(Index) - 1);
            if (wb == null) throw Xl.BadIndex();
            return wb;
        }
        public IEnumerator GetEnumerator() { return app.Books.ToList().GetEnumerator(); }

        /// <summary>A new blank workbook named BookN, with Excel's default count of sheets (3 before Excel 2013, then 1).</summary>
        public Workbook Add(object Template = null)
        {
            // Template is ignored, so the result is always a blank workbook; in Excel, a file name
            // given here becomes the template for the new workbook.
            var wb = new WorkbookClass(app);
            wb.SetName("Book" + ++app.BookCounter, null);
            for (int i = app.Major >= 15 ? 1 : 3; i > 0; i--) wb.List.Add(wb.NewSheet(XlSheetType.xlWorksheet));
            wb.Current = wb.List[0];
            app.Books.Add(wb);
            app.ActivateBook(wb, 1);
            return wb;
        }

        public Workbook Open(string Filename)
        {
            string full = FullPath(Filename);
            var open = app.Books.FirstOrDefault(b => Xl.Same(b.FullName, full));
            if (open != null) { open.Activate(); return open; }
            if (!File.Exists(full))
                throw Xl.Com(string.Format("'{0}' could not be found. Check the spelling of the file name, and verify that the file location is correct.", Filename));
            string name = System.IO.Path.GetFileName(full);
            // A template opens as a new unsaved workbook named after it (Invoice1, Invoice2, ...).
            bool template = System.IO.Path.GetExtension(full).StartsWith(".xlt", StringComparison.OrdinalIgnoreCase);
            for (int n = 1; template && (n == 1 || app.Books.Any(b => Xl.Same(b.Name, name))); n++)
                name = System.IO.Path.GetFileNameWithoutExtension(full) + n;
            if (app.Books.Any(b => Xl.Same(b.Name, name)))
                throw Xl.Com(string.Format("A document with the name '{0}' is already open. You cannot open two documents with the same name.", name));
            var wb = new WorkbookClass(app);
            wb.SetName(name, template ? null : full);
            XlFile.Load(wb, full);
            app.Books.Add(wb);
            app.RecentFiles.Add(full);
            app.ActivateBook(wb, 2);
            return wb;
        }

        internal static string FullPath(string file)
        {
            try { return System.IO.Path.GetFullPath(file); }
            catch (Exception ex) { throw Xl.Com(ex.Message); }
        }
    }

    public class RecentFiles
    {
        readonly List<RecentFile> list = new List<RecentFile>();
        const int Maximum = 25;
        public int Count { get { return list.Count; } }
        public RecentFile this[int Index] { get { if (Index < 1 || Index > list.Count) throw Xl.BadIndex(); return list[Index - 1]; } }

        /// <summary>Puts the file first, once, and keeps at most Maximum entries.</summary>
        public RecentFile Add(string Name)
        {
            list.RemoveAll(f => Xl.Same(f.Path, Name));
            var file = new RecentFile(Name);
            list.Insert(0, file);
            if (list.Count > Maximum) list.RemoveRange(Maximum, list.Count - Maximum);
            return file;
        }
    }

    public class RecentFile
    {
        internal RecentFile(string path) { Path = path; }
        public string Name { get { return System.IO.Path.GetFileName(Path); } }
        public string Path { get; private set; }
    }

    public class Dialogs
    {
        /// <summary>When set, supplies the file name that the stand-in's open and save dialogs would ask for (null: cancelled).</summary>
        public static Func<string> AnswerFileName;
        /// <summary>When set, answers the stand-in's own questions (save changes, delete sheet) given their text.</summary>
        public static Func<string, DialogResult> AnswerMessage;
        /// <summary>When set, answers the dialogs that need a printer or a renderer (page setup, print, chart wizard).</summary>
        public static Func<XlBuiltInDialog, bool> AnswerDialog;

        readonly ApplicationClass app;
        internal Dialogs(ApplicationClass app) { this.app = app; }
        public Dialog this[XlBuiltInDialog Index] { get { return new Dialog(app, Index); } }

        internal static string AskFileName(bool open, string name)
        {
            if (AnswerFileName != null) return AnswerFileName();
            using (FileDialog d = open ? (FileDialog)new OpenFileDialog() : new SaveFileDialog())
            {
                d.Filter = "Excel Workbook|*.xlsx;*.xlsm;*.xltx;*.xlt|All Files|*.*";
                d.FileName = name;
                return d.ShowDialog() == DialogResult.OK ? d.FileName : null;
            }
        }

        internal static DialogResult Ask(string text, MessageBoxButtons buttons)
        {
            return AnswerMessage != null ? AnswerMessage(text) : MessageBox.Show(text, "Microsoft Excel", buttons, MessageBoxIcon.Warning);
        }
    }

    public class Dialog
    {
        readonly ApplicationClass app;
        internal Dialog(ApplicationClass app, XlBuiltInDialog kind) { this.app = app; Kind = kind; }
        internal XlBuiltInDialog Kind { get; private set; }

        /// <summary>Open and save ask for a file name and do the work; the rest (page setup, print, chart wizard) need a printer or a renderer and answer true (or as AnswerDialog says).</summary>
        public bool Show(object Arg1 = null, object Arg2 = null, object Arg3 = null, object Arg4 = null, object Arg5 = null, object Arg6 = null,
            object Arg7 = null, object Arg8 = null, object Arg9 = null, object Arg10 = null, object Arg11 = null, object Arg12 = null,
            object Arg13 = null, object Arg14 = null, object Arg15 = null, object Arg16 = null, object Arg17 = null, object Arg18 = null,
            object Arg19 = null, object Arg20 = null, object Arg21 = null, object Arg22 = null, object Arg23 = null, object Arg24 = null,
            object Arg25 = null, object Arg26 = null, object Arg27 = null, object Arg28 = null, object Arg29 = null, object Arg30 = null)
        {
            // Arg1 to Arg30 are ignored in this stub, while Excel hands them to the built-in
            // dialog, for example as the file name the dialog starts with.
            switch (Kind)
            {
                case XlBuiltInDialog.xlDialogOpen:
                    string file = Dialogs.AskFileName(true, null);
                    if (file == null) return false;
                    app.Workbooks.Open(file);
                    return true;
                case XlBuiltInDialog.xlDialogSaveAs:
                case XlBuiltInDialog.xlDialogSaveWorkbook:
                    var wb = app.Active;
                    if (wb == null) return false;
                    file = Dialogs.AskFileName(false, wb.Name);
                    if (file == null) return false;
                    wb.SaveAs(file);
                    return true;
                default:
                    return Dialogs.AnswerDialog == null || Dialogs.AnswerDialog(Kind);
            }
        }
    }

    public class ProtectedViewWindows
    {
        readonly ApplicationClass app;
        internal readonly List<ProtectedViewWindow> List = new List<ProtectedViewWindow>();
        internal ProtectedViewWindows(ApplicationClass app) { this.app = app; }

        public ProtectedViewWindow Open(string Filename, object Password = null, object AddToMru = null, object RepairMode = null)
        {
            // Only the file's existence is checked, and its contents are never read; Password,
            // AddToMru and RepairMode are ignored, while Excel uses them when it opens the file in
            // Protected View.
            string full = Workbooks.FullPath(Filename);
            if (!File.Exists(full)) throw Xl.Com(string.Format("'{0}' could not be found.", Filename));
            var pvw = new ProtectedViewWindow(app);
            List.Add(pvw);
            pvw.Activate();
            return pvw;
        }
    }

    public class ProtectedViewWindow
    {
        readonly ApplicationClass app;
        internal ProtectedViewWindow(ApplicationClass app) { this.app = app; }
        public void Activate() { app.ActivatePvw(this); }
        public bool Close() { return app.ClosePvw(this); }
    }
}
