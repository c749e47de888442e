// The add-in's common library (xlWorkbookManager/src/AddIns/Common, Templates).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ObroVik.AddIns.Common;
using ObroVik.AddIns.Common.XL;
using ObroVik.AddIns.Templates;
using ObroVik.AddIns.xlWorkbookManager;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;
using messages = ObroVik.AddIns.Templates.Localization.messages;
using LC = ObroVik.AddIns.Common.XL.LaunchConditions;

namespace WorkbookManager.Tests
{
    /// <summary>
    /// Each test uses its own Host or a new ApplicationClass, so no test relies on workbooks left
    /// over from another.
    /// </summary>
    public class CommonTests
    {
        /// <summary>
        /// This builds a fresh application at version 16.0, adds one workbook and returns its
        /// active worksheet. No Host is created and nothing is disposed.
        /// </summary>
        static Excel.Worksheet Sheet()
        {
            var app = new Excel.ApplicationClass("16.0");
            app.Workbooks.Add();
            return (Excel.Worksheet)app.ActiveSheet;
        }

        /// <summary>
        /// The walk is depth-first: each child comes before its own children, and the parent itself
        /// is left out.
        /// </summary>
        static IEnumerable<Control> All(Control parent)
        {
            return parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));
        }

        /// <summary>Does act on the next modal form, once.</summary>
        static void OnModal(Action<Form> act)
        {
            // The modal form blocks the test thread inside ShowDialog. A WinForms timer still
            // ticks, because the dialog's message loop runs on that thread, so polling every 50 ms
            // reaches the form.
            var timer = new Timer { Interval = 50 };
            timer.Tick += delegate
            {
                // The last visible modal form is the most recently opened one, which is the dialog
                // currently blocking.
                Form form = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal && f.Visible);
                if (form == null) return;
                // The timer is disposed before act runs, so act fires only once, even if act
                // itself opens another modal form.
                timer.Dispose();
                act(form);
            };
            timer.Start();
        }

        [Fact]
        public void EachLaunchConditionPassesOrFailsWithItsMessage()
        {
            string message = "";
            using (var host = new Host("16.0"))
            {
                // A new 16.0 host has a workbook whose active sheet is a worksheet, so all three
                // conditions pass and the ref message stays empty.
                Assert.Equal(LC.CheckResult.Success, LC.Check(ref message, LC.lcKind.ExcelVersionExpected, LC.lcKind.ActiveWorkbookRequired, LC.lcKind.lcXLWorksheet));
                Assert.True(LC.IsUserControlWhenRibbonClick("WM"));
                Assert.Equal("", message);

                // A new chart sheet becomes active, so the worksheet condition fails. The overload
                // that takes a caption shows a box titled "WM" instead of filling a message.
                host.App.Sheets.Add(Type: Excel.XlSheetType.xlChart);
                Modal.Answer("OK");
                Assert.Equal(LC.CheckResult.Fail, LC.Check("WM", LC.lcKind.ActiveWorkbookRequired, LC.lcKind.lcXLWorksheet));
                Assert.Equal(new[] { "WM: " + messages.WorksheetRequired }, Modal.Seen);

                // With no workbook open the version check still passes, and the message names the
                // missing workbook.
                host.App.ActiveWorkbook.Close(false);
                Assert.Equal(LC.CheckResult.Fail, LC.Check(ref message, LC.lcKind.ExcelVersionExpected, LC.lcKind.ActiveWorkbookRequired));
                Assert.Equal(messages.ActiveWorkbookRequired, message);
            }
            Modal.Answer("OK"); // the add-in's own "not supported" warning at start
            using (new Host("13.0"))
            {
                // Version 13.0 fails the version condition, and the message says which version is
                // expected.
                Assert.Equal(LC.CheckResult.Fail, LC.Check(ref message, LC.lcKind.ExcelVersionExpected));
                Assert.Equal(messages.ExcelVersionExpected, message);
            }
        }

        [Fact]
        public void LicenceCheckRefusesShowsTheTrialFormAndRefusesAKey()
        {
            using (new Host("16.0"))
            {
                ObdelixThreadInfoProperties properties = Consts.GetThreadInfoProperties();
                string caption = null, shown = null;
                string[] buttons = null;
                // The handler is set before Execute because the trial form is shown modally and
                // would block the test thread.
                OnModal(form =>
                {
                    caption = form.Text;
                    // A key is typed and Register is pressed while the form stays open. The labels
                    // are read afterwards to find the refusal, and only then is Close pressed.
                    All(form).OfType<TextBox>().Single().Text = "ABCD-1234-EFGH";
                    All(form).OfType<Button>().Single(b => b.Text == messages.Register).PerformClick();
                    shown = string.Join("\n", All(form).OfType<Label>().Select(l => l.Text));
                    buttons = All(form).OfType<Button>().Select(b => b.Text).ToArray();
                    All(form).OfType<Button>().Single(b => b.Text == messages.Close).PerformClick();
                });
                Assert.False(new ObdelixThreadInfoCheck(false).Execute(properties));
                Assert.EndsWith(": trial version", caption);
                Assert.Contains(messages.KeyRefused, shown);
                // After the refusal the form offers exactly Close and Register, in that order.
                Assert.Equal(new[] { messages.Close, messages.Register }, buttons);

                Modal.Answer("Close");
                // With true the check still refuses, and no box shows up in Modal.Seen.
                Assert.False(new ObdelixThreadInfoCheck(true).Execute(properties));
                Assert.Empty(Modal.Seen);

                var broken = new ObdelixThreadInfoProperties();
                // The properties are initialised with typeof(string) as the first argument.
                // Execute then reports a fatal error and shows exactly one box.
                broken.Init(typeof(string), ObroVik.AddIns.xlWorkbookManager.Localization.strings.ResourceManager, null, typeof(Consts).Assembly);
                bool fatalError;
                Modal.Answer("OK");
                using (var thr = new ObdelixThreadInfo(broken))
                    Assert.False(new ObdelixThreadInfoCheck(false).Execute(thr, out fatalError));
                Assert.True(fatalError);
                Assert.Single(Modal.Seen);
            }
        }

        [Fact]
        public void SupportMailNamesProductVersionAndExcelInItsTwoParts()
        {
            using (var host = new Host("16.0"))
            using (var thr = new ObdelixThreadInfo(Consts.GetThreadInfoProperties()))
            {
                // The version named in the mail is the assembly version followed by "T".
                string version = typeof(Consts).Assembly.GetName().Version + "T";
                // The title contains both '?' and '&', so they must be escaped in the URI for the
                // split to give exactly three parts: mailto, subject and body.
                string[] parts = thr.GenerateSupportMail("Tools & More?").Split('?', '&');
                Assert.Equal(3, parts.Length);
                Assert.Equal("mailto:" + Consts.ProductSupportMail, parts[0]);
                Assert.Equal("subject=Tools & More? version " + version + "/16.0", Uri.UnescapeDataString(parts[1]));
                string body = Uri.UnescapeDataString(parts[2]);
                // The body begins with the title and version, then names the Excel release for
                // 16.0 as Microsoft Excel 2016.
                Assert.StartsWith("body=Tools & More? (" + version + ")\nMicrosoft Excel 2016", body);
                Assert.Contains(" (16.0) ", body);
                // The locale line takes the English name of the culture for Excel's UI language
                // ID.
                Assert.Contains("Locale - " + new CultureInfo(host.App.LanguageSettings.get_LanguageID(Microsoft.Office.Core.MsoAppLanguageID.msoLanguageIDUI)).EnglishName + "\n", body);
                // Without a title, the product name is used in its place.
                Assert.Contains(Uri.EscapeDataString(Consts.ProductName + " version " + version), thr.GenerateSupportMail());
            }
        }

        /// <summary>
        /// A newline is kept in plain text. Once tags are present it becomes a space: "x\ny" shows
        /// as "x y", while &lt;br&gt; in any case becomes a line break.
        /// </summary>
        [Theory]
        [InlineData("plain\ntext", "plain\ntext")]
        [InlineData("one<br>two", "one\ntwo")]
        [InlineData("<b>Bold</b> x\ny<BR>z", "Bold x y\nz")]
        public void MessageBoxHtmlStripsTagsAndBreaksLinesAtBr(string text, string shown)
        {
            Modal.Answer("OK");
            MessageBoxHtml.Show(text, "Html", MessageBoxButtons.OK, MessageBoxIcon.None);
            // The seen text is caption, ": " and message. Line endings are normalised so that both
            // \r\n and \r compare as \n.
            Assert.Equal("Html: " + shown, Modal.Seen.Single().Replace("\r\n", "\n").Replace('\r', '\n'));
        }

        /// <summary>
        /// Worked example: 10 rows from B3 in blocks of 4 give B3:C6 and B7:C10, and the last block
        /// holds the remaining 2 rows, B11:C12.
        /// </summary>
        [Theory]
        [InlineData(10, 4, "$B$3:$C$6 $B$7:$C$10 $B$11:$C$12")]
        [InlineData(8, 4, "$B$3:$C$6 $B$7:$C$10")]
        [InlineData(3, 5, "$B$3:$C$5")]
        public void RowBlocksHoldNRowsAndTheLastTheRest(int rows, int perBlock, string blocks)
        {
            // Resizing B3 to rows × 2 gives a range over columns B and C that starts at row 3.
            var split = new obdelixExcelRowBlocks(Sheet().get_Range("B3").get_Resize(rows, 2), perBlock);
            Assert.Equal(blocks, string.Join(" ", Enumerable.Range(split.LowerBound, split.UpperBound).Select(i => split[i].Address)));
            // The indexer throws EObdelixExcelUtilsException with ErrorCode 204 just below
            // LowerBound and just above UpperBound.
            foreach (int outside in new[] { 0, split.UpperBound + 1 })
                Assert.Equal(204, Assert.Throws<EObdelixExcelUtilsException>(() => split[outside]).ErrorCode);
        }

        [Fact]
        public void ListObjectUtilsAddRowsResizeAndReadATable()
        {
            Excel.Worksheet sheet = Sheet();
            // With xlYes the first row of B2:D5 is the header, so the body is B3:D5, with 3 rows
            // and 3 columns.
            Excel.ListObject table = sheet.ListObjects.Add(Excel.XlListObjectSourceType.xlSrcRange, sheet.get_Range("B2:D5"), null, Excel.XlYesNoGuess.xlYes);
            Assert.Equal("$B$2:$D$2 $B$3:$D$5", obdelixListObjectUtils.Get_HeaderRowRange(table).Address + " " + obdelixListObjectUtils.Get_DataBodyRange(table).Address);
            Assert.Equal(new[] { 3, 3 }, new[] { obdelixListObjectUtils.GetListRowsCount(table), obdelixListObjectUtils.GetListColumnsCount(table) });
            Assert.False(obdelixListObjectUtils.IsLinked(table));
            Assert.False(obdelixListObjectUtils.IsLinked(new object()));

            // Added rows go under the body and only the new rows come back: 3 rows give B6:D8 and
            // then 1 more gives B9:D9. The count becomes 3+3+1=7.
            Assert.Equal("$B$6:$D$8", obdelixListObjectUtils.ListObjectAddRows(table, 3).Address);
            Assert.Equal("$B$9:$D$9", obdelixListObjectUtils.ListObjectAddRows(table, 1).Address);
            Assert.Equal(7, obdelixListObjectUtils.GetListRowsCount(table));
            Assert.Equal("$B$2:$D$9", obdelixListObjectUtils.Get_Range(table).Address);

            // Resize keeps the top-left cell B2 and the header. Two data rows and four columns
            // give B2:E4.
            obdelixListObjectUtils.Resize(table, 2, 4);
            Assert.Equal("$B$2:$E$4", obdelixListObjectUtils.Get_Range(table).Address);
            // Zero rows and -1 columns still leave a header and one body row in column B alone.
            obdelixListObjectUtils.Resize(table, 0, -1);
            Assert.Equal("$B$2:$B$3", obdelixListObjectUtils.Get_Range(table).Address);
            Assert.Null(obdelixListObjectUtils.Get_TotalsRowRange(table));
            // The totals row is null until ShowTotals is set. It then sits directly below the one
            // body row, at B4.
            table.ShowTotals = true;
            Assert.Equal("$B$4", obdelixListObjectUtils.Get_TotalsRowRange(table).Address);

            // With xlNo there is no header row, so after resizing to three rows the body itself
            // starts at the top cell, H2.
            Excel.ListObject bare = sheet.ListObjects.Add(Excel.XlListObjectSourceType.xlSrcRange, sheet.get_Range("H2:H3"), null, Excel.XlYesNoGuess.xlNo);
            Assert.False(obdelixListObjectUtils.HasHeaderRow(bare));
            obdelixListObjectUtils.Resize(bare, 3, 1);
            Assert.Equal("$H$2:$H$4", obdelixListObjectUtils.Get_DataBodyRange(bare).Address);
        }

        [Fact]
        public void UtilsGiveTheAddinsVersionAndFolderReleaseAnyObjectAndTakeNullAsEmpty()
        {
            var addin = typeof(obdelixUtils).Assembly;
            Assert.Equal(addin.GetName().Version.ToString(), obdelixUtils.GetAppVersion());
            Assert.True(File.Exists(Path.Combine(obdelixUtils.GetAppDirectory(), "xlWorkbookManager.dll")));
            Assert.Equal(Consts.HelpFilename, Consts.GetThreadInfoProperties().HelpFilename);
            // A plain object and null are both taken without error, and each gives a count of 0.
            Assert.Equal(0, obdelixUtils.ReleaseComObject(new object()));
            Assert.Equal(0, obdelixUtils.ReleaseComObject(null));
            // Null and an empty string are treated as equal. The default comparison is
            // case-sensitive, so "a" and "A" differ unless OrdinalIgnoreCase is passed.
            Assert.True(StrUtils.Equals(null, ""));
            Assert.True(StrUtils.Equals("", null, StringComparison.Ordinal));
            Assert.True(StrUtils.Equals("a", "A", StringComparison.OrdinalIgnoreCase));
            Assert.False(StrUtils.Equals("a", "A"));
            Assert.False(StrUtils.Equals(null, "a"));
        }
    }
}
