// The workbook manager pane's tools, behind the licence check.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraBars;
using DevExpress.XtraTreeList.Nodes;
using Microsoft.Office.Interop.Excel;
using ObroVik.AddIns.xlWorkbookManager;
using Xunit;
using static WorkbookManager.Tests.Pane;
using Button = System.Windows.Forms.Button;
using Localization = ObroVik.AddIns.xlWorkbookManager.Localization;

namespace WorkbookManager.Tests
{
    public class PaneToolsTests
    {
        /// <summary>
        /// Reaches Control's protected mouse methods and non-public members by reflection.
        /// </summary>
        const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;

        // Right-clicks the node and gives the items of the menu that opens, by caption.
        static Dictionary<string, ToolStripMenuItem> RightClick(WBManagerMainForm pane, TreeListNode node)
        {
            // The right-click opens the pane's popup menu; its items are keyed by caption, so a
            // duplicate caption would make ToDictionary throw.
            UserInput.Click(pane.trLeft, At(pane.trLeft, node), MouseButtons.Right, 1);
            ContextMenuStrip menu = Field<PopupMenu>(pane, "mnuPopup").Strip;
            return menu.Items.OfType<ToolStripMenuItem>().ToDictionary(i => i.Text);
        }

        static void Tap(WBManagerMainForm pane, int button)
        {
            // Clicks the centre of the find box's button at the given index: index 0 carries the
            // count caption, 2 and 3 step through the matches, 4 closes the panel.
            Rectangle r = pane.edFind.GetButtonBounds(pane.edFind.Properties.Buttons[button]);
            UserInput.Click(pane.edFind, new Point(r.X + r.Width / 2, r.Y + r.Height / 2), MouseButtons.Left, 1);
        }

        [Fact]
        public void ExpandAllCollapseAllFromTheRightClickMenu()
        {
            using (var host = new Host())
            {
                host.App.Workbooks.Add();
                WBManagerMainForm pane = host.OpenPane();
                // Collapse chosen on a sheet's menu collapses every workbook node, not just the
                // clicked one; Expand opened on Book2 expands them all.
                var menu = RightClick(pane, Node(pane, "Book1", "Sheet1"));
                menu[Localization.ui.barBtCollapseCaption].PerformClick();
                Assert.All(pane.trLeft.Nodes, n => Assert.False(n.Expanded));
                menu = RightClick(pane, Node(pane, "Book2"));
                menu[Localization.ui.barBtExpandCaption].PerformClick();
                Assert.All(pane.trLeft.Nodes, n => Assert.True(n.Expanded));
            }
        }

        [Fact]
        public void ExportListsEveryWorkbookAndSheetOnResult()
        {
            using (var host = new Host())
            {
                Workbook book = host.App.Workbooks.Add();
                ((Worksheet)book.Worksheets.Add()).Visible = XlSheetVisibility.xlSheetHidden;
                WBManagerMainForm pane = host.OpenPane();
                RightClick(pane, Node(pane, "Book1"))[Localization.ui.barBtExportResultCaption].PerformClick();
                Worksheet result = (Worksheet)host.App.ActiveWorkbook.Sheets["Result"];
                Func<int, string> row = r => string.Join("|", Enumerable.Range(1, 3).Select(c => Convert.ToString(((Range)result.Cells[r, c]).Value)));
                // One row per sheet in Excel's order; visible sheets leave Type empty, and row 5
                // is blank after the last sheet.
                Assert.Equal(new[] { "Workbook|Worksheet|Type", "Book1|Sheet1|", "Book2|Sheet2|Hidden", "Book2|Sheet1|", "||" }, Enumerable.Range(1, 5).Select(row));
                // The tree also takes in the Result sheet that the export added.
                Assert.NotNull(Node(pane, host.App.ActiveWorkbook.Name, "Result"));
            }
        }

        [Fact]
        public void PageSetupAndPrintShowExcelsDialogsForTheSelectedSheet()
        {
            var shown = new List<string>();
            using (var host = new Host())
            {
                host.App.Workbooks[1].Worksheets.Add();
                WBManagerMainForm pane = host.OpenPane();
                // The answer records each Excel dialog's kind together with the sheet active when
                // it opens; the finally clears it again even on failure.
                Dialogs.AnswerDialog = kind => { shown.Add(kind + " " + ((Worksheet)host.App.ActiveSheet).Name); return true; };
                try
                {
                    // The added sheet was active, so seeing Sheet1 proves the command activates
                    // the selected sheet first; Ctrl+P then prints the same selection.
                    RightClick(pane, Node(pane, "Book1", "Sheet1"))[Localization.ui.barBtnPageSetupCaption].PerformClick();
                    UserInput.Key(pane.trLeft, Keys.Control | Keys.P);
                }
                finally { Dialogs.AnswerDialog = null; }
                Assert.Equal(new[] { "xlDialogPageSetup Sheet1", "xlDialogPrint Sheet1" }, shown);
            }
        }

        [Fact]
        public void FindHighlightsCountsMovesClosesAndKeepsItsHistory()
        {
            using (var host = new Host())
            {
                // Book1 then holds three sheets named "Sheet...", all matching "sheet", while the
                // workbook's own name does not.
                host.App.Workbooks[1].Worksheets.Add();
                host.App.Workbooks[1].Worksheets.Add();
                // The search history is emptied so that the only entry seen later is this test's.
                AddinManager.Getinstance().Reg.edFind = new string[0];
                WBManagerMainForm pane = host.OpenPane();
                UserInput.Key(pane.trLeft, Keys.Control | Keys.F);
                Assert.True(pane.panelControl1.Visible);
                UserInput.Type(pane.edFind.TextBox, "sheet");
                // Typing alone highlights the matches and moves to the first; Tap(2) then gives 2
                // of 3, and two Tap(3) end at 3 of 3.
                Assert.Equal("1 of 3", pane.edFind.Properties.Buttons[0].Caption);
                Tap(pane, 2);
                Assert.Equal("2 of 3", pane.edFind.Properties.Buttons[0].Caption);
                // Moving to a match activates that sheet in Excel.
                Assert.Equal(Label(pane.trLeft.FocusedNode), ((Worksheet)host.App.ActiveSheet).Name);
                Tap(pane, 3);
                Tap(pane, 3);
                Assert.Equal("3 of 3", pane.edFind.Properties.Buttons[0].Caption);
                using (var bitmap = new Bitmap(pane.trLeft.Width, pane.trLeft.Height))
                {
                    pane.trLeft.DrawToBitmap(bitmap, new Rectangle(Point.Empty, bitmap.Size));
                    // Every pixel of the drawn tree is scanned for the gold highlight colour.
                    Assert.Contains(Enumerable.Range(0, bitmap.Width * bitmap.Height), i => bitmap.GetPixel(i % bitmap.Width, i / bitmap.Width).ToArgb() == Color.Gold.ToArgb());
                }
                // Enter stores the search in the history; the history then outlives the pane and
                // shows in a newly opened one.
                UserInput.Key(pane.edFind.TextBox, Keys.Enter);
                Tap(pane, 4);
                Assert.False(pane.panelControl1.Visible);
                pane.ParentForm.Close();
                pane = host.OpenPane();
                Assert.Equal(new object[] { "sheet" }, pane.edFind.Properties.Items);
            }
        }

        // What the manager's window hook (Windows only) raises when a workbook window is destroyed.
        static void WorkbookWindowDestroyed()
        {
            AddinManager m = AddinManager.Getinstance();
            // Calls the manager's WorkbookClose delegate directly, since the hook that would raise
            // it can't be made here.
            Field<Action<object>>(m, "WorkbookClose")(m);
        }

        [Fact]
        public void TreeFollowsExcelsEventsAndRefreshAndTheLastCloseClosesThePane()
        {
            string file = Path.Combine(Path.GetTempPath(), "pane-events.xlsx");
            // File.Delete does nothing when the file is missing, so an earlier run's file can't
            // get in the way.
            File.Delete(file);
            using (var host = new Host())
            {
                WBManagerMainForm pane = host.OpenPane();
                Workbook book = host.App.Workbooks.Add();
                // A new workbook's first sheet becomes the focused node.
                Assert.True(Node(pane, "Book2", "Sheet1").Focused);
                book.SaveAs(file);
                Assert.NotNull(Node(pane, "pane-events.xlsx"));
                book.Close();
                // The node is removed only once the window is reported destroyed.
                WorkbookWindowDestroyed();
                Assert.Equal(new[] { "Book1" }, Labels(pane.trLeft.Nodes));
                book = host.App.Workbooks.Open(file);
                Worksheet added = (Worksheet)book.Worksheets.Add();
                Assert.True(Node(pane, "pane-events.xlsx", added.Name).Focused);
                ((Worksheet)host.App.Workbooks[1].Sheets[1]).Activate();
                Assert.True(Node(pane, "Book1", "Sheet1").Focused);
                // A rename in Excel shows in the tree only after Refresh.
                added.Name = "Renamed";
                Field<BarItem>(pane, "barBtRefresh").PerformClick();
                Assert.NotNull(Node(pane, "pane-events.xlsx", "Renamed"));
                Form window = pane.ParentForm;
                book.Close(false);
                host.App.Workbooks[1].Close(false);
                // With no workbook left, the destroyed window hides the pane's form.
                WorkbookWindowDestroyed();
                Assert.False(window.Visible);
            }
        }

        [Fact]
        public void HeaderButtonsAboutActivateAndTheSupportMail()
        {
            using (var host = new Host())
            {
                WBManagerMainForm pane = host.OpenPane();
                Func<string, Button> button = name => (Button)pane.taskPaneTemplate1.Controls.Find(name, true).Single();
                // The prepared OK answers the licence message that About shows.
                Modal.Answer("OK");
                button("aboutButton").PerformClick();
                Assert.Contains(Modal.Seen, s => s.Contains(ObroVik.AddIns.Templates.Localization.messages.LicenceExpired));
                button("activateButton").PerformClick();
                // Activate leaves its button visible, as the licence is still not active.
                Assert.True(button("activateButton").Visible);
                using (var info = new ObroVik.AddIns.Common.ObdelixThreadInfo(Consts.GetThreadInfoProperties()))
                {
                    // The mailto text is URL-decoded before the subject and body are matched.
                    string mail = Uri.UnescapeDataString(info.GenerateSupportMail(null));
                    Assert.StartsWith("mailto:" + Consts.ProductSupportMail + "?subject=" + Consts.ProductName + " version " + typeof(AddinModule).Assembly.GetName().Version + "T/16.0", mail);
                    Assert.Matches(@"\nMicrosoft Excel 2016( 64-bit)? \(16\.0\)", mail);
                }
            }
        }

        [Fact]
        public void TaskPaneCloseAndHidingSaveTheSettingsAndTheSplitterKeeps350Pixels()
        {
            using (var host = new Host("14.0"))
            {
                AddinManager manager = AddinManager.Getinstance();
                manager.Reg.edFind = new string[0];
                WBManagerMainForm pane = host.OpenPane();
                // The "14.0" host places a RegionSplitter in its window, and the region it sizes
                // follows it in the Controls order.
                Control splitter = host.Window.Controls.Cast<Control>().Single(c => c.GetType().Name == "RegionSplitter");
                Control region = host.Window.Controls[host.Window.Controls.IndexOf(splitter) + 1];
                // A drag is a mouse-down at x 0 and a mouse-up at dx, sent through Control's
                // protected handlers.
                Action<int> drag = dx =>
                {
                    typeof(Control).GetMethod("OnMouseDown", Any).Invoke(splitter, new object[] { new MouseEventArgs(MouseButtons.Left, 1, 0, 1, 0) });
                    typeof(Control).GetMethod("OnMouseUp", Any).Invoke(splitter, new object[] { new MouseEventArgs(MouseButtons.Left, 1, dx, 1, 0) });
                };
                // Dragging left by 50 makes the region 400 wide; dragging right by 60 afterwards
                // leaves it at 400.
                drag(-50);
                Assert.Equal(400, region.Width);
                drag(60);
                Assert.Equal(400, region.Width);
                Action<string> search = text =>
                {
                    pane.barBtnSearch.PerformClick();
                    UserInput.Type(pane.edFind.TextBox, text);
                    UserInput.Key(pane.edFind.TextBox, Keys.Enter);
                };
                search("close");
                // The region's close button is the only Button inside its only Panel.
                region.Controls.OfType<Panel>().Single().Controls.OfType<Button>().Single().PerformClick();
                // Closing hides the region, turns enableTaskPane off and saves the history.
                Assert.False(region.Visible || manager.enableTaskPane);
                Assert.Equal(new[] { "close" }, manager.Reg.edFind);
                pane = host.OpenPane();
                search("hide");
                host.App.Workbooks[1].Close(false);
                WorkbookWindowDestroyed();
                Assert.False(region.Visible);
                // The later search comes first: "hide" before "close".
                Assert.Equal(new[] { "hide", "close" }, manager.Reg.edFind);
            }
        }

        [Fact]
        public void SearchHistoryKeepsTheLastFiveSearchesNewestFirst()
        {
            using (var host = new Host())
            {
                WBManagerMainForm pane = host.OpenPane();
                pane.barBtnSearch.PerformClick();
                foreach (string search in new[] { "s1", "s2", "s3", "s4", "s5", "s6" })
                {
                    // The box is cleared so each search is typed on its own and not appended to
                    // the previous one.
                    pane.edFind.Text = "";
                    UserInput.Type(pane.edFind.TextBox, search);
                    UserInput.Key(pane.edFind.TextBox, Keys.Enter);
                }
                pane.ParentForm.Close();
                // Six searches leave five entries, newest first; s1 is dropped.
                Assert.Equal(new[] { "s6", "s5", "s4", "s3", "s2" }, AddinManager.Getinstance().Reg.edFind);
            }
        }

        // What the cell-edit hooks call (manager on "16.0", framework pane on "14.0"); user32's EnableWindow fails here.
        [Theory]
        [InlineData("16.0")]
        [InlineData("14.0")]
        public void CellEditingDisablesTheCommandsUntilItEnds(string version)
        {
            using (var host = new Host(version))
            {
                WBManagerMainForm pane = host.OpenPane();
                // On "16.0" the manager receives the cell-edit calls, on "14.0" the pane's parent
                // does.
                object target = version == "16.0" ? (object)AddinManager.Getinstance() : pane.Parent;
                Action<string> edit = step =>
                {
                    // The step is called by name through reflection; the error is wrapped in
                    // TargetInvocationException, and only a TypeLoadException inside is ignored,
                    // so any other failure still fails the test.
                    try { target.GetType().GetMethod(step, Any).Invoke(target, null); }
                    catch (TargetInvocationException e) when (e.InnerException is TypeLoadException) { }
                };
                BarItem[] commands = { pane.barBtNew, pane.barBtOpen, pane.barBtRename, pane.barBtDelete, pane.barBtSortAZ, pane.barBtSortZA, pane.barBtnSearch };
                edit("DoBeforeCellEdit");
                Assert.All(commands, c => Assert.False(c.Enabled));
                edit("DoAfterCellEdit");
                Assert.All(commands, c => Assert.True(c.Enabled));
            }
        }

        [Fact]
        public void TheSelectionEnablesTheCommandsThatFitIt()
        {
            using (var host = new Host())
            {
                ((Worksheet)host.App.Workbooks[1].Worksheets.Add()).Visible = XlSheetVisibility.xlSheetHidden;
                host.App.Workbooks.Add().Windows[1].Visible = false;
                WBManagerMainForm pane = host.OpenPane();
                var ui = Localization.ui.ResourceManager;
                Func<Dictionary<string, ToolStripMenuItem>, string, bool> on = (menu, item) => menu[ui.GetString(item + "Caption")].Enabled;
                var one = RightClick(pane, Node(pane, "Book1", "Sheet1"));
                // On one visible sheet, hide, very hide, rename and print are on, and unhide is
                // off.
                Assert.True(on(one, "barButtonItem8") && on(one, "barBtVeryHidden") && on(one, "barBtRename") && on(one, "barBtnPrint"));
                Assert.False(on(one, "barButtonItem7"));
                var hidden = RightClick(pane, Node(pane, "Book1", "Sheet2"));
                Assert.True(on(hidden, "barButtonItem7"));
                Assert.False(on(hidden, "barButtonItem8") || on(hidden, "barBtVeryHidden"));
                Click(pane.trLeft, Node(pane, "Book1", "Sheet1"));
                // Shift+Down twice from Book1's Sheet1 adds the Book2 node and Book2's Sheet1,
                // three nodes in all; right-clicking one of them keeps all three selected.
                UserInput.Key(pane.trLeft, Keys.Shift | Keys.Down);
                UserInput.Key(pane.trLeft, Keys.Shift | Keys.Down);
                var three = RightClick(pane, Node(pane, "Book2", "Sheet1"));
                Assert.Equal(3, pane.trLeft.Selection.Count);
                // With several nodes, single-target commands, sorting, unhide and the new-sheet
                // item are off, while hide stays on.
                Assert.False(on(three, "barBtRename") || on(three, "barBtnPrint") || on(three, "barBtSortAZ") || on(three, "barButtonItem7") || Field<BarItem>(pane, "miWSheet").Enabled);
                Assert.True(on(three, "barButtonItem8"));
                // The last right-click left the menu open, so it is closed here.
                Field<PopupMenu>(pane, "mnuPopup").HidePopup();
            }
        }
    }
}
