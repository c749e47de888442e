// The start: a stand-in for Excel's part in loading the add-in, on the Excel stand-in (stubs/Office).
// It creates the host application, creates the add-in module through its ProgId, connects it, shows
// the module's ribbon tab (or, below version 12, its command bars) and passes clicks on to it.
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Xml.Linq;
using Excel = Microsoft.Office.Interop.Excel;
using Office = Microsoft.Office.Core;
using Extensibility;

namespace ExampleHost
{
    /// <summary>
    /// The window owns the add-in for its whole lifetime. The add-in is connected at the end of the
    /// constructor and disconnected in OnFormClosed.
    /// </summary>
    public class HostWindow : Form
    {
        /// <summary>
        /// Must equal the ProgIdAttribute value of a type in the xlWorkbookManager assembly, or
        /// CreateObject throws InvalidOperationException.
        /// </summary>
        public const string ProgId = "xlWorkbookManager.AddinModule";
        public readonly Excel.ApplicationClass App;
        /// <summary>
        /// Held as object and cast to whichever add-in interface a step needs. Ribbon callbacks
        /// reach it through reflection.
        /// </summary>
        public readonly object AddIn;
        public readonly ToolStrip Ribbon = new ToolStrip { GripStyle = ToolStripGripStyle.Hidden };
        /// <summary>
        /// A single empty array passed by ref to every IDTExtensibility2 call.
        /// </summary>
        Array custom = new object[0];

        /// <summary>
        /// Carries only Id, which is how the add-in's callbacks tell buttons apart.
        /// </summary>
        class RibbonControl : Office.IRibbonControl
        {
            public string Id { get; set; }
        }

        public HostWindow(string version)
        {
            Text = "Microsoft Excel " + version;
            Width = 1000;
            Height = 700;
            App = new Excel.ApplicationClass(version);
            App.Workbooks.Add();
            // Reading Handle creates the window handle. The handle is stored before OnConnection,
            // so the add-in can already see the host window while it connects.
            App.Hwnd = Handle.ToInt32();
            Controls.Add(Ribbon);
            AddIn = CreateObject(ProgId);
            var addIn = (IDTExtensibility2)AddIn;
            addIn.OnConnection(App, ext_ConnectMode.ext_cm_Startup, null, ref custom);
            // Only the major version counts. For example, "16.0" gives 16, which is at least 12,
            // so the ribbon is shown; "11.0" falls back to command bars. A non-numeric major part
            // makes int.Parse throw FormatException.
            if (int.Parse(version.Split('.')[0]) >= 12)
                ShowRibbon(((Office.IRibbonExtensibility)AddIn).GetCustomUI("Microsoft.Excel.Workbook"));
            else
                ShowCommandBars();
            // Runs only after the ribbon or command bars exist, so the add-in sees its UI in
            // place.
            addIn.OnStartupComplete(ref custom);
            // Queries getEnabled again each time the message queue empties. OnFormClosed removes
            // the handler.
            System.Windows.Forms.Application.Idle += RefreshRibbon;
        }

        /// <summary>Creates the class whose ProgId fits, as COM would for a registered add-in.</summary>
        static object CreateObject(string progId)
        {
            // First throws when no type carries the ProgId. Assembly.Load takes a simple name, so
            // the assembly must be resolvable from the application's directory.
            Type type = Assembly.Load("xlWorkbookManager").GetTypes().First(t =>
                t.GetCustomAttributes(typeof(ProgIdAttribute), false).Cast<ProgIdAttribute>().Any(a => a.Value == progId));
            return Activator.CreateInstance(type);
        }

        object Callback(string name, Office.IRibbonControl control)
        {
            // Calls the add-in method whose name came from the XML, passing the control as its
            // only argument. No matching method raises MissingMethodException.
            return AddIn.GetType().InvokeMember(name, BindingFlags.InvokeMethod, null, AddIn, new object[] { control });
        }

        void ShowRibbon(string xml)
        {
            // Elements are matched by local name, so the XML namespace of the custom UI does not
            // matter.
            foreach (XElement tab in XDocument.Parse(xml).Descendants().Where(e => e.Name.LocalName == "tab"))
            {
                Ribbon.Items.Add(new ToolStripLabel((string)tab.Attribute("label")) { Font = new System.Drawing.Font(Font, System.Drawing.FontStyle.Bold) });
                foreach (XElement group in tab.Elements().Where(e => e.Name.LocalName == "group"))
                {
                    Ribbon.Items.Add(new ToolStripSeparator());
                    Ribbon.Items.Add(new ToolStripLabel((string)group.Attribute("label")));
                    foreach (XElement button in group.Elements().Where(e => e.Name.LocalName == "button"))
                    {
                        // Falls back to idQ when the button has no id attribute.
                        var control = new RibbonControl { Id = (string)button.Attribute("id") ?? (string)button.Attribute("idQ") };
                        // Name keeps the control id for RefreshRibbon, and Tag keeps the XML
                        // element so getEnabled can be found later. Missing screentip or supertip
                        // attributes concatenate as empty text.
                        var item = new ToolStripButton((string)button.Attribute("label"))
                        {
                            Name = control.Id,
                            Tag = button,
                            ToolTipText = (string)button.Attribute("screentip") + "\n" + (string)button.Attribute("supertip")
                        };
                        // onAction is read at click time, and the shared control is passed to it.
                        item.Click += delegate { Callback((string)button.Attribute("onAction"), control); };
                        Ribbon.Items.Add(item);
                    }
                }
            }
            // Sets the buttons' first states before the first idle event arrives.
            RefreshRibbon(null, EventArgs.Empty);
        }

        /// <summary>Asks the add-in again for each button's state, as Office does when it redraws.</summary>
        public void RefreshRibbon(object sender, EventArgs e)
        {
            foreach (ToolStripItem item in Ribbon.Items)
            {
                // Only ribbon buttons carry an XElement tag. Labels, separators and command-bar
                // items are skipped, so in command-bar mode this loop changes nothing.
                var button = item.Tag as XElement;
                string getEnabled = button == null ? null : (string)button.Attribute("getEnabled");
                if (getEnabled != null)
                    item.Enabled = (bool)Callback(getEnabled, new RibbonControl { Id = item.Name });
            }
        }

        void ShowCommandBars()
        {
            // Bars without controls add nothing.
            foreach (Office.CommandBar bar in App.CommandBars)
                if (bar.Controls.Count > 0)
                    AddControls(Ribbon.Items, bar.Controls);
        }

        static void AddControls(ToolStripItemCollection items, Office.CommandBarControls controls)
        {
            foreach (Office.CommandBarControl control in controls)
            {
                var popup = control as Office.CommandBarPopup;
                // A popup becomes a drop-down button filled by recursion through its own controls.
                // Any other control becomes a button that calls Execute when clicked.
                ToolStripItem item = popup != null ? new ToolStripDropDownButton(control.Caption) : (ToolStripItem)new ToolStripButton(control.Caption);
                item.Name = control.Tag;
                item.ToolTipText = control.TooltipText;
                item.Enabled = control.Enabled;
                if (popup != null)
                    AddControls(((ToolStripDropDownButton)item).DropDownItems, popup.Controls);
                else
                    item.Click += delegate { control.Execute(); };
                items.Add(item);
            }
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // The handler is detached first, so no getEnabled callback reaches the add-in during
            // or after disconnection.
            System.Windows.Forms.Application.Idle -= RefreshRibbon;
            var addIn = (IDTExtensibility2)AddIn;
            // OnBeginShutdown before OnDisconnection, with ext_dm_HostShutdown as the reason, is
            // the sequence a closing host reports.
            addIn.OnBeginShutdown(ref custom);
            addIn.OnDisconnection(ext_DisconnectMode.ext_dm_HostShutdown, ref custom);
            base.OnFormClosed(e);
        }

        /// <summary>
        /// WinForms and the COM interfaces need a single-threaded apartment on the UI thread.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            // The first argument is the host version, and it defaults to "16.0" when none is
            // given.
            System.Windows.Forms.Application.Run(new HostWindow(args.Length > 0 ? args[0] : "16.0"));
        }
    }
}
