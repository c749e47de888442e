namespace ObroVik.AddIns.xlWorkbookManager
{
	public partial class OBDELIXExcelTaskPane1
	{
		/// <summary>
		/// Required method for Designer support. The bar items and menus are built afterwards by
		/// InitControls.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.taskPaneTemplate1 = new ObroVik.AddIns.Templates.TaskPaneTemplate();
			this.Header = this.taskPaneTemplate1.HeaderPanel;
			this.Panel = this.taskPaneTemplate1.InnerPanel;
			this.headerBarDockControl = new DevExpress.XtraBars.StandaloneBarDockControl();
			this.barDockControlTop = new DevExpress.XtraBars.BarDockControl();
			this.barDockControlBottom = new DevExpress.XtraBars.BarDockControl();
			this.barDockControlLeft = new DevExpress.XtraBars.BarDockControl();
			this.barDockControlRight = new DevExpress.XtraBars.BarDockControl();
			this.trLeft = new DevExpress.XtraTreeList.TreeList();
			this.treeListColumn1 = new DevExpress.XtraTreeList.Columns.TreeListColumn();
			this.treeListColumn2 = new DevExpress.XtraTreeList.Columns.TreeListColumn();
			this.repositoryItemTextEdit1 = new DevExpress.XtraEditors.Repository.RepositoryItemTextEdit();
			this.imageList1 = new System.Windows.Forms.ImageList(this.components);
			this.imageList2 = new System.Windows.Forms.ImageList(this.components);
			this.imgListDis = new System.Windows.Forms.ImageList(this.components);
			((System.ComponentModel.ISupportInitialize)(this.trLeft)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.repositoryItemTextEdit1)).BeginInit();
			this.SuspendLayout();
			// 
			// taskPaneTemplate1
			// 
			this.taskPaneTemplate1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.taskPaneTemplate1.Name = "taskPaneTemplate1";
			this.taskPaneTemplate1.ShowHeaderPanel = true;
			this.taskPaneTemplate1.ShowLogoPanel = true;
			this.taskPaneTemplate1.ShowOptionsButton = DevExpress.XtraBars.BarItemVisibility.Never;
			this.taskPaneTemplate1.ObdelixAboutClick += new ObroVik.AddIns.Templates.TaskPaneTemplate.ClickEventHandler(this.taskPaneTemplate1_ObdelixAboutClick);
			this.taskPaneTemplate1.ObdelixHelpClick += new ObroVik.AddIns.Templates.TaskPaneTemplate.ClickEventHandler(this.taskPaneTemplate1_ObdelixHelpClick);
			this.taskPaneTemplate1.ObdelixSupportClick += new ObroVik.AddIns.Templates.TaskPaneTemplate.ClickEventHandler(this.taskPaneTemplate1_ObdelixSupportClick);
			this.taskPaneTemplate1.ObdelixActivateClick += new ObroVik.AddIns.Templates.TaskPaneTemplate.ClickEventHandler(this.taskPaneTemplate1_ObdelixActivateClick);
			this.taskPaneTemplate1.ObdelixLogoClick += new ObroVik.AddIns.Templates.TaskPaneTemplate.ClickEventHandler(this.taskPaneTemplate1_ObdelixLogoClick);
			// 
			// Header
			// 
			this.Header.Controls.Add(this.headerBarDockControl);
			this.Header.Name = "Header";
			// 
			// Panel
			// 
			this.Panel.Controls.Add(this.trLeft);
			this.Panel.Name = "Panel";
			this.Panel.Padding = new System.Windows.Forms.Padding(9, 18, 9, 14);
			// 
			// headerBarDockControl
			// 
			this.headerBarDockControl.CausesValidation = false;
			this.headerBarDockControl.Dock = System.Windows.Forms.DockStyle.Top;
			this.headerBarDockControl.Name = "headerBarDockControl";
			// 
			// barDockControlTop ... barDockControlRight
			// 
			this.barDockControlTop.Dock = System.Windows.Forms.DockStyle.Top;
			this.barDockControlBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.barDockControlLeft.Dock = System.Windows.Forms.DockStyle.Left;
			this.barDockControlRight.Dock = System.Windows.Forms.DockStyle.Right;
			// 
			// trLeft
			// 
			this.trLeft.AllowDrop = true;
			this.trLeft.Columns.AddRange(new DevExpress.XtraTreeList.Columns.TreeListColumn[] {
			this.treeListColumn1,
			this.treeListColumn2});
			this.trLeft.Dock = System.Windows.Forms.DockStyle.Fill;
			this.trLeft.DragNodesMode = DevExpress.XtraTreeList.TreeListDragNodesMode.Advanced;
			this.trLeft.Name = "trLeft";
			this.trLeft.OptionsBehavior.AllowExpandOnDblClick = false;
			this.trLeft.OptionsBehavior.DragNodes = true;
			this.trLeft.OptionsBehavior.ShowEditorOnMouseUp = true;
			this.trLeft.OptionsSelection.MultiSelect = true;
			this.trLeft.OptionsView.ShowIndicator = false;
			this.trLeft.RepositoryItems.AddRange(new DevExpress.XtraEditors.Repository.RepositoryItem[] {
			this.repositoryItemTextEdit1});
			this.trLeft.StateImageList = this.imageList1;
			this.trLeft.FocusedNodeChanged += new DevExpress.XtraTreeList.FocusedNodeChangedEventHandler(this.trLeft_FocusedNodeChanged);
			this.trLeft.SelectionChanged += new System.EventHandler(this.trLeft_SelectionChanged);
			this.trLeft.CalcNodeDragImageIndex += new DevExpress.XtraTreeList.CalcNodeDragImageIndexEventHandler(this.trLeft_CalcNodeDragImageIndex);
			this.trLeft.ShownEditor += new System.EventHandler(this.trLeft_ShownEditor);
			this.trLeft.HiddenEditor += new System.EventHandler(this.trLeft_HiddenEditor);
			this.trLeft.CustomDrawNodeIndent += new DevExpress.XtraTreeList.CustomDrawNodeIndentEventHandler(this.trLeft_CustomDrawNodeIndent);
			this.trLeft.CustomDrawNodeCell += new DevExpress.XtraTreeList.CustomDrawNodeCellEventHandler(this.trLeft_CustomDrawNodeCell);
			this.trLeft.CellValueChanged += new DevExpress.XtraTreeList.CellValueChangedEventHandler(this.trLeft_CellValueChanged);
			this.trLeft.ShowingEditor += new System.ComponentModel.CancelEventHandler(this.trLeft_ShowingEditor);
			this.trLeft.DragDrop += new System.Windows.Forms.DragEventHandler(this.trLeft_DragDrop);
			this.trLeft.DragOver += new System.Windows.Forms.DragEventHandler(this.trLeft_DragOver);
			this.trLeft.KeyDown += new System.Windows.Forms.KeyEventHandler(this.trLeft_KeyDown);
			this.trLeft.KeyUp += new System.Windows.Forms.KeyEventHandler(this.trLeft_KeyUp);
			this.trLeft.MouseClick += new System.Windows.Forms.MouseEventHandler(this.trLeft_MouseClick);
			this.trLeft.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.trLeft_MouseDoubleClick);
			this.trLeft.MouseDown += new System.Windows.Forms.MouseEventHandler(this.trLeft_MouseDown);
			this.trLeft.MouseMove += new System.Windows.Forms.MouseEventHandler(this.trLeft_MouseMove);
			this.trLeft.MouseUp += new System.Windows.Forms.MouseEventHandler(this.trLeft_MouseUp);
			// 
			// treeListColumn1
			// 
			this.treeListColumn1.Caption = "Worksheets tree";
			this.treeListColumn1.ColumnEdit = this.repositoryItemTextEdit1;
			this.treeListColumn1.FieldName = "Worksheets tree";
			this.treeListColumn1.Name = "treeListColumn1";
			this.treeListColumn1.Visible = true;
			this.treeListColumn1.VisibleIndex = 0;
			// 
			// treeListColumn2
			// 
			this.treeListColumn2.Caption = "treeListColumn2";
			this.treeListColumn2.FieldName = "treeListColumn2";
			this.treeListColumn2.Name = "treeListColumn2";
			// 
			// repositoryItemTextEdit1
			// 
			this.repositoryItemTextEdit1.AutoHeight = false;
			this.repositoryItemTextEdit1.Name = "repositoryItemTextEdit1";
			this.repositoryItemTextEdit1.EditValueChanged += new System.EventHandler(this.repositoryItemTextEdit1_EditValueChanged);
			// 
			// imageList1, imageList2, imgListDis: images of the tree, the bar and disabled items
			// 
			this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
			this.imageList2.TransparentColor = System.Drawing.Color.Transparent;
			this.imgListDis.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// OBDELIXExcelTaskPane1
			// 
			this.ClientSize = new System.Drawing.Size(300, 600);
			this.Controls.Add(this.taskPaneTemplate1);
			this.Controls.Add(this.barDockControlLeft);
			this.Controls.Add(this.barDockControlRight);
			this.Controls.Add(this.barDockControlBottom);
			this.Controls.Add(this.barDockControlTop);
			this.Name = "OBDELIXExcelTaskPane1";
			this.Text = "Workbook Manager";
			this.Load += new System.EventHandler(this.OBDELIXExcelTaskPane1_Load);
			this.Shown += new System.EventHandler(this.OBDELIXExcelTaskPane1_Shown);
			this.Activated += new System.EventHandler(this.OBDELIXExcelTaskPane1_Activated);
			this.Deactivate += new System.EventHandler(this.OBDELIXExcelTaskPane1_Deactivate);
			this.VisibleChanged += new System.EventHandler(this.OBDELIXExcelTaskPane1_VisibleChanged);
			this.OBDELIXBeforeTaskPaneShow += this.OBDELIXExcelTaskPane1_OBDELIXBeforeTaskPaneShow;
			this.OBDELIXAfterTaskPaneShow += this.OBDELIXExcelTaskPane1_OBDELIXAfterTaskPaneShow;
			this.OBDELIXAfterTaskPaneHide += this.OBDELIXExcelTaskPane1_OBDELIXAfterTaskPaneHide;
			this.OBDELIXCloseButtonClick += this.OBDELIXExcelTaskPane1_OBDELIXCloseButtonClick;
			this.OBDELIXBeforeCellEdit += this.OBDELIXExcelTaskPane1_OBDELIXBeforeCellEdit;
			this.OBDELIXAfterCellEdit += this.OBDELIXExcelTaskPane1_OBDELIXAfterCellEdit;
			this.OBDELIXKeyFilter += this.OBDELIXExcelTaskPane1_OBDELIXKeyFilter;
			this.OBDELIXSplitterMove += this.OBDELIXExcelTaskPane1_OBDELIXSplitterMove;
			((System.ComponentModel.ISupportInitialize)(this.trLeft)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.repositoryItemTextEdit1)).EndInit();
			this.ResumeLayout(false);
		}
	}
}
