/*
 * Defines the form base class for task panes and the event arguments it raises. A pane is a
 * borderless form that is not top-level and fills whatever region holds it. Its
 * OBDELIXExcelTaskPanesCollectionItem creates and places it, then calls the internal Do methods to
 * raise its show, hide, close, cell-edit and splitter events. Show goes through the item so the
 * show events fire, and hiding the pane through Visible hides its whole region in turn. Key
 * filtering maps this namespace's OBDELIXKeyFilterAction onto the one in ObroVik.Extensions.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using ObroVik.Extensions;

namespace ObroVik.XL {
	/// <summary>
	/// DoKeyFilter maps RedirectToHost to SendToHostApplication and SendToTaskPane to
	/// SendToObdelixForm.
	/// </summary>
	public enum OBDELIXKeyFilterAction { SendToTaskPane, RedirectToHost }

	public class OBDELIXBeforeTaskPaneShowEventArgs : EventArgs { }
	public class OBDELIXAfterTaskPaneShowEventArgs : EventArgs { }
	public class OBDELIXAfterTaskPaneHideEventArgs : EventArgs { }
	public class OBDELIXCloseButtonClickEventArgs : EventArgs { }
	public class OBDELIXBeforeCellEditEventArgs : EventArgs { }
	public class OBDELIXAfterCellEditEventArgs : EventArgs { }

	public class OBDELIXKeyFilterEventArgs : EventArgs {
		public OBDELIXKeyFilterEventArgs(Keys keyCode, bool alt, bool control, bool shift) {
			KeyCode = keyCode;
			Alt = alt;
			Control = control;
			Shift = shift;
		}
		public Keys KeyCode { get; private set; }
		public bool Alt { get; private set; }
		public bool Control { get; private set; }
		public bool Shift { get; private set; }
		/// <summary>
		/// Stays SendToTaskPane, the first value, when no handler sets it.
		/// </summary>
		public OBDELIXKeyFilterAction Action { get; set; }
	}

	public class OBDELIXPostMessageReceivedEventArgs : EventArgs {
		public OBDELIXPostMessageReceivedEventArgs(IntPtr wParam) {
			WParam = wParam;
		}
		public IntPtr WParam { get; private set; }
	}

	public delegate void OBDELIXBeforeTaskPaneShowEventHandler(object sender, OBDELIXBeforeTaskPaneShowEventArgs e);
	public delegate void OBDELIXAfterTaskPaneShowEventHandler(object sender, OBDELIXAfterTaskPaneShowEventArgs e);
	public delegate void OBDELIXAfterTaskPaneHideEventHandler(object sender, OBDELIXAfterTaskPaneHideEventArgs e);
	public delegate void OBDELIXCloseButtonClickEventHandler(object sender, OBDELIXCloseButtonClickEventArgs e);
	public delegate void OBDELIXBeforeCellEditEventHandler(object sender, OBDELIXBeforeCellEditEventArgs e);
	public delegate void OBDELIXAfterCellEditEventHandler(object sender, OBDELIXAfterCellEditEventArgs e);
	public delegate void OBDELIXKeyFilterEventHandler(object sender, OBDELIXKeyFilterEventArgs e);
	public delegate void OBDELIXPostMessageReceivedEventHandler(object sender, OBDELIXPostMessageReceivedEventArgs e);

	/// <summary>
	/// A task pane: a form shown inside a region of the host's main window (or a window of its
	/// own) by its OBDELIXExcelTaskPanesCollectionItem, which raises the pane's events.
	/// </summary>
	public class OBDELIXExcelTaskPane : Form {
		public class OBDELIXSplitterMoveEventArgs : EventArgs {
			public OBDELIXSplitterMoveEventArgs(Size newRegionSize) {
				NewRegionSize = newRegionSize;
			}
			public Size NewRegionSize { get; private set; }
			/// <summary>
			/// Set by a handler to keep the region at its old size.
			/// </summary>
			public bool Cancel { get; set; }
		}
		public delegate void OBDELIXSplitterMoveEventHandler(object sender, OBDELIXSplitterMoveEventArgs e);

		/// <summary>The item that created and shows the pane.</summary>
		public OBDELIXExcelTaskPanesCollectionItem Item { get; internal set; }
		// The pane's own visibility, which Visible hides while the region around it is hidden.
		internal bool VisibleState;

		public event OBDELIXBeforeTaskPaneShowEventHandler OBDELIXBeforeTaskPaneShow;
		public event OBDELIXAfterTaskPaneShowEventHandler OBDELIXAfterTaskPaneShow;
		public event OBDELIXAfterTaskPaneHideEventHandler OBDELIXAfterTaskPaneHide;
		public event OBDELIXCloseButtonClickEventHandler OBDELIXCloseButtonClick;
		public event OBDELIXBeforeCellEditEventHandler OBDELIXBeforeCellEdit;
		public event OBDELIXAfterCellEditEventHandler OBDELIXAfterCellEdit;
		public event OBDELIXKeyFilterEventHandler OBDELIXKeyFilter;
		public event OBDELIXSplitterMoveEventHandler OBDELIXSplitterMove;
		public event OBDELIXPostMessageReceivedEventHandler OBDELIXPostMessageReceived;

		public OBDELIXExcelTaskPane() {
			// A form must not be top-level to be added as a child control of a panel or window;
			// Dock Fill makes it take the region's whole client area.
			TopLevel = false;
			FormBorderStyle = FormBorderStyle.None;
			Dock = DockStyle.Fill;
		}

		/// <summary>The host application object.</summary>
		public object ExcelAppObj { get; internal set; }

		/// <summary>True while the pane is shown and holds the focus.</summary>
		public bool Active {
			get { return Visible && ContainsFocus; }
		}

		/// <summary>Shows the pane through its item (raising the show events).</summary>
		public new void Show() {
			if (Item != null)
				Item.ShowTaskPane();
			else
				base.Show();
		}

		/// <summary>Brings the window holding the pane forward, focuses the pane and raises Activated.</summary>
		public new void Activate() {
			// A hidden pane is left alone; the window holding the pane is activated only when it
			// lacks the focus, then the pane is focused, and OnActivated is raised directly
			// whether or not the focus moved.
			if (!Visible)
				return;
			Form top = TopLevelControl as Form;
			if (top != null && top != this && !top.ContainsFocus)
				top.Activate();
			if (!ContainsFocus)
				Focus();
			OnActivated(EventArgs.Empty);
		}

		/// <summary>Raises OBDELIXPostMessageReceived once the messages queued before it are handled.</summary>
		public void OBDELIXPostMessage(IntPtr wParam, IntPtr lParam) {
			// BeginInvoke posts the call to the pane's UI thread and returns at once; it needs the
			// window handle to exist. lParam is not passed on.
			BeginInvoke(new MethodInvoker(delegate {
				if (OBDELIXPostMessageReceived != null)
					OBDELIXPostMessageReceived(this, new OBDELIXPostMessageReceivedEventArgs(wParam));
			}));
		}

		protected override void SetVisibleCore(bool value) {
			// Recorded before the base call, so ShowTaskPane can tell whether an
			// OBDELIXBeforeTaskPaneShow handler hid the pane.
			VisibleState = value;
			base.SetVisibleCore(value);
			// A shown pane that hides itself goes with its region, raising OBDELIXAfterTaskPaneHide.
			if (!value && Item != null)
				Item.HideTaskPane();
		}

		internal void DoBeforeTaskPaneShow() {
			if (OBDELIXBeforeTaskPaneShow != null)
				OBDELIXBeforeTaskPaneShow(this, new OBDELIXBeforeTaskPaneShowEventArgs());
		}

		internal void DoAfterTaskPaneShow() {
			if (OBDELIXAfterTaskPaneShow != null)
				OBDELIXAfterTaskPaneShow(this, new OBDELIXAfterTaskPaneShowEventArgs());
		}

		internal void DoAfterTaskPaneHide() {
			if (OBDELIXAfterTaskPaneHide != null)
				OBDELIXAfterTaskPaneHide(this, new OBDELIXAfterTaskPaneHideEventArgs());
		}

		internal void DoCloseButtonClick() {
			if (OBDELIXCloseButtonClick != null)
				OBDELIXCloseButtonClick(this, new OBDELIXCloseButtonClickEventArgs());
		}

		internal void DoBeforeCellEdit() {
			if (OBDELIXBeforeCellEdit != null)
				OBDELIXBeforeCellEdit(this, new OBDELIXBeforeCellEditEventArgs());
		}

		internal void DoAfterCellEdit() {
			if (OBDELIXAfterCellEdit != null)
				OBDELIXAfterCellEdit(this, new OBDELIXAfterCellEditEventArgs());
		}

		/// <returns>False when a handler cancelled the move.</returns>
		internal bool DoSplitterMove(Size newRegionSize) {
			// With no handler the move goes ahead.
			OBDELIXSplitterMoveEventArgs e = new OBDELIXSplitterMoveEventArgs(newRegionSize);
			if (OBDELIXSplitterMove != null)
				OBDELIXSplitterMove(this, e);
			return !e.Cancel;
		}

		internal Extensions.OBDELIXKeyFilterAction DoKeyFilter(OBDELIXKeyEvent key) {
			// Modifier state is copied from the key event; the last handler to set Action decides.
			OBDELIXKeyFilterEventArgs e = new OBDELIXKeyFilterEventArgs(key.KeyCode, key.Alt, key.Control, key.Shift);
			if (OBDELIXKeyFilter != null)
				OBDELIXKeyFilter(this, e);
			return e.Action == OBDELIXKeyFilterAction.RedirectToHost ? Extensions.OBDELIXKeyFilterAction.SendToHostApplication : Extensions.OBDELIXKeyFilterAction.SendToObdelixForm;
		}
	}
}
