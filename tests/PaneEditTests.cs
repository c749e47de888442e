// The pane's editing jobs through the toolbar, the menu, the keys and the
// tree, and the rules they rest on: the selection reduced to workbooks, Excel following the tree's sort
// order, the drop position.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraBars;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Nodes;
using Microsoft.Office.Interop.Excel;
using ObroVik.AddIns.xlWorkbookManager;
using Xunit;
using static WorkbookManager.Tests.Pane;

namespace WorkbookManager.Tests
{
    /// <summary>
    /// Each test gets a fresh Host and its own temp directory for saved files; Dispose closes the
    /// host, clears the static dialog answers so they can't reach the next test, and deletes the
    /// directory with everything in it.
    /// </summary>
    public class PaneEditTests : IDisposable
    {
        readonly Host host = new Host();
        /// <summary>
        /// The GUID in "N" form is 32 hex digits without hyphens, so two test instances never share
        /// a directory.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "pane-edit-" + Guid.NewGuid().ToString("N"));
        WBManagerMainForm pane;
        TreeList tree;

        public PaneEditTests() { Directory.CreateDirectory(dir); }

        public void Dispose()
        {
            host.Dispose();
            Dialogs.AnswerFileName = null;
            Dialogs.AnswerMessage = null;
            Directory.Delete(dir, true);
        }

        // Workbooks with the given sheets ("Book2" ...), then the pane on them.
        void Open(params string[][] books)
        {
            // Each array becomes one new workbook, named Book2, Book3 and so on after the host's
            // Book1; its first entry renames the default sheet.
            foreach (string[] names in books)
            {
                Workbook wb = host.App.Workbooks.Add();
                ((Worksheet)wb.Sheets[1]).Name = names[0];
                // wb.Sheets[i] is 1-based, so it is the sheet named just before, and each new
                // sheet lands at the end: { "A", "B" } gives A, B in that order.
                for (int i = 1; i < names.Length; i++)
                    ((Worksheet)wb.Sheets.Add(After: wb.Sheets[i])).Name = names[i];
            }
            // The pane is opened only after the workbooks exist, so its tree is built from them.
            pane = host.OpenPane();
            tree = pane.trLeft;
        }

        // A click on the node; more nodes are then added to the selection as Ctrl+click does.
        void Click(TreeListNode node, params TreeListNode[] more)
        {
            // Pane.Click is written out because this method's own name hides the statically
            // imported one.
            Pane.Click(tree, node);
            foreach (TreeListNode n in more)
                n.Selected = true;
        }

        // Types into the open editor's text where the keyboard focus is, as a person's keys go.
        void Rename(string text, Keys end)
        {
            // An editor must already be open, by button, F2 or double-click, or the test fails
            // here.
            var editor = tree.ActiveEditor;
            Assert.NotNull(editor);
            // Selecting all makes the typed text replace the whole label instead of being inserted
            // into it.
            editor.SelectAll();
            // The ActiveControl chain is followed down from the form to the innermost focused
            // control, which is where real keystrokes would arrive.
            Control focus = pane.FindForm();
            while (focus is ContainerControl && ((ContainerControl)focus).ActiveControl != null)
                focus = ((ContainerControl)focus).ActiveControl;
            UserInput.Type(focus, text);
            UserInput.Key(focus, end);
            Modal.Pump();
        }

        [Fact]
        public void SaveSavesTheSelectedWorkbooksAndSaveAsTheFocusedOne()
        {
            // Book1 comes from the host; Book2 holds A and B, Book3 holds C.
            Open(new[] { "A", "B" }, new[] { "C" });
            // The dialog answers are taken in order: two.xlsx and three.xlsx for Save, then
            // sheet.xlsx and book.xlsx for the two Save As calls.
            var files = new Queue<string>(new[] { "two.xlsx", "three.xlsx", "sheet.xlsx", "book.xlsx" }.Select(f => Path.Combine(dir, f)));
            Dialogs.AnswerFileName = () => files.Dequeue();
            // Sheet A of Book2 plus the Book3 node reduce to the workbooks Book2 and Book3, so
            // each is saved once and Book1 is left alone.
            Click(Node(pane, "Book2", "A"), Node(pane, "Book3"));
            pane.barBtSave.PerformClick();
            Assert.True(File.Exists(Path.Combine(dir, "two.xlsx")) && File.Exists(Path.Combine(dir, "three.xlsx")));
            Assert.Equal(new[] { "Book1", "two.xlsx", "three.xlsx" }, Labels(tree.Nodes));
            Click(Node(pane, "Book1", "Sheet1"));
            // Save As takes the focused node's workbook, so a click on Book1's Sheet1 saves Book1
            // as sheet.xlsx.
            Field<BarItem>(pane, "saveAsExecute").PerformClick();
            Click(Node(pane, "three.xlsx"));
            Field<BarItem>(pane, "saveAsExecute").PerformClick();
            Assert.Equal(new[] { "sheet.xlsx", "two.xlsx", "book.xlsx" }, Labels(tree.Nodes));
            Assert.True(File.Exists(Path.Combine(dir, "book.xlsx")));
        }

        [Fact]
        public void RenameInPlaceByButtonF2AndDoubleClick()
        {
            Open(new[] { "Data", "Sheet2" });
            Click(Node(pane, "Book2", "Sheet2"));
            // Renaming the focused sheet Sheet2 to Totals renames the Excel sheet too.
            pane.barBtRename.PerformClick();
            Rename("Totals", Keys.Enter);
            Assert.Equal(new[] { "Data", "Totals" }, Names(host.App.Workbooks["Book2"]));
            UserInput.Key(tree, Keys.F2);
            // The prepared OK answers the message that "Data" is already taken; the label then
            // stays Totals.
            Modal.Answer("OK");
            Rename("Data", Keys.Enter);
            Assert.Contains(Modal.Seen, s => s.Contains("already taken"));
            Assert.Equal(new[] { "Data", "Totals" }, Labels(Node(pane, "Book2").Nodes));
            // A double-click on the row opens the same editor.
            UserInput.Click(tree, At(tree, Node(pane, "Book2", "Totals")), MouseButtons.Left, 2);
            Rename("Sum", Keys.Enter);
            Assert.Equal(new[] { "Data", "Sum" }, Names(host.App.Workbooks["Book2"]));
            Click(Node(pane, "Book2"));
            UserInput.Key(tree, Keys.F2);
            // Escape leaves editing without renaming the workbook.
            Rename("Gone", Keys.Escape);
            Assert.Equal(new[] { "Book1", "Book2" }, Labels(tree.Nodes));
            UserInput.Key(tree, Keys.F2);
            // Renaming a workbook saves it under the new name with .xlsx, so a real file appears.
            Rename("Renamed", Keys.Enter);
            string file = host.App.Workbooks["Renamed.xlsx"].FullName;
            Assert.True(File.Exists(file));
            // The file found through FullName is deleted here; the node still shows the new name.
            File.Delete(file);
            Assert.NotNull(Node(pane, "Renamed.xlsx"));
        }

        [Fact]
        public void DelDeletesSheetsAndClosesWorkbooksButNotTheOnlySheetOrACancelledClose()
        {
            // Book2 holds A, B and C; Book3 and Book4 hold a single sheet each.
            Open(new[] { "A", "B", "C" }, new[] { "D" }, new[] { "E" });
            Click(Node(pane, "Book2", "A"), Node(pane, "Book2", "C"));
            // Del on sheets deletes them, in Excel and in the tree.
            UserInput.Key(tree, Keys.Delete);
            Assert.Equal(new[] { "B" }, Names(host.App.Workbooks["Book2"]));
            Assert.Equal(new[] { "B" }, Labels(Node(pane, "Book2").Nodes));
            Modal.Answer("OK");
            // B is now the only sheet, so Del is refused with a message and B stays.
            UserInput.Key(tree, Keys.Delete);
            Assert.Contains(Modal.Seen, s => s.Contains("at least one visible"));
            Assert.Equal(new[] { "B" }, Names(host.App.Workbooks["Book2"]));
            // Closing a workbook asks a question first; Cancel keeps Book3 open with its sheet.
            Dialogs.AnswerMessage = text => DialogResult.Cancel;
            Click(Node(pane, "Book3"));
            UserInput.Key(tree, Keys.Delete);
            Assert.Equal(new[] { "D" }, Labels(Node(pane, "Book3").Nodes));
            // No closes both selected workbooks without saving, through the toolbar button this
            // time.
            Dialogs.AnswerMessage = text => DialogResult.No;
            Click(Node(pane, "Book3"), Node(pane, "Book4"));
            pane.barBtDeleteClose.PerformClick();
            Assert.Equal(new[] { "Book1", "Book2" }, host.App.Workbooks.Cast<Workbook>().Select(b => b.Name));
            Assert.Equal(new[] { "Book1", "Book2" }, Labels(tree.Nodes));
        }

        [Fact]
        public void HideUnhideAndVeryHideButNotTheLastVisibleSheet()
        {
            Open(new[] { "A", "B", "C" });
            Click(Node(pane, "Book2", "A"), Node(pane, "Book2", "B"));
            // barButtonItem8 hides both selected sheets, and their labels get the [Hidden] suffix.
            Field<BarItem>(pane, "barButtonItem8").PerformClick();
            Assert.Equal(new[] { "A [Hidden]", "B [Hidden]", "C" }, Labels(Node(pane, "Book2").Nodes));
            Click(Node(pane, "Book2", "C"));
            Modal.Answer("OK");
            // C is the last visible sheet, so very hiding it is refused.
            Field<BarItem>(pane, "barBtVeryHidden").PerformClick();
            Assert.Contains(Modal.Seen, s => s.Contains("at least one visible"));
            Click(Node(pane, "Book2", "A"));
            // barButtonItem7 makes A visible again first, since very hide is disabled on a hidden
            // sheet, as shown in PaneToolsTests; with C still visible it then succeeds.
            Field<BarItem>(pane, "barButtonItem7").PerformClick();
            Click(Node(pane, "Book2", "A"));
            Field<BarItem>(pane, "barBtVeryHidden").PerformClick();
            Assert.Equal(new[] { "A [VeryHidden]", "B [Hidden]", "C" }, Labels(Node(pane, "Book2").Nodes));
            Worksheet[] sheets = host.App.Workbooks["Book2"].Sheets.Cast<Worksheet>().ToArray();
            Assert.Equal(new[] { XlSheetVisibility.xlSheetVeryHidden, XlSheetVisibility.xlSheetHidden, XlSheetVisibility.xlSheetVisible }, sheets.Select(s => s.Visible).ToArray());
        }

        [Fact]
        public void SortOrdersTheSheetsOfTheSelectedWorkbooksInTheTreeAndInExcel()
        {
            // The sort is case-insensitive: b, C, a becomes a, b, C, where an ordinal sort would
            // put C first.
            Open(new[] { "b", "C", "a" }, new[] { "z", "y" }, new[] { "n", "m" });
            // Sheet b plus the Book3 node reduce to Book2 and Book3, so Book4's n, m keeps its
            // order.
            Click(Node(pane, "Book2", "b"), Node(pane, "Book3"));
            pane.barBtSortAZ.PerformClick();
            Assert.Equal(new[] { "a", "b", "C" }, Labels(Node(pane, "Book2").Nodes));
            Assert.Equal(new[] { "a", "b", "C" }, Names(host.App.Workbooks["Book2"]));
            Assert.Equal(new[] { "y", "z" }, Names(host.App.Workbooks["Book3"]));
            Assert.Equal(new[] { "n", "m" }, Names(host.App.Workbooks["Book4"]));
            Click(Node(pane, "Book2"));
            pane.barBtSortZA.PerformClick();
            Assert.Equal(new[] { "C", "b", "a" }, Labels(Node(pane, "Book2").Nodes));
            Assert.Equal(new[] { "C", "b", "a" }, Names(host.App.Workbooks["Book2"]));
        }

        /// <summary>
        /// Selects the dragged node and any extras, then drops a DataObject holding it on the
        /// target row's upper or lower half; key state 9 is the left button plus Ctrl (1 + 8) and
        /// means copy, while 1 is the left button alone; the drop's effect is returned.
        /// </summary>
        DragDropEffects Drag(TreeListNode from, TreeListNode to, bool lower, bool ctrl, params TreeListNode[] more)
        {
            Click(from, more);
            return UserInput.Drop(tree, new DataObject(from), At(tree, to, lower), ctrl ? 9 : 1, DragDropEffects.Move | DragDropEffects.Copy);
        }

        [Fact]
        public void DragMovesAndCtrlDragCopiesSheetsWithinAndBetweenWorkbooks()
        {
            Open(new[] { "A", "B", "C" }, new[] { "X" });
            // A dropped on the lower half of C moves after it: A, B, C becomes B, C, A.
            Drag(Node(pane, "Book2", "A"), Node(pane, "Book2", "C"), true, false);
            Assert.Equal(new[] { "B", "C", "A" }, Names(host.App.Workbooks["Book2"]));
            // Ctrl on the upper half of X copies B before X into Book3, and Book2 keeps its B.
            Drag(Node(pane, "Book2", "B"), Node(pane, "Book3", "X"), false, true);
            Assert.Equal(new[] { "B", "X" }, Names(host.App.Workbooks["Book3"]));
            Assert.Equal(new[] { "B", "C", "A" }, Names(host.App.Workbooks["Book2"]));
            Assert.Equal(new[] { "B", "X" }, Labels(Node(pane, "Book3").Nodes));
            Drag(Node(pane, "Book3", "X"), Node(pane, "Book2", "A"), true, false);
            Assert.Equal(new[] { "B", "C", "A", "X" }, Names(host.App.Workbooks["Book2"]));
            Modal.Answer("OK");
            // Moving B away would leave Book3 without a visible sheet, so it is refused and B
            // stays.
            Drag(Node(pane, "Book3", "B"), Node(pane, "Book1", "Sheet1"), true, false);
            Assert.Contains(Modal.Seen, s => s.Contains("at least one visible"));
            Assert.Equal(new[] { "B" }, Labels(Node(pane, "Book3").Nodes));
        }

        [Fact]
        public void DropAboveARowPlacesBeforeItBelowAfterItOnAWorkbookFirstAndOnTheSelectionNowhere()
        {
            Open(new[] { "A", "B", "C" }, new[] { "X", "Y" });
            // C on the upper half of A goes before it: C, A, B.
            Drag(Node(pane, "Book2", "C"), Node(pane, "Book2", "A"), false, false);
            Assert.Equal(new[] { "C", "A", "B" }, Names(host.App.Workbooks["Book2"]));
            // C on the lower half of B goes after it: A, B, C.
            Drag(Node(pane, "Book2", "C"), Node(pane, "Book2", "B"), true, false);
            Assert.Equal(new[] { "A", "B", "C" }, Names(host.App.Workbooks["Book2"]));
            // A dropped on the Book3 node itself goes first in that workbook.
            Drag(Node(pane, "Book2", "A"), Node(pane, "Book3"), true, false);
            Assert.Equal(new[] { "A", "X", "Y" }, Names(host.App.Workbooks["Book3"]));
            Assert.Equal(new[] { "A", "X", "Y" }, Labels(Node(pane, "Book3").Nodes));
            // Y dropped on itself gives DragDropEffects.None and changes nothing in Book2.
            Assert.Equal(DragDropEffects.None, Drag(Node(pane, "Book3", "Y"), Node(pane, "Book3", "Y"), true, false));
            Assert.Equal(new[] { "B", "C" }, Names(host.App.Workbooks["Book2"]));
            // With C also selected, a Ctrl drop after Y copies B and C in their order.
            Drag(Node(pane, "Book2", "B"), Node(pane, "Book3", "Y"), true, true, Node(pane, "Book2", "C"));
            Assert.Equal(new[] { "A", "X", "Y", "B", "C" }, Names(host.App.Workbooks["Book3"]));
        }

        [Fact]
        public void TheOlderPaneRefreshesAWorkbookAddsBeforeAHiddenSheetDropsAboveARowAndCopiesAVeryHiddenSheet()
        {
            // The workbook ends up as A, B hidden, C, V very hidden; it is the tree's second node,
            // after Book1.
            Workbook wb = host.App.Workbooks.Add();
            foreach (string name in new[] { "B", "C", "V" })
                ((Worksheet)wb.Sheets.Add(After: wb.Sheets[wb.Sheets.Count])).Name = name;
            ((Worksheet)wb.Sheets[1]).Name = "A";
            ((Worksheet)wb.Sheets["B"]).Visible = XlSheetVisibility.xlSheetHidden;
            ((Worksheet)wb.Sheets["V"]).Visible = XlSheetVisibility.xlSheetVeryHidden;
            // The older pane is not opened through the host; it is placed in a plain form and
            // given the Excel application directly.
            var old = new OBDELIXExcelTaskPane1 { ExcelAppObj = host.App, Dock = DockStyle.Fill };
            var form = new Form { Height = 600 };
            form.Controls.Add(old);
            form.Show();
            old.Show();
            tree = old.trLeft;
            // The null argument builds the tree from every workbook; passing wb below rereads only
            // that workbook, which then shows the sheet D added in Excel.
            old.GetAppContents(null, false);
            Func<string, TreeListNode> sheet = name => tree.Nodes[1].Nodes.First(n => Label(n).StartsWith(name));
            ((Worksheet)wb.Sheets.Add(After: wb.Sheets["C"])).Name = "D";
            old.GetAppContents(wb, false);
            Assert.Equal(new[] { "A", "B [Hidden]", "C", "D", "V [VeryHidden]" }, Labels(tree.Nodes[1].Nodes));
            tree.FocusedNode = sheet("B");
            // With the hidden B focused, miWSheet inserts the new sheet before B; Excel picks its
            // name, so it is read back from position 1.
            Field<BarItem>(old, "miWSheet").PerformClick();
            string added = Names(wb)[1];
            Assert.Equal(new[] { "A", added, "B", "C", "D", "V" }, Names(wb));
            Click(sheet("D"));
            // No lower-half flag, so D dropped on A's row goes above it and becomes first.
            UserInput.Drop(tree, new DataObject(sheet("D")), At(tree, sheet("A")), 1, DragDropEffects.Move);
            Assert.Equal(new[] { "D", "A", added, "B", "C", "V" }, Names(wb));
            // A very hidden sheet can't be activated, so it is selected by Ctrl+click beside the focused sheet.
            Click(sheet("A"), sheet("V"));
            sheet("A").Selected = false;
            // Ctrl (9) on C's lower half copies V after C; the copy, "V (2)", lands before the
            // original and stays very hidden.
            UserInput.Drop(tree, new DataObject(sheet("V")), At(tree, sheet("C"), true), 9, DragDropEffects.Copy);
            Assert.Equal(new[] { "D", "A", added, "B", "C", "V (2)", "V" }, Names(wb));
            Assert.All(new[] { "V", "V (2)" }, name => Assert.Equal(XlSheetVisibility.xlSheetVeryHidden, ((Worksheet)wb.Sheets[name]).Visible));
        }

        [Fact]
        public void SaveTakesEachWorkbookOnceWhetherItOrItsSheetsAreSelected()
        {
            Open(new[] { "A", "B" }, new[] { "C", "D" }, new[] { "E" });
            var saved = new List<string>();
            // Saved names are recorded as they happen, and the file dialog's answer is built from
            // their count, so the first save becomes f0 and the second f1.
            host.App.WorkbookAfterSave += (wb, ok) => saved.Add(Path.GetFileNameWithoutExtension(wb.Name));
            Dialogs.AnswerFileName = () => Path.Combine(dir, "f" + saved.Count);
            // Book2, its sheet A and both sheets of Book3 reduce to two workbooks, each saved
            // exactly once; Book4 is not selected.
            Click(Node(pane, "Book2"), Node(pane, "Book2", "A"), Node(pane, "Book3", "C"), Node(pane, "Book3", "D"));
            pane.barBtSave.PerformClick();
            Assert.Equal(new[] { "f0", "f1" }, saved);
            Assert.Equal(new[] { "Book1", "f0.xlsx", "f1.xlsx", "Book4" }, Labels(tree.Nodes));
        }

        [Fact]
        public void ExcelFollowsTheSortedTreeKeepingHiddenStatesAndTheActiveSheet()
        {
            Open(new[] { "d", "c", "b", "a" });
            Workbook wb = host.App.Workbooks["Book2"];
            ((Worksheet)wb.Sheets["d"]).Activate();
            ((Worksheet)wb.Sheets["b"]).Visible = XlSheetVisibility.xlSheetHidden;
            ((Worksheet)wb.Sheets["c"]).Visible = XlSheetVisibility.xlSheetVeryHidden;
            Field<BarItem>(pane, "barBtRefresh").PerformClick();
            Click(Node(pane, "Book2"));
            // The labels sort by sheet name despite their suffixes; Excel takes the same order,
            // each sheet keeps its visibility and d stays active.
            pane.barBtSortAZ.PerformClick();
            Assert.Equal(new[] { "a", "b [Hidden]", "c [VeryHidden]", "d" }, Labels(Node(pane, "Book2").Nodes));
            Assert.Equal(new[] { "a", "b", "c", "d" }, Names(host.App.Workbooks["Book2"]));
            Assert.Equal(new[] { XlSheetVisibility.xlSheetVisible, XlSheetVisibility.xlSheetHidden, XlSheetVisibility.xlSheetVeryHidden, XlSheetVisibility.xlSheetVisible },
                wb.Sheets.Cast<Worksheet>().Select(s => s.Visible).ToArray());
            Assert.Equal("d", ((Worksheet)host.App.ActiveSheet).Name);
        }
    }
}
