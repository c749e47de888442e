// The framework's own rules: the module's lifecycle, the task pane
// items and the hooks that can't be made here.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Extensibility;
using ObroVik.AddIns.Common;
using ObroVik.AddIns.xlWorkbookManager;
using ObroVik.Extensions;
using ObroVik.XL;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;

namespace WorkbookManager.Tests
{
    public class FrameworkTests
    {
        /// <summary>
        /// Returns the whole log, or an empty string before the log file exists; tests take its
        /// length before acting and search only the text after that offset, so entries from earlier
        /// tests can't satisfy a check.
        /// </summary>
        static string ReadLog()
        {
            return File.Exists(Log.FileName) ? File.ReadAllText(Log.FileName) : "";
        }

        [Fact]
        public void LifecycleEventsReachHandlersInOrderAndAFailingHandlerIsOnlyLogged()
        {
            // Connected as the example host connects it, with handlers added before the host does.
            var seen = new List<string>();
            // The version string given here is what the module reports later: "16.0" is asserted
            // below as HostMajorVersion 16.
            var app = new Excel.ApplicationClass("16.0");
            app.Workbooks.Add();
            int logStart = ReadLog().Length;
            using (var module = new AddinModule())
            {
                // The throwing handler is added first, so "AddinInitialize" still showing up in
                // seen proves that one failing handler does not stop the handlers after it; its
                // exception is only looked for in the log once the module is disposed.
                module.AddinInitialize += delegate { throw new InvalidOperationException("handler fails on purpose"); };
                module.AddinInitialize += delegate { seen.Add("AddinInitialize"); };
                module.OnRibbonBeforeCreate += delegate { seen.Add("OnRibbonBeforeCreate"); };
                module.AddinStartupComplete += delegate { seen.Add("AddinStartupComplete"); };
                module.AddinBeginShutdown += delegate { seen.Add("AddinBeginShutdown"); };
                module.AddinFinalize += delegate { seen.Add("AddinFinalize"); };
                // The calls below go through IDTExtensibility2 in the order a host makes them:
                // connect, ribbon request, startup complete, begin shutdown, disconnect.
                var addIn = (IDTExtensibility2)module;
                // An empty array stands for the custom arguments, which every interface method
                // takes by ref.
                Array custom = new object[0];
                addIn.OnConnection(app, ext_ConnectMode.ext_cm_Startup, null, ref custom);
                Assert.Same(module, AddinModule.CurrentInstance);
                Assert.Equal(16, module.HostMajorVersion);
                // The ribbon is asked for between OnConnection and OnStartupComplete, which is why
                // OnRibbonBeforeCreate sits second in the expected order.
                string ribbon = module.GetCustomUI("Microsoft.Excel.Workbook");
                addIn.OnStartupComplete(ref custom);
                addIn.OnBeginShutdown(ref custom);
                addIn.OnDisconnection(ext_DisconnectMode.ext_dm_HostShutdown, ref custom);
                Assert.Equal(new[] { "AddinInitialize", "OnRibbonBeforeCreate", "AddinStartupComplete", "AddinBeginShutdown", "AddinFinalize" }, seen);
                Assert.Contains("ButtonWorkbookManager", ribbon);
                // OnDisconnection clears CurrentInstance, which OnConnection set to this module.
                Assert.Null(AddinModule.CurrentInstance);
            }
            Assert.Contains("handler fails on purpose", ReadLog().Substring(logStart));
        }

        [Fact]
        public void PaneItemCreatesItsPaneByClassNameAndBeforeShowMayKeepItHidden()
        {
            int logStart = ReadLog().Length;
            using (var host = new Host("14.0"))
            {
                AddinManager manager = AddinManager.Getinstance();
                // TaskPaneItem is non-public, so it is read by reflection; its class name is what
                // the pane is created from.
                var item = (OBDELIXExcelTaskPanesCollectionItem)typeof(AddinManager)
                    .GetProperty("TaskPaneItem", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(manager, null);
                Assert.Equal(typeof(WBManagerTaskPane).FullName, item.TaskPaneClassName);

                // With enableTaskPane off, showing still creates the pane instance, but it stays
                // hidden and WBManagerPanel is never built.
                manager.enableTaskPane = false;
                XlTaskPanesManager.ShowTaskPane(item, true);
                var pane = Assert.IsType<WBManagerTaskPane>(item.TaskPaneInstance);
                // Pending UI work is run before visibility is checked.
                Modal.Pump();
                Assert.False(pane.Visible);
                Assert.Null(pane.WBManagerPanel);

                manager.enableTaskPane = true;
                // The second show reuses the instance made by the first call, since the same pane
                // variable becomes visible.
                XlTaskPanesManager.ShowTaskPane(item, true);
                Modal.Pump();
                Assert.True(pane.Visible);
                Assert.Same(host.Window, pane.TopLevelControl);
                Assert.Same(host.App, pane.ExcelAppObj);
                Assert.NotNull(pane.WBManagerPanel);
            }
            // Under this host the hooks can't be made, and that is only logged, not thrown.
            Assert.Contains("the Excel hooks were not created", ReadLog().Substring(logStart));
        }
    }
}
