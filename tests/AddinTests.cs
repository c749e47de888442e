// The add-in's jobs as Excel starts them, through the example host.
using System;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using Microsoft.Win32;
using ObroVik.AddIns.Templates;
using ObroVik.AddIns.xlWorkbookManager;
using Xunit;
using Office = Microsoft.Office.Core;
using Localization = ObroVik.AddIns.xlWorkbookManager.Localization;

namespace WorkbookManager.Tests
{
    /// <summary>
    /// The Modal helper takes its answer before any action that opens a box, and the texts it saw
    /// are checked afterwards. Each test builds its own Host in a using block.
    /// </summary>
    public class AddinTests
    {
        /// <summary>
        /// Excel looks for COM add-ins under this path in HKCU, keyed by the add-in's ProgID.
        /// AddinRegister creates the key and AddinUnregister deletes it.
        /// </summary>
        const string AddinsKey = @"Software\Microsoft\Office\Excel\Addins\xlWorkbookManager.AddinModule";

        /// <summary>
        /// This looks for any open WBManagerForm. It is used to show that a refused launch never
        /// opens the manager pane.
        /// </summary>
        static bool PaneOpen()
        {
            return Application.OpenForms.Cast<Form>().Any(f => f is WBManagerForm);
        }

        [Fact]
        public void RegisterWritesTheEntriesExcelLoadsByAndUnregisterRemovesThem()
        {
            AddinModule.AddinRegister(typeof(AddinModule));
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(AddinsKey))
            {
                // In Office's add-in registration, a LoadBehavior of 3 means the add-in loads at
                // startup and is connected.
                Assert.Equal(3, Convert.ToInt32(key.GetValue("LoadBehavior")));
                Assert.Equal(Localization.ui.AddinName, key.GetValue("FriendlyName"));
            }
            AddinModule.AddinUnregister(typeof(AddinModule));
            // Unregistering removes the whole key, not just its values, so OpenSubKey returns
            // null.
            Assert.Null(Registry.CurrentUser.OpenSubKey(AddinsKey));
        }

        [Fact]
        public void LoadingReachesTheManagerAndAnUnknownVersionIsWarned()
        {
            // The module the host loaded must be the same object the manager singleton holds,
            // which proves loading passed it on.
            using (var host = new Host())
                Assert.Same(host.Window.AddIn, AddinManager.Getinstance().Module);
            // The answer is queued before the host starts, because the warning about an unknown
            // version appears during startup and would otherwise block.
            Modal.Answer("OK");
            using (new Host("13.0"))
                Assert.Contains(Modal.Seen, s => s.Contains("does not support this version"));
        }

        [Fact]
        public void RibbonHasTheTabGroupAndLargeButtonWithTips()
        {
            using (var host = new Host())
            {
                // The ribbon XML for the workbook ribbon ID is parsed, and exactly one button
                // element must be in it. Single throws if there is none or more than one.
                XElement button = XDocument.Parse(((Office.IRibbonExtensibility)host.Window.AddIn).GetCustomUI("Microsoft.Excel.Workbook"))
                    .Descendants().Single(e => e.Name.LocalName == "button");
                // The button sits in a group labelled "Manage", and that group sits inside a tab
                // that takes its label from the localised caption.
                Assert.Equal("Manage", (string)button.Parent.Attribute("label"));
                Assert.Equal(Localization.ui.obdelixRibbonCaption, (string)button.Parent.Parent.Attribute("label"));
                Assert.Equal("large", (string)button.Attribute("size"));
                Assert.Equal(Localization.ui.obdelixRibbonButton1ScreenTip, (string)button.Attribute("screentip"));
                Assert.Equal(Localization.ui.obdelixRibbonButton1SuperTip, (string)button.Attribute("supertip"));
            }
        }

        [Fact]
        public void ExcelBelow12GetsTheCommandBarAndTheMenuPopup()
        {
            // Version 11.0 is below 12, the first ribbon version, so the add-in builds a menu
            // popup and a command bar instead.
            using (var host = new Host("11.0"))
            {
                Office.CommandBar menu = host.App.CommandBars["Worksheet Menu Bar"];
                var popup = menu.Controls.Cast<Office.CommandBarControl>().OfType<Office.CommandBarPopup>().Single();
                Assert.Equal(Localization.ui.cmdBarCommandBarNameSingle, popup.Caption);
                Assert.NotEmpty(popup.Controls.Cast<Office.CommandBarButton>());
                Office.CommandBar bar = host.App.CommandBars[Localization.ui.cmdBarCommandBarNameSingle];
                var button = bar.Controls.Cast<Office.CommandBarControl>().OfType<Office.CommandBarButton>().Single();
                // Executing the button runs the licence check, which shows the trial box. "Close"
                // is queued ahead so that box is dismissed.
                Modal.Answer("Close");
                button.Execute();
                Assert.Contains(Modal.Seen, s => s.Contains("trial version"));
            }
        }

        [Fact]
        public void ButtonClickMeetsEachLaunchConditionThenTheLicenceRefuses()
        {
            using (var host = new Host())
            {
                ToolStripItem button = host.RibbonItem(Localization.ui.obdelixRibbonButton1Caption);
                // With UserControl false, Excel looks started by automation. The first launch
                // condition then refuses before any other is checked.
                host.App.UserControl = false;
                Modal.Answer("OK");
                button.PerformClick();
                Assert.Contains(Modal.Seen, s => s.Contains("started by another program"));
                host.App.UserControl = true;
                // Closing the only workbook without saving makes the active-workbook condition
                // fail on the next click.
                host.App.Workbooks[1].Close(false);
                Modal.Answer("OK");
                button.PerformClick();
                Assert.Contains(Modal.Seen, s => s.Contains("open or create a workbook"));
                // With a new workbook every launch condition passes, so only the licence check is
                // left to refuse.
                host.App.Workbooks.Add();
                Modal.Answer("Close");
                button.PerformClick();
                Assert.Contains(Modal.Seen, s => s.Contains("The trial period has expired"));
                // A licence refusal must leave no manager pane behind.
                Assert.False(PaneOpen());
            }
        }

        [Fact]
        public void ProtectedViewDisablesTheButtonUntilItsWindowGoes()
        {
            using (var host = new Host())
            {
                string file = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "protected-view.xlsx");
                // The workbook is saved first so that there is a real file for the protected view
                // window to open.
                host.App.ActiveWorkbook.SaveAs(file);
                ToolStripItem button = host.RibbonItem(Localization.ui.obdelixRibbonButton1Caption);
                var window = host.App.ProtectedViewWindows.Open(file);
                // RefreshRibbon is called by hand after each change, because the button's Enabled
                // state is checked here only after a refresh.
                host.Window.RefreshRibbon(null, EventArgs.Empty);
                Assert.False(button.Enabled);
                window.Close();
                host.Window.RefreshRibbon(null, EventArgs.Empty);
                Assert.True(button.Enabled);
            }
        }

        [Fact]
        public void NetworkUpdateAnswersFromTheRegistryAndTheAssembly()
        {
            using (var host = new Host())
            {
                // The add-in object itself implements INetworkUpdate, so it is cast rather than
                // looked up.
                var update = (INetworkUpdate)host.Window.AddIn;
                // Setting the flag writes 0 under the options key. The test then reads it from
                // both the registry and the property.
                update.CheckForUpdatesAtStartup = false;
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(Consts.OptionsKey))
                    Assert.Equal(0, Convert.ToInt32(key.GetValue("CheckForUpdatesAtStartup")));
                Assert.False(update.CheckForUpdatesAtStartup);
                Assert.Equal(Localization.strings.ProductName, update.ProductName);
                Assert.Equal(typeof(AddinModule).Assembly.GetName().Version.ToString(), update.CurrentVersion);
                Assert.Equal("en-US", update.Culture.Name);
                // A null argument gives an empty string rather than null or an exception.
                Assert.Equal(string.Empty, update.CheckForMSIUpdates(null));
                Assert.StartsWith("https://", update.VersionInfoFilePath());
            }
        }
    }
}
