/*
 * Shows add-in task panes in the Excel main window. The manager joins its module through SetOwner:
 * on AddinInitialize it creates the cell-edit hook and passes its events to every shown pane, and
 * on AddinFinalize it deletes all pane forms. Each collection item names a task pane class,
 * creates it by reflection on its first ShowTaskPane and wraps it in a region. The region is a
 * docked panel with caption, close button and splitter when the host's main window is a WinForms
 * form in this process, or else a separate tool window. The item tracks whether it is shown; its
 * pane, region and splitter are disposed together.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using ObroVik.Extensions;
using ObroVik.MSO;

namespace ObroVik.XL {
	public enum OBDELIXExcelVisualStyle { Office2003 }
	public enum OBDELIXRegionBorderStyle { None }
	public enum OBDELIXExcelAllowedDropPositions { }
	/// <summary>Where the pane's region docks (numbered like the arrows of a numeric keypad).</summary>
	public enum OBDELIXExcelTaskPanePosition { Bottom = 2, Left = 4, Right = 6, Top = 8 }

	/// <summary>
	/// Keeps the task pane items of an add-in module, and passes the host's cell-edit hooks on
	/// to the panes shown.
	/// </summary>
	public class OBDELIXExcelTaskPanesManager : Component {
		private readonly OBDELIXExcelTaskPanesCollection items;
		private OBDELIXAddinModule owner;
		private ADXXLHook excelHook;

		public OBDELIXExcelTaskPanesManager() {
			items = new OBDELIXExcelTaskPanesCollection(this);
		}

		public OBDELIXExcelTaskPanesManager(IContainer container) : this() {
			// Unlike the other components, a null container throws here.
			container.Add(this);
		}

		public OBDELIXExcelTaskPanesCollection Items {
			get { return items; }
		}

		public OBDELIXExcelVisualStyle VisualStyle { get; set; }

		public object HostApplication {
			get { return owner == null ? null : owner.HostApplication; }
		}

		public void SetOwner(OBDELIXAddinModule module) {
			// Handlers move from the old owner to the new one, so calling again never subscribes
			// twice, and null only detaches. It must be called before the host connects, or
			// AddinInitialize has already fired and no hook is made.
			if (owner != null) {
				owner.AddinInitialize -= DoAddinInitialize;
				owner.AddinFinalize -= DoAddinFinalize;
			}
			owner = module;
			if (owner != null) {
				owner.AddinInitialize += DoAddinInitialize;
				owner.AddinFinalize += DoAddinFinalize;
			}
		}

		private ADXXLHook ExcelHook {
			get { return excelHook; }
		}

		/// <summary>Creates the Excel hooks; where they can't be made (no user32) the panes go on without them.</summary>
		private void DoAddinInitialize(object sender, EventArgs e) {
			// One hook per manager; without an owner there is no version or window to give it.
			if (excelHook != null || owner == null)
				return;
			try {
				// Reads HostMajorVersion and NativeWindowHandle, which OnConnection sets before
				// raising AddinInitialize.
				excelHook = new ADXXLHook(owner.HostMajorVersion, owner.NativeWindowHandle);
				// Cell edits reach only panes whose item is shown at that moment.
				excelHook.BeforeCellEdit += delegate { ForEachShownPane(p => p.DoBeforeCellEdit()); };
				excelHook.AfterCellEdit += delegate { ForEachShownPane(p => p.DoAfterCellEdit()); };
			}
			catch (Exception err) {
				Log.AddException(err.Message, "OBDELIXExcelTaskPanesManager.DoAddinInitialize: the Excel hooks were not created\n" + err.StackTrace);
			}
		}

		private void DoAddinFinalize(object sender, EventArgs e) {
			DeleteAllForms();
		}

		private void ForEachShownPane(Action<OBDELIXExcelTaskPane> action) {
			// A shown item always has a pane, since ShowTaskPane sets shown only after creating it
			// and DeleteTaskPane clears both.
			foreach (OBDELIXExcelTaskPanesCollectionItem item in items)
				if (item.Shown)
					action(item.TaskPaneInstance);
		}

		private void DeleteAllForms() {
			// Forms go but items stay; a later ShowTaskPane creates a new pane and region.
			foreach (OBDELIXExcelTaskPanesCollectionItem item in items)
				item.DeleteTaskPane();
		}

		protected override void Dispose(bool disposing) {
			if (disposing) {
				// Panes go first; the owner's events are detached next, so AddinFinalize no longer
				// reaches this manager, and the hook goes last.
				DeleteAllForms();
				SetOwner(null);
				if (excelHook != null) {
					excelHook.Dispose();
					excelHook = null;
				}
			}
			base.Dispose(disposing);
		}
	}

	public class OBDELIXExcelTaskPanesCollection : IEnumerable<OBDELIXExcelTaskPanesCollectionItem> {
		private readonly List<OBDELIXExcelTaskPanesCollectionItem> list = new List<OBDELIXExcelTaskPanesCollectionItem>();
		private readonly OBDELIXExcelTaskPanesManager manager;

		internal OBDELIXExcelTaskPanesCollection(OBDELIXExcelTaskPanesManager manager) {
			this.manager = manager;
		}

		public OBDELIXExcelTaskPanesCollectionItem Add(OBDELIXExcelTaskPanesCollectionItem item) {
			// Binds the item to this manager, which supplies the host object to the panes it
			// creates; adding the same item twice lists it twice.
			item.Manager = manager;
			list.Add(item);
			return item;
		}

		public IEnumerator<OBDELIXExcelTaskPanesCollectionItem> GetEnumerator() {
			return list.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator() {
			return list.GetEnumerator();
		}
	}

	/// <summary>
	/// One task pane class: ShowTaskPane creates the pane from TaskPaneClassName and shows it in a
	/// region docked in the host's main form (with a caption, close button and splitter), or in a
	/// window of its own when the host has no form here.
	/// </summary>
	public class OBDELIXExcelTaskPanesCollectionItem : Component {
		private string taskPaneClassName;
		private OBDELIXExcelTaskPane taskPane;
		private Control region;
		private Control splitter;
		private bool shown;

		public OBDELIXExcelTaskPanesCollectionItem() {
			Position = OBDELIXExcelTaskPanePosition.Right;
			// The default splitter thickness, in pixels, for docked regions.
			SplitterSize = 4;
		}

		public OBDELIXExcelTaskPanesCollectionItem(IContainer container) : this() {
			container.Add(this);
		}

		internal OBDELIXExcelTaskPanesManager Manager { get; set; }

		public string TaskPaneClassName {
			get { return taskPaneClassName; }
		}

		public OBDELIXExcelTaskPane TaskPaneInstance {
			get { return taskPane; }
		}

		public OBDELIXExcelAllowedDropPositions AllowedDropPositions { get; set; }
		public bool IsDragDropAllowed { get; set; }
		public bool IsHiddenStateAllowed { get; set; }
		public bool RestoreFromMinimizedState { get; set; }
		public OBDELIXExcelTaskPanePosition Position { get; set; }
		public OBDELIXRegionBorderStyle RegionBorder { get; set; }
		public bool CloseButton { get; set; }
		public int SplitterSize { get; set; }

		internal bool Shown {
			get { return shown; }
		}

		/// <summary>
		/// Creates the pane if needed, raises OBDELIXBeforeTaskPaneShow (a handler that hides the
		/// pane keeps it hidden), shows it and raises OBDELIXAfterTaskPaneShow.
		/// </summary>
		public void ShowTaskPane() {
			// A shown item does nothing. A pane, once created, is reused with its region, so
			// CreateRegion runs only on the first show or after DeleteTaskPane; if the class isn't
			// found, nothing is created.
			if (shown)
				return;
			if (taskPane == null) {
				taskPane = CreateTaskPane();
				if (taskPane == null)
					return;
				CreateRegion();
			}
			// Made visible before OBDELIXBeforeTaskPaneShow, so handlers see the pane visible and
			// can stop the show by hiding it; VisibleState then tells whether they did.
			taskPane.Visible = true;
			taskPane.DoBeforeTaskPaneShow();
			if (!taskPane.VisibleState)
				return;
			shown = true;
			// The separate window has no splitter. Showing the region (panel or window) comes
			// last, just before the after-show event.
			if (splitter != null)
				splitter.Visible = true;
			region.Visible = true;
			taskPane.DoAfterTaskPaneShow();
		}

		/// <summary>Hides the pane's region and raises OBDELIXAfterTaskPaneHide.</summary>
		public void HideTaskPane() {
			if (!shown)
				return;
			shown = false;
			// Only hides: a separate window is not closed, so the pane is kept for the next show.
			region.Visible = false;
			if (splitter != null)
				splitter.Visible = false;
			taskPane.DoAfterTaskPaneHide();
		}

		internal void DeleteTaskPane() {
			shown = false;
			// The splitter and region are disposed before the pane; the fields are cleared so the
			// next ShowTaskPane starts afresh.
			if (splitter != null)
				splitter.Dispose();
			if (region != null)
				region.Dispose();
			if (taskPane != null)
				taskPane.Dispose();
			splitter = region = taskPane = null;
		}

		protected override void Dispose(bool disposing) {
			if (disposing)
				DeleteTaskPane();
			base.Dispose(disposing);
		}

		private OBDELIXExcelTaskPane CreateTaskPane() {
			Type type = null;
			// Takes the first loaded assembly that defines the full type name; a name no assembly
			// defines, or a class that isn't an OBDELIXExcelTaskPane, is logged and gives null.
			// The class needs a public parameterless constructor.
			foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies()) {
				type = assembly.GetType(taskPaneClassName ?? "", false);
				if (type != null)
					break;
			}
			if (type == null || !typeof(OBDELIXExcelTaskPane).IsAssignableFrom(type)) {
				Log.AddMessage("OBDELIXExcelTaskPanesCollectionItem: no task pane class " + taskPaneClassName);
				return null;
			}
			OBDELIXExcelTaskPane pane = (OBDELIXExcelTaskPane)Activator.CreateInstance(type);
			pane.Item = this;
			pane.ExcelAppObj = Manager == null ? null : Manager.HostApplication;
			return pane;
		}

		private Form HostForm() {
			Microsoft.Office.Interop.Excel._Application app = taskPane.ExcelAppObj as Microsoft.Office.Interop.Excel._Application;
			if (app == null || app.Hwnd == 0)
				return null;
			// Control.FromHandle finds a control only when the window belongs to a WinForms
			// control in this process; otherwise the pane gets a window of its own.
			return Control.FromHandle(new IntPtr(app.Hwnd)) as Form;
		}

		private void CreateRegion() {
			Form host = HostForm();
			if (host == null) {
				Form window = new Form();
				window.Text = taskPane.Text;
				window.ShowInTaskbar = false;
				window.FormBorderStyle = FormBorderStyle.SizableToolWindow;
				// Without CloseButton the window shows no close box.
				window.ControlBox = CloseButton;
				window.StartPosition = FormStartPosition.Manual;
				Rectangle area = Screen.PrimaryScreen.WorkingArea;
				// At the right edge of the primary screen's working area, as wide as the pane and
				// as tall as the area; a 300-wide pane on a 1920 by 1040 area at top 0 gets bounds
				// (1620, 0, 300, 1040).
				window.Bounds = new Rectangle(area.Right - taskPane.Width, area.Top, taskPane.Width, area.Height);
				window.Controls.Add(taskPane);
				window.FormClosing += delegate(object sender, FormClosingEventArgs e) {
					// A user close becomes a hide through CloseButtonClick, so the window and pane
					// survive; other close reasons close the window.
					if (e.CloseReason == CloseReason.UserClosing) {
						e.Cancel = true;
						CloseButtonClick();
					}
				};
				region = window;
				return;
			}
			// Any position other than Left, Top or Bottom docks right.
			DockStyle dock = Position == OBDELIXExcelTaskPanePosition.Left ? DockStyle.Left :
				Position == OBDELIXExcelTaskPanePosition.Top ? DockStyle.Top :
				Position == OBDELIXExcelTaskPanePosition.Bottom ? DockStyle.Bottom : DockStyle.Right;
			Panel panel = new Panel();
			panel.Visible = false;
			panel.Dock = dock;
			// The panel starts at the pane's design size. The caption is added after the pane so
			// it docks first, at the top, and the Fill pane takes what is left.
			panel.Size = taskPane.Size;
			panel.Controls.Add(taskPane);
			panel.Controls.Add(CreateCaption());
			// The splitter docks on the same side as the region, and it is kept hidden until the
			// item is shown.
			splitter = new RegionSplitter(this, dock);
			splitter.Visible = false;
			// Docking goes from the last control added to the first: the region first, at the edge.
			host.Controls.Add(splitter);
			host.Controls.Add(panel);
			region = panel;
		}

		private Control CreateCaption() {
			// A 22-pixel strip with the pane's Text as its title. The close button, added last,
			// docks right first and the label fills the rest.
			Panel caption = new Panel();
			caption.Dock = DockStyle.Top;
			caption.Height = 22;
			Label title = new Label();
			title.Text = taskPane.Text;
			title.Dock = DockStyle.Fill;
			title.TextAlign = ContentAlignment.MiddleLeft;
			caption.Controls.Add(title);
			if (CloseButton) {
				Button close = new Button();
				close.Text = "\u00D7";
				close.FlatStyle = FlatStyle.Flat;
				close.FlatAppearance.BorderSize = 0;
				close.Dock = DockStyle.Right;
				close.Width = 22;
				close.Click += delegate { CloseButtonClick(); };
				caption.Controls.Add(close);
			}
			return caption;
		}

		private void CloseButtonClick() {
			// The pane's handlers run first, while it is still shown; the region is hidden after
			// them.
			taskPane.DoCloseButtonClick();
			HideTaskPane();
		}

		/// <summary>Resizes the region by the splitter's move unless a handler cancels it.</summary>
		internal void MoveSplitter(int delta) {
			// delta is the mouse move along the splitter's axis; a region docked right or bottom
			// grows as the splitter moves left or up, so a 300-wide right region with delta -50
			// becomes 350.
			Size size = region.Size;
			switch (region.Dock) {
				case DockStyle.Left: size.Width += delta; break;
				case DockStyle.Right: size.Width -= delta; break;
				case DockStyle.Top: size.Height += delta; break;
				default: size.Height -= delta; break;
			}
			// A zero move raises no event; no minimum or maximum size is applied here.
			if (delta != 0 && taskPane.DoSplitterMove(size))
				region.Size = size;
		}

		/// <summary>
		/// Measures a drag from mouse-down to mouse-up in its own coordinates and applies it once
		/// on release; the region doesn't follow during the drag.
		/// </summary>
		private class RegionSplitter : Control {
			private readonly OBDELIXExcelTaskPanesCollectionItem item;
			private readonly bool vertical;
			private int start;

			public RegionSplitter(OBDELIXExcelTaskPanesCollectionItem item, DockStyle dock) {
				this.item = item;
				vertical = dock == DockStyle.Left || dock == DockStyle.Right;
				Dock = dock;
				// Both sides get SplitterSize; docking stretches the other one.
				Width = Height = item.SplitterSize;
				Cursor = vertical ? Cursors.VSplit : Cursors.HSplit;
			}

			protected override void OnMouseDown(MouseEventArgs e) {
				base.OnMouseDown(e);
				// The start is recorded for any button, but only a left-button release moves the
				// region.
				start = vertical ? e.X : e.Y;
			}

			protected override void OnMouseUp(MouseEventArgs e) {
				base.OnMouseUp(e);
				if (e.Button == MouseButtons.Left)
					item.MoveSplitter((vertical ? e.X : e.Y) - start);
			}
		}
	}
}
