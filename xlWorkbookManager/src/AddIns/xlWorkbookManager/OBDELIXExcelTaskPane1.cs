using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Nodes;
using DevExpress.XtraBars;
using System.Runtime.InteropServices;
using System.IO;
using System.Diagnostics;
using System.Reflection;
using DevExpress.XtraTreeList.Nodes.Operations;
using ObroVik.XL;
using ObroVik.MSO;
using ObroVik.AddIns.Templates;
using ObroVik.AddIns.xlWorkbookManager;
using ObroVik.AddIns.Common.XL;
using ObroVik.AddIns.Common;
using Excel = Microsoft.Office.Interop.Excel;
using Office = Microsoft.Office.Core;
using DevExpress.Utils;

namespace ObroVik.AddIns.xlWorkbookManager
{

	public partial class OBDELIXExcelTaskPane1 : ObroVik.XL.OBDELIXExcelTaskPane
	{
#region SampleControls

		private AddinModule FAddin;
		private DevExpress.XtraEditors.PanelControl Header;
		private DevExpress.XtraEditors.PanelControl Panel;
		private ObroVik.AddIns.Templates.TaskPaneTemplate taskPaneTemplate1;
		/// <summary>
		/// The workbook and sheet tree. Column 0 holds the caption, which is the workbook name or
		/// the sheet name plus any hidden suffix. Sort_Click briefly adds a third column at index 2
		/// to hold sort keys.
		/// </summary>
		public DevExpress.XtraTreeList.TreeList trLeft;
		private DevExpress.XtraTreeList.Columns.TreeListColumn treeListColumn1;
		private System.Windows.Forms.ImageList imageList1;
		private DevExpress.XtraTreeList.Columns.TreeListColumn treeListColumn2;
		private System.Windows.Forms.ImageList imageList2;
		private DevExpress.XtraBars.StandaloneBarDockControl headerBarDockControl;
		private DevExpress.XtraBars.BarDockControl barDockControlTop;
		private DevExpress.XtraBars.BarDockControl barDockControlBottom;
		private DevExpress.XtraBars.BarDockControl barDockControlLeft;
		private DevExpress.XtraBars.BarDockControl barDockControlRight;
		private DevExpress.XtraEditors.Repository.RepositoryItemTextEdit repositoryItemTextEdit1;
		private System.Windows.Forms.ImageList imgListDis;
		private System.ComponentModel.IContainer components;
		/// <summary>
		/// Registry wrapper built from the add-in's RegistryKey. The close-button handler creates a
		/// fresh one before writing ItemVisible.
		/// </summary>
		private obdelixRegistry Reg;
		private DevExpress.XtraBars.BarButtonItem miNewWBook;
		private DevExpress.XtraBars.BarButtonItem miWSheet;
		private DevExpress.XtraBars.BarButtonItem miChart;
		private DevExpress.XtraBars.BarButtonItem miMacros;
		private DevExpress.XtraBars.BarButtonItem miMacrosInt;
		private DevExpress.XtraBars.BarButtonItem miDialog;
		private DevExpress.XtraBars.BarButtonItem barBtn1;
		private DevExpress.XtraBars.BarButtonItem saveAsExecute;
		public DevExpress.XtraBars.BarButtonItem barBtSortAZ;
		public DevExpress.XtraBars.BarButtonItem barBtSortZA;
		private DevExpress.XtraBars.BarButtonItem barBtnPageSetup;
		private DevExpress.XtraBars.BarButtonItem barBtnPrint;
		public DevExpress.XtraBars.BarButtonItem barBtRename;
		public DevExpress.XtraBars.BarButtonItem barBtDelete;
		public DevExpress.XtraBars.BarButtonItem barBtDeleteClose;
		public DevExpress.XtraBars.BarButtonItem barBtCollapse;
		public DevExpress.XtraBars.BarButtonItem barBtExpand;
		public DevExpress.XtraBars.BarButtonItem barBtExportResult;
		private DevExpress.XtraBars.BarButtonItem barButtonItem7;
		private DevExpress.XtraBars.BarButtonItem barButtonItem8;
		private DevExpress.XtraBars.BarButtonItem barBtVeryHidden;
		private DevExpress.XtraBars.BarButtonItem barBtnCloseWbook;
		public DevExpress.XtraBars.BarButtonItem barBtOpen;
		public DevExpress.XtraBars.BarButtonItem barBtNew;
		public DevExpress.XtraBars.BarButtonItem barBtSave;
		private DevExpress.XtraBars.BarButtonItem barBtRefresh;
		private DevExpress.XtraBars.BarSubItem barSubItem1;
		private DevExpress.XtraBars.BarButtonItem barBtnCopySheet;
		private DevExpress.XtraBars.PopupMenu mnuPopup;
		private DevExpress.XtraBars.PopupMenu mnuOpen;
		private DevExpress.XtraBars.PopupMenu mnuSave;
		private DevExpress.XtraBars.PopupMenu mnuNew;
		/// <summary>
		/// Resource manager that ControlsBarMenu uses to load the normal and disabled glyphs for
		/// the bar items by resource name.
		/// </summary>
		private System.ComponentModel.ComponentResourceManager resourcesBar;
		/// <summary>
		/// Filled anew on each export from the tree captions and tags, then written row by row into
		/// the result sheet.
		/// </summary>
		private ExportResults exportResults;
		/// <summary>
		/// Focused node saved when the context menu opens; mnuPopup_CloseUp puts it back only while
		/// NeedRestoreFocused is true.
		/// </summary>
		private TreeListNode SavedFocused;
		private bool NeedRestoreFocused;
		/// <summary>
		/// Set to true by a single click and to false by a double click or the Rename command.
		/// trLeft_ShowingEditor cancels the editor while it is true and then clears it, so only a
		/// double click or Rename opens the editor.
		/// </summary>
		private bool mouseNotDoubleClick;
		private bool mouseLeftClick;
		/// <summary>
		/// Selected state of the node under the pointer at a Ctrl+left MouseDown; trLeft_MouseUp
		/// uses it to toggle that node.
		/// </summary>
		private bool NodeSelection;
		/// <summary>
		/// True while the pane itself is changing Excel (delete, hide, drag-and-drop, activating
		/// the focused node), so other handlers can tell those changes from ones the user makes in
		/// Excel.
		/// </summary>
		public bool dosort;
		/// <summary>
		/// True only while Sort_Click runs; its finally block resets it.
		/// </summary>
		public bool sorting;
		/// <summary>
		/// Marker objects for node Tag. Tests use == on object, which compares references, so a
		/// node counts as hidden only when its Tag was set from these fields.
		/// </summary>
		private object Hidden = "Hidden";
		private object HiddenVery = "VHidden";
		private const string MessageBoxCaption = "Workbook Manager for Microsoft Excel";
		/// <summary>
		/// Windows message code for the mouse wheel, handled in WndProc.
		/// </summary>
		private const int WM_MOUSEWHEEL = 0x020A;
		/// <summary>
		/// One exported row: the workbook caption, the bare sheet name and the text "Hidden", "Very
		/// Hidden" or an empty string.
		/// </summary>
		public struct ExportResult
		{
			public string WorkbookName;
			public string SheetName;
			public string Description;
			public ExportResult(string WorkbookName, string SheetName, string Description)
			{
				this.WorkbookName = WorkbookName;
				this.SheetName = SheetName;
				this.Description = Description;
			}
		}

		/// <summary>
		/// ArrayList with a typed indexer. The getter casts back to ExportResult, so an item of
		/// another type added through the base Add would throw InvalidCastException when read.
		/// </summary>
		public class ExportResults : System.Collections.ArrayList
		{
			public new ExportResult this[int index]
			{
				get
				{
					return (ExportResult)base[index];
				}
				set
				{
					base[index] = value;
				}
			}

			public void AddResult(ExportResult value)
			{
				base.Add(value);
			}
		}
#endregion
		#region Common Controls
		public AddinModule AddIn
		{
			get { return AddinModule.CurrentInstance; }
			set { this.FAddin = value; }
		}

		/// <summary>
		/// Registers the skin assembly before InitializeComponent so the skin is available when the
		/// designer controls are built, and runs InitControls after it because the popup menus are
		/// created with the designer's components container. The bar manager is then activated
		/// through a non-public Activate method found by reflection.
		/// </summary>
		public OBDELIXExcelTaskPane1()
		{
			DevExpress.Skins.SkinManager.Default.RegisterAssembly(typeof(DevExpress.UserSkins.ABSkin2015).Assembly);
			InitializeComponent();
			this.InitControls();
			this.taskPaneTemplate1.AddinBarManager.GetType().InvokeMember("Activate",
			   BindingFlags.NonPublic | BindingFlags.InvokeMethod | BindingFlags.Static | BindingFlags.Instance,
			   null, this.taskPaneTemplate1.AddinBarManager, null);
			// Reads the registry key from AddinModule.CurrentInstance through the AddIn property.
			Reg = new obdelixRegistry(this.AddIn.RegistryKey);
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(OBDELIXExcelTaskPane1));
			// After Clear the drop arrow is the only drag image, at index 0, which is the index
			// trLeft_CalcNodeDragImageIndex assigns for every allowed drop.
			trLeft.Painter.NodeDragImages.Images.Clear();
			Image dragImage = (Image)resources.GetObject("arrow_for_drop");
			trLeft.Painter.NodeDragImages.Images.Add(dragImage);
		}

		/// <summary>
		/// Disposes the designer container, which also owns the popup menus created in
		/// ControlsBarMenu.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Creates every bar item and popup menu and wires each click handler. The Tag values pick
		/// the branch in shared handlers: 200 to 204 in miSheet_ItemClick, "400" and "410" in
		/// Sort_Click, "500" to "530" in barBtCommonMnu_ItemClick. Some tags are boxed ints and
		/// some strings; the handlers call ToString, so both compare as text. Must run before
		/// InitControls links these items into bars and menus.
		/// </summary>
		internal void ControlsBarMenu()
		{
			this.resourcesBar = new System.ComponentModel.ComponentResourceManager(typeof(OBDELIXExcelTaskPane1));
			this.miNewWBook = new DevExpress.XtraBars.BarButtonItem();
			this.miWSheet = new DevExpress.XtraBars.BarButtonItem();
			this.miChart = new DevExpress.XtraBars.BarButtonItem();
			this.miMacros = new DevExpress.XtraBars.BarButtonItem();
			this.miMacrosInt = new DevExpress.XtraBars.BarButtonItem();
			this.miDialog = new DevExpress.XtraBars.BarButtonItem();
			this.barBtn1 = new DevExpress.XtraBars.BarButtonItem();
			this.saveAsExecute = new DevExpress.XtraBars.BarButtonItem();
			this.barBtSortAZ = new DevExpress.XtraBars.BarButtonItem();
			this.barBtSortZA = new DevExpress.XtraBars.BarButtonItem();
			this.barBtnPageSetup = new DevExpress.XtraBars.BarButtonItem();
			this.barBtnPrint = new DevExpress.XtraBars.BarButtonItem();
			this.barBtRename = new DevExpress.XtraBars.BarButtonItem();
			this.barBtDelete = new DevExpress.XtraBars.BarButtonItem();
			this.barBtDeleteClose = new DevExpress.XtraBars.BarButtonItem();
			this.barBtCollapse = new DevExpress.XtraBars.BarButtonItem();
			this.barBtExpand = new DevExpress.XtraBars.BarButtonItem();
			this.barBtExportResult = new DevExpress.XtraBars.BarButtonItem();
			this.barButtonItem7 = new DevExpress.XtraBars.BarButtonItem();
			this.barButtonItem8 = new DevExpress.XtraBars.BarButtonItem();
			this.barBtVeryHidden = new DevExpress.XtraBars.BarButtonItem();
			this.barBtnCloseWbook = new DevExpress.XtraBars.BarButtonItem();
			this.barBtOpen = new DevExpress.XtraBars.BarButtonItem();
			this.barBtNew = new DevExpress.XtraBars.BarButtonItem();
			this.barBtSave = new DevExpress.XtraBars.BarButtonItem();
			this.barBtRefresh = new DevExpress.XtraBars.BarButtonItem();
			this.barSubItem1 = new DevExpress.XtraBars.BarSubItem();
			this.barBtnCopySheet = new DevExpress.XtraBars.BarButtonItem();
			// Menus are added to this.components, so the designer container must already exist and
			// disposes them along with itself.
			this.mnuPopup = new DevExpress.XtraBars.PopupMenu(this.components);
			this.mnuOpen = new DevExpress.XtraBars.PopupMenu(this.components);
			this.mnuSave = new DevExpress.XtraBars.PopupMenu(this.components);
			this.mnuNew = new DevExpress.XtraBars.PopupMenu(this.components);
			// 
			// miNewWBook
			// 
			this.miNewWBook.Caption = "New Workbook";
			this.miNewWBook.Id = 21;
			this.miNewWBook.ImageIndex = 9;
			// Ctrl+N. trLeft_KeyDown compares pressed keys with this shortcut and calls
			// miNewWBook_ItemClick directly.
			this.miNewWBook.ItemShortcut = new DevExpress.XtraBars.BarShortcut(((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.N | System.Windows.Forms.Keys.Control))));
			this.miNewWBook.Name = "miNewWBook";
			this.miNewWBook.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.miNewWBook_ItemClick);
			// 
			// miWSheet
			// 
			this.miWSheet.Caption = "Worksheet";
			this.miWSheet.Id = 23;
			this.miWSheet.ImageIndex = 10;
			// Ctrl+Alt+W, matched in trLeft_KeyDown and passed through by the key filter.
			this.miWSheet.ItemShortcut = new DevExpress.XtraBars.BarShortcut(((System.Windows.Forms.Keys)(((System.Windows.Forms.Keys.W | System.Windows.Forms.Keys.Control) 
            | System.Windows.Forms.Keys.Alt))));
			this.miWSheet.Name = "miWSheet";
			// Boxed int; miSheet_ItemClick compares Tag.ToString() with "200" to add a worksheet.
			this.miWSheet.Tag = 200;
			this.miWSheet.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.miSheet_ItemClick);
			// 
			// miChart
			// 
			this.miChart.Caption = "Chart";
			this.miChart.Id = 24;
			this.miChart.ImageIndex = 11;
			this.miChart.Name = "miChart";
			this.miChart.Tag = 201;
			this.miChart.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.miSheet_ItemClick);
			// 
			// miMacros
			// 
			this.miMacros.Caption = "Macros MS Excel 4.0";
			this.miMacros.Id = 25;
			this.miMacros.ImageIndex = 12;
			this.miMacros.Name = "miMacros";
			this.miMacros.Tag = 202;
			this.miMacros.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.miSheet_ItemClick);
			// 
			// miMacrosInt
			// 
			this.miMacrosInt.Caption = "Int. Macros Sheet";
			this.miMacrosInt.Id = 26;
			this.miMacrosInt.ImageIndex = 12;
			this.miMacrosInt.Name = "miMacrosInt";
			this.miMacrosInt.Tag = 203;
			this.miMacrosInt.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.miSheet_ItemClick);
			// 
			// miDialog
			// 
			this.miDialog.Caption = "Dialog Box";
			this.miDialog.Id = 33;
			this.miDialog.ImageIndex = 13;
			this.miDialog.Name = "miDialog";
			this.miDialog.Tag = 204;
			this.miDialog.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.miSheet_ItemClick);
			// 
			// barBtn1
			// 
			this.barBtn1.Caption = "#";
			this.barBtn1.Id = 53;
			this.barBtn1.Name = "barBtn1";
			// 
			// saveAsExecute
			// 
			this.saveAsExecute.Caption = "Save as...";
			this.saveAsExecute.Id = 35;
			this.saveAsExecute.Glyph = ((System.Drawing.Image)(resourcesBar.GetObject("ico_save_as")));
			this.saveAsExecute.GlyphDisabled = ((System.Drawing.Image)(resourcesBar.GetObject("ico_save_as_d")));
			this.saveAsExecute.Name = "saveAsExecute";
			this.saveAsExecute.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.saveAsExecute_ItemClick);
			// 
			// barBtSortAZ
			// 
			this.barBtSortAZ.Caption = "Sort A to Z ";
			this.barBtSortAZ.Hint = "Sort sheets in the selected workbook(s) ascending";
			this.barBtSortAZ.Id = 6;
			this.barBtSortAZ.Glyph = ((System.Drawing.Image)(resourcesBar.GetObject("ico_sort2")));
			this.barBtSortAZ.GlyphDisabled = ((System.Drawing.Image)(resourcesBar.GetObject("ico_sort2_d")));
			this.barBtSortAZ.Name = "barBtSortAZ";
			// Tag "400" selects ascending order in Sort_Click; barBtSortZA's "410" selects
			// descending.
			this.barBtSortAZ.Tag = "400";
			this.barBtSortAZ.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.Sort_Click);
			// 
			// barBtSortZA
			// 
			this.barBtSortZA.Caption = "Sort Z to A";
			this.barBtSortZA.Hint = "Sort sheets in the selected workbook(s) descending";
			this.barBtSortZA.Id = 7;
			this.barBtSortZA.Glyph = ((System.Drawing.Image)(resourcesBar.GetObject("ico_sort1")));
			this.barBtSortZA.GlyphDisabled = ((System.Drawing.Image)(resourcesBar.GetObject("ico_sort1_d")));
			this.barBtSortZA.Name = "barBtSortZA";
			this.barBtSortZA.Tag = "410";
			this.barBtSortZA.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.Sort_Click);
			// 
			// barBtnPageSetup
			// 
			this.barBtnPageSetup.Caption = "Page setup";
			this.barBtnPageSetup.Id = 38;
			this.barBtnPageSetup.ImageIndex = 17;
			this.barBtnPageSetup.Name = "barBtnPageSetup";
			this.barBtnPageSetup.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.barBtnPageSetup_ItemClick);
			// 
			// barBtnPrint
			// 
			this.barBtnPrint.Caption = "Print...";
			this.barBtnPrint.Id = 39;
			this.barBtnPrint.ImageIndex = 16;
			// Ctrl+P, also matched by hand in trLeft_KeyDown and kept from Excel by the key
			// filter.
			this.barBtnPrint.ItemShortcut = new DevExpress.XtraBars.BarShortcut(((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.P | System.Windows.Forms.Keys.Control))));
			this.barBtnPrint.Name = "barBtnPrint";
			this.barBtnPrint.ShortcutKeyDisplayString = "Ctrl+P";
			this.barBtnPrint.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.barBtnPrint_ItemClick);
			// 
			// barBtRename
			// 
			this.barBtRename.Caption = "Rename";
			this.barBtRename.Hint = "Rename sheet or Save workbook under a new name";
			this.barBtRename.Id = 4;
			this.barBtRename.Glyph = ((System.Drawing.Image)(resourcesBar.GetObject("ico_edit")));
			this.barBtRename.GlyphDisabled = ((System.Drawing.Image)(resourcesBar.GetObject("ico_edit_d")));
			this.barBtRename.Name = "barBtRename";
			// F2 is one of the six shortcuts the key filter keeps in the pane instead of
			// redirecting to Excel.
			this.barBtRename.ItemShortcut = new DevExpress.XtraBars.BarShortcut(((System.Windows.Forms.Keys)(System.Windows.Forms.Keys.F2)));
			this.barBtRename.ShortcutKeyDisplayString = "F2";
			this.barBtRename.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.barBtRename_ItemClick);
			// 
			// barBtDelete
			// 
			this.barBtDelete.Caption = "Delete";
			this.barBtDelete.Hint = "Close workbook(s) or Delete sheet(s)";
			this.barBtDelete.Id = 5;
			this.barBtDelete.Glyph = ((System.Drawing.Image)(resourcesBar.GetObject("ico_delete")));
			this.barBtDelete.GlyphDisabled = ((System.Drawing.Image)(resourcesBar.GetObject("ico_delete_d")));
			// barBtDelete on the toolbar and barBtDeleteClose in the context menu share the Delete
			// key and Tag "500", so both run the delete-or-close branch of
			// barBtCommonMnu_ItemClick.
			this.barBtDelete.ItemShortcut = new DevExpress.XtraBars.BarShortcut(((System.Windows.Forms.Keys)(System.Windows.Forms.Keys.Delete)));
			this.barBtDelete.Name = "barBtDelete";
			this.barBtDelete.ShortcutKeyDisplayString = "Del";
			this.barBtDelete.Tag = "500";
			this.barBtDelete.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.barBtCommonMnu_ItemClick);
			// 
			// barBtDeleteClose
			// 
			this.barBtDeleteClose.Caption = "Close workbook(s) or Delete sheet(s)";
			this.barBtDeleteClose.Hint = "Close workbook(s) or Delete sheet(s)";
			this.barBtDeleteClose.Id = 56;
			this.barBtDeleteClose.Glyph = ((System.Drawing.Image)(resourcesBar.GetObject("ico_delete")));
			this.barBtDeleteClose.GlyphDisabled = ((System.Drawing.Image)(resourcesBar.GetObject("ico_delete_d")));
			this.barBtDeleteClose.ItemShortcut = new DevExpress.XtraBars.BarShortcut(((System.Windows.Forms.Keys)(System.Windows.Forms.Keys.Delete)));
			this.barBtDeleteClose.Name = "barBtDeleteClose";
			this.barBtDeleteClose.ShortcutKeyDisplayString = "Del";
			this.barBtDeleteClose.Tag = "500";
			this.barBtDeleteClose.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.barBtCommonMnu_ItemClick);
			// 
			// barBtCollapse
			// 
			this.barBtCollapse.Caption = "Collapse all workbooks";
			this.barBtCollapse.Hint = "Collapse all workbooks";
			this.barBtCollapse.Id = 58;
			this.barBtCollapse.Name = "barBtCollapse";
			this.barBtCollapse.Tag = "595";
			this.barBtCollapse.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.ClickCollapse);
			// 
			// barBtExpand
			// 
			this.barBtExpand.Caption = "Expand all workbooks";
			this.barBtExpand.Hint = "Expand all workbooks";
			this.barBtExpand.Id = 59;
			this.barBtExpand.Name = "barBtExpand";
			this.barBtExpand.Tag = "596";
			this.barBtExpand.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.ClickExpand);
			// 
			// barBtExportResult
			// 
			this.barBtExportResult.Caption = "Export workbook and sheet list";
			this.barBtExportResult.Hint = "Export workbook and sheet list";
			this.barBtExportResult.Id = 60;
			this.barBtExportResult.Name = "barBtExportResult";
			this.barBtExportResult.Tag = "595";
			this.barBtExportResult.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.ExportWorkbookStructure);
			// 
			// barButtonItem7
			// 
			this.barButtonItem7.Caption = "Unhide sheet(s)";
			this.barButtonItem7.Id = 42;
			this.barButtonItem7.Name = "barButtonItem7";
			// Tags "510", "520" and "530" pick the unhide, hide and very hidden branches of
			// barBtCommonMnu_ItemClick.
			this.barButtonItem7.Tag = "510";
			this.barButtonItem7.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.barBtCommonMnu_ItemClick);
			// 
			// barButtonItem8
			// 
			this.barButtonItem8.Caption = "Hide sheet(s)";
			this.barButtonItem8.Id = 43;
			this.barButtonItem8.Name = "barButtonItem8";
			this.barButtonItem8.Tag = "520";
			this.barButtonItem8.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.barBtCommonMnu_ItemClick);
			// 
			// barBtVeryHidden
			// 
			this.barBtVeryHidden.Caption = "Make sheet(s) \"very hidden\"";
			this.barBtVeryHidden.Id = 55;
			this.barBtVeryHidden.Name = "barBtVeryHidden";
			this.barBtVeryHidden.Tag = "530";
			this.barBtVeryHidden.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.barBtCommonMnu_ItemClick);
			// 
			// barBtnCloseWbook
			// 
			this.barBtnCloseWbook.Caption = "Close workbook(s)";
			this.barBtnCloseWbook.Id = 44;
			this.barBtnCloseWbook.Name = "barBtnCloseWbook";
			this.barBtnCloseWbook.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.barBtnCloseWbook_ItemClick);
			// 
			// barBtOpen
			// 
			this.barBtOpen.ButtonStyle = DevExpress.XtraBars.BarButtonStyle.DropDown;
			this.barBtOpen.Caption = "Open";
			this.barBtOpen.DropDownControl = this.mnuOpen;
			this.barBtOpen.Hint = "Open workbook (select from the Recent Documents)";
			this.barBtOpen.Id = 1;
			this.barBtOpen.Glyph = ((System.Drawing.Image)(resourcesBar.GetObject("ico_open")));
			this.barBtOpen.GlyphDisabled = ((System.Drawing.Image)(resourcesBar.GetObject("ico_open_d")));
			this.barBtOpen.ItemShortcut = new DevExpress.XtraBars.BarShortcut(((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.O | System.Windows.Forms.Keys.Control))));
			this.barBtOpen.Name = "barBtOpen";
			this.barBtOpen.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.barBtOpen_ItemClick);
			// 
			// barSubItem1
			// 
			this.barSubItem1.Caption = "New...";
			this.barSubItem1.Id = 46;
			// Same entries as mnuNew without the template items; this submenu appears in the
			// context menu.
			this.barSubItem1.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
            new DevExpress.XtraBars.LinkPersistInfo(this.miNewWBook),
            new DevExpress.XtraBars.LinkPersistInfo(this.miWSheet, true),
            new DevExpress.XtraBars.LinkPersistInfo(this.miChart),
            new DevExpress.XtraBars.LinkPersistInfo(this.miMacros),
            new DevExpress.XtraBars.LinkPersistInfo(this.miMacrosInt),
            new DevExpress.XtraBars.LinkPersistInfo(this.miDialog)});
			this.barSubItem1.Name = "barSubItem1";
			// 
			// barBtNew
			// 
			this.barBtNew.ButtonStyle = DevExpress.XtraBars.BarButtonStyle.DropDown;
			this.barBtNew.Caption = "New";
			this.barBtNew.DropDownControl = this.mnuNew;
			this.barBtNew.Hint = "New workbook (worksheet, chart...)";
			this.barBtNew.Id = 0;
			this.barBtNew.Glyph = ((System.Drawing.Image)(resourcesBar.GetObject("ico_new")));
			this.barBtNew.GlyphDisabled = ((System.Drawing.Image)(resourcesBar.GetObject("ico_new_d")));
			this.barBtNew.Name = "barBtNew";
			this.barBtNew.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.miNewWBook_ItemClick);
			// 
			// barBtSave
			// 
			this.barBtSave.ButtonStyle = DevExpress.XtraBars.BarButtonStyle.DropDown;
			this.barBtSave.Caption = "Save";
			this.barBtSave.DropDownControl = this.mnuSave;
			this.barBtSave.Hint = "Save workbook (Save as…)";
			this.barBtSave.Id = 2;
			this.barBtSave.Glyph = ((System.Drawing.Image)(resourcesBar.GetObject("ico_save")));
			this.barBtSave.GlyphDisabled = ((System.Drawing.Image)(resourcesBar.GetObject("ico_save_d")));
			this.barBtSave.Name = "barBtSave";
			this.barBtSave.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.barBtSave_ItemClick);
			// 
			// barBtRefresh
			// 
			this.barBtRefresh.Caption = "Refresh";
			this.barBtRefresh.Hint = "Refresh";
			this.barBtRefresh.Id = 3;
			this.barBtRefresh.ImageIndex = 3;
			this.barBtRefresh.Name = "barBtRefresh";
			this.barBtRefresh.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.barBtRefresh_ItemClick);
			// 
			// barBtnCopySheet
			// 
			this.barBtnCopySheet.Caption = "Copy sheet(s)";
			this.barBtnCopySheet.Id = 57;
			this.barBtnCopySheet.Name = "barBtnCopySheet";
			this.barBtnCopySheet.Visibility = DevExpress.XtraBars.BarItemVisibility.Never;
			this.barBtnCopySheet.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.barBtnCopySheet_ItemClick);
		}

		/// <summary>
		/// Builds the standalone "Main menu" bar docked in headerBarDockControl, then links the
		/// menus to the template's bar manager and registers bar, dock controls and items with it.
		/// Calls ControlsBarMenu first because every link below refers to the items it creates.
		/// </summary>
		internal void InitControls()
		{
			this.ControlsBarMenu();
			Bar bar1 = new Bar();
			bar1.Appearance.BackColor = System.Drawing.Color.Transparent;
			bar1.Appearance.Options.UseBackColor = true;
			bar1.BarItemHorzIndent = 6;
			bar1.BarName = "Main menu";
			bar1.DockCol = 0;
			bar1.DockRow = 0;
			bar1.DockStyle = DevExpress.XtraBars.BarDockStyle.Standalone;
			bar1.FloatLocation = new Point(43, 173);
			bar1.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {							   
				new DevExpress.XtraBars.LinkPersistInfo(this.barBtNew),
				new DevExpress.XtraBars.LinkPersistInfo(this.barBtOpen),
				new DevExpress.XtraBars.LinkPersistInfo(this.barBtSave),
				new DevExpress.XtraBars.LinkPersistInfo(this.barBtRename, true),				
				new DevExpress.XtraBars.LinkPersistInfo(this.barBtDelete),
				new DevExpress.XtraBars.LinkPersistInfo(this.barBtSortAZ, true),
				new DevExpress.XtraBars.LinkPersistInfo(this.barBtSortZA)});
			bar1.OptionsBar.AllowQuickCustomization = false;
			bar1.OptionsBar.DisableCustomization = true;
			bar1.OptionsBar.DisableClose = true;
			bar1.OptionsBar.DrawDragBorder = false;
			bar1.OptionsBar.RotateWhenVertical = false;
			bar1.OptionsBar.UseWholeRow = true;
			bar1.StandaloneBarDockControl = this.headerBarDockControl;
			bar1.Text = "Main menu";
			DevExpress.XtraBars.BarManager barManager1 = this.taskPaneTemplate1.AddinBarManager;
			// Without a bar manager the method stops here, so bar1 is never added and the popup
			// menus get no Manager.
			if (barManager1 == null)
				return;
			this.mnuPopup.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
				new DevExpress.XtraBars.LinkPersistInfo(this.barBtSortAZ),
				new DevExpress.XtraBars.LinkPersistInfo(this.barBtSortZA),
				new DevExpress.XtraBars.LinkPersistInfo(this.barBtnPageSetup),
				new DevExpress.XtraBars.LinkPersistInfo(this.barBtnPrint),
				new DevExpress.XtraBars.LinkPersistInfo(this.barBtRename),
				new DevExpress.XtraBars.LinkPersistInfo(this.barBtDeleteClose),
				new DevExpress.XtraBars.LinkPersistInfo(this.barBtCollapse, true),
				new DevExpress.XtraBars.LinkPersistInfo(this.barBtExpand),
				new DevExpress.XtraBars.LinkPersistInfo(this.barButtonItem7, true),
				new DevExpress.XtraBars.LinkPersistInfo(this.barButtonItem8),
				new DevExpress.XtraBars.LinkPersistInfo(this.barBtVeryHidden),
				new DevExpress.XtraBars.LinkPersistInfo(this.barBtOpen, true),
				new DevExpress.XtraBars.LinkPersistInfo(this.barSubItem1),
				new DevExpress.XtraBars.LinkPersistInfo(this.barBtnCopySheet, true),
				new DevExpress.XtraBars.LinkPersistInfo(this.barBtExportResult)});
			// The context menu is shown from trLeft_MouseUp; its CloseUp handler may put back the
			// focus saved there.
			this.mnuPopup.Manager = barManager1;
			this.mnuPopup.Name = "mnuPopup";
			this.mnuPopup.CloseUp += new EventHandler(this.mnuPopup_CloseUp);
			this.mnuSave.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
				new DevExpress.XtraBars.LinkPersistInfo(this.saveAsExecute)});
			this.mnuSave.Manager = barManager1;
			this.mnuSave.Name = "mnuSave";
			this.mnuOpen.Manager = barManager1;
			this.mnuOpen.Name = "mnuOpen";
			// Order fixes the indexes other code depends on: six sheet and workbook items at 0 to
			// 5, barBtn1 at 6, and any further template items after it.
			this.mnuNew.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
				new DevExpress.XtraBars.LinkPersistInfo(this.miNewWBook),
				new DevExpress.XtraBars.LinkPersistInfo(this.miWSheet, true),
				new DevExpress.XtraBars.LinkPersistInfo(this.miChart),
				new DevExpress.XtraBars.LinkPersistInfo(this.miMacros),
				new DevExpress.XtraBars.LinkPersistInfo(this.miMacrosInt),
				new DevExpress.XtraBars.LinkPersistInfo(this.miDialog),
				new DevExpress.XtraBars.LinkPersistInfo(this.barBtn1, true)});
			this.mnuNew.Manager = barManager1;
			this.mnuNew.Name = "mnuNew";
			barManager1.Bars.AddRange(new Bar[] { bar1 });
			barManager1.DockControls.Add(this.barDockControlTop);
			barManager1.DockControls.Add(this.barDockControlBottom);
			barManager1.DockControls.Add(this.barDockControlLeft);
			barManager1.DockControls.Add(this.barDockControlRight);
			barManager1.DockControls.Add(this.headerBarDockControl);
			barManager1.Form = this;
			barManager1.Images = this.imageList2;
			barManager1.Items.AddRange(new DevExpress.XtraBars.BarItem[] {this.barBtNew, this.barBtOpen, this.barBtSave, this.barBtRefresh, this.barBtRename, this.barBtDelete, this.barBtDeleteClose, this.barBtSortAZ, this.barBtSortZA, this.miNewWBook, this.miWSheet, this.miChart, this.miMacros, this.miMacrosInt, this.miDialog, this.saveAsExecute, this.barBtnPageSetup, this.barBtnPrint, this.barButtonItem7, this.barButtonItem8, this.barBtVeryHidden, this.barBtnCloseWbook, this.barSubItem1, this.barBtn1});
			// The highest Id given above is 60, so 61 keeps any item the manager numbers later
			// from reusing an existing Id.
			barManager1.MaxItemId = 61;
		}
		#endregion

#region SampleCode

		/// <summary>
		/// Mouse wheel messages get a zero result and are not passed to the base procedure, so the
		/// pane does not scroll on the wheel; every other message goes to the base.
		/// </summary>
		protected override void WndProc(ref Message m)
		{
			switch (m.Msg)
			{
				case WM_MOUSEWHEEL:
					m.Result = IntPtr.Zero;
					break;
				default:
					base.WndProc(ref m);
					break;
			}
		}

		/// <summary>
		/// True when Excel has at least one open workbook. The Workbooks collection is released
		/// even if reading Count throws.
		/// </summary>
		public bool isOpenWBExists()
		{
			bool fRetVal = false;
			Excel.Workbooks workbooks = ((Excel._Application)this.ExcelAppObj).Workbooks;
			if (workbooks != null)
			{
				try
				{
					fRetVal = workbooks.Count > 0;
				}
				finally
				{
					ObroVik.AddIns.Common.obdelixUtils.ReleaseComObject(workbooks);
				}
			}
			return fRetVal;
		}

		/// <summary>
		/// Returns the number of open workbooks, or 0 if the collection cannot be obtained.
		/// </summary>
		private int WorkBooksCount()
		{
			int result = 0;
			Excel.Workbooks workbooks = ((Excel._Application)this.ExcelAppObj).Workbooks;
			if (workbooks != null)
			{
				try
				{
					result = workbooks.Count;
				}
				finally
				{
					ObroVik.AddIns.Common.obdelixUtils.ReleaseComObject(workbooks);
				}
			}
			return result;
		}

		void OBDELIXExcelTaskPane1_Load(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// Rebuilds the tree from Excel: a node for each open workbook, holding its sheets. With
		/// Wb given, only the sheets of that workbook are read again.
		/// </summary>
		public void GetAppContents(Excel._Workbook Wb, bool dragDrop)
		{
			// BeginUpdate holds redrawing until EndUpdate in the outer finally, which also runs on
			// the early return for a single workbook.
			trLeft.BeginUpdate();
			try
			{
				if (Wb != null) { GetWorkBookSheets(Wb); return; }
				// A full rebuild drops every node, including focus and selection, before reading
				// Excel again.
				trLeft.ClearNodes();
				Excel.Workbooks workbooks = ((Excel._Application)this.ExcelAppObj).Workbooks;
				try
				{
					// Excel collections are 1-based, so the loop runs from 1 to Count inclusive.
					for (int i = 1; i <= workbooks.Count; i++)
					{
						Excel._Workbook book = workbooks.get_Item(i);
						// Icon 0 is the workbook icon; column 1 stays empty. GetWorkBookSheets
						// finds this new node by matching its caption with book.Name.
						trLeft.AppendNode(new object[] { book.Name, null }, null).StateImageIndex = 0;
						GetWorkBookSheets(book);
						ObroVik.AddIns.Common.obdelixUtils.ReleaseComObject(book);
					}
				}
				finally
				{
					ObroVik.AddIns.Common.obdelixUtils.ReleaseComObject(workbooks);
				}
			}
			finally
			{
				trLeft.EndUpdate();
			}
		}

		/// <summary>
		/// Finds the top-level node whose caption equals the workbook name, deletes its children,
		/// and appends one child per sheet in Excel's tab order. Icons are 1 for a worksheet, 2 for
		/// either kind of Excel 4 macro sheet, 0 for other worksheet types, 3 for a chart and 4 for
		/// a dialog sheet. If no node has that caption, nothing changes.
		/// </summary>
		private void GetWorkBookSheets(Excel._Workbook CurBook)
		//In this function we filled and refresh lists with worksheets in table
		{
			for (int i = 0; i < trLeft.Nodes.Count; i++)
			{
				TreeListNode curNode = trLeft.Nodes[i];
				if (curNode.GetValue(0).ToString() == CurBook.Name)
				{
					int count = curNode.Nodes.Count;
					try
					{
						// Each deletion shortens the child list, so the first child is deleted
						// count times.
						for (int j = 0; j <= (count - 1); j++)
						{
							// Deleting the first child count times empties the list however many
							// children there were.
							trLeft.DeleteNode(curNode.Nodes[0]);
						}
					}
					catch { }
					Excel.Sheets sheets = CurBook.Sheets;
					if (sheets != null)
					{
						try
						{
							for (int j = 1; j <= sheets.Count; j++)
							{
								// Sheets[j] can be a worksheet, chart or dialog sheet, so it is
								// kept as object and tested with is below.
								object sheet = sheets[j];
								if (sheet != null)
								{
									try
									{
										// Name is read late-bound because the three sheet types
										// have no common interface here.
										string sheetname = (string)sheet.GetType().InvokeMember("Name", BindingFlags.GetProperty, null, sheet, null);
										TreeListNode si = null;
										if (sheet is Excel._Worksheet)
										{
											si = trLeft.AppendNode(new object[] { sheetname, null, null }, curNode);

											Excel.XlSheetType sheetType = ((Excel._Worksheet)sheet).Type;
											switch (sheetType)
											{
												case Excel.XlSheetType.xlWorksheet:
													si.StateImageIndex = 1;
													break;
												case Excel.XlSheetType.xlExcel4MacroSheet:
													si.StateImageIndex = 2;
													break;
												case Excel.XlSheetType.xlExcel4IntlMacroSheet:
													si.StateImageIndex = 2;
													break;
												default:
													si.StateImageIndex = 0;
													break;
											}
											// The " [Hidden]" suffix, nine characters with the
											// leading space, is what GetNodeSheetName removes; the
											// Tag marks the node as hidden for every other check.
											if (((Excel._Worksheet)sheet).Visible == Excel.XlSheetVisibility.xlSheetHidden)
											{
												si.Tag = Hidden;
												si.SetValue(0, si.GetValue(0).ToString() + " [Hidden]");
											}
											if (((Excel._Worksheet)sheet).Visible == Excel.XlSheetVisibility.xlSheetVeryHidden)
											{
												si.Tag = HiddenVery;
												si.SetValue(0, si.GetValue(0).ToString() + " [VeryHidden]");
											}
										}
										if (sheet is Excel._Chart)
										{
											si = trLeft.AppendNode(new object[] { sheetname, null, null }, curNode);
											si.StateImageIndex = 3;
											if (((Excel._Chart)sheet).Visible == Excel.XlSheetVisibility.xlSheetHidden)
											{
												si.Tag = Hidden;
												si.SetValue(0, si.GetValue(0).ToString() + " [Hidden]");
											}
											if (((Excel._Chart)sheet).Visible == Excel.XlSheetVisibility.xlSheetVeryHidden)
											{
												si.Tag = HiddenVery;
												si.SetValue(0, si.GetValue(0).ToString() + " [VeryHidden]");
											}
										}
										if (sheet is Excel.DialogSheet)
										{
											si = trLeft.AppendNode(new object[] { sheetname, null, null }, curNode);
											si.StateImageIndex = 4;
											if (((Excel.DialogSheet)sheet).Visible == Excel.XlSheetVisibility.xlSheetHidden)
											{
												si.Tag = Hidden;
												si.SetValue(0, si.GetValue(0).ToString() + " [Hidden]");
											}
											if (((Excel.DialogSheet)sheet).Visible == Excel.XlSheetVisibility.xlSheetVeryHidden)
											{
												si.Tag = HiddenVery;
												si.SetValue(0, si.GetValue(0).ToString() + " [VeryHidden]");
											}
										}
									}
									finally
									{
										ObroVik.AddIns.Common.obdelixUtils.ReleaseComObject(sheet);
									}
								}

							}
						}
						finally
						{
							ObroVik.AddIns.Common.obdelixUtils.ReleaseComObject(sheets);
						}
                    }
					// Leaves each refreshed workbook expanded so its sheets are visible.
					curNode.ExpandAll();
				}
			}
		}
		/// <summary>
		/// Searches by the field name "Worksheets tree" for the node of the given workbook, focuses
		/// it, writes "Protected" into column 3 and sets Tag to a boxed 1. That Tag is neither
		/// marker, so hidden-state checks treat the node as visible.
		/// </summary>
		public void GetWorkBookProperties(Excel._Workbook CurBook)
		{
			trLeft.BeginUpdate();
			try
			{
				TreeListNode node = trLeft.FindNodeByFieldValue("Worksheets tree", CurBook.Name);
				if (node != null)
				{
					trLeft.FocusedNode = node;
					node.SetValue(3, "Protected");
					node.Tag = 1;
				}
			}
			finally
			{
				trLeft.EndUpdate();
			}
		}

		private void simpleButton1_Click(object sender, EventArgs e)
		{
			GetAppContents(null, false);
		}

		/// <summary>
		/// Fills mnuOpen with Excel's recent files and mnuNew with .xlt templates from two folders:
		/// one under the parent of Excel's program folder, named Templates plus the UI language ID,
		/// and Excel's TemplatesPath. Each item keeps the full path in Description, which
		/// CommonOpenItemClick opens. For example, with Excel in C:\Office\Bin and language ID 1033
		/// the first folder is C:\Office\Templates\1033\.
		/// </summary>
		private void OBDELIXExcelTaskPane1_Shown(object sender, EventArgs e)
		{
			BarButtonItem bbi;

			Excel.RecentFiles files = ((Excel._Application)this.ExcelAppObj).RecentFiles;
			if (files != null)
			{
				try
				{
					for (int i = 1; i <= files.Count; i++)
					{
						Excel.RecentFile file = files[i];
						if (file != null)
						{
							try
							{
								bbi = new BarButtonItem();
								bbi.Caption = file.Name;
								bbi.Description = file.Path;
								bbi.Hint = file.Path;
								bbi.ItemClick += new ItemClickEventHandler(this.CommonOpenItemClick);
								mnuOpen.AddItem(bbi);
							}
							finally
							{
								ObroVik.AddIns.Common.obdelixUtils.ReleaseComObject(file);
							}
						}
					}
				}
				finally
				{
					ObroVik.AddIns.Common.obdelixUtils.ReleaseComObject(files);
				}
			}
			// Stays true until the first template is placed; that template reuses the existing
			// item at index 6 instead of adding one.
			bool needReplace = true;
			// Fill mnuNew
			string delim = ((Excel._Application)this.ExcelAppObj).PathSeparator;
			DirectoryInfo di = new DirectoryInfo(((Excel._Application)this.ExcelAppObj).Path);
			di = di.Parent;
			string templatesPath = di.FullName + delim + "Templates" + delim + ((Excel._Application)this.ExcelAppObj).LanguageSettings.get_LanguageID(
				Office.MsoAppLanguageID.msoLanguageIDUI) + delim;
			if (Directory.Exists(templatesPath))
			{
				DirectoryInfo dir = new DirectoryInfo(templatesPath);
				foreach (FileInfo file in dir.GetFiles("*.xlt"))
				{
					if (needReplace)
					{
						// Index 6 is barBtn1: miNewWBook, miWSheet, miChart, miMacros, miMacrosInt
						// and miDialog occupy 0 to 5.
						bbi = mnuNew.ItemLinks[6].Item as BarButtonItem;
					}
					else
					{
						bbi = new BarButtonItem();
					}
					bbi.Caption = file.Name;
					bbi.Description = file.FullName;
					bbi.Hint = file.FullName;
					bbi.ImageIndex = 14;
					bbi.ItemClick += new ItemClickEventHandler(this.CommonOpenItemClick);
					if (!needReplace)
					{
						mnuNew.AddItem(bbi);
					}
					needReplace = false;
				}
			}
			if (Directory.Exists(((Excel._Application)this.ExcelAppObj).TemplatesPath))
			{
				DirectoryInfo dir = new DirectoryInfo(((Excel._Application)this.ExcelAppObj).TemplatesPath);
				foreach (FileInfo file in dir.GetFiles("*.xlt"))
				{
					if (needReplace)
					{
						bbi = mnuNew.ItemLinks[6].Item as BarButtonItem;
					}
					else
					{
						bbi = new BarButtonItem();
					}
					bbi.Caption = file.Name;
					bbi.Description = file.FullName;
					bbi.Hint = file.FullName;
					bbi.ImageIndex = 14;
					bbi.ItemClick += new ItemClickEventHandler(this.CommonOpenItemClick);
					if (!needReplace)
					{
						mnuNew.AddItem(bbi);
					}
					needReplace = false;
				}
			}
			// No template found in either folder, so the reused item would still read "#"; its
			// link is removed.
			if (needReplace)
			{
				mnuNew.RemoveLink(mnuNew.ItemLinks[6]);
			}
		}

		/// <summary>
		/// Opens the file whose path is stored in the clicked item's Description, whether it came
		/// from the recent list or a template. Open is called late-bound with only the file name;
		/// an error from it is shown but the tree is still rebuilt. A missing file gives a message
		/// instead. Screen updating is turned off for the open and always turned back on in the
		/// finally block.
		/// </summary>
		private void CommonOpenItemClick(object sender, ItemClickEventArgs e)
		{
			((Excel._Application)this.ExcelAppObj).ScreenUpdating = false;
			try
			{
				BarItem bbi = e.Item;
				FileInfo file = new FileInfo(bbi.Description);
				if (file.Exists)
				{
					Excel.Workbooks workbooks = ((Excel._Application)ExcelAppObj).Workbooks;
					if (workbooks != null)
					{
						try
						{
							try
							{
								workbooks.GetType().InvokeMember("Open", BindingFlags.InvokeMethod, null, workbooks, new object[] { bbi.Description });
							}
							catch (Exception ex)
							{
								MessageBox.Show(ex.Message, MessageBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
							}

							GetAppContents(null, false);
						}
						finally
						{
							ObroVik.AddIns.Common.obdelixUtils.ReleaseComObject(workbooks);
						}
					}
				}
				else
				{
					MessageBox.Show(string.Format("\"{0}\" could not be found.\n\rPlease make sure that the file has not been renamed, moved, or deleted.", bbi.Description), 
						MessageBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				}
			}
			finally
			{
				((Excel._Application)this.ExcelAppObj).ScreenUpdating = true;
			}
		}


		/// <summary>
		/// Rebuilds the tree, then posts a message with WParam 1 to itself; when it arrives,
		/// OnPostMessageReceived activates the bar manager, so that happens after the current
		/// activation has finished.
		/// </summary>
		private void OBDELIXExcelTaskPane1_Activated(object sender, EventArgs e)
		{
			GetAppContents(null, false);

			OBDELIXPostMessageReceived += new OBDELIXPostMessageReceivedEventHandler(OnPostMessageReceived);
			OBDELIXPostMessage((IntPtr)1, IntPtr.Zero);
		}

		/// <summary>
		/// Activates the bar manager for WParam 1 and then unsubscribes itself; removing works
		/// because delegates to the same method on the same object compare equal. Each Activated
		/// call therefore adds one subscription and one message, and the first message received
		/// removes it.
		/// </summary>
		public void OnPostMessageReceived(object sender, OBDELIXPostMessageReceivedEventArgs e)
		{
			if (e.WParam == (IntPtr)1)
			{
				this.taskPaneTemplate1.AddinBarManager.GetType().InvokeMember("Activate",
				   BindingFlags.NonPublic | BindingFlags.InvokeMethod | BindingFlags.Static | BindingFlags.Instance,
				   null, this.taskPaneTemplate1.AddinBarManager, null);
			}
			OBDELIXPostMessageReceived -= new OBDELIXPostMessageReceivedEventHandler(OnPostMessageReceived);
		}

		private void OBDELIXExcelTaskPane1_Deactivate(object sender, EventArgs e)
		{
		}

		private void OBDELIXExcelTaskPane1_VisibleChanged(object sender, System.EventArgs e)
		{
		}

		private void OBDELIXExcelTaskPane1_OBDELIXBeforeTaskPaneShow(object sender, ObroVik.XL.OBDELIXBeforeTaskPaneShowEventArgs e)
		{
		}

		/// <summary>
		/// Hiding the editor ends any rename in progress, which runs trLeft_HiddenEditor and so
		/// SetNewName before the pane is gone.
		/// </summary>
		private void OBDELIXExcelTaskPane1_OBDELIXAfterTaskPaneHide(object sender, ObroVik.XL.OBDELIXAfterTaskPaneHideEventArgs e)
		{
			this.trLeft.HideEditor();
		}

		/// <summary>
		/// Hides the activate button when ObdelixThreadInfo reports ActivatedVersion, and enables
		/// Save, Rename, Delete and both sorts only when Excel has at least one open workbook. Then
		/// activates the pane and the bar manager and puts keyboard focus on the tree.
		/// </summary>
		private void OBDELIXExcelTaskPane1_OBDELIXAfterTaskPaneShow(object sender, ObroVik.XL.OBDELIXAfterTaskPaneShowEventArgs e)
		{
			using (ObdelixThreadInfo ti = new ObdelixThreadInfo())
			{
				if (ti.ActivatedVersion)
				{
					this.taskPaneTemplate1.ShowActivateButton = BarItemVisibility.Never;
				}
			}
			if (!this.isOpenWBExists())
			{
				this.barBtSave.Enabled = false;
				this.barBtRename.Enabled = false;
				this.barBtDelete.Enabled = false;
				this.barBtSortAZ.Enabled = false;
				this.barBtSortZA.Enabled = false;
			}
			else
			{
				this.barBtSave.Enabled = true;
				this.barBtRename.Enabled = true;
				this.barBtDelete.Enabled = true;
				this.barBtSortAZ.Enabled = true;
				this.barBtSortZA.Enabled = true;
			}
			this.Activate();
			this.taskPaneTemplate1.AddinBarManager.GetType().InvokeMember("Activate",
			   BindingFlags.NonPublic | BindingFlags.InvokeMethod | BindingFlags.Static | BindingFlags.Instance,
			   null, this.taskPaneTemplate1.AddinBarManager, null);
			if (!this.trLeft.Focused)
			{
				this.trLeft.Focus();
			}
		}

		/// <summary>
		/// Builds a new registry object and stores ItemVisible as false when the pane's close
		/// button is clicked.
		/// </summary>
		private void OBDELIXExcelTaskPane1_OBDELIXCloseButtonClick(object sender, ObroVik.XL.OBDELIXCloseButtonClickEventArgs e)
		{
			Reg = new obdelixRegistry(this.AddIn.RegistryKey);
			Reg.ItemVisible = false;
		}

		/// <summary>
		/// Adds a default new workbook; Missing.Value leaves the template argument empty. The new
		/// workbook and the collection are released and focus returns to the tree even if Add
		/// throws.
		/// </summary>
		private void miNewWBook_ItemClick(object sender, ItemClickEventArgs e)
		{
			Excel._Workbook newWorkbook = null;
			Excel.Workbooks workbooks = ((Excel._Application)ExcelAppObj).Workbooks;
			if (workbooks != null)
			{
				try
				{
					newWorkbook = workbooks.Add(Missing.Value);
				}
				finally
				{
					if (newWorkbook != null)
						ObroVik.AddIns.Common.obdelixUtils.ReleaseComObject(newWorkbook);
					ObroVik.AddIns.Common.obdelixUtils.ReleaseComObject(workbooks);
					trLeft.Focus();
				}
			}
		}

		/// <summary>
		/// Adds a sheet of the type chosen by the item's Tag next to the focused node. On a sheet
		/// node the new sheet goes before that sheet; on a workbook node it goes after the
		/// workbook's last sheet. With no focused node a message asks the user to pick a workbook.
		/// </summary>
		private void miSheet_ItemClick(object sender, ItemClickEventArgs e)
		{
			TreeListNode selItem = null;
			TreeListNode Item = this.trLeft.FocusedNode;
			if (Item != null)
			{
				try
				{
					if (Item.Level > 0)
					{
						selItem = Item;
					}
					else
					{
						// For a workbook node the last child is used, so ParentNode below again
						// refers to the focused workbook.
						selItem = Item.Nodes.LastNode;
					}
					Excel.Workbooks workbooks = ((Excel._Application)ExcelAppObj).Workbooks;
					if (workbooks != null)
					{
						try
						{
							// The workbook is found by the caption of the parent of selItem, which
							// is the workbook node in both cases.
							Excel._Workbook workbook = workbooks.get_Item(selItem.ParentNode.GetValue(0).ToString());
							if (workbook != null)
							{
								try
								{
									object before = null;
									Excel.Sheets sheets = workbook.Sheets;
									if (sheets != null)
									{
										try
										{
											// GetNodeSheetName strips any hidden suffix so the
											// caption can index the Sheets collection.
											before = sheets[GetNodeSheetName(selItem)];
											switch (e.Item.Tag.ToString())
											{
												case "200":
													object newWSheet = null;
													Excel.Sheets worksheets = ((Excel._Application)this.ExcelAppObj).Worksheets;
													if (worksheets != null)
													{
														try
														{
															if (Item.Level > 0)
															{
																// Add takes Before, After, Count and Type; putting
																// the sheet into the first argument inserts before
																// it, into the second inserts after it. The other
																// cases follow the same rule.
																newWSheet = worksheets.Add(before, Type.Missing, 1, Excel.XlSheetType.xlWorksheet);
															}
															else
															{
																newWSheet = worksheets.Add(Type.Missing, before, 1, Excel.XlSheetType.xlWorksheet);
															}
														}
														finally
														{
															if (newWSheet != null)
															{
																ObroVik.AddIns.Common.obdelixUtils.ReleaseComObject(newWSheet);
															}
															ObroVik.AddIns.Common.obdelixUtils.ReleaseComObject(worksheets);
														}

													}
													break;
												case "201":
													object newSheet = null;
													Excel.Dialog dialog = null;
													Excel.Dialogs dialogs = null;
													Excel.Sheets NewSheets = ((Excel._Application)this.ExcelAppObj).Sheets;
													if (NewSheets != null)
													{
														try
														{
															if (Item.Level > 0)
															{
																newSheet = NewSheets.Add(before, Type.Missing, 1,
                                                                    Excel.XlSheetType.xlChart);
															}
															else
															{
																newSheet = NewSheets.Add(Type.Missing, before, 1,
                                                                    Excel.XlSheetType.xlChart);
															}
															// After the chart sheet is added, Excel's chart
															// wizard dialog is shown; any error from Show is
															// ignored.
															dialogs = ((Excel._Application)this.ExcelAppObj).Dialogs;
															dialog = dialogs[Excel.XlBuiltInDialog.xlDialogChartWizard];
															try
															{
																dialog.Show(Type.Missing, Type.Missing, Type.Missing, Type.Missing,
																	Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing,
																	Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing,
																	Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing,
																	Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing,
																	Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);
															}
															catch
															{ }
														}
														finally
														{
															if (newSheet != null)
															{
																ObroVik.AddIns.Common.obdelixUtils.ReleaseComObject(newSheet);
															}
															if (dialog != null)
															{
																ObroVik.AddIns.Common.obdelixUtils.ReleaseComObject(dialog);
															}
															if (dialogs != null)
															{
																ObroVik.AddIns.Common.obdelixUtils.ReleaseComObject(dialogs);
															}
															ObroVik.AddIns.Common.obdelixUtils.ReleaseComObject(NewSheets);
														}
													}
													break;
												case "202":
													object newMacroSheet = null;
													Excel.Sheets macroSheets = ((Excel._Application)ExcelAppObj).Excel4MacroSheets;
													if (macroSheets != null)
													{
														try
														{
															if (Item.Level > 0)
															{
																newMacroSheet = macroSheets.Add(before, Type.Missing, 1,
                                                                    Excel.XlSheetType.xlExcel4MacroSheet);
															}
															else
															{
																newMacroSheet = macroSheets.Add(Type.Missing, before, 1,
                                                                    Excel.XlSheetType.xlExcel4MacroSheet);
															}

														}
														finally
														{
															if (newMacroSheet != null)
															{
																ObroVik.AddIns.Common.obdelixUtils.ReleaseComObject(newMacroSheet);
															}
															ObroVik.AddIns.Common.obdelixUtils.ReleaseComObject(macroSheets);
														}
													}
													break;
												case "203":
													object newIntMacroSheet = null;
													Excel.Sheets intMacroSheets = ((Excel._Application)ExcelAppObj).Excel4IntlMacroSheets;
													if (intMacroSheets != null)
													{
														try
														{
															if (Item.Level > 0)
															{
																newIntMacroSheet = intMacroSheets.Add(before, Type.Missing, 1,
                                                                    Excel.XlSheetType.xlExcel4IntlMacroSheet);
															}
															else
															{
																newIntMacroSheet = intMacroSheets.Add(Type.Missing, before, 1,
                                                                    Excel.XlSheetType.xlExcel4IntlMacroSheet);
															}

														}
														finally
														{
															if (newIntMacroSheet != null)
															{
																ObroVik.AddIns.Common.obdelixUtils.ReleaseComObject(newIntMacroSheet);
															}
															ObroVik.AddIns.Common.obdelixUtils.ReleaseComObject(intMacroSheets);
														}

													}
													break;
												case "204":
													object newDialogSheet = null;
													Excel.Sheets dialogSheets = ((Excel._Application)this.ExcelAppObj).Sheets;
													if (dialogSheets != null)
													{
														try
														{
															if (Item.Level > 0)
															{
																newDialogSheet = dialogSheets.Add(before, Type.Missing, 1,
                                                                    Excel.XlSheetType.xlDialogSheet);
															}
															else
															{
																newDialogSheet = dialogSheets.Add(Type.Missing, before, 1,
                                                                    Excel.XlSheetType.xlDialogSheet);
															}
														}
														finally
														{
															if (newDialogSheet != null)
															{
																ObroVik.AddIns.Common.obdelixUtils.ReleaseComObject(newDialogSheet);
															}
															ObroVik.AddIns.Common.obdelixUtils.ReleaseComObject(dialogSheets);
														}
													}
													break;
											}
										}
										finally
										{
											if (before != null)
											{
												ObroVik.AddIns.Common.obdelixUtils.ReleaseComObject(before);
											}
											ObroVik.AddIns.Common.obdelixUtils.ReleaseComObject(sheets);
										}
									}
								}
								finally
								{
									ObroVik.AddIns.Common.obdelixUtils.ReleaseComObject(workbook);
								}
							}
						}
						finally
						{
							ObroVik.AddIns.Common.obdelixUtils.ReleaseComObject(workbooks);
						}
					}
				}
				finally
				{
					trLeft.Focus();
				}
			}
			else
			{
				MessageBox.Show("Please choose the Workbook in which you want to add a Sheet.", MessageBoxCaption, 
					MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
				trLeft.Focus();
			}
		}

		private void ClickExpand(object sender, ItemClickEventArgs e)
		{
			this.trLeft.ExpandAll();
		}

		private void ClickCollapse(object sender, ItemClickEventArgs e)
		{
			this.trLeft.CollapseAll();
		}

		/// <summary>
		/// Exports the tree as it is, not Excel: each sheet node becomes a row holding the workbook
		/// caption, the bare sheet name and its hidden state taken from Tag. A new workbook is
		/// added, its first sheet renamed "Result", a bold centered header written in row 1 and the
		/// rows from row 2 on, then the columns are auto-fitted and the tree rebuilt so the new
		/// workbook appears.
		/// </summary>
		private void ExportWorkbookStructure(object sender, ItemClickEventArgs e)
		{
			exportResults = new ExportResults();
			ExportResult er;
			for (int i = 0; i < trLeft.Nodes.Count; i++)
			{
				TreeListNode curNode = trLeft.Nodes[i];
				string workbookName = curNode.GetValue(0).ToString();
				for (int j = 0; j < curNode.Nodes.Count; j++)
				{
					TreeListNode childNode = curNode.Nodes[j];
					// Reference comparison with the marker objects set in GetWorkBookSheets and
					// the hide commands.
					if (childNode.Tag == Hidden)
					{
						er = new ExportResult(workbookName, GetNodeSheetName(childNode), "Hidden");
					}
					else if (childNode.Tag == HiddenVery)
					{
						er = new ExportResult(workbookName, GetNodeSheetName(childNode), "Very Hidden");
					}
					else
					{
						er = new ExportResult(workbookName, GetNodeSheetName(childNode), "");
					}
					this.exportResults.AddResult(er);
				}
			}
			Excel.Workbooks workbooks = null;
			Excel.Workbook newWorkbook = null;
			Excel.Sheets sheets = null;
			Excel.Worksheet newSheet = null;
			Excel.Range range = null;
			object valueRange = null;
			Excel.Range resultRange = null;
			try
			{
				workbooks = ((Excel._Application)ExcelAppObj).Workbooks;
				newWorkbook = workbooks.Add(Missing.Value);
				sheets = newWorkbook.Sheets;
				// Writes nothing when the new workbook's first sheet is not a worksheet, but the
				// tree is still rebuilt.
				if ((sheets.Count > 0) && (sheets[1] is Excel.Worksheet))
				{
					newSheet = sheets[1] as Excel.Worksheet;
					newSheet.Name = "Result";
					range = newSheet.Cells;
					valueRange = range.get_Item(1, 1);
					(valueRange as Excel.Range).Value = "Workbook";
					(valueRange as Excel.Range).Font.Bold = true;
					(valueRange as Excel.Range).HorizontalAlignment = Excel.XlHAlign.xlHAlignCenter;
					ObroVik.AddIns.Common.obdelixUtils.ReleaseComObject(valueRange);
					valueRange = range.get_Item(1, 2);
					(valueRange as Excel.Range).Value = "Worksheet";
					(valueRange as Excel.Range).Font.Bold = true;
					(valueRange as Excel.Range).HorizontalAlignment = Excel.XlHAlign.xlHAlignCenter;
					ObroVik.AddIns.Common.obdelixUtils.ReleaseComObject(valueRange);
					valueRange = range.get_Item(1, 3);
					(valueRange as Excel.Range).Value = "Type";
					(valueRange as Excel.Range).Font.Bold = true;
					(valueRange as Excel.Range).HorizontalAlignment = Excel.XlHAlign.xlHAlignCenter;
					int row = 2;
					// Each Range from get_Item is released before the next one is taken; the last
					// one is released in the finally block.
					for (int i = this.exportResults.Count - 1; i >= 0; i--)
					{
						ObroVik.AddIns.Common.obdelixUtils.ReleaseComObject(valueRange);
						valueRange = range.get_Item(row + i, 1);
						(valueRange as Excel.Range).Value = this.exportResults[i].WorkbookName;
						ObroVik.AddIns.Common.obdelixUtils.ReleaseComObject(valueRange);
						valueRange = range.get_Item(row + i, 2);
						(valueRange as Excel.Range).Value = this.exportResults[i].SheetName;
						ObroVik.AddIns.Common.obdelixUtils.ReleaseComObject(valueRange);
						valueRange = range.get_Item(row + i, 3);
						(valueRange as Excel.Range).Value = this.exportResults[i].Description;
					}
					// UsedRange covers the header and data; EntireColumn widens it to whole
					// columns so AutoFit sizes each column to its longest value.
					resultRange = newSheet.UsedRange;
					resultRange = resultRange.EntireColumn;
					resultRange.AutoFit();
				}
				// DoEvents lets Excel finish the new workbook's window messages before the tree is
				// read again.
				Application.DoEvents();
				GetAppContents(null, false);
            }
            finally
			{
				if (workbooks != null)
				{
					ObroVik.AddIns.Common.obdelixUtils.ReleaseComObject(workbooks);
				}
				if (newWorkbook != null)
				{
					ObroVik.AddIns.Common.obdelixUtils.ReleaseComObject(newWorkbook);
				}
				if (sheets != null)
				{
					ObroVik.AddIns.Common.obdelixUtils.ReleaseComObject(sheets);
				}
				if (newSheet != null)
				{
					ObroVik.AddIns.Common.obdelixUtils.ReleaseComObject(newSheet);
				}
				if (range != null)
				{
					ObroVik.AddIns.Common.obdelixUtils.ReleaseComObject(range);
				}
				if (valueRange != null)
				{
					ObroVik.AddIns.Common.obdelixUtils.ReleaseComObject(valueRange);
				}
				if (resultRange != null)
				{
					ObroVik.AddIns.Common.obdelixUtils.ReleaseComObject(resultRange);
				}
			}
		}

		/// <summary>
		/// Runs delete or close (Tag "500"), unhide ("510"), hide ("520") and very hidden ("530")
		/// on the selection. The tree's focus and selection handlers are detached while it works,
		/// so the changes it makes do not start more handling; the finally block always attaches
		/// them again.
		/// </summary>
		private void barBtCommonMnu_ItemClick(object sender, ItemClickEventArgs e)
		{
			((Excel._Application)this.ExcelAppObj).ScreenUpdating = false;
			try
			{
				trLeft.BeginUpdate();
				dosort = true;
				trLeft.FocusedNodeChanged -= new FocusedNodeChangedEventHandler(this.trLeft_FocusedNodeChanged);
				trLeft.SelectionChanged -= new System.EventHandler(this.trLeft_SelectionChanged);
				TreeListNode SheetItem;
				Excel.Workbook workbook = null;
				Excel.Workbooks workbooks = ((Excel._Application)this.ExcelAppObj).Workbooks;
				try
				{
					TreeListMultiSelection SelArray = this.trLeft.Selection;
					switch (e.Item.Tag.ToString())
					{
						case "500":
							// Sheets whose workbook is also selected are left out, because closing
							// the workbook covers them. For a selection of workbook A, a sheet of
							// A and a sheet of B, the array holds A and the sheet of B.
							if (SelArray.Count > 0)
							{
								object[] selMultiArray = new object[0];
								int selMultiIndex = 0;
								for (int i = 0; i < SelArray.Count; i++)
								{
									if (SelArray[i].Level == 0)
									{
										Array.Resize(ref selMultiArray, selMultiIndex + 1);
										selMultiArray[selMultiIndex] = SelArray[i];
										selMultiIndex++;
									}
									else
									{
										if (!SelArray[i].ParentNode.Selected)
										{
											Array.Resize(ref selMultiArray, selMultiIndex + 1);
											selMultiArray[selMultiIndex] = SelArray[i];
											selMultiIndex++;
										}
									}
								}
								for (int i = 0; i < selMultiArray.Length; i++)
								{
									SheetItem = selMultiArray[i] as TreeListNode;
									if (SheetItem != null)
									{
										switch (SheetItem.Level)
										{
											case 0:
												try
												{
													workbook = workbooks.get_Item(SheetItem.GetValue(0).ToString());
													if (workbook != null)
													{
														int CurBooksCount = workbooks.Count;
														// Close may show Excel's save prompt. The node is
														// deleted only when the workbook count fell, so
														// cancelling the prompt keeps the node: 3 before and
														// 2 after deletes it, 3 and 3 keeps it.
														workbook.Close(Type.Missing, Type.Missing, Type.Missing);
														// verification (Saved or not saved in dialog box)
														if (CurBooksCount > workbooks.Count) trLeft.DeleteNode(SheetItem);
													}
												}
												catch { }
												break;
											case 1:
												try
												{
													workbook = workbooks.get_Item(SheetItem.ParentNode.GetValue(0).ToString());
													Excel.Sheets sheets = workbook.Sheets;
													object DelSheet = null;
													if (sheets != null)
													{
														try
														{
															// A workbook with a single sheet gets a message and
															// no Delete call.
															if (sheets.Count == 1)
															{// We cannot delete the only worksheet in a workbook or chart.
																MessageBox.Show("A workbook must contain at least one visible worksheet.\n\rTo hide, delete, or move the selected sheet(s),\n\r You must first insert a new sheet or unhide a sheet that is already hidden.",
																	MessageBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
															}
															else
															{
																DelSheet = sheets[GetNodeSheetName(SheetItem)];
																if (DelSheet != null)
																{
																	{
																		int CurSheetsCount = sheets.Count;
																		// Delete is late-bound because the sheet can be any
																		// sheet type. The count comparison after it tells
																		// whether Excel really removed the sheet, since the
																		// user can decline its confirmation.
																		DelSheet.GetType().InvokeMember("Delete", BindingFlags.InvokeMethod, null, DelSheet, null);
																		// verification (Saved or not saved in dialog box)
																		if (CurSheetsCount > sheets.Count) SheetItem.ParentNode.Nodes.RemoveAt(trLeft.GetNodeIndex(SheetItem));
																	}
																}
															}
														}
														finally
														{
															if (DelSheet != null)
															{
																ObroVik.AddIns.Common.obdelixUtils.ReleaseComObject(DelSheet);
															}
															ObroVik.AddIns.Common.obdelixUtils.ReleaseComObject(sheets);
														}
													}
												}
												catch
												{ // We cannot delete the only worksheet in a workbook or chart.
													MessageBox.Show("A workbook must contain at least one visible worksheet.\n\rTo hide, delete, or move the selected sheet(s),\n\r You must first insert a new sheet or unhide a sheet that is already hidden.",
														MessageBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
												}
												break;
										}
									}
									else
									{
										MessageBox.Show("You should allocate a workbook which you want to close.", MessageBoxCaption, 
											MessageBoxButtons.OK, MessageBoxIcon.Information);
									}
								}
								// After the loop only the focused node stays selected.
								if (trLeft.Nodes.Count > 0)
								{
									trLeft.Selection.Clear();
									trLeft.FocusedNode.Selected = true;
								}
							}
							break;
						case "510":
							// Unhides sheets: a selected workbook node unhides every hidden or
							// very hidden child, and a selected sheet node is handled only when
							// its workbook is not selected too, so no sheet is done twice. Each
							// node's Tag is cleared and its caption replaced by the name Excel
							// reports, which drops the suffix.
							for (int i = 0; i < SelArray.Count; i++)
							{
								SheetItem = SelArray[i];
								if (SheetItem != null)
								{
									if (SheetItem.Level == 0)
									{
										workbook = workbooks.get_Item(SheetItem.GetValue(0).ToString());
										foreach (TreeListNode unHiddenSheetItem in SheetItem.Nodes)
										{
											object unHidSheet = null;
											Excel.Sheets sheets = workbook.Sheets;
											if (sheets != null)
											{
												try
												{
													if (unHiddenSheetItem.Tag == Hidden || unHiddenSheetItem.Tag == HiddenVery)
													{
														unHidSheet = sheets[GetNodeSheetName(unHiddenSheetItem)];
														// Setting Visible to true late-bound shows both
														// hidden and very hidden sheets.
														unHidSheet.GetType().InvokeMember("Visible", BindingFlags.SetProperty, null, unHidSheet, new object[] { true });
                                                        unHiddenSheetItem.Tag = null;
                                                        unHiddenSheetItem.SetValue(0,
                                                            (string)unHidSheet.GetType().InvokeMember("Name", BindingFlags.GetProperty, null, unHidSheet, null));
                                                    }
                                                }
                                                finally
												{
													if (unHidSheet != null)
													{
														ObroVik.AddIns.Common.obdelixUtils.ReleaseComObject(unHidSheet);
													}
													ObroVik.AddIns.Common.obdelixUtils.ReleaseComObject(sheets);
												}
											}
										}
									}
									else
									{
										// if Tag != Hidden or HiddenVery than Sheet is visible
										if (SheetItem.Tag == Hidden || SheetItem.Tag == HiddenVery)
										{
											if (!SheetItem.ParentNode.Selected)
											{
												workbook = workbooks.get_Item(SheetItem.ParentNode.GetValue(0).ToString());
												object unHidSheet = null;
												Excel.Sheets sheets = workbook.Sheets;
												if (sheets != null)
												{
													try
													{
														unHidSheet = sheets[GetNodeSheetName(SheetItem)];
														unHidSheet.GetType().InvokeMember("Visible", BindingFlags.SetProperty, null, unHidSheet, new object[] { true });
                                                        SheetItem.Tag = null;
                                                        SheetItem.SetValue(0,
                                                            (string)unHidSheet.GetType().InvokeMember("Name", BindingFlags.GetProperty, null, unHidSheet, null));

                                                    }
                                                    finally
													{
														if (unHidSheet != null)
														{
															ObroVik.AddIns.Common.obdelixUtils.ReleaseComObject(unHidSheet);
														}
														ObroVik.AddIns.Common.obdelixUtils.ReleaseComObject(sheets);
													}
												}
											}
										}
									}
								}
							}
							break;
						// Hides visible sheets and leaves hidden or very hidden ones alone. The
						// first exception, such as Excel refusing to hide the last visible sheet,
						// ends the whole loop with one message; sheets hidden before it stay
						// hidden and their nodes already show " [Hidden]".
						case "520":
							try
							{
								for (int i = 0; i < SelArray.Count; i++)
								{
									SheetItem = SelArray[i];
									if (SheetItem != null)
									{
										if (SheetItem.Level == 0)
										{
											workbook = workbooks.get_Item(SheetItem.GetValue(0).ToString());
											foreach (TreeListNode HidedSheetItem in SheetItem.Nodes)
											{
												object HidSheet = null;
												Excel.Sheets sheets = workbook.Sheets;
												if (sheets != null)
												{
													try
													{
														// if Tag != Hidden or HiddenVery than Sheet is visible and is it possible to hide this sheet
														if (HidedSheetItem.Tag != Hidden && HidedSheetItem.Tag != HiddenVery)
														{
															HidSheet = sheets[GetNodeSheetName(HidedSheetItem)];
															// Visible false is Excel's normal hidden state,
															// which is why the node is tagged Hidden.
															HidSheet.GetType().InvokeMember("Visible", BindingFlags.SetProperty, null, HidSheet, new object[] { false });
															HidedSheetItem.Tag = Hidden;
															HidedSheetItem.SetValue(0, HidedSheetItem.GetValue(0).ToString() + " [Hidden]");
														}
													}
													finally
													{
														if (HidSheet != null)
														{
															ObroVik.AddIns.Common.obdelixUtils.ReleaseComObject(HidSheet);
														}
														ObroVik.AddIns.Common.obdelixUtils.ReleaseComObject(sheets);
													}
												}
											}
										}
										else
										{
											// if Tag != Hidden or HiddenVery than Sheet is visible and is it possible to hide this sheet
											if (SheetItem.Tag != Hidden && SheetItem.Tag != HiddenVery)
											{
												workbook = workbooks.get_Item(SheetItem.ParentNode.GetValue(0).ToString());
												object HidSheet = null;
												Excel.Sheets sheets = workbook.Sheets;
												if (sheets != null)
												{
													try
													{
														HidSheet = sheets[GetNodeSheetName(SheetItem)];
														HidSheet.GetType().InvokeMember("Visible", BindingFlags.SetProperty, null, HidSheet, new object[] { false });
														SheetItem.Tag = Hidden;
														SheetItem.SetValue(0, SheetItem.GetValue(0).ToString() + " [Hidden]");
													}
													finally
													{
														if (HidSheet != null)
														{
															ObroVik.AddIns.Common.obdelixUtils.ReleaseComObject(HidSheet);
														}
														ObroVik.AddIns.Common.obdelixUtils.ReleaseComObject(sheets);
													}
												}
											}
										}
									}
									else
									{
										MessageBox.Show("You should allocate a sheet which you want to hide.", MessageBoxCaption, 
											MessageBoxButtons.OK, MessageBoxIcon.Information);
									}
								}
							}
							catch
							{ // We cannot hide the only visible worksheet in a workbook.
								MessageBox.Show("A workbook must contain at least one visible worksheet.\n\rTo hide, delete, or move the selected sheet(s),\n\r You must first insert a new sheet or unhide a sheet that is already hidden.",
									MessageBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Information);
							}
							break;
						// Same pass as the hide branch, but visible sheets get xlSheetVeryHidden
						// and the HiddenVery tag; sheets that are only hidden stay as they are.
						case "530":
							//Make sheet "very hidden"
							try
							{
								for (int i = 0; i < SelArray.Count; i++)
								{
									SheetItem = SelArray[i];
									if (SheetItem != null)
									{
										if (SheetItem.Level == 0)
										{
											workbook = workbooks.get_Item(SheetItem.GetValue(0).ToString());
											foreach (TreeListNode HidedSheetItem in SheetItem.Nodes)
											{
												object HidSheet = null;
												Excel.Sheets sheets = workbook.Sheets;
												if (sheets != null)
												{
													try
													{
														// if Tag != Hidden or HiddenVery than Sheet is visible and is it possible to hide this sheet
														if (HidedSheetItem.Tag != Hidden && HidedSheetItem.Tag != HiddenVery)
														{
															HidSheet = sheets[GetNodeSheetName(HidedSheetItem)];
															HidSheet.GetType().InvokeMember("Visible", BindingFlags.SetProperty, null, HidSheet, new object[] { Excel.XlSheetVisibility.xlSheetVeryHidden });
															HidedSheetItem.Tag = HiddenVery;
															HidedSheetItem.SetValue(0, HidedSheetItem.GetValue(0).ToString() + " [VeryHidden]");
														}
													}
													finally
													{
														if (HidSheet != null)
														{
															ObroVik.AddIns.Common.obdelixUtils.ReleaseComObject(HidSheet);
														}
														ObroVik.AddIns.Common.obdelixUtils.ReleaseComObject(sheets);
													}
												}
											}
										}
										else
										{
											// if Tag != Hidden or HiddenVery than Sheet is visible and is it possible to hide this sheet
											if (SheetItem.Tag != Hidden && SheetItem.Tag != HiddenVery)
											{
												workbook = workbooks.get_Item(SheetItem.ParentNode.GetValue(0).ToString());
												object HidSheet = null;
												Excel.Sheets sheets = workbook.Sheets;
												if (sheets != null)
												{
													try
													{
														HidSheet = sheets[GetNodeSheetName(SheetItem)];
														HidSheet.GetType().InvokeMember("Visible", BindingFlags.SetProperty, null, HidSheet, new object[] { Excel.XlSheetVisibility.xlSheetVeryHidden });
														SheetItem.Tag = HiddenVery;
														SheetItem.SetValue(0, SheetItem.GetValue(0).ToString() + " [VeryHidden]");
													}
													finally
													{
														if (HidSheet != null)
														{
															ObroVik.AddIns.Common.obdelixUtils.ReleaseComObject(HidSheet);
														}
														ObroVik.AddIns.Common.obdelixUtils.ReleaseComObject(sheets);
													}
												}
											}
										}
									}
									else
									{
										MessageBox.Show("You should allocate a sheet which you want to hide.", MessageBoxCaption, 
											MessageBoxButtons.OK, MessageBoxIcon.Information);
									}
								}
							}
							catch
							{ // We cannot hide the only visible worksheet in a workbook.
								MessageBox.Show("A workbook must contain at least one visible worksheet.\n\rTo hide, delete, or move the selected sheet(s),\n\r You must first insert a new sheet or unhide a sheet that is already hidden.",
									MessageBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Information);
							}
							break;
					}
				}
				finally
				{
					// The workbook variable is reused through the loop, so this releases the
					// workbook looked up last, together with the collection.
					if (workbook != null)
					{
						ObroVik.AddIns.Common.obdelixUtils.ReleaseComObject(workbook);
					}
					ObroVik.AddIns.Common.obdelixUtils.ReleaseComObject(workbooks);
				}
			}
			finally
			{
				// Runs even if a branch throws: the flag is cleared, the two handlers detached at
				// the start are attached again, redrawing resumes and Excel's screen updating is
				// turned back on.
				dosort = false;
				trLeft.SelectionChanged += new System.EventHandler(this.trLeft_SelectionChanged);
				trLeft.FocusedNodeChanged += new FocusedNodeChangedEventHandler(this.trLeft_FocusedNodeChanged);
				trLeft.EndUpdate();
				((Excel._Application)this.ExcelAppObj).ScreenUpdating = true;
				trLeft.Focus();
			}
		}

		/// <summary>
		/// Runs after every mouse release on the tree. A right click with no modifier in the normal
		/// state keeps a multi-selection if the clicked node is part of it, otherwise selects only
		/// that node, then updates item states and shows the context menu. Ctrl+left toggles the
		/// clicked node and a plain left or middle click selects only it. In all cases the focused
		/// node is then activated in Excel.
		/// </summary>
		private void trLeft_MouseUp(object sender, MouseEventArgs e)
		//Create context menu
		{
			TreeList tl = sender as TreeList;
			Point p = tl.PointToClient(Control.MousePosition);
			TreeListHitInfo hi = tl.CalcHitInfo(p);
			if (e.Button == MouseButtons.Right && Control.ModifierKeys == Keys.None && tl.State == TreeListState.Regular)
			{
				if ((hi.HitInfoType == HitInfoType.Cell) || (hi.HitInfoType == HitInfoType.Row))
				{
					SavedFocused = tl.FocusedNode;

					// Right-clicking outside the current selection replaces it, so menu commands
					// act on the node under the pointer.
					if ((tl.Selection.Count < 1) || (!hi.Node.Selected))
					{
						tl.Selection.Clear();
						tl.FocusedNode = hi.Node;
						hi.Node.Selected = true;
					}
					NeedRestoreFocused = false;
					EnableItemMemuButton();
					this.mnuPopup.ShowPopup(Control.MousePosition);
				}
			}

			if (e.Button == MouseButtons.Left && Control.ModifierKeys == Keys.Control)
			{
				if ((hi.HitInfoType == HitInfoType.Cell) || (hi.HitInfoType == HitInfoType.Row) ||
					(hi.HitInfoType == HitInfoType.Button))
				{
					// Completes the Ctrl toggle begun in MouseDown: a node that was selected was
					// cleared there and stays cleared (NodeSelection true gives false); one that
					// was not becomes selected.
					hi.Node.Selected = !NodeSelection;
				}
			}

			if (e.Button == MouseButtons.Left || e.Button == MouseButtons.Middle)
			{
				if (Control.ModifierKeys == Keys.None)
				{
					if ((hi.HitInfoType == HitInfoType.Cell) || (hi.HitInfoType == HitInfoType.Row) ||
						(hi.HitInfoType == HitInfoType.Button))
					{
						tl.Selection.Clear();
						tl.FocusedNode = hi.Node;
						hi.Node.Selected = true;
					}
				}
			}
			FocusedNodeChanged();
			trLeft.Focus();
		}

		//Rename sheet or workbook / as with MouseClick and as with MouseDoubleClick
		private void trLeft_MouseDoubleClick(object sender, MouseEventArgs e)
		{
			// Clears the click flag so trLeft_ShowingEditor lets this editor open. WinForms raises
			// MouseClick before MouseDoubleClick, so the flag set by the first click is already
			// false here.
			mouseNotDoubleClick = false;
			this.trLeft.ShowEditor();
		}

		private void trLeft_MouseClick(object sender, MouseEventArgs e)
		{
			// Marks a single click; any editor the tree tries to open on this click is cancelled
			// in trLeft_ShowingEditor.
			mouseNotDoubleClick = true;
		}

		/// <summary>
		/// Ctrl+left remembers whether the node was selected and clears it if so; MouseUp finishes
		/// the toggle. A plain click on an unselected node makes it the only selection, while a
		/// click on a node already selected keeps the multi-selection so it can be dragged as a
		/// whole. Item states are refreshed either way.
		/// </summary>
		private void trLeft_MouseDown(object sender, MouseEventArgs e)
		{
			TreeList tl = sender as TreeList;
			Point p = tl.PointToClient(Control.MousePosition);
			TreeListHitInfo hi = tl.CalcHitInfo(p);
			if (e.Button == MouseButtons.Left && Control.ModifierKeys == Keys.Control)
			{
				if ((hi.HitInfoType == HitInfoType.Cell) || (hi.HitInfoType == HitInfoType.Row) ||
					(hi.HitInfoType == HitInfoType.Button))
				{
					NodeSelection = hi.Node.Selected;
					if (hi.Node.Selected)
					{
						hi.Node.Selected = false;
					}
				}
			}

			if (e.Button == MouseButtons.Left || e.Button == MouseButtons.Middle)
			{
				if (Control.ModifierKeys == Keys.None)
				{
					if ((hi.HitInfoType == HitInfoType.Cell) || (hi.HitInfoType == HitInfoType.Row) ||
						(hi.HitInfoType == HitInfoType.Button))
					{
						if (!hi.Node.Selected)
						{
							tl.Selection.Clear();
							tl.FocusedNode = hi.Node;
							hi.Node.Selected = true;
						}
					}
				}
			}
			EnableItemMemuButton();
		}

		private void trLeft_MouseMove(object sender, MouseEventArgs e)
		{
		}

		private void barBtnCopySheet_ItemClick(object sender, ItemClickEventArgs e)
		{
		}

		private void trLeft_SelectionChanged(object sender, System.EventArgs e)
		{
			EnableItemMemuButton();
		}

		/// <summary>
		/// Sets which items apply to the selection. Unhide needs at least one hidden or very hidden
		/// sheet among the selected sheets or the children of selected workbooks, and hide and very
		/// hidden need at least one visible one. Items that add a sheet need the selection to cover
		/// one workbook. Rename, Print, Save As and caption editing are on only for a single
		/// selection; with nothing selected those keep their state.
		/// </summary>
		private void EnableItemMemuButton()
		{
			TreeListMultiSelection SelArray = this.trLeft.Selection;
			bool EnableHided = false;
			bool EnableNoHided = false;
			bool EnableAdd = true;
			if (SelArray.Count == 1)
			{
				trLeft.Columns[0].OptionsColumn.AllowEdit = true;
				if (SelArray[0].Level == 0)
				{
					foreach (TreeListNode item in SelArray[0].Nodes)
					{
						if (item.Tag == Hidden || item.Tag == HiddenVery)
						{
							EnableHided = true;
						}
						else
						{
							EnableNoHided = true;
						}
					}
				}
				else
				{
					if (SelArray[0].Tag == Hidden || SelArray[0].Tag == HiddenVery)
					{
						EnableHided = true;
					}
					else
					{
						EnableNoHided = true;
					}
				}
				this.saveAsExecute.Enabled = true;
				this.barBtRename.Enabled = true;
				this.barBtnPrint.Enabled = true;
			}
			else
			{
				if (SelArray.Count > 1)
				{
					int selectedWorkbookCount = 0;
					int sheetGroupCount = 0;
					int saveParentNodeId = -1;
					trLeft.Columns[0].OptionsColumn.AllowEdit = false;
					for (int i = 0; i < SelArray.Count; i++)
					{
						if (SelArray[i].Level == 0)
						{
							selectedWorkbookCount += 1;
							foreach (TreeListNode item in SelArray[i].Nodes)
							{
								if (item.Tag == Hidden || item.Tag == HiddenVery)
								{
									EnableHided = true;
								}
								else
								{
									EnableNoHided = true;
								}
							}
						}
						else
						{
							if (SelArray[i].Tag == Hidden || SelArray[i].Tag == HiddenVery)
							{
								EnableHided = true;
							}
							else
							{
								EnableNoHided = true;
							}
							// Counts runs of consecutive selected sheets with the same parent.
							// Sheets from A, A, B give parent ids a, a, b and a count of 2, so
							// adding a sheet is disabled.
							if (saveParentNodeId != SelArray[i].ParentNode.Id)
							{
								sheetGroupCount += 1;
							}
							saveParentNodeId = SelArray[i].ParentNode.Id;
						}
					}
					if (selectedWorkbookCount > 1 || sheetGroupCount > 1)
					{
						EnableAdd = false;
					}
					this.barBtRename.Enabled = false;
					this.barBtnPrint.Enabled = false;
					this.saveAsExecute.Enabled = false;
				}
			}
			this.barBtVeryHidden.Enabled = EnableNoHided;
			this.barButtonItem8.Enabled = EnableNoHided;
			this.barButtonItem7.Enabled = EnableHided;
			this.miChart.Enabled = EnableAdd;
			this.miWSheet.Enabled = EnableAdd;
			this.miMacros.Enabled = EnableAdd;
			this.miMacrosInt.Enabled = EnableAdd;
			this.miDialog.Enabled = EnableAdd;
			// Items from index 6 on in mnuNew are the template entries added in
			// OBDELIXExcelTaskPane1_Shown. They follow the same rule as the other items that add
			// sheets.
			for (int i = 6; i < this.mnuNew.ItemLinks.Count; i++)
			{
				mnuNew.ItemLinks[i].Item.Enabled = EnableAdd;
			}
		}

		/// <summary>
		/// Restores the focus saved in trLeft_MouseUp only when NeedRestoreFocused is set.
		/// </summary>
		private void mnuPopup_CloseUp(object sender, EventArgs e)
		{
			if (NeedRestoreFocused)
			{
				this.trLeft.FocusedNode = SavedFocused;
			}
		}

		/// <summary>
		/// Moves sheets in Excel into the order of each workbook's child nodes: the first child
		/// goes before Excel's first sheet, then each child is moved after the one before it. For
		/// nodes C, A, B and Excel order A, B, C, C moves to the front and A then B follow it. Very
		/// hidden sheets are shown for each Move and hidden again. Afterwards the sheet that was
		/// active is activated again, with screen updating off during the work.
		/// </summary>
		private void SetPosLikeInTree()
		{
			object activeSheet = null;
			Excel._Workbook vBook = ((Excel._Application)ExcelAppObj).ActiveWorkbook;
			if (vBook != null)
			{
				try
				{
					((Excel._Application)ExcelAppObj).ScreenUpdating = false;
					string currentBook = vBook.Name;
					activeSheet = ((Excel._Application)ExcelAppObj).ActiveSheet;
					string currentSheet = (string)activeSheet.GetType().InvokeMember("Name", BindingFlags.GetProperty, null, activeSheet, null);

					TreeListNode curWbook = null;
					TreeListNode curSheet = null;
					for (int i = 0; i < trLeft.Nodes.Count; i++)
					{
						curWbook = trLeft.Nodes[i];
						Excel._Workbook workbook = null;
						Excel.Sheets sheets = null;
						object sheet = null;
						object beforeSheet = null;
						Excel.Workbooks workbooks = ((Excel._Application)ExcelAppObj).Workbooks;
						if (workbooks != null)
						{
							try
							{
								workbook = workbooks.get_Item(curWbook.GetValue(0).ToString());
								sheets = workbook.Sheets;
								// sheets[1] is the current first tab, the anchor for the first
								// child node.
								beforeSheet = sheets[1];
								sheet = sheets[GetNodeSheetName(curWbook.Nodes[0])];
								if (curWbook.Nodes[0].Tag == HiddenVery)
								{
									sheet.GetType().InvokeMember("Visible", BindingFlags.SetProperty, null, sheet, new object[] { true });
									sheet.GetType().InvokeMember("Move", BindingFlags.InvokeMethod, null, sheet, new object[] { beforeSheet, Type.Missing });
									sheet.GetType().InvokeMember("Visible", BindingFlags.SetProperty, null, sheet, new object[] { Excel.XlSheetVisibility.xlSheetVeryHidden });
								}
								else
								{
									sheet.GetType().InvokeMember("Move", BindingFlags.InvokeMethod, null, sheet, new object[] { beforeSheet, Type.Missing });
								}
								// Each placed sheet becomes the anchor the next one is moved
								// after; the loop also moves the first child after itself, which
								// leaves it in place.
								beforeSheet = sheet;
								for (int j = 0; j < curWbook.Nodes.Count; j++)
								{
									curSheet = curWbook.Nodes[j];
									sheet = sheets[GetNodeSheetName(curSheet)];
									if (curSheet.Tag == HiddenVery)
									{
										sheet.GetType().InvokeMember("Visible", BindingFlags.SetProperty, null, sheet, new object[] { true });
										sheet.GetType().InvokeMember("Move", BindingFlags.InvokeMethod, null, sheet, new object[] { Type.Missing, beforeSheet });
										sheet.GetType().InvokeMember("Visible", BindingFlags.SetProperty, null, sheet, new object[] { Excel.XlSheetVisibility.xlSheetVeryHidden });
									}
									else
									{
										sheet.GetType().InvokeMember("Move", BindingFlags.InvokeMethod, null, sheet, new object[] { Type.Missing, beforeSheet });
									}
									beforeSheet = sheet;
								}
							}
							finally
							{
								if (sheet != null)
								{
									ObroVik.AddIns.Common.obdelixUtils.ReleaseComObject(sheet);
								}
								if (beforeSheet != null)
								{
									ObroVik.AddIns.Common.obdelixUtils.ReleaseComObject(beforeSheet);
								}
								if (sheets != null)
								{
									ObroVik.AddIns.Common.obdelixUtils.ReleaseComObject(sheets);
								}
								if (workbook != null)
								{
									ObroVik.AddIns.Common.obdelixUtils.ReleaseComObject(workbook);
								}
								ObroVik.AddIns.Common.obdelixUtils.ReleaseComObject(workbooks);
							}
						}
					}
					vBook = ((Excel._Application)ExcelAppObj).Workbooks.get_Item(currentBook);
					activeSheet = vBook.Sheets[currentSheet];
					activeSheet.GetType().InvokeMember("Activate", BindingFlags.GetProperty, null, activeSheet, null);
				}
				finally
				{
					if (activeSheet != null)
					{
						ObroVik.AddIns.Common.obdelixUtils.ReleaseComObject(activeSheet);
					}
					ObroVik.AddIns.Common.obdelixUtils.ReleaseComObject(vBook);
					((Excel._Application)ExcelAppObj).ScreenUpdating = true;
				}
			}
		}

		/// <summary>
		/// Turns a node caption back into the Excel sheet name by cutting the suffix its Tag
		/// implies. "Data [Hidden]" has length 13, "[Hidden]" is found at 13 - 8 = 5, and Remove(4,
		/// 9) leaves "Data"; "Data [VeryHidden]" (17) loses 13 characters from index 4 the same
		/// way. Nodes without a marker Tag return the caption unchanged.
		/// </summary>
		private string GetNodeSheetName(TreeListNode NodeSheet)
		{
			string sheetname = NodeSheet.GetValue(0).ToString();
			if (NodeSheet.Tag == Hidden)
			{
				int len = sheetname.Length;
				if (sheetname.IndexOf("[Hidden]", len - 8, 8) >= 0)
				{
					sheetname = sheetname.Remove(len - 9, 9);
				}
			}
			if (NodeSheet.Tag == HiddenVery)
			{
				int len = sheetname.Length;
				if (sheetname.IndexOf("[VeryHidden]", len - 12, 12) >= 0)
				{
					sheetname = sheetname.Remove(len - 13, 13);
				}
			}
			return sheetname;
		}

		/// <summary>
		/// Sorts sheets by name inside each workbook that has a selected node, then applies the new
		/// order in Excel. A temporary column at index 2 receives the bare sheet names through
		/// FillSortColumn, the tree is sorted on it, and the column is removed again.
		/// SetPosLikeInTree then moves the Excel sheets to match.
		/// </summary>
		private void Sort_Click(object sender, ItemClickEventArgs e)
		{
			TreeListMultiSelection SelArray = this.trLeft.Selection;
			if (SelArray.Count > 0)
			{
				SortOrder so = SortOrder.None;
				try
				{
					if (e.Item.Tag.ToString() == "400")
					{
						so = SortOrder.Ascending;
					}
					if (e.Item.Tag.ToString() == "410")
					{
						so = SortOrder.Descending;
					}
					sorting = true;
					trLeft.Columns.Add();
					for (int i = 0; i < SelArray.Count; i++)
					{
						TreeListNode selItem = SelArray[i];
						if (this.Item != null)
						{
							if (selItem.Level == 1)
							{
								// A sheet whose workbook is also selected is skipped because the
								// workbook entry fills all its children. A null value in column 2
								// means that workbook has not been filled yet, so a second
								// selected sheet of the same workbook does not fill it again.
								if (!selItem.ParentNode.Selected)
								{
									if (selItem.GetValue(2) == null)
									{
										FillSortColumn(selItem.ParentNode);
									}
								}
							}
							else
							{
								FillSortColumn(selItem);
							}
						}
					}
					trLeft.BeginSort();
					trLeft.Columns[2].SortOrder = so;
					trLeft.EndSort();
					// The sort order is reset before the column is removed; the sorted node order
					// stays in the tree.
					trLeft.Columns[2].SortOrder = SortOrder.None;
					trLeft.Columns.Remove(trLeft.Columns[2]);
					SetPosLikeInTree();
				}
				finally
				{
					sorting = false;
					trLeft.Focus();
				}
			}
		}

		/// <summary>
		/// Writes each child's bare sheet name into column 2 as its sort key.
		/// </summary>
		private void FillSortColumn(TreeListNode selectItem)
		{
			for (int i = 0; i < selectItem.Nodes.Count; i++)
			{
				TreeListNode curWkbookSheet = selectItem.Nodes[i];
				trLeft.BeginUpdate();
				curWkbookSheet.SetValue(2, this.GetNodeSheetName(curWkbookSheet));
				trLeft.EndUpdate();
			}
		}

		/// <summary>
		/// On a sheet node shows Excel's Save As dialog, on a workbook node the Save Workbook
		/// dialog; both act on the active workbook. The tree is rebuilt only when Show returns
		/// true, which means the user confirmed. Exceptions are caught and dropped.
		/// </summary>
		private void saveAsExecute_ItemClick(object sender, ItemClickEventArgs e)
		{
			try
			{
				TreeListNode SaveItem = this.trLeft.FocusedNode;
				Excel.Dialog dialog = null;
				Excel.Dialogs dialogs = ((Excel._Application)ExcelAppObj).Dialogs;
				if ((dialogs != null) && (SaveItem != null))
				{
					try
					{
						if (SaveItem.Level == 1)
						{
							dialog = dialogs[Excel.XlBuiltInDialog.xlDialogSaveAs];
							if (dialog.Show(Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing))
							{
								GetAppContents(null, false);
							}
						}
						else
						{
							dialog = dialogs[Excel.XlBuiltInDialog.xlDialogSaveWorkbook];
							if (dialog.Show(Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing))
							{
								GetAppContents(null, false);
							}
						}
					}
					finally
					{
						if (dialog != null)
						{
							ObroVik.AddIns.Common.obdelixUtils.ReleaseComObject(dialog);
						}
						ObroVik.AddIns.Common.obdelixUtils.ReleaseComObject(dialogs);
					}
				}
				trLeft.Focus();
			}
			catch { }
		}

		/// <summary>
		/// Saves every workbook that has a selected node, using FillMultiSelectArray. An error is
		/// shown and ends the saving.
		/// </summary>
		private void barBtSave_ItemClick(object sender, ItemClickEventArgs e)
		{
			try
			{
				foreach (object selArrayItem in this.FillMultiSelectArray())
				{
					TreeListNode SaveItem = selArrayItem as TreeListNode;
					if (SaveItem != null)
					{
						Excel._Workbook vBook = null;
						Excel.Workbooks workbooks = ((Excel._Application)ExcelAppObj).Workbooks;
						if (workbooks != null)
						{
							try
							{
								// Each workbook is looked up by its node caption and saved under
								// its current name.
								vBook = workbooks.get_Item(SaveItem.GetValue(0).ToString());
								vBook.Save();
							}
							finally
							{
								ObroVik.AddIns.Common.obdelixUtils.ReleaseComObject(workbooks);
								if (vBook != null)
								{
									ObroVik.AddIns.Common.obdelixUtils.ReleaseComObject(vBook);
								}
							}
						}
					}
				}
				trLeft.Focus();
				GetAppContents(null, false);
			}
			catch (Exception ex)
			{
				MessageBox.Show((ex.InnerException ?? ex).Message, MessageBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
		}

		/// <summary>
		/// Reduces the selection to workbook nodes: every selected workbook, and the parent of each
		/// selected sheet whose workbook is not selected. A parent is added only when the previous
		/// entry is a workbook or a sheet of another workbook, so a selection of two sheets of A
		/// and one of B gives A and B.
		/// </summary>
		private object[] FillMultiSelectArray()
		{
			TreeListMultiSelection SelArray = this.trLeft.Selection;
			object[] selMultiArray = new object[0];
			int selMultiIndex = 0;
			for (int i = 0; i < SelArray.Count; i++)
			{
				if (SelArray[i].Level == 0)
				{
					Array.Resize(ref selMultiArray, selMultiIndex + 1);
					selMultiArray[selMultiIndex] = SelArray[i];
					selMultiIndex++;
				}
				else
				{
					if (!SelArray[i].ParentNode.Selected)
					{
						if (i != 0)
						{
							if (SelArray[i - 1].Level == 0)
							{
								Array.Resize(ref selMultiArray, selMultiIndex + 1);
								selMultiArray[selMultiIndex] = SelArray[i].ParentNode;
								selMultiIndex++;
							}
							else
							{
								if (SelArray[i].ParentNode.Id != SelArray[i - 1].ParentNode.Id)
								{
									Array.Resize(ref selMultiArray, selMultiIndex + 1);
									selMultiArray[selMultiIndex] = SelArray[i].ParentNode;
									selMultiIndex++;
								}
							}
						}
						else
						{
							Array.Resize(ref selMultiArray, selMultiIndex + 1);
							selMultiArray[selMultiIndex] = SelArray[i].ParentNode;
							selMultiIndex++;
						}
					}
				}
			}
			return selMultiArray;
		}

		private void barBtRefresh_ItemClick(object sender, ItemClickEventArgs e)
		{
			GetAppContents(null, false);
			trLeft.Focus();
		}

		private void barBtnPageSetup_ItemClick(object sender, ItemClickEventArgs e)
		{
			try
			{
				Excel.Dialog dialog = null;
				Excel.Dialogs dialogs = ((Excel._Application)ExcelAppObj).Dialogs;
				if (dialogs != null)
				{
					try
					{
						dialog = dialogs[Excel.XlBuiltInDialog.xlDialogPageSetup];
						dialog.Show(Type.Missing, Type.Missing, Type.Missing, Type.Missing,
							Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing,
							Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing,
							Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing,
							Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing,
							Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);
					}
					finally
					{
						if (dialog != null)
						{
							ObroVik.AddIns.Common.obdelixUtils.ReleaseComObject(dialog);
						}
						ObroVik.AddIns.Common.obdelixUtils.ReleaseComObject(dialogs);
						trLeft.Focus();
					}
				}
			}
			catch { }
		}

		private void barBtnPrint_ItemClick(object sender, ItemClickEventArgs e)
		{
			try
			{
				Excel.Dialog dialog = null;
				Excel.Dialogs dialogs = ((Excel._Application)ExcelAppObj).Dialogs;
				if (dialogs != null)
				{
					try
					{
						dialog = dialogs[Excel.XlBuiltInDialog.xlDialogPrint];
						dialog.Show(Type.Missing, Type.Missing, Type.Missing, Type.Missing,
							Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing,
							Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing,
							Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing,
							Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing,
							Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);
					}
					finally
					{
						if (dialog != null)
						{
							ObroVik.AddIns.Common.obdelixUtils.ReleaseComObject(dialog);
						}
						ObroVik.AddIns.Common.obdelixUtils.ReleaseComObject(dialogs);
						trLeft.Focus();
					}
				}
			}
			catch { }
		}

		private void barBtOpen_ItemClick(object sender, ItemClickEventArgs e)
		{
			((Excel._Application)ExcelAppObj).ScreenUpdating = false;
			try
			{
				Excel.Dialog dialog = null;
				Excel.Dialogs dialogs = ((Excel._Application)ExcelAppObj).Dialogs;
				if (dialogs != null)
				{
					try
					{
						dialog = dialogs[Excel.XlBuiltInDialog.xlDialogOpen];
						try
						{
							if (dialog.Show(Type.Missing, Type.Missing, Type.Missing, Type.Missing,
								Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing,
								Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing,
								Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing,
								Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing,
								Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing))
							{
								GetAppContents(null, false);
							}
						}
						catch (Exception ex)
						{
							MessageBox.Show(ex.Message, MessageBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
						}
					}
					finally
					{
						if (dialog != null)
						{
							ObroVik.AddIns.Common.obdelixUtils.ReleaseComObject(dialog);
						}
						ObroVik.AddIns.Common.obdelixUtils.ReleaseComObject(dialogs);
					}
				}
			}
			finally
			{
				((Excel._Application)ExcelAppObj).ScreenUpdating = true;
				trLeft.Focus();
			}
		}

		/// <summary>
		/// Opens the caption editor directly, clearing the click flag first so trLeft_ShowingEditor
		/// does not cancel it; with no open workbook nothing happens.
		/// </summary>
		private void barBtRename_ItemClick(object sender, ItemClickEventArgs e)
		{
			if (isOpenWBExists())
			{
				mouseNotDoubleClick = false;
				this.trLeft.ShowEditor();
			}
		}

		/// <summary>
		/// Caption text shown when editing began, without any hidden suffix; SetNewName compares it
		/// with newName to see if anything changed.
		/// </summary>
		private string editName;
		/// <summary>
		/// Latest value typed in the editor, reset to empty when editing starts.
		/// </summary>
		private string newName;
		private int editNodeImageIndex;
		/// <summary>
		/// Node being edited, kept because focus can move before the editor closes.
		/// </summary>
		private TreeListNode editNode;

		/// <summary>
		/// The editor opens with the bare sheet name, without the suffix, and the node icon is set
		/// to 7 while editing. The old icon index is kept in editNodeImageIndex and restored in
		/// trLeft_HiddenEditor.
		/// </summary>
		private void trLeft_ShownEditor(object sender, System.EventArgs e)
		{
			this.newName = string.Empty;
			this.barBtRename.Enabled = false;
            editNode = this.trLeft.FocusedNode;
            editNodeImageIndex = editNode.StateImageIndex;
			editName = this.GetNodeSheetName(editNode);
			trLeft.ActiveEditor.EditValue = editName;
			editNode.StateImageIndex = 7;
		}

		/// <summary>
		/// Applies the rename to Excel through SetNewName, then restores the icon saved when
		/// editing began and enables Rename again.
		/// </summary>
		private void trLeft_HiddenEditor(object sender, System.EventArgs e)
		{
			this.SetNewName(editNode);
            editNode.StateImageIndex = editNodeImageIndex;
            this.barBtRename.Enabled = true;
		}

		/// <summary>
		/// Tracks each keystroke so newName holds the edited text even if the cell value is not
		/// committed.
		/// </summary>
		private void repositoryItemTextEdit1_EditValueChanged(object sender, System.EventArgs e)
		{
			this.newName = this.trLeft.EditingValue.ToString();
		}

		private void trLeft_CellValueChanged(object sender, CellValueChangedEventArgs e)
		{
			this.newName = e.Value.ToString();
		}
		/// <summary>
		/// Applies the edited caption to Excel. A workbook node is saved under the new name with
		/// SaveAs, leaving any name conflict to the user, and the caption becomes the Name Excel
		/// reports afterwards. A sheet node gets the new name, cut to 31 characters, and its
		/// caption is rebuilt with any hidden suffix. An unchanged, empty or blank name, or a
		/// failed rename, puts the old caption back.
		/// </summary>
		private void SetNewName(TreeListNode Item)
		{
			Excel._Workbook workbook = null;
			Excel.Sheets sheets = null;
			object currSheet = null;
			Excel.Workbooks workbooks = ((Excel._Application)ExcelAppObj).Workbooks;
			if (workbooks != null)
			{
				try
				{
					switch (Item.Level)
					{
						case 0: //SaveAs
							if (editName != newName && newName != null && newName.Trim() != string.Empty)
							{
								// editName holds the workbook's caption, which is its Excel name.
								workbook = workbooks.get_Item(editName);
								try
								{
									if (newName == null || newName.Trim() == string.Empty)
									{
										newName = editName;
									}
									workbook.SaveAs(newName, Type.Missing, Type.Missing, Type.Missing,
										Type.Missing, Type.Missing, Excel.XlSaveAsAccessMode.xlNoChange,
										Excel.XlSaveConflictResolution.xlUserResolution, Type.Missing,
										Type.Missing, Type.Missing);
									// After SaveAs, Excel's Name can differ from the typed text,
									// for example by gaining a file extension, so the caption is
									// taken from Excel.
									newName = workbook.Name;
									if (workbook.Saved)
									{
										Item.SetValue(0, newName);
									}
									else
									{
										Item.SetValue(0, newName);
									}
								}
								catch (COMException)
								{
									Item.SetValue(0, editName);
								}
							}
							else
							{
								Item.SetValue(0, editName);
							}
							break;
						case 1:
							if (editName != newName && newName != null && newName.Trim() != string.Empty)
							{
								try
								{
									workbook = workbooks.get_Item(Item.ParentNode.GetValue(0).ToString());
									if (newName.Length > 31)
									{
										// Rename sheet cannot be longer 31 char's
										newName = newName.Remove(31, newName.Length - 31);
									}
									sheets = workbook.Sheets;
									currSheet = sheets[editName];
									currSheet.GetType().InvokeMember("Name", BindingFlags.SetProperty, null, currSheet, new object[] { newName });
									// Reads the name back so the caption shows what Excel
									// accepted.
									newName = (string)currSheet.GetType().InvokeMember("Name", BindingFlags.GetProperty, null, currSheet, null);
									SetNameHidden(Item, newName);
								}
								catch
								{
									SetNameHidden(Item, editName);
								}
							}
							else
							{
								SetNameHidden(Item, editName);
							}
							break;
					}
				}
				finally
				{
					if (currSheet != null)
					{
						ObroVik.AddIns.Common.obdelixUtils.ReleaseComObject(currSheet);
					}
					if (sheets != null)
					{
						ObroVik.AddIns.Common.obdelixUtils.ReleaseComObject(sheets);
					}
					if (workbook != null)
					{
						ObroVik.AddIns.Common.obdelixUtils.ReleaseComObject(workbook);
					}
					ObroVik.AddIns.Common.obdelixUtils.ReleaseComObject(workbooks);
				}
			}
		}

		/// <summary>
		/// Writes the caption for a sheet node, appending " [Hidden]" or " [VeryHidden]" to match
		/// its Tag so GetNodeSheetName can strip it later.
		/// </summary>
		private void SetNameHidden(TreeListNode Item, string sheetname)
		{
			// if Tag != Nothing and == Hidden or HiddenVery then Sheet is hidden
			if (Item.Tag == Hidden || Item.Tag == HiddenVery)
			{
				if (Item.Tag == Hidden)
				{
					Item.SetValue(0, sheetname + " [Hidden]");
				}
				else
				{
					Item.SetValue(0, sheetname + " [VeryHidden]");
				}
			}
			else
			{
				Item.SetValue(0, sheetname);
			}
		}
		/// <summary>
		/// Copies or moves the dragged sheets in Excel to the drop position and then rebuilds the
		/// tree from Excel. A selected sheet is handled only when its workbook is not selected; a
		/// selected workbook has each of its sheets handled. An error on one node is shown and the
		/// next one is still processed. The finally block rebuilds the tree, clears dosort and
		/// turns screen updating back on.
		/// </summary>
		private void trLeft_DragDrop(object sender, DragEventArgs e)
		{
			this.dosort = true;
			TreeListNode dragNode, targetNode;
			TreeList _tl = sender as TreeList;
			Point p = _tl.PointToClient(new Point(e.X, e.Y));
			targetNode = _tl.CalcHitInfo(p).Node;

			Excel.Workbooks workbooks = ((Excel._Application)ExcelAppObj).Workbooks;
			if (workbooks != null)
			{
				try
				{
					AddIn.ExcelApp.ScreenUpdating = false;
					TreeListMultiSelection selArray = _tl.Selection;
					for (int i = 0; i < selArray.Count; i++)
					{
						dragNode = selArray[i];
						try
						{
							// The sheet target is the node under the drop point, read once before
							// the loop, so every dragged sheet is placed against the same target.
							if (dragNode != null && dragNode.Level == 1 && !dragNode.ParentNode.Selected)
							{
								this.DoCopyMove(e, dragNode, targetNode, workbooks);
							}
							if (dragNode != null && dragNode.Level == 0)
							{
								foreach (TreeListNode child in dragNode.Nodes)
								{
									if (child != null)
									{
										this.DoCopyMove(e, child, targetNode, workbooks);
									}
								}
							}
						}
						catch (Exception ex)
						{
							MessageBox.Show((ex.InnerException ?? ex).Message, MessageBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
						}
					}
					// No effect is reported back, so the tree does not move nodes itself; the
					// rebuild in the finally block shows the result in Excel instead.
					e.Effect = DragDropEffects.None;
				}
				finally
				{
					this.GetAppContents(null, true);
					this.dosort = false;
					AddIn.ExcelApp.ScreenUpdating = true;
					ObroVik.AddIns.Common.obdelixUtils.ReleaseComObject(workbooks);
				}
			}
			trLeft.Focus();
		}

		/// <summary>
		/// Finds the source sheet through the drag node's workbook and the target workbook through
		/// the target node, or its parent for a sheet. Bit 8 of KeyState is the Ctrl key and
		/// selects Copy over Move. Excel's Copy and Move take Before then After, so Type.Missing in
		/// the first slot places the sheet after the anchor. dropTarget, set during the drag,
		/// chooses the anchor.
		/// </summary>
		private void DoCopyMove(DragEventArgs e, TreeListNode dragNode, TreeListNode targetNode, Excel.Workbooks workbooks)
		{
			Excel.Sheets sheets = null;
			Excel.Sheets targetSheets = null;
			object dragSheet = null;
			object beforSheet = null;
			object afterSheet = null;
			Excel._Workbook targetWbookCopied = null;
			object lastSheetSelect = null;
			Excel._Workbook workbook = workbooks.get_Item(dragNode.ParentNode.GetValue(0).ToString());
			if (workbook != null)
			{
				try
				{
					sheets = workbook.Sheets;
					dragSheet = sheets[GetNodeSheetName(dragNode)];
					// Excel cannot copy or move a very hidden sheet, so it is shown first. After
					// the operation, the active sheet of the target workbook, which is the sheet
					// just placed there, is set to very hidden again, and so is the source of a
					// copy.
					if (dragNode.Tag == HiddenVery)
					{
						dragSheet.GetType().InvokeMember("Visible", BindingFlags.SetProperty, null, dragSheet, new object[] { true });
					}
					if (targetNode.Level == 1)
					{
						targetWbookCopied = workbooks.get_Item(targetNode.ParentNode.GetValue(0).ToString());
					}
					else
					{
						targetWbookCopied = workbooks.get_Item(targetNode.GetValue(0).ToString());
					}
					targetSheets = targetWbookCopied.Sheets;
					// Above puts the sheet after the target sheet, Below puts it before, AsChild
					// puts it before the target workbook's first sheet.
					if (this.dropTarget == DropTarget.Above)
					{
						afterSheet = targetSheets[GetNodeSheetName(targetNode)];
						if ((e.KeyState & 8) == 8)
						{
							dragSheet.GetType().InvokeMember("Copy", BindingFlags.InvokeMethod, null, dragSheet, new object[] { Type.Missing, afterSheet });
						}
						else
						{
							dragSheet.GetType().InvokeMember("Move", BindingFlags.InvokeMethod, null, dragSheet, new object[] { Type.Missing, afterSheet });
						}
					}
					if (this.dropTarget == DropTarget.Below)
					{
						beforSheet = targetSheets[GetNodeSheetName(targetNode)];
						if ((e.KeyState & 8) == 8)
						{
							dragSheet.GetType().InvokeMember("Copy", BindingFlags.InvokeMethod, null, dragSheet, new object[] { beforSheet, Type.Missing });
						}
						else
						{
							dragSheet.GetType().InvokeMember("Move", BindingFlags.InvokeMethod, null, dragSheet, new object[] { beforSheet, Type.Missing });
						}
					}
					if (this.dropTarget == DropTarget.AsChild)
					{
						// AsChild means the pointer was over a workbook row, so its first sheet
						// node is the anchor.
						beforSheet = targetSheets[GetNodeSheetName(targetNode.Nodes[0])];
						if ((e.KeyState & 8) == 8)
						{
							dragSheet.GetType().InvokeMember("Copy", BindingFlags.InvokeMethod, null, dragSheet, new object[] { beforSheet, Type.Missing });
						}
						else
						{
							dragSheet.GetType().InvokeMember("Move", BindingFlags.InvokeMethod, null, dragSheet, new object[] { beforSheet, Type.Missing });
						}
					}
					if (dragNode.Tag == HiddenVery)
					{
						// After a copy or move Excel makes the placed sheet active in the target
						// workbook, so ActiveSheet is the new sheet.
						lastSheetSelect = targetWbookCopied.ActiveSheet;
						lastSheetSelect.GetType().InvokeMember("Visible", BindingFlags.SetProperty, null, lastSheetSelect, new object[] { Excel.XlSheetVisibility.xlSheetVeryHidden });
						if ((e.KeyState & 8) == 8)
						{
							dragSheet.GetType().InvokeMember("Visible", BindingFlags.SetProperty, null, dragSheet, new object[] { Excel.XlSheetVisibility.xlSheetVeryHidden });
						}
					}
				}
				finally
				{
					if (lastSheetSelect != null)
					{
						ObroVik.AddIns.Common.obdelixUtils.ReleaseComObject(lastSheetSelect);
					}
					if (afterSheet != null)
					{
						ObroVik.AddIns.Common.obdelixUtils.ReleaseComObject(afterSheet);
					}
					if (beforSheet != null)
					{
						ObroVik.AddIns.Common.obdelixUtils.ReleaseComObject(beforSheet);
					}
					if (dragSheet != null)
					{
						ObroVik.AddIns.Common.obdelixUtils.ReleaseComObject(dragSheet);
					}
					if (targetSheets != null)
					{
						ObroVik.AddIns.Common.obdelixUtils.ReleaseComObject(targetSheets);
					}
					if (sheets != null)
					{
						ObroVik.AddIns.Common.obdelixUtils.ReleaseComObject(sheets);
					}
					if (targetWbookCopied != null)
					{
						ObroVik.AddIns.Common.obdelixUtils.ReleaseComObject(targetWbookCopied);
					}
					ObroVik.AddIns.Common.obdelixUtils.ReleaseComObject(workbook);
				}
			}
		}

		/// <summary>
		/// Asks GetDragDropEffect whether the node under the pointer can take the drop and with
		/// which effect, so the pointer shows copy, move or no-drop.
		/// </summary>
		private void trLeft_DragOver(object sender, DragEventArgs e)
		{
			e.Effect = DragDropEffects.None;
			// The first assignment has no effect; the effect returned by
			// GetDragDropEffect is the one that counts.
			TreeListNode dragNode = e.Data.GetData(typeof(TreeListNode)) as TreeListNode;
			e.Effect = this.GetDragDropEffect(sender as TreeList, dragNode, e.KeyState);
		}

		/// <summary>
		/// Written by trLeft_CalcNodeDragImageIndex while the pointer moves and read by DoCopyMove
		/// on drop, so the last value computed during the drag decides where sheets land.
		/// </summary>
		private DropTarget dropTarget;

		/// <summary>
		/// Underlying values 0, 1 and 2, which trLeft_CalcNodeDragImageIndex stores as ints before
		/// casting back.
		/// </summary>
		private enum DropTarget
		{
			AsChild,
			Above,
			Below
		}

		/// <summary>
		/// Works out the drop position from where the pointer is. A workbook row always gives
		/// AsChild (0). A sheet row gives Above (1) in its lower half and Below (2) in its upper
		/// half, and a pointer exactly on the middle line keeps -1, which matches no case in
		/// DoCopyMove.
		/// </summary>
		private void trLeft_CalcNodeDragImageIndex(object sender, CalcNodeDragImageIndexEventArgs e)
		{
			int intDropTarget = -1;
		   TreeList _tl = sender as TreeList;
			// Uses the focused node as the dragged node only to test whether a drop is allowed
			// here; -1 means no drag image.
			if (GetDragDropEffect(_tl, _tl.FocusedNode, e.DragArgs.KeyState) == DragDropEffects.None)
			{
				e.ImageIndex = -1;
				return;
			}
			TreeListNode targetNode = e.Node;
			if (targetNode.Level == 0)
			{
				e.ImageIndex = 0;
				intDropTarget = (int)DropTarget.AsChild;
			}
			else
			{
				// Compares the pointer with the middle of the row: for a row from 40 to 58 the
				// middle is 49, so Y = 52 gives Above, Y = 45 gives Below and Y = 49 gives
				// neither.
				if (e.PtClient.Y > ((trLeft.CalcHitInfo(e.PtClient).Bounds.Top + trLeft.CalcHitInfo(e.PtClient).Bounds.Bottom) / 2))
				{
					e.ImageIndex = 0;
					intDropTarget = (int)DropTarget.Above;
				}
				if ((e.PtClient.Y < ((trLeft.CalcHitInfo(e.PtClient).Bounds.Top + trLeft.CalcHitInfo(e.PtClient).Bounds.Bottom) / 2)))
				{
					e.ImageIndex = 0;
					intDropTarget = (int)DropTarget.Below;
				}
			}
			dropTarget = (DropTarget)intDropTarget;
		}

		private void trLeft_CustomDrawNodeIndent(object sender, CustomDrawNodeIndentEventArgs e)
		{
		}

		/// <summary>
		/// Draws hidden and very hidden sheet names gray, or light gray on the focused node. While
		/// the tree does not have focus, the focused node gets a blue background and black text, or
		/// gray text when hidden, so the current node stays visible.
		/// </summary>
		private void trLeft_CustomDrawNodeCell(object sender, CustomDrawNodeCellEventArgs e)
		{
			if (e.Node.ParentNode != null)
			{
				if (e.Node.Tag == Hidden || e.Node.Tag == HiddenVery)
				{
					if (e.Node.Selected)
					{
						if (e.Node.Focused)
						{
							e.Appearance.ForeColor = Color.LightGray;
						}
						else
						{
							e.Appearance.ForeColor = Color.Gray;
						}
					}
					else
					{
						if (e.Node.Focused)
						{
							e.Appearance.ForeColor = Color.LightGray;
						}
						else
						{
							e.Appearance.ForeColor = Color.Gray;
						}
					}
				}
			}
			if (!trLeft.Focused)
			{
				if (e.Node.Focused)
				{
					e.Appearance.BackColor = Color.FromArgb(157, 195, 234);
					e.Appearance.ForeColor = Color.Black;
					if (e.Node.Tag == Hidden || e.Node.Tag == HiddenVery)
					{
						e.Appearance.ForeColor = Color.Gray;
					}
				}
			}
		}

		/// <summary>
		/// Decides the drop effect from the current mouse position, not from the event. No drop is
		/// allowed over empty space, over a selected node (which includes the dragged ones), or
		/// over a sheet whose workbook is selected; otherwise Ctrl (bit 8) gives Copy and no Ctrl
		/// gives Move, each with scrolling.
		/// </summary>
		private DragDropEffects GetDragDropEffect(TreeList tl, TreeListNode dragNode, int keyState)
		{
			TreeListNode target;
			// Compute the location of the screen point.
			Point p = tl.PointToClient(Control.MousePosition);
			target = tl.CalcHitInfo(p).Node;
			if ((dragNode != null) && (target != null) && (target.Selected == false))
			{
				if (target.Level == 1)
				{
					if (target.ParentNode.Selected == true)
						return DragDropEffects.None;
					if ((keyState & 8) == 8)
						return DragDropEffects.Copy | DragDropEffects.Scroll;
					else
						return DragDropEffects.Move | DragDropEffects.Scroll;
				}
				if ((keyState & 8) == 8)
					return DragDropEffects.Copy | DragDropEffects.Scroll;
				else
					return DragDropEffects.Move | DragDropEffects.Scroll;
			}
			return DragDropEffects.None;
		}

		/// <summary>
		/// Turns back on the commands and the tree window that OBDELIXBeforeCellEdit disabled.
		/// </summary>
		private void OBDELIXExcelTaskPane1_OBDELIXAfterCellEdit(object sender, ObroVik.XL.OBDELIXAfterCellEditEventArgs e)
		{
			barBtNew.Enabled = true;
			barBtOpen.Enabled = true;
			barBtRename.Enabled = true;
			barBtDelete.Enabled = true;
			barBtSortAZ.Enabled = true;
			barBtSortZA.Enabled = true;
			EnableWindow(this.trLeft.Handle, true);
		}

		/// <summary>
		/// While a cell is being edited in Excel, the tree window and the main commands are
		/// disabled so the pane cannot change workbooks during the edit. OBDELIXAfterCellEdit turns
		/// them back on.
		/// </summary>
		private void OBDELIXExcelTaskPane1_OBDELIXBeforeCellEdit(object sender, ObroVik.XL.OBDELIXBeforeCellEditEventArgs e)
		{
			trLeft.HideEditor();
			barBtNew.Enabled = false;
			barBtOpen.Enabled = false;
			barBtRename.Enabled = false;
			barBtDelete.Enabled = false;
			barBtSortAZ.Enabled = false;
			barBtSortZA.Enabled = false;
			EnableWindow(this.trLeft.Handle, false);
		}

		/// <summary>
		/// Win32 EnableWindow from user32.dll; a disabled window receives no mouse or keyboard
		/// input until it is enabled again.
		/// </summary>
		[DllImport("user32.dll", EntryPoint = "EnableWindow")]
		private static extern bool EnableWindow(IntPtr hWnd, bool bEnable);

		private void trLeft_FocusedNodeChanged(object sender, FocusedNodeChangedEventArgs e)
		{
		}

		/// <summary>
		/// Activates in Excel the workbook or sheet that the focused node points to; dosort tells
		/// the pane's other handlers meanwhile that the change is its own. Any failure rebuilds the
		/// tree, because a failure means the tree no longer matches Excel.
		/// </summary>
		private void FocusedNodeChanged()
		{
			try
			{
				if (trLeft.FocusedNode != null)
				{
					try
					{
						this.dosort = true;
						TreeListNode Item = trLeft.FocusedNode;
						Excel._Workbook workbook = null;
						Excel.Sheets sheets = null;
						object sheet = null;
						Excel.Workbooks workbooks = ((Excel._Application)ExcelAppObj).Workbooks;
						if (workbooks != null)
						{
							try
							{
								switch (Item.Level)
								{
									case 0:
										workbook = workbooks.get_Item(Item.GetValue(0).ToString());
										workbook.Activate();
										break;
									case 1:
										workbook = workbooks.get_Item(Item.ParentNode.GetValue(0).ToString());
										sheets = workbook.Sheets;
										sheet = sheets[GetNodeSheetName(Item)];
										sheet.GetType().InvokeMember("Activate", BindingFlags.InvokeMethod, null, sheet, null);
										break;
								}
							}
							finally
							{
								if (sheet != null)
								{
									ObroVik.AddIns.Common.obdelixUtils.ReleaseComObject(sheet);
								}
								if (sheets != null)
								{
									ObroVik.AddIns.Common.obdelixUtils.ReleaseComObject(sheets);
								}
								if (workbook != null)
								{
									ObroVik.AddIns.Common.obdelixUtils.ReleaseComObject(workbook);
								}
								ObroVik.AddIns.Common.obdelixUtils.ReleaseComObject(workbooks);
							}
						}
					}
					finally
					{
						this.dosort = false;
					}
				}
				trLeft.Focus();
			}
			catch
			{
				GetAppContents(null, false);
			}
		}

		/// <summary>
		/// Closes the workbook of the focused node, or of its parent for a sheet. The tree is
		/// rebuilt in the finally block whether Close succeeds, is cancelled at the save prompt or
		/// throws.
		/// </summary>
		private void barBtnCloseWbook_ItemClick(object sender, ItemClickEventArgs e)
		{
			TreeListNode Item = trLeft.FocusedNode;
			if (Item != null)
			{
				string curbook = string.Empty;
				if (Item.Level == 0)
				{
					curbook = Item.GetValue(0).ToString();
				}
				else
				{
					curbook = Item.ParentNode.GetValue(0).ToString();
				}
				Excel._Workbook workbook = null;
				Excel.Workbooks workbooks = ((Excel._Application)ExcelAppObj).Workbooks;
				if (workbooks != null)
				{
					try
					{
						workbook = workbooks.get_Item(curbook);
						workbook.Close(Type.Missing, Type.Missing, Type.Missing);
					}
					finally
					{
						GetAppContents(null, false);
						if (workbook != null)
						{
							ObroVik.AddIns.Common.obdelixUtils.ReleaseComObject(workbook);
						}
						ObroVik.AddIns.Common.obdelixUtils.ReleaseComObject(workbooks);
					}
				}
			}
			else
			{
				MessageBox.Show("You should allocate a workbook which you want to close.", MessageBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
			}
			trLeft.Focus();
		}

		/// <summary>
		/// Cancels a resize that would make the region narrower than 300 while the pane is wider
		/// than the new size: Width 350 and a new width of 280 give 70 &gt; 0, so the move is
		/// cancelled.
		/// </summary>
		private void OBDELIXExcelTaskPane1_OBDELIXSplitterMove(object sender, ObroVik.XL.OBDELIXExcelTaskPane.OBDELIXSplitterMoveEventArgs e)
		{
			if (e.NewRegionSize.Width < 300)
			{
				if ((this.Width - e.NewRegionSize.Width) > 0)
				{
					e.Cancel = true;
				}
			}
		}

		/// <summary>
		/// Shows the about form; when it returns Abort the pane is closed.
		/// </summary>
		private void taskPaneTemplate1_ObdelixAboutClick(object sender, System.EventArgs e)
		{
			using (ObdelixThreadInfo ti = new ObdelixThreadInfo())
			{
				if (ti.ShowAboutForm(false) == System.Windows.Forms.DialogResult.Abort)
				{
					this.Close();
				}
			}
		}

		private void taskPaneTemplate1_ObdelixHelpClick(object sender, System.EventArgs e)
		{
            // Opens the help file named in Consts.HelpFilename.
            obdelixHtmlHelp.ShowHelp(Consts.HelpFilename);
		}

		private void taskPaneTemplate1_ObdelixSupportClick(object sender, System.EventArgs e)
		{
			using (ObdelixThreadInfo ti = new ObdelixThreadInfo())
			{
				// The string from GenerateSupportMail goes to Process.Start, which lets the shell
				// pick the program for it.
				String uri = ti.GenerateSupportMail();
				Process.Start(uri);
			}
		}

		private void taskPaneTemplate1_ObdelixActivateClick(object sender, System.EventArgs e)
		{
			using (ObdelixThreadInfo ti = new ObdelixThreadInfo())
			{
                string helpFilename = Consts.HelpFilename;
                // When Method2 returns true, the activate button is hidden for the rest of the
                // session.
                if (ti.AppObject.Method2("Workbook Manager for Microsoft Excel", helpFilename, "Excel"))
                {
                    this.taskPaneTemplate1.ShowActivateButton = BarItemVisibility.Never;
                }
			}
		}

		private void taskPaneTemplate1_ObdelixLogoClick(object sender, System.EventArgs e)
		{
			// Opens a fixed web address through the shell in the default browser.
			Process.Start("http://www.workbook-tools.example/excel-worksheets-manager-addins/index.php?r1=visitsite&r2=explorer&r3=about");
		}

		/// <summary>
		/// Builds one Keys value from the key code and the modifier flags and compares it with the
		/// item shortcuts, then calls the matching handler directly with that item as e.Item, so
		/// Tag-based handlers still see the right Tag. Ctrl+N is Keys.N (0x4E) plus Keys.Control
		/// (0x20000), which equals miNewWBook's shortcut key 0x2004E.
		/// </summary>
		private void trLeft_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			int iKey = (int)e.KeyCode;
			if (e.Control)
			{
				iKey = iKey + (int)Keys.Control;
			}
			if (e.Alt)
			{
				iKey = iKey + (int)Keys.Alt;
			}
			if (e.Shift)
			{
				iKey = iKey + (int)Keys.Shift;
			}
			if (iKey == (int)barBtDelete.ItemShortcut.Key)
			{
				ItemClickEventArgs _e = new ItemClickEventArgs(barBtDelete, null);
				barBtCommonMnu_ItemClick(null, _e);
			}
			if (iKey == (int)miNewWBook.ItemShortcut.Key)
			{
				ItemClickEventArgs _e = new ItemClickEventArgs(miNewWBook, null);
				miNewWBook_ItemClick(null, _e);
			}
			if (iKey == (int)miWSheet.ItemShortcut.Key)
			{
				ItemClickEventArgs _e = new ItemClickEventArgs(miWSheet, null);
				miSheet_ItemClick(null, _e);
			}
			if (iKey == (int)barBtnPrint.ItemShortcut.Key)
			{
				ItemClickEventArgs _e = new ItemClickEventArgs(barBtnPrint, null);
				barBtnPrint_ItemClick(null, _e);
			}
			if (iKey == (int)barBtOpen.ItemShortcut.Key)
			{
				ItemClickEventArgs _e = new ItemClickEventArgs(barBtOpen, null);
				barBtOpen_ItemClick(null, _e);
			}
			if (!trLeft.Focused)
			{
				trLeft.Focus();
			}
		}

		/// <summary>
		/// Arrow up or down, Home and End activate the newly focused node in Excel; PageUp and
		/// PageDown do so only without Ctrl.
		/// </summary>
		private void trLeft_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			switch (e.KeyCode)
			{
				case Keys.Up:
				case Keys.Down:
				case Keys.Home:
				case Keys.End:
					FocusedNodeChanged();
					break;
			}
			if (!e.Control)
			{
				if ((e.KeyCode == Keys.PageUp) || (e.KeyCode == Keys.PageDown))
				{
					FocusedNodeChanged();
				}
			}
			if (!trLeft.Focused)
			{
				trLeft.Focus();
			}
		}

		/// <summary>
		/// Decides which keys stay in the pane. A key combination matching none of the six item
		/// shortcuts goes to Excel, except Shift alone with a key, which returns at once and keeps
		/// the default handling. Ctrl+C, for example, is redirected, while Shift+A is not.
		/// </summary>
		private void OBDELIXExcelTaskPane1_OBDELIXKeyFilter(object sender, ObroVik.XL.OBDELIXKeyFilterEventArgs e)
		{
			int iKey = (int)e.KeyCode;
			if (e.Control)
			{
				iKey = iKey + (int)Keys.Control;
			}
			if (e.Alt)
			{
				iKey = iKey + (int)Keys.Alt;
			}
			if (e.Shift)
			{
				iKey = iKey + (int)Keys.Shift;
			}
			if ((iKey != (int)barBtDelete.ItemShortcut.Key) &&
				(iKey != (int)miNewWBook.ItemShortcut.Key) &&
				(iKey != (int)miWSheet.ItemShortcut.Key) &&
				(iKey != (int)barBtnPrint.ItemShortcut.Key) &&
				(iKey != (int)barBtOpen.ItemShortcut.Key) &&
				(iKey != (int)barBtRename.ItemShortcut.Key))
			{
				if (e.Shift && !e.Alt && !e.Control)
				{
					return;
				}
				else
				{
					e.Action = ObroVik.XL.OBDELIXKeyFilterAction.RedirectToHost;
				}
			}
			if (!trLeft.Focused)
			{
				trLeft.Focus();
			}
		}

		/// <summary>
		/// Blocks the editor after a single click and when the only selected node is not the
		/// focused one, so only a double click or Rename on the selected node edits it. The click
		/// flag is cleared on every call.
		/// </summary>
		private void trLeft_ShowingEditor(object sender, CancelEventArgs e)
		{
			if (trLeft.Selection.Count == 1 && !trLeft.FocusedNode.Selected)
			{
				e.Cancel = true;
			}
			if (mouseNotDoubleClick)
			{
				e.Cancel = true;
			}
			mouseNotDoubleClick = false;
		}
#endregion

		/// <summary>
		/// Tree operation that focuses the first sheet node whose caption and workbook caption
		/// match the given names, comparing captions as shown, so a hidden sheet's name must
		/// include its suffix. With ACheckActive, the check mark moves from the previously focused
		/// node to the match.
		/// </summary>
		public class SyncActiveSelectionOperation : TreeListOperation
		{
			bool aCheckActive = false;
			private string aWorkBookName = string.Empty;
			private string aSheetName = string.Empty;
			bool FindNext = true;

			public SyncActiveSelectionOperation(string AWorkBookName, string ASheetName, bool ACheckActive)
			{
				this.aWorkBookName = AWorkBookName;
				this.aSheetName = ASheetName;
				this.aCheckActive= ACheckActive;
			}

			/// <summary>
			/// Returning false once a match is found stops the tree walk, so only the first match
			/// is focused.
			/// </summary>
			public override bool CanContinueIteration(TreeListNode node)
			{
				return this.FindNext;
			}

			public override void Execute(DevExpress.XtraTreeList.Nodes.TreeListNode node)
			{
				if (node.Level == 1 && node.GetValue(0).ToString() == aSheetName && node.ParentNode.GetValue(0).ToString() == aWorkBookName)
				{
					if (this.aCheckActive)
					{
						if (node.TreeList.FocusedNode != null)
						{
							node.TreeList.FocusedNode.Checked = false;
						}
						node.TreeList.SetFocusedNode(node);
						if (node.TreeList.FocusedNode != null)
						{
							node.TreeList.FocusedNode.Checked = true;
						}
					}
					else node.TreeList.SetFocusedNode(node);
					FindNext = false;
				}
			}
		}
	}
}
