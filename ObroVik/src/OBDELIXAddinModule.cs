/*
 * Connects an add-in to the Excel host and builds its interface from the components in its
 * container. OnConnection records the host object and its major version, connects every
 * OBDELIXExcelAppEvents component, raises AddinInitialize and, for hosts below version 12, creates
 * command bars from the OBDELIXCommandBar components. OnDisconnection raises AddinFinalize,
 * deletes those bars and controls and disconnects the events. The host asks GetCustomUI for ribbon
 * XML built from the OBDELIXRibbonTab components, then calls OnAction and GetEnabled by the names
 * written into that XML. Static methods write and delete the registry key that makes Excel load
 * the add-in, and protected methods find, download and start an MSI update package.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Xml.Linq;
using Extensibility;
using Microsoft.Office.Core;
using Microsoft.Win32;
using ObroVik.Extensions;
using Excel = Microsoft.Office.Interop.Excel;

namespace ObroVik.MSO {
	public enum OBDELIXStartMode { obdelixSmNormal, obdelixSmHelpAbout }

	public delegate void OBDELIXEvents_EventHandler(object sender, EventArgs e);
	public delegate void OBDELIXRibbonBeforeCreate_EventHandler(object sender, string ribbonId);

	/// <summary>
	/// The base of an add-in module: the host creates it and connects it (IDTExtensibility2), asks
	/// it for its ribbon (IRibbonExtensibility) and calls the ribbon callbacks named in that XML;
	/// hosts below version 12 get its command bars instead.
	/// </summary>
	public class OBDELIXAddinModule : Component, IDTExtensibility2, IRibbonExtensibility {
		/// <summary>
		/// Filled with the host name and the ProgId; "Excel" and "My.Addin" give
		/// Software\Microsoft\Office\Excel\Addins\My.Addin.
		/// </summary>
		public const string AddinsKeyFormat = @"Software\Microsoft\Office\{0}\Addins\{1}";
		/// <summary>
		/// Set by OnConnection and cleared by OnDisconnection only while it still points to this
		/// module, so the module connected last is the one kept.
		/// </summary>
		private static OBDELIXAddinModule currentInstance;
		private IContainer container;
		private object hostApplication;
		private string registryKey;
		/// <summary>
		/// Only the top-level controls this module created; children built inside popups are not
		/// listed here.
		/// </summary>
		private readonly List<CommandBarControl> hostControls = new List<CommandBarControl>();
		/// <summary>
		/// Only bars this module added; a bar that already existed is reused but never recorded, so
		/// UninstallControls never deletes it.
		/// </summary>
		private readonly List<CommandBar> hostBars = new List<CommandBar>();

		public event OBDELIXEvents_EventHandler AddinInitialize;
		public event OBDELIXEvents_EventHandler AddinStartupComplete;
		public event OBDELIXEvents_EventHandler AddinBeginShutdown;
		public event OBDELIXEvents_EventHandler AddinFinalize;
		public event OBDELIXRibbonBeforeCreate_EventHandler OnRibbonBeforeCreate;

		public OBDELIXAddinModule() {
			SupportedApps = OBDELIXOfficeHostApp.ohaExcel;
		}

		/// <summary>The module the host connected last.</summary>
		public static OBDELIXAddinModule CurrentInstance {
			get { return currentInstance; }
		}

		public object HostApplication {
			get { return hostApplication; }
		}

		/// <summary>The major version of the host ("16.0" gives 16); 0 before the host connects.</summary>
		public int HostMajorVersion { get; private set; }

		/// <summary>The host's main window.</summary>
		public IntPtr NativeWindowHandle {
			get {
				Excel._Application app = hostApplication as Excel._Application;
				// Hwnd is an int on the Excel interop; a host that isn't Excel, or one not yet
				// connected, gives IntPtr.Zero.
				return app == null ? IntPtr.Zero : new IntPtr(app.Hwnd);
			}
		}

		/// <summary>The add-in's own settings key under HKEY_CURRENT_USER.</summary>
		public string RegistryKey {
			// Without an explicit key the path comes from the ProgId attribute, or the full type
			// name when there is none; ProgId "My.Addin" gives Software\My.Addin.
			get { return registryKey ?? @"Software\" + GetProgId(GetType()); }
			set { registryKey = value; }
		}

		public string AddinName { get; set; }
		public OBDELIXOfficeHostApp SupportedApps { get; set; }
		public bool HandleShortcuts { get; set; }
		/// <summary>The XML namespace of the shared ribbon tabs and groups (their idQ).</summary>
		public string Namespace { get; set; }
		public bool RegisterForAllUsers { get; set; }
		public OBDELIXStartMode StartMode { get; set; }

		public virtual IContainer GetContainer() {
			// Created on first call; the module's Dispose disposes this container and with it
			// every component added to it.
			if (container == null)
				container = new Container();
			return container;
		}

		private IEnumerable<T> GetComponents<T>() {
			// Filters by runtime type, so subclasses come back under their base type too, in the
			// container's order.
			return GetContainer().Components.OfType<T>();
		}

		/// <summary>Raises the event to each handler in turn; a handler's exception is logged.</summary>
		private void Raise(Delegate handlers, params object[] args) {
			if (handlers == null)
				return;
			// Each handler runs on its own so one failing handler doesn't stop the rest;
			// DynamicInvoke wraps a handler's exception in a TargetInvocationException, and its
			// inner exception is logged. Other exceptions from DynamicInvoke, such as a parameter
			// mismatch, propagate.
			foreach (Delegate handler in handlers.GetInvocationList()) {
				try {
					handler.DynamicInvoke(args);
				}
				catch (TargetInvocationException err) {
					Exception inner = err.InnerException;
					Log.AddException(inner.Message, GetType().Name + ": " + handler.Method.Name + "\n" + inner.StackTrace);
				}
			}
		}

		#region IDTExtensibility2
		public void OnConnection(object Application, ext_ConnectMode ConnectMode, object AddInInst, ref Array custom) {
			// The host object and version are set before the events connect and AddinInitialize
			// runs, because handlers such as the task pane manager read HostMajorVersion and
			// NativeWindowHandle.
			hostApplication = Application;
			currentInstance = this;
			Excel._Application app = Application as Excel._Application;
			int version;
			// Takes the part before the first dot: "16.0" gives "16" and so 16; a missing version
			// or a non-Excel host gives "" and so 0.
			string major = app == null || app.Version == null ? "" : app.Version.Split('.')[0];
			HostMajorVersion = int.TryParse(major, NumberStyles.Integer, CultureInfo.InvariantCulture, out version) ? version : 0;
			foreach (OBDELIXExcelAppEvents events in GetComponents<OBDELIXExcelAppEvents>())
				events.ConnectTo(Application);
			Raise(AddinInitialize, this, EventArgs.Empty);
			// A version that didn't parse (0) also takes this path. A failure while building bars
			// is logged, so the connection itself still completes.
			if (app != null && HostMajorVersion < 12) {
				try {
					InstallControls(app.CommandBars);
				}
				catch (Exception err) {
					Log.AddException(err.Message, "OBDELIXAddinModule.InstallControls\n" + err.StackTrace);
				}
			}
		}

		public void OnDisconnection(ext_DisconnectMode RemoveMode, ref Array custom) {
			// AddinFinalize handlers run while the host object and the controls are still in
			// place; the controls go next and the events are unhooked last.
			Raise(AddinFinalize, this, EventArgs.Empty);
			UninstallControls();
			foreach (OBDELIXExcelAppEvents events in GetComponents<OBDELIXExcelAppEvents>())
				events.Disconnect();
			if (currentInstance == this)
				currentInstance = null;
		}

		public void OnStartupComplete(ref Array custom) {
			Raise(AddinStartupComplete, this, EventArgs.Empty);
		}

		public void OnBeginShutdown(ref Array custom) {
			Raise(AddinBeginShutdown, this, EventArgs.Empty);
		}
		#endregion

		#region Ribbon
		public string GetCustomUI(string RibbonID) {
			// Raised first so handlers can still change tabs, captions or Enabled before the XML
			// is built.
			Raise(OnRibbonBeforeCreate, this, RibbonID);
			XNamespace ns = "http://schemas.microsoft.com/office/2006/01/customui";
			XElement tabs = new XElement(ns + "tabs");
			foreach (OBDELIXRibbonTab tab in GetComponents<OBDELIXRibbonTab>())
				tabs.Add(RibbonElement(ns, tab));
			XElement customUI = new XElement(ns + "customUI", new XElement(ns + "ribbon", tabs));
			// The obx prefix is declared only when Namespace is set, which is also the only case
			// in which RibbonElement writes idQ values using it.
			if (!String.IsNullOrEmpty(Namespace))
				customUI.Add(new XAttribute(XNamespace.Xmlns + "obx", Namespace));
			return customUI.ToString();
		}

		private XElement RibbonElement(XNamespace ns, OBDELIXRibbonComponent control) {
			OBDELIXRibbonButton button = control as OBDELIXRibbonButton;
			// Recursive: the element name comes from the type (a tab, a button, anything else a
			// group), and children follow in Controls order.
			XElement element = new XElement(ns + (control is OBDELIXRibbonTab ? "tab" : button != null ? "button" : "group"));
			// Shared controls get idQ "obx:" + Id, so Id "Tools" gives obx:Tools; without a
			// Namespace the prefix would be undeclared, so they fall back to a plain id.
			if (control.Shared && !String.IsNullOrEmpty(Namespace))
				element.Add(new XAttribute("idQ", "obx:" + control.Id));
			else
				element.Add(new XAttribute("id", control.Id ?? ""));
			element.Add(new XAttribute("label", control.Caption ?? ""));
			if (button != null) {
				element.Add(new XAttribute("size", button.Size == OBDELIXRibbonXControlSize.Large ? "large" : "normal"));
				if (!String.IsNullOrEmpty(button.ScreenTip))
					element.Add(new XAttribute("screentip", button.ScreenTip));
				if (!String.IsNullOrEmpty(button.SuperTip))
					element.Add(new XAttribute("supertip", button.SuperTip));
				// These names must match the public OnAction and GetEnabled methods below, which
				// the host calls by name.
				element.Add(new XAttribute("getEnabled", "GetEnabled"), new XAttribute("onAction", "OnAction"));
			}
			foreach (OBDELIXRibbonComponent child in control.Controls)
				element.Add(RibbonElement(ns, child));
			return element;
		}

		private OBDELIXRibbonButton FindRibbonButton(string id) {
			// Searches the whole container, not the tab tree; with duplicate Ids the first one
			// added wins.
			return GetComponents<OBDELIXRibbonButton>().FirstOrDefault(b => b.Id == id);
		}

		/// <summary>The onAction callback of the ribbon buttons.</summary>
		public void OnAction(Microsoft.Office.Core.IRibbonControl control) {
			// Unknown ids are ignored. The button gets a new, empty OBDELIXRibbonControlInfo
			// rather than the host's control, and a handler's exception is logged instead of
			// reaching the host.
			OBDELIXRibbonButton button = FindRibbonButton(control.Id);
			if (button == null)
				return;
			try {
				button.DoClick(new OBDELIXRibbonControlInfo());
			}
			catch (Exception err) {
				Log.AddException(err.Message, "OBDELIXAddinModule.OnAction " + control.Id + "\n" + err.StackTrace);
			}
		}

		/// <summary>The getEnabled callback: the button's current Enabled.</summary>
		public bool GetEnabled(Microsoft.Office.Core.IRibbonControl control) {
			OBDELIXRibbonButton button = FindRibbonButton(control.Id);
			// An id with no matching button reports enabled.
			return button == null || button.Enabled;
		}
		#endregion

		#region Command bars
		private void InstallControls(CommandBars bars) {
			// An existing bar with the same name is reused (the last match if there are several);
			// new bars are added at the top as temporary, non-menu bars.
			foreach (OBDELIXCommandBar bar in GetComponents<OBDELIXCommandBar>()) {
				CommandBar hostBar = null;
				foreach (CommandBar existing in bars)
					if (existing.Name == bar.CommandBarName)
						hostBar = existing;
				if (hostBar == null) {
					hostBar = bars.Add(bar.CommandBarName, MsoBarPosition.msoBarTop, false, true);
					hostBar.Visible = true;
					hostBars.Add(hostBar);
				}
				foreach (OBDELIXCommandBarControl control in bar.Controls)
					hostControls.Add(InstallControl(hostBar.Controls, control));
			}
		}

		private CommandBarControl InstallControl(CommandBarControls hostControls, OBDELIXCommandBarControl control) {
			OBDELIXCommandBarPopup popup = control as OBDELIXCommandBarPopup;
			// The last argument makes the control temporary; Type.Missing leaves id, parameter and
			// position to the host, which appends the control.
			CommandBarControl hostControl = hostControls.Add(popup != null ? MsoControlType.msoControlPopup : MsoControlType.msoControlButton, Type.Missing, Type.Missing, Type.Missing, true);
			hostControl.Caption = control.Caption;
			hostControl.Tag = control.ControlTag;
			if (popup != null) {
				foreach (OBDELIXCommandBarControl child in popup.Controls)
					InstallControl(((CommandBarPopup)hostControl).Controls, child);
			}
			else {
				// Anything that isn't a popup is cast to OBDELIXCommandBarButton; another subclass
				// would throw InvalidCastException, which OnConnection catches and logs.
				OBDELIXCommandBarButton button = (OBDELIXCommandBarButton)control;
				hostControl.TooltipText = button.TooltipText;
				button.Attach((CommandBarButton)hostControl);
			}
			return hostControl;
		}

		/// <summary>Removes the controls and bars the module created on the host.</summary>
		public virtual void UninstallControls() {
			// Controls are deleted before bars; both lists are cleared afterwards, so a second
			// call does nothing.
			foreach (CommandBarControl control in hostControls)
				control.Delete(true);
			foreach (CommandBar bar in hostBars)
				bar.Delete();
			hostControls.Clear();
			hostBars.Clear();
		}
		#endregion

		#region Registration
		private static string GetProgId(Type t) {
			ProgIdAttribute progId = (ProgIdAttribute)Attribute.GetCustomAttribute(t, typeof(ProgIdAttribute));
			// [ProgId("My.Addin")] gives My.Addin; without the attribute the type's full name is
			// used.
			return progId == null ? t.FullName : progId.Value;
		}

		/// <summary>
		/// Writes the key by which Excel finds the add-in and loads it at start
		/// (HKCU, or HKLM when RegisterForAllUsers).
		/// </summary>
		public static void OBDELIXRegister(Type t) {
			// A temporary instance is made only to read RegisterForAllUsers and AddinName, so the
			// type needs a public parameterless constructor; it is disposed right after.
			using (OBDELIXAddinModule module = (OBDELIXAddinModule)Activator.CreateInstance(t)) {
				RegistryKey root = module.RegisterForAllUsers ? Registry.LocalMachine : Registry.CurrentUser;
				// CreateSubKey opens the key if it exists, so registering again overwrites the
				// values.
				using (RegistryKey key = root.CreateSubKey(String.Format(AddinsKeyFormat, "Excel", GetProgId(t)))) {
					key.SetValue("FriendlyName", module.AddinName ?? t.Name);
					key.SetValue("Description", module.AddinName ?? t.Name);
					key.SetValue("LoadBehavior", 3, RegistryValueKind.DWord);
				}
			}
		}

		public static void OBDELIXUnregister(Type t) {
			using (OBDELIXAddinModule module = (OBDELIXAddinModule)Activator.CreateInstance(t)) {
				RegistryKey root = module.RegisterForAllUsers ? Registry.LocalMachine : Registry.CurrentUser;
				// Passing false means a key that is already gone raises no error.
				root.DeleteSubKeyTree(String.Format(AddinsKeyFormat, "Excel", GetProgId(t)), false);
			}
		}
		#endregion

		#region MSI updates
		/// <summary>
		/// The address of the add-in's update package, taken from the UpdateUrl value of its
		/// settings key when that address answers; empty when there is none.
		/// </summary>
		protected string CheckForMSIUpdates(IWebProxy proxy) {
			string url;
			// A missing key or a non-string UpdateUrl value counts as none.
			using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RegistryKey))
				url = key == null ? null : key.GetValue("UpdateUrl") as string;
			if (String.IsNullOrEmpty(url))
				return String.Empty;
			try {
				WebRequest request = WebRequest.Create(url);
				if (proxy != null)
					request.Proxy = proxy;
				// Only reachability is tested: the response is closed at once and its content
				// ignored. A WebException (no connection or an error status) is logged and gives
				// empty; other exceptions, such as a malformed URL rejected by WebRequest.Create,
				// propagate.
				request.GetResponse().Close();
				return url;
			}
			catch (WebException err) {
				Log.AddException(err.Message, "OBDELIXAddinModule.CheckForMSIUpdates " + url);
				return String.Empty;
			}
		}

		/// <summary>Downloads the update package and starts its installation.</summary>
		protected void LaunchMSIUpdates(string url, IWebProxy proxy) {
			try {
				// The file keeps the last segment of the URL's path in the temp folder, so
				// .../pkg/Setup.msi becomes Setup.msi there, replacing any file of that name.
				string file = Path.Combine(Path.GetTempPath(), Path.GetFileName(new Uri(url).LocalPath));
				using (WebClient client = new WebClient()) {
					if (proxy != null)
						client.Proxy = proxy;
					client.DownloadFile(url, file);
				}
				// msiexec /i installs the downloaded package; the method returns without waiting.
				// Any failure in parsing, downloading or starting is logged, not thrown.
				Process.Start("msiexec", "/i \"" + file + "\"");
			}
			catch (Exception err) {
				Log.AddException(err.Message, "OBDELIXAddinModule.LaunchMSIUpdates " + url + "\n" + err.StackTrace);
			}
		}
		#endregion

		protected override void Dispose(bool disposing) {
			// Disposing the container disposes each component in it; app event components
			// disconnect from the host in their own Dispose.
			if (disposing)
				GetContainer().Dispose();
			base.Dispose(disposing);
		}
	}
}
