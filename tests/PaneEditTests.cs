// The pane's editing jobs (shared/JOBS.md, jobs 15 to 20) through the toolbar, the menu, the keys and the
// tree, and the rules they rest on: the selection reduced to workbooks, Excel following the tree's sort
// order, the drop position.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraBars;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Nodes;
using Microsoft.Office.Interop.Excel;
using ObroVik.AddIns.xlWorkbookManager;
using Xunit;

namespace WorkbookManager.Tests
{
    public class PaneEditTests : IDisposable
    {
        readonly Host host = new Host();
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
            foreach (string[] names in books)
            {
                Workbook wb = host.App.Workbooks.Add();
                ((Worksheet)wb.Sheets[1]).Name = names[0];
                for (int i = 1; i < names.Length; i++)
                    ((Worksheet)wb.Sheets.Add(After: wb.Sheets[i])).Name = names[i];
            }
            pane = host.OpenPane();
            tree = pane.trLeft;
        }

        BarItem Item(string name) { return (BarItem)typeof(WBManagerMainForm).GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(pane); }
        TreeListNode Node(string book, string sheet = null)
        {
            TreeListNode b = tree.Nodes.First(n => (string)n.GetValue(0) == book);
            return sheet == null ? b : b.Nodes.First(n => ((string)n.GetValue(0)).StartsWith(sheet));
        }
        string[] Labels(string book) { return Node(book).Nodes.Select(n => (string)n.GetValue(0)).ToArray(); }
        string[] Sheets(string book) { return host.App.Workbooks[book].Sheets.Cast<object>().Select(s => ((_Sheet)s).Name).ToArray(); }

        // The point in a node's row, in its upper or lower half.
        Point At(TreeListNode node, bool lower = false)
        {
            tree.MakeNodeVisible(node);
            for (int y = 0; y < tree.Height; y++)
            {
                TreeListHitInfo hit = tree.CalcHitInfo(new Point(60, y));
                if (hit.Node == node)
                    return new Point(60, y + (lower ? tree.RowHeight * 3 / 4 : tree.RowHeight / 4));
            }
            throw new InvalidOperationException("node not shown");
        }

        // A click on the node; more nodes are then added to the selection as Ctrl+click does.
        void Click(TreeListNode node, params TreeListNode[] more)
        {
            UserInput.Click(tree, At(node), MouseButtons.Left, 1);
            foreach (TreeListNode n in more)
                n.Selected = true;
        }

        void Rename(string text, Keys end)
        {
            var editor = tree.ActiveEditor;
            Assert.NotNull(editor);
            editor.SelectAll();
            UserInput.Type(editor, text);
            UserInput.Key(editor, end);
            Modal.Pump();
        }

        [Fact]
        public void SaveSavesTheSelectedWorkbooksAndSaveAsTheFocusedOne()
        {
            Open(new[] { "A", "B" }, new[] { "C" });
            var files = new Queue<string>(new[] { "two.xlsx", "three.xlsx", "sheet.xlsx", "book.xlsx" }.Select(f => Path.Combine(dir, f)));
            Dialogs.AnswerFileName = () => files.Dequeue();
            Click(Node("Book2", "A"), Node("Book3"));
            Item("barBtSave").PerformClick();
            Assert.True(File.Exists(Path.Combine(dir, "two.xlsx")) && File.Exists(Path.Combine(dir, "three.xlsx")));
            Assert.Equal(new[] { "Book1", "two.xlsx", "three.xlsx" }, tree.Nodes.Select(n => (string)n.GetValue(0)));
            Click(Node("Book1", "Sheet1"));
            Item("saveAsExecute").PerformClick();
            Click(Node("three.xlsx"));
            Item("saveAsExecute").PerformClick();
            Assert.Equal(new[] { "sheet.xlsx", "two.xlsx", "book.xlsx" }, tree.Nodes.Select(n => (string)n.GetValue(0)));
            Assert.True(File.Exists(Path.Combine(dir, "book.xlsx")));
        }

        [Fact]
        public void RenameInPlaceByButtonF2AndDoubleClick()
        {
            Open(new[] { "Data", "Sheet2" });
            Click(Node("Book2", "Sheet2"));
            Item("barBtRename").PerformClick();
            Rename("Totals", Keys.Enter);
            Assert.Equal(new[] { "Data", "Totals" }, Sheets("Book2"));
            UserInput.Key(tree, Keys.F2);
            Modal.Answer("OK");
            Rename("Data", Keys.Enter);
            Assert.Contains(Modal.Seen, s => s.Contains("already taken"));
            Assert.Equal(new[] { "Data", "Totals" }, Labels("Book2"));
            UserInput.Click(tree, At(Node("Book2")), MouseButtons.Left, 2);
            Rename("Gone", Keys.Escape);
            Assert.Equal(new[] { "Book1", "Book2" }, tree.Nodes.Select(n => (string)n.GetValue(0)));
            Click(Node("Book2"));
            UserInput.Key(tree, Keys.F2);
            Rename("Renamed", Keys.Enter);
            string file = host.App.Workbooks["Renamed.xlsx"].FullName;
            Assert.True(File.Exists(file));
            File.Delete(file);
            Assert.NotNull(Node("Renamed.xlsx"));
        }

        [Fact]
        public void DelDeletesSheetsAndClosesWorkbooksButNotTheOnlySheetOrACancelledClose()
        {
            Open(new[] { "A", "B", "C" }, new[] { "D" }, new[] { "E" });
            Click(Node("Book2", "A"), Node("Book2", "C"));
            UserInput.Key(tree, Keys.Delete);
            Assert.Equal(new[] { "B" }, Sheets("Book2"));
            Assert.Equal(new[] { "B" }, Labels("Book2"));
            Modal.Answer("OK");
            UserInput.Key(tree, Keys.Delete);
            Assert.Contains(Modal.Seen, s => s.Contains("at least one visible"));
            Assert.Equal(new[] { "B" }, Sheets("Book2"));
            Dialogs.AnswerMessage = text => DialogResult.Cancel;
            Click(Node("Book3"));
            UserInput.Key(tree, Keys.Delete);
            Assert.Equal(new[] { "D" }, Labels("Book3"));
            Dialogs.AnswerMessage = text => DialogResult.No;
            Click(Node("Book3"), Node("Book4"));
            Item("barBtDeleteClose").PerformClick();
            Assert.Equal(new[] { "Book1", "Book2" }, host.App.Workbooks.Cast<Workbook>().Select(b => b.Name));
            Assert.Equal(new[] { "Book1", "Book2" }, tree.Nodes.Select(n => (string)n.GetValue(0)));
        }

        [Fact]
        public void HideUnhideAndVeryHideButNotTheLastVisibleSheet()
        {
            Open(new[] { "A", "B", "C" });
            Click(Node("Book2", "A"), Node("Book2", "B"));
            Item("barButtonItem8").PerformClick();
            Assert.Equal(new[] { "A [Hidden]", "B [Hidden]", "C" }, Labels("Book2"));
            Click(Node("Book2", "C"));
            Modal.Answer("OK");
            Item("barBtVeryHidden").PerformClick();
            Assert.Contains(Modal.Seen, s => s.Contains("at least one visible"));
            Click(Node("Book2", "A"));
            Item("barButtonItem7").PerformClick();
            Click(Node("Book2", "A"));
            Item("barBtVeryHidden").PerformClick();
            Assert.Equal(new[] { "A [VeryHidden]", "B [Hidden]", "C" }, Labels("Book2"));
            Worksheet[] sheets = host.App.Workbooks["Book2"].Sheets.Cast<Worksheet>().ToArray();
            Assert.Equal(new[] { XlSheetVisibility.xlSheetVeryHidden, XlSheetVisibility.xlSheetHidden, XlSheetVisibility.xlSheetVisible }, sheets.Select(s => s.Visible).ToArray());
        }

        [Fact]
        public void SortOrdersTheSheetsOfTheSelectedWorkbooksInTheTreeAndInExcel()
        {
            Open(new[] { "b", "C", "a" }, new[] { "z", "y" }, new[] { "n", "m" });
            Click(Node("Book2", "b"), Node("Book3"));
            Item("barBtSortAZ").PerformClick();
            Assert.Equal(new[] { "a", "b", "C" }, Labels("Book2"));
            Assert.Equal(new[] { "a", "b", "C" }, Sheets("Book2"));
            Assert.Equal(new[] { "y", "z" }, Sheets("Book3"));
            Assert.Equal(new[] { "n", "m" }, Sheets("Book4"));
            Click(Node("Book2"));
            Item("barBtSortZA").PerformClick();
            Assert.Equal(new[] { "C", "b", "a" }, Labels("Book2"));
            Assert.Equal(new[] { "C", "b", "a" }, Sheets("Book2"));
        }

        DragDropEffects Drag(TreeListNode from, TreeListNode to, bool lower, bool ctrl, params TreeListNode[] more)
        {
            Click(from, more);
            return UserInput.Drop(tree, new DataObject(from), At(to, lower), ctrl ? 9 : 1, DragDropEffects.Move | DragDropEffects.Copy);
        }

        [Fact]
        public void DragMovesAndCtrlDragCopiesSheetsWithinAndBetweenWorkbooks()
        {
            Open(new[] { "A", "B", "C" }, new[] { "X" });
            Drag(Node("Book2", "A"), Node("Book2", "C"), true, false);
            Assert.Equal(new[] { "B", "C", "A" }, Sheets("Book2"));
            Drag(Node("Book2", "B"), Node("Book3", "X"), false, true);
            Assert.Equal(new[] { "B", "X" }, Sheets("Book3"));
            Assert.Equal(new[] { "B", "C", "A" }, Sheets("Book2"));
            Assert.Equal(new[] { "B", "X" }, Labels("Book3"));
            Drag(Node("Book3", "X"), Node("Book2", "A"), true, false);
            Assert.Equal(new[] { "B", "C", "A", "X" }, Sheets("Book2"));
            Modal.Answer("OK");
            Drag(Node("Book3", "B"), Node("Book1", "Sheet1"), true, false);
            Assert.Contains(Modal.Seen, s => s.Contains("at least one visible"));
            Assert.Equal(new[] { "B" }, Labels("Book3"));
        }

        [Fact]
        public void DropAboveARowPlacesBeforeItBelowAfterItOnAWorkbookFirstAndOnTheSelectionNowhere()
        {
            Open(new[] { "A", "B", "C" }, new[] { "X", "Y" });
            Drag(Node("Book2", "C"), Node("Book2", "A"), false, false);
            Assert.Equal(new[] { "C", "A", "B" }, Sheets("Book2"));
            Drag(Node("Book2", "C"), Node("Book2", "B"), true, false);
            Assert.Equal(new[] { "A", "B", "C" }, Sheets("Book2"));
            Drag(Node("Book2", "A"), Node("Book3"), true, false);
            Assert.Equal(new[] { "A", "X", "Y" }, Sheets("Book3"));
            Assert.Equal(new[] { "A", "X", "Y" }, Labels("Book3"));
            Assert.Equal(DragDropEffects.None, Drag(Node("Book3", "Y"), Node("Book3", "Y"), true, false));
            Assert.Equal(new[] { "B", "C" }, Sheets("Book2"));
            Drag(Node("Book2", "B"), Node("Book3", "Y"), true, true, Node("Book2", "C"));
            Assert.Equal(new[] { "A", "X", "Y", "B", "C" }, Sheets("Book3"));
        }

        [Fact]
        public void SaveTakesEachWorkbookOnceWhetherItOrItsSheetsAreSelected()
        {
            Open(new[] { "A", "B" }, new[] { "C", "D" }, new[] { "E" });
            var saved = new List<string>();
            ((ApplicationClass)host.App).WorkbookAfterSave += (wb, ok) => saved.Add(Path.GetFileNameWithoutExtension(wb.Name));
            Dialogs.AnswerFileName = () => Path.Combine(dir, "f" + saved.Count);
            Click(Node("Book2"), Node("Book2", "A"), Node("Book3", "C"), Node("Book3", "D"));
            Item("barBtSave").PerformClick();
            Assert.Equal(new[] { "f0", "f1" }, saved);
            Assert.Equal(new[] { "Book1", "f0.xlsx", "f1.xlsx", "Book4" }, tree.Nodes.Select(n => (string)n.GetValue(0)));
        }

        [Fact]
        public void ExcelFollowsTheSortedTreeKeepingHiddenStatesAndTheActiveSheet()
        {
            Open(new[] { "d", "c", "b", "a" });
            Workbook wb = host.App.Workbooks["Book2"];
            ((Worksheet)wb.Sheets["d"]).Activate();
            ((Worksheet)wb.Sheets["b"]).Visible = XlSheetVisibility.xlSheetHidden;
            ((Worksheet)wb.Sheets["c"]).Visible = XlSheetVisibility.xlSheetVeryHidden;
            Item("barBtRefresh").PerformClick();
            Click(Node("Book2"));
            Item("barBtSortAZ").PerformClick();
            Assert.Equal(new[] { "a", "b [Hidden]", "c [VeryHidden]", "d" }, Labels("Book2"));
            Assert.Equal(new[] { "a", "b", "c", "d" }, Sheets("Book2"));
            Assert.Equal(new[] { XlSheetVisibility.xlSheetVisible, XlSheetVisibility.xlSheetHidden, XlSheetVisibility.xlSheetVeryHidden, XlSheetVisibility.xlSheetVisible },
                wb.Sheets.Cast<Worksheet>().Select(s => s.Visible).ToArray());
            Assert.Equal("d", ((Worksheet)host.App.ActiveSheet).Name);
        }
    }
}
