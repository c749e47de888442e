/*
 * Passes events of the Excel application object on to handlers of this component. ConnectTo
 * subscribes to seven host events through the interop's AppEvents_Event interface and keeps the
 * object, so that Disconnect can remove exactly those handlers. Disconnect also runs from Dispose
 * and at the start of each ConnectTo. Each host callback is passed on with this component as
 * sender and the host object (workbook, sheet or protected view window) typed as object.
 */
using System;
using System.ComponentModel;
using Microsoft.Office.Interop.Excel;

namespace ObroVik.MSO {
	public class OBDELIXExcelProtectedViewWindowBeforeCloseEventArgs : EventArgs {
		/// <summary>Set to keep the window open.</summary>
		public bool Cancel { get; set; }
	}

	public delegate void OBDELIXHostActiveObject_EventHandler(object sender, object hostObj);
	public delegate void OBDELIXExcelWorkbookAfterSave_EventHandler(object sender, object workbook, bool success);
	public delegate void OBDELIXExcelProtectedViewWindowBeforeClose_EventHandler(object sender, OBDELIXExcelProtectedViewWindowBeforeCloseEventArgs e);

	/// <summary>
	/// The host application's events, raised again with this component as the sender; the module
	/// connects it to the host when the host connects.
	/// </summary>
	public class OBDELIXExcelAppEvents : Component {
		private AppEvents_Event app;

		public OBDELIXExcelAppEvents(IContainer container) {
			if (container != null)
				container.Add(this);
		}

		public event OBDELIXHostActiveObject_EventHandler NewWorkbook;
		public event OBDELIXHostActiveObject_EventHandler SheetActivate;
		public event OBDELIXHostActiveObject_EventHandler WorkbookActivate;
		public event OBDELIXExcelWorkbookAfterSave_EventHandler WorkbookAfterSave;
		public event OBDELIXHostActiveObject_EventHandler ProtectedViewWindowActivate;
		public event OBDELIXHostActiveObject_EventHandler ProtectedViewWindowDeactivate;
		public event OBDELIXExcelProtectedViewWindowBeforeClose_EventHandler ProtectedViewWindowBeforeClose;

		internal void ConnectTo(object hostApplication) {
			// Unhooks any previous host first, so connecting twice doesn't double the events.
			Disconnect();
			app = hostApplication as AppEvents_Event;
			// A host without AppEvents_Event leaves the component unconnected, with no error.
			if (app == null)
				return;
			app.NewWorkbook += OnNewWorkbook;
			app.SheetActivate += OnSheetActivate;
			app.WorkbookActivate += OnWorkbookActivate;
			app.WorkbookAfterSave += OnWorkbookAfterSave;
			app.ProtectedViewWindowActivate += OnProtectedViewWindowActivate;
			app.ProtectedViewWindowDeactivate += OnProtectedViewWindowDeactivate;
			app.ProtectedViewWindowBeforeClose += OnProtectedViewWindowBeforeClose;
		}

		internal void Disconnect() {
			if (app == null)
				return;
			app.NewWorkbook -= OnNewWorkbook;
			app.SheetActivate -= OnSheetActivate;
			app.WorkbookActivate -= OnWorkbookActivate;
			app.WorkbookAfterSave -= OnWorkbookAfterSave;
			app.ProtectedViewWindowActivate -= OnProtectedViewWindowActivate;
			app.ProtectedViewWindowDeactivate -= OnProtectedViewWindowDeactivate;
			app.ProtectedViewWindowBeforeClose -= OnProtectedViewWindowBeforeClose;
			// Cleared so that a second Disconnect returns early.
			app = null;
		}

		protected override void Dispose(bool disposing) {
			if (disposing)
				Disconnect();
			base.Dispose(disposing);
		}

		private void Raise(OBDELIXHostActiveObject_EventHandler handler, object hostObj) {
			// Exceptions from handlers are not caught here.
			if (handler != null)
				handler(this, hostObj);
		}

		private void OnNewWorkbook(Workbook Wb) { Raise(NewWorkbook, Wb); }
		private void OnSheetActivate(object Sh) { Raise(SheetActivate, Sh); }
		private void OnWorkbookActivate(Workbook Wb) { Raise(WorkbookActivate, Wb); }
		private void OnProtectedViewWindowActivate(ProtectedViewWindow Pvw) { Raise(ProtectedViewWindowActivate, Pvw); }
		private void OnProtectedViewWindowDeactivate(ProtectedViewWindow Pvw) { Raise(ProtectedViewWindowDeactivate, Pvw); }

		private void OnWorkbookAfterSave(Workbook Wb, bool Success) {
			if (WorkbookAfterSave != null)
				WorkbookAfterSave(this, Wb, Success);
		}

		private void OnProtectedViewWindowBeforeClose(ProtectedViewWindow Pvw, XlProtectedViewCloseReason Reason, ref bool Cancel) {
			// With no handlers the host's Cancel stays as it was. Otherwise Cancel is copied in,
			// handlers may change it, and the result goes back to the host by ref; the close
			// reason is not passed on.
			if (ProtectedViewWindowBeforeClose == null)
				return;
			OBDELIXExcelProtectedViewWindowBeforeCloseEventArgs e = new OBDELIXExcelProtectedViewWindowBeforeCloseEventArgs();
			e.Cancel = Cancel;
			ProtectedViewWindowBeforeClose(this, e);
			Cancel = e.Cancel;
		}
	}
}
