namespace ObroVik.AddIns.xlWorkbookManager {
    using System;
    using System.Collections;
    using System.ComponentModel;
    using System.Drawing;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;
    using DevExpress.XtraTreeList;
    using DevExpress.XtraTreeList.Nodes;
    using DevExpress.XtraTreeList.Nodes.Operations;
    using DevExpress.Skins;
    using DevExpress.LookAndFeel;
    using DevExpress.UserSkins;
    using ObroVik.AddIns.Common.XL;
    
    public partial class WBManagerMainForm : System.Windows.Forms.UserControl {

        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WBManagerMainForm));
            DevExpress.Utils.SerializableAppearanceObject serializableAppearanceObject1 = new DevExpress.Utils.SerializableAppearanceObject();
            DevExpress.Utils.SerializableAppearanceObject serializableAppearanceObject2 = new DevExpress.Utils.SerializableAppearanceObject();
            DevExpress.Utils.SerializableAppearanceObject serializableAppearanceObject3 = new DevExpress.Utils.SerializableAppearanceObject();
            DevExpress.Utils.SerializableAppearanceObject serializableAppearanceObject4 = new DevExpress.Utils.SerializableAppearanceObject();
            DevExpress.Utils.SerializableAppearanceObject serializableAppearanceObject5 = new DevExpress.Utils.SerializableAppearanceObject();
            this.taskPaneTemplate1 = new ObroVik.AddIns.Templates.TaskPaneTemplate();
            this.headerBarDockControl = new DevExpress.XtraBars.StandaloneBarDockControl();
            this.panelAllControls = new System.Windows.Forms.Panel();
            this.panelControl2 = new DevExpress.XtraEditors.PanelControl();
            this.trLeft = new DevExpress.XtraTreeList.TreeList();
            this.treeListColumn1 = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.repositoryItemTextEdit1 = new DevExpress.XtraEditors.Repository.RepositoryItemTextEdit();
            this.sort = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.panelControl1 = new DevExpress.XtraEditors.PanelControl();
            this.plFind = new DevExpress.XtraEditors.PanelControl();
            this.labelControl1 = new DevExpress.XtraEditors.LabelControl();
            this.edFind = new DevExpress.XtraEditors.ComboBoxEdit();
            this.imageList2 = new System.Windows.Forms.ImageList(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.taskPaneTemplate1.HeaderPanel)).BeginInit();
            this.taskPaneTemplate1.HeaderPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.taskPaneTemplate1.InnerPanel)).BeginInit();
            this.taskPaneTemplate1.InnerPanel.SuspendLayout();
            this.panelAllControls.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.panelControl2)).BeginInit();
            this.panelControl2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.trLeft)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemTextEdit1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.panelControl1)).BeginInit();
            this.panelControl1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.plFind)).BeginInit();
            this.plFind.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.edFind.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // taskPaneTemplate1
            // 
            this.taskPaneTemplate1.Appearance.BackColor = System.Drawing.Color.White;
            this.taskPaneTemplate1.Appearance.Options.UseBackColor = true;
            this.taskPaneTemplate1.AutoScroll = true;
            this.taskPaneTemplate1.AutoScrollMinSize = new System.Drawing.Size(0, 280);
            this.taskPaneTemplate1.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.taskPaneTemplate1.Dock = System.Windows.Forms.DockStyle.Fill;
            // 
            // taskPaneTemplate1.Header
            // 
            this.taskPaneTemplate1.HeaderPanel.Appearance.BackColor = System.Drawing.Color.White;
            this.taskPaneTemplate1.HeaderPanel.Appearance.Options.UseBackColor = true;
            this.taskPaneTemplate1.HeaderPanel.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.taskPaneTemplate1.HeaderPanel.Controls.Add(this.headerBarDockControl);
            this.taskPaneTemplate1.HeaderPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.taskPaneTemplate1.HeaderPanel.Location = new System.Drawing.Point(0, 0);
            this.taskPaneTemplate1.HeaderPanel.Margin = new System.Windows.Forms.Padding(4);
            this.taskPaneTemplate1.HeaderPanel.Name = "Header";
            this.taskPaneTemplate1.HeaderPanel.Size = new System.Drawing.Size(350, 57);
            this.taskPaneTemplate1.HeaderPanel.TabIndex = 7;
            this.taskPaneTemplate1.HeaderPanelHeight = 57;
            // 
            // taskPaneTemplate1.Panel
            // 
            this.taskPaneTemplate1.InnerPanel.Appearance.BackColor = System.Drawing.Color.White;
            this.taskPaneTemplate1.InnerPanel.Appearance.BackColor2 = System.Drawing.Color.White;
            this.taskPaneTemplate1.InnerPanel.Appearance.BorderColor = System.Drawing.Color.White;
            this.taskPaneTemplate1.InnerPanel.Appearance.Options.UseBackColor = true;
            this.taskPaneTemplate1.InnerPanel.Appearance.Options.UseBorderColor = true;
            this.taskPaneTemplate1.InnerPanel.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.taskPaneTemplate1.InnerPanel.Controls.Add(this.panelAllControls);
            this.taskPaneTemplate1.InnerPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.taskPaneTemplate1.InnerPanel.Location = new System.Drawing.Point(0, 57);
            this.taskPaneTemplate1.InnerPanel.LookAndFeel.SkinName = "Blue_buttons";
            this.taskPaneTemplate1.InnerPanel.Margin = new System.Windows.Forms.Padding(0);
            this.taskPaneTemplate1.InnerPanel.Name = "Panel";
            this.taskPaneTemplate1.InnerPanel.Padding = new System.Windows.Forms.Padding(2);
            this.taskPaneTemplate1.InnerPanel.Size = new System.Drawing.Size(350, 556);
            this.taskPaneTemplate1.InnerPanel.TabIndex = 11;
            this.taskPaneTemplate1.Location = new System.Drawing.Point(0, 0);
            this.taskPaneTemplate1.LookAndFeel.SkinName = "Blue_buttons";
            this.taskPaneTemplate1.Margin = new System.Windows.Forms.Padding(4);
            this.taskPaneTemplate1.MinimumSize = new System.Drawing.Size(125, 300);
            this.taskPaneTemplate1.Name = "taskPaneTemplate1";
            this.taskPaneTemplate1.ShowActivateButton = DevExpress.XtraBars.BarItemVisibility.Always;
            this.taskPaneTemplate1.ShowHeaderPanel = true;
            this.taskPaneTemplate1.ShowHelpButton = DevExpress.XtraBars.BarItemVisibility.Always;
            this.taskPaneTemplate1.ShowLogoPanel = true;
            this.taskPaneTemplate1.ShowOptionsButton = DevExpress.XtraBars.BarItemVisibility.Never;
            this.taskPaneTemplate1.Size = new System.Drawing.Size(350, 657);
            this.taskPaneTemplate1.TabIndex = 0;
            this.taskPaneTemplate1.ObdelixAboutClick += new ObroVik.AddIns.Templates.TaskPaneTemplate.ClickEventHandler(this.taskPaneTemplate1_ObdelixAboutClick);
            this.taskPaneTemplate1.ObdelixHelpClick += new ObroVik.AddIns.Templates.TaskPaneTemplate.ClickEventHandler(this.taskPaneTemplate1_ObdelixHelpClick);
            this.taskPaneTemplate1.ObdelixSupportClick += new ObroVik.AddIns.Templates.TaskPaneTemplate.ClickEventHandler(this.taskPaneTemplate1_ObdelixSupportClick);
            this.taskPaneTemplate1.ObdelixLogoClick += new ObroVik.AddIns.Templates.TaskPaneTemplate.ClickEventHandler(this.taskPaneTemplate1_ObdelixLogoClick);
            this.taskPaneTemplate1.ObdelixActivateClick += new ObroVik.AddIns.Templates.TaskPaneTemplate.ClickEventHandler(this.taskPaneTemplate1_ObdelixActivateClick);
            this.taskPaneTemplate1.SizeChanged += new System.EventHandler(this.onSizeChanged);
            // 
            // headerBarDockControl
            // 
            this.headerBarDockControl.Appearance.BackColor = System.Drawing.Color.Transparent;
            this.headerBarDockControl.Appearance.Options.UseBackColor = true;
            this.headerBarDockControl.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.headerBarDockControl.CausesValidation = false;
            this.headerBarDockControl.Location = new System.Drawing.Point(3, 18);
            this.headerBarDockControl.Name = "headerBarDockControl";
            this.headerBarDockControl.Size = new System.Drawing.Size(344, 28);
            this.headerBarDockControl.Text = "standaloneBarDockControl1";
            // 
            // panelAllControls
            // 
            this.panelAllControls.Controls.Add(this.panelControl2);
            this.panelAllControls.Controls.Add(this.panelControl1);
            this.panelAllControls.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelAllControls.Location = new System.Drawing.Point(2, 2);
            this.panelAllControls.Name = "panelAllControls";
            this.panelAllControls.Padding = new System.Windows.Forms.Padding(9, 18, 9, 14);
            this.panelAllControls.Size = new System.Drawing.Size(346, 552);
            this.panelAllControls.TabIndex = 0;
            this.panelAllControls.TabStop = true;
            // 
            // panelControl2
            // 
            this.panelControl2.Appearance.BackColor = System.Drawing.Color.Transparent;
            this.panelControl2.Appearance.Options.UseBackColor = true;
            this.panelControl2.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.panelControl2.Controls.Add(this.trLeft);
            this.panelControl2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelControl2.Location = new System.Drawing.Point(9, 60);
            this.panelControl2.Name = "panelControl2";
            this.panelControl2.Size = new System.Drawing.Size(328, 478);
            this.panelControl2.TabIndex = 1;
            this.panelControl2.TabStop = true;
            // 
            // trLeft
            // 
            this.trLeft.AllowDrop = true;
            this.trLeft.Appearance.HeaderPanel.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.trLeft.Appearance.HeaderPanel.Options.UseFont = true;
            this.trLeft.Appearance.Row.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.trLeft.Appearance.Row.Options.UseFont = true;
            this.trLeft.ColumnPanelRowHeight = 23;
            this.trLeft.Columns.AddRange(new DevExpress.XtraTreeList.Columns.TreeListColumn[] {
            this.treeListColumn1,
            this.sort});
            this.trLeft.Dock = System.Windows.Forms.DockStyle.Fill;
            this.trLeft.DragNodesMode = DevExpress.XtraTreeList.TreeListDragNodesMode.Advanced;
            this.trLeft.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.trLeft.Location = new System.Drawing.Point(0, 0);
            this.trLeft.LookAndFeel.SkinName = "Blue_buttons";
            this.trLeft.Name = "trLeft";
            this.trLeft.OptionsBehavior.AllowExpandOnDblClick = false;
            this.trLeft.OptionsBehavior.AutoSelectAllInEditor = false;
            this.trLeft.OptionsBehavior.CloseEditorOnLostFocus = false;
            this.trLeft.OptionsBehavior.DragNodes = true;
            this.trLeft.OptionsBehavior.Editable = false;
            this.trLeft.OptionsBehavior.ShowEditorOnMouseUp = true;
            this.trLeft.OptionsMenu.EnableColumnMenu = false;
            this.trLeft.OptionsMenu.EnableFooterMenu = false;
            this.trLeft.OptionsNavigation.MoveOnEdit = false;
            this.trLeft.OptionsSelection.EnableAppearanceFocusedCell = false;
            this.trLeft.OptionsSelection.MultiSelect = true;
            this.trLeft.OptionsView.FocusRectStyle = DevExpress.XtraTreeList.DrawFocusRectStyle.None;
            this.trLeft.OptionsView.ShowIndicator = false;
            this.trLeft.OptionsView.ShowVertLines = false;
            this.trLeft.RepositoryItems.AddRange(new DevExpress.XtraEditors.Repository.RepositoryItem[] {
            this.repositoryItemTextEdit1});
            this.trLeft.RowHeight = 23;
            this.trLeft.ShowButtonMode = DevExpress.XtraTreeList.ShowButtonModeEnum.ShowAlways;
            this.trLeft.Size = new System.Drawing.Size(328, 478);
            this.trLeft.StateImageList = this.imageList1;
            this.trLeft.TabIndex = 0;
            this.trLeft.FocusedNodeChanged += new DevExpress.XtraTreeList.FocusedNodeChangedEventHandler(this.trLeft_FocusedNodeChanged);
            this.trLeft.SelectionChanged += new System.EventHandler(this.trLeft_SelectionChanged);
            this.trLeft.CalcNodeDragImageIndex += new DevExpress.XtraTreeList.CalcNodeDragImageIndexEventHandler(this.trLeft_CalcNodeDragImageIndex);
            this.trLeft.ShownEditor += new System.EventHandler(this.trLeft_ShownEditor);
            this.trLeft.HiddenEditor += new System.EventHandler(this.trLeft_HiddenEditor);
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
            this.trLeft.MouseUp += new System.Windows.Forms.MouseEventHandler(this.trLeft_MouseUp);
            // 
            // treeListColumn1
            // 
            this.treeListColumn1.Caption = "Worksheets tree";
            this.treeListColumn1.ColumnEdit = this.repositoryItemTextEdit1;
            this.treeListColumn1.FieldName = "Worksheets tree";
            this.treeListColumn1.MinWidth = 73;
            this.treeListColumn1.Name = "treeListColumn1";
            this.treeListColumn1.OptionsColumn.AllowMove = false;
            this.treeListColumn1.OptionsColumn.AllowMoveToCustomizationForm = false;
            this.treeListColumn1.OptionsColumn.AllowSort = false;
            this.treeListColumn1.OptionsColumn.ShowInCustomizationForm = false;
            this.treeListColumn1.Visible = true;
            this.treeListColumn1.VisibleIndex = 0;
            this.treeListColumn1.Width = 242;
            // 
            // repositoryItemTextEdit1
            // 
            this.repositoryItemTextEdit1.AllowFocused = false;
            this.repositoryItemTextEdit1.Appearance.BackColor = System.Drawing.Color.White;
            this.repositoryItemTextEdit1.Appearance.ForeColor = System.Drawing.Color.Black;
            this.repositoryItemTextEdit1.Appearance.Options.UseBackColor = true;
            this.repositoryItemTextEdit1.Appearance.Options.UseForeColor = true;
            this.repositoryItemTextEdit1.AutoHeight = false;
            this.repositoryItemTextEdit1.HideSelection = false;
            this.repositoryItemTextEdit1.Name = "repositoryItemTextEdit1";
            this.repositoryItemTextEdit1.EditValueChanged += new System.EventHandler(this.repositoryItemTextEdit1_EditValueChanged);
            this.repositoryItemTextEdit1.EditValueChanging += new DevExpress.XtraEditors.Controls.ChangingEventHandler(this.repositoryItemTextEdit1_EditValueChanging);
            this.repositoryItemTextEdit1.KeyDown += new System.Windows.Forms.KeyEventHandler(this.repositoryItemTextEdit1_KeyDown);
            this.repositoryItemTextEdit1.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.repositoryItemTextEdit1_KeyPress);
            // 
            // sort
            // 
            this.sort.Caption = "treeListColumn2";
            this.sort.ColumnEdit = this.repositoryItemTextEdit1;
            this.sort.FieldName = "sort";
            this.sort.Name = "sort";
            this.sort.SortMode = DevExpress.XtraGrid.ColumnSortMode.DisplayText;
            this.sort.UnboundType = DevExpress.XtraTreeList.Data.UnboundColumnType.String;
            // 
            // imageList1
            // 
            this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
            this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList1.Images.SetKeyName(0, "excel_book.bmp");
            this.imageList1.Images.SetKeyName(1, "excel_sheet.bmp");
            this.imageList1.Images.SetKeyName(2, "excel_chart.bmp");
            this.imageList1.Images.SetKeyName(3, "excel_macro.bmp");
            this.imageList1.Images.SetKeyName(4, "excel_form.bmp");
            this.imageList1.Images.SetKeyName(5, "excel_book4.bmp");
            this.imageList1.Images.SetKeyName(6, "excel_pagesetup.bmp");
            this.imageList1.Images.SetKeyName(7, "excel_print.bmp");
            this.imageList1.Images.SetKeyName(8, "excel_edit.bmp");
            // 
            // panelControl1
            // 
            this.panelControl1.Appearance.BackColor = System.Drawing.Color.Transparent;
            this.panelControl1.Appearance.Options.UseBackColor = true;
            this.panelControl1.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.panelControl1.Controls.Add(this.plFind);
            this.panelControl1.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelControl1.Location = new System.Drawing.Point(9, 18);
            this.panelControl1.Name = "panelControl1";
            this.panelControl1.Padding = new System.Windows.Forms.Padding(0, 0, 0, 2);
            this.panelControl1.Size = new System.Drawing.Size(328, 42);
            this.panelControl1.TabIndex = 4;
            this.panelControl1.Visible = false;
            // 
            // plFind
            // 
            this.plFind.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.plFind.Controls.Add(this.labelControl1);
            this.plFind.Controls.Add(this.edFind);
            this.plFind.Dock = System.Windows.Forms.DockStyle.Fill;
            this.plFind.Location = new System.Drawing.Point(0, 0);
            this.plFind.Name = "plFind";
            this.plFind.Size = new System.Drawing.Size(328, 40);
            this.plFind.TabIndex = 2;
            // 
            // labelControl1
            // 
            this.labelControl1.Appearance.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.labelControl1.Location = new System.Drawing.Point(1, 4);
            this.labelControl1.Name = "labelControl1";
            this.labelControl1.Size = new System.Drawing.Size(26, 15);
            this.labelControl1.TabIndex = 1;
            this.labelControl1.Text = "Find:";
            // 
            // edFind
            // 
            this.edFind.Location = new System.Drawing.Point(31, 0);
            this.edFind.Name = "edFind";
            this.edFind.Properties.ActionButtonIndex = 1;
            this.edFind.Properties.Appearance.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.edFind.Properties.Appearance.Options.UseFont = true;
            this.edFind.Properties.AutoComplete = false;
            serializableAppearanceObject1.ForeColor = System.Drawing.Color.LimeGreen;
            serializableAppearanceObject1.Options.UseForeColor = true;
            this.edFind.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Glyph, "0 of 0", -1, false, true, false, DevExpress.XtraEditors.ImageLocation.MiddleCenter, null, new DevExpress.Utils.KeyShortcut(System.Windows.Forms.Keys.None), serializableAppearanceObject1, "", null, null, true),
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo, " ", 16, true, true, false, DevExpress.XtraEditors.ImageLocation.MiddleCenter, null, new DevExpress.Utils.KeyShortcut(System.Windows.Forms.Keys.None), serializableAppearanceObject2, "", null, null, true),
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Glyph, "Down", -1, true, true, false, DevExpress.XtraEditors.ImageLocation.MiddleCenter, null, new DevExpress.Utils.KeyShortcut(System.Windows.Forms.Keys.None), serializableAppearanceObject3, "", null, null, true),
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Glyph, "Up", -1, true, true, false, DevExpress.XtraEditors.ImageLocation.MiddleCenter, null, new DevExpress.Utils.KeyShortcut(System.Windows.Forms.Keys.None), serializableAppearanceObject4, "", null, null, true),
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Close, "Close", 16, true, true, false, DevExpress.XtraEditors.ImageLocation.MiddleCenter, null, new DevExpress.Utils.KeyShortcut(System.Windows.Forms.Keys.None), serializableAppearanceObject5, "", null, null, true)});
            this.edFind.Properties.ButtonClick += new DevExpress.XtraEditors.Controls.ButtonPressedEventHandler(this.edFind_Properties_ButtonClick);
            this.edFind.Size = new System.Drawing.Size(297, 22);
            this.edFind.TabIndex = 0;
            this.edFind.EditValueChanged += new System.EventHandler(this.edFind_EditValueChanged);
            this.edFind.EditValueChanging += new DevExpress.XtraEditors.Controls.ChangingEventHandler(this.edFind_EditValueChanging);
            this.edFind.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.edFind_KeyPress);
            this.edFind.Leave += new System.EventHandler(this.edFind_Leave);
            // 
            // imageList2
            // 
            this.imageList2.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList2.ImageStream")));
            this.imageList2.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList2.Images.SetKeyName(0, "ico_up.png");
            // 
            // WBManagerMainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.Controls.Add(this.taskPaneTemplate1);
            this.Name = "WBManagerMainForm";
            this.Size = new System.Drawing.Size(350, 657);
            this.Load += new System.EventHandler(this.WMmainForm_Load);
            ((System.ComponentModel.ISupportInitialize)(this.taskPaneTemplate1.HeaderPanel)).EndInit();
            this.taskPaneTemplate1.HeaderPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.taskPaneTemplate1.InnerPanel)).EndInit();
            this.taskPaneTemplate1.InnerPanel.ResumeLayout(false);
            this.panelAllControls.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.panelControl2)).EndInit();
            this.panelControl2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.trLeft)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemTextEdit1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.panelControl1)).EndInit();
            this.panelControl1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.plFind)).EndInit();
            this.plFind.ResumeLayout(false);
            this.plFind.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.edFind.Properties)).EndInit();
            this.ResumeLayout(false);
        }

        internal ObroVik.AddIns.Templates.TaskPaneTemplate taskPaneTemplate1;
        private DevExpress.XtraBars.StandaloneBarDockControl headerBarDockControl;
        public DevExpress.XtraTreeList.TreeList trLeft;
        private DevExpress.XtraTreeList.Columns.TreeListColumn treeListColumn1;
        private DevExpress.XtraEditors.Repository.RepositoryItemTextEdit repositoryItemTextEdit1;
        internal DevExpress.XtraEditors.PanelControl panelControl1;
        private DevExpress.XtraEditors.PanelControl panelControl2;
        private DevExpress.XtraEditors.PanelControl plFind;
        private DevExpress.XtraEditors.LabelControl labelControl1;
        internal DevExpress.XtraEditors.ComboBoxEdit edFind;
        private System.Windows.Forms.ImageList imageList2;
        private System.Windows.Forms.ImageList imageList1;
        private System.Windows.Forms.Panel panelAllControls;
        private DevExpress.XtraTreeList.Columns.TreeListColumn sort;
        private Microsoft.Office.Interop.Excel._Application excelApp;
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
        public DevExpress.XtraBars.BarButtonItem barBtnSearch;
        private DevExpress.XtraBars.BarSubItem barSubItem1;
        private DevExpress.XtraBars.BarButtonItem barBtnCopySheet;
        private DevExpress.XtraBars.PopupMenu mnuPopup;
        internal DevExpress.XtraBars.PopupMenu mnuOpen;
        private DevExpress.XtraBars.PopupMenu mnuSave;
        internal DevExpress.XtraBars.PopupMenu mnuNew;
        private System.ComponentModel.ComponentResourceManager resourcesBar;
        public bool dosort;
        public bool sorting;
        private bool mouseLeftClick;
        internal ExportResults exportResults;
        private TreeListNode SavedFocused;
        private bool NeedRestoreFocused;
        private bool NodeSelection;
        private bool FindClick;
        private int editNodeImageIndex;
        private string editName;
        private string newName;
        private TreeListNode editNode;
        private DropTarget dropTarget;
        private bool maintenanceItemVisible;
        private string NameDeleteWorkbook;
        private bool userCancel;

        private int defaultRightIndent = 11;
        private ResourcePng resourcePng = new ResourcePng();
        private object Hidden = "Hidden";
        private object HiddenVery = "VHidden";
        private object WBHidden = "WBHidden";


        public WBManagerMainForm() {
            DevExpress.Skins.SkinManager.Default.RegisterAssembly(typeof(DevExpress.UserSkins.ABSkin2015).Assembly);
            this.InitializeComponent();
        }

        public WBManagerMainForm(Microsoft.Office.Interop.Excel._Application excel) {

            this.Visible = false;

            this.InitializeComponent();

            this.applyLanguage();

            this.taskPaneTemplate1.ThreadInfoProperties = Consts.GetThreadInfoProperties();

            this.excelApp = excel;

            this.imageList1.Images.Clear();
            this.imageList1.ImageSize = new System.Drawing.Size(ObroVik.AddIns.Common.DPIUtils.SmallIconSize, ObroVik.AddIns.Common.DPIUtils.SmallIconSize);
            this.imageList1.Images.Add(ObroVik.AddIns.Common.DPIImages.workbook);
            this.imageList1.Images.Add(ObroVik.AddIns.Common.DPIImages.worksheet);
            this.imageList1.Images.Add(ObroVik.AddIns.Common.DPIImages.chart);
            this.imageList1.Images.Add(ObroVik.AddIns.Common.DPIImages.macros);
            this.imageList1.Images.Add(ObroVik.AddIns.Common.DPIImages.dialogbox);
            this.imageList1.Images.Add(ObroVik.AddIns.Common.DPIImages.xtemplate);
            this.imageList1.Images.Add(ObroVik.AddIns.Common.DPIImages.wm_pagesetup);
            this.imageList1.Images.Add(ObroVik.AddIns.Common.DPIImages.wm_print);
            this.imageList1.Images.Add(ObroVik.AddIns.Common.DPIImages.wm_rename);

            this.InitializeControls();

            this.taskPaneTemplate1.ShowLogoSeparationLine = false;

            this.Reg = new obdelixRegistry(AddinManager.Getinstance().Module.RegistryKey);

            this.trLeft.Painter.NodeDragImages.Images.Clear();
            System.Drawing.Image image = resourcePng.ArrowForDragAndDrop;
            this.trLeft.Painter.NodeDragImages.Images.Add(image);

            RegistryLoad();

            ObroVik.AddIns.Common.DPIUtils.RelocateDPIManually(this, true);
            defaultRightIndent = ObroVik.AddIns.Common.DPIUtils.GetSizeFromDpiInt(defaultRightIndent);
            edFind.Size = new System.Drawing.Size(plFind.ClientRectangle.Width - edFind.Left, edFind.Height);

            this.Visible = true;

            ObroVik.AddIns.Common.DPIUtils.DecreaseFontSize4XP(this);

            UpdateFindButtonWidth();
        }

        private void onSizeChanged(object sender, System.EventArgs e) {
            edFind.Size = new System.Drawing.Size(plFind.ClientRectangle.Width - edFind.Left, edFind.Height);
        }

        private void applyLanguage()
        {

            treeListColumn1.Caption = Localization.ui.treeListColumn1Caption;
            labelControl1.Text = Localization.ui.labelControl1Text;

            edFind.Properties.Buttons[0].Caption = Localization.ui.edFindButtons0Caption;
            edFind.Properties.Buttons[2].Caption = Localization.ui.edFindButtons2Caption;
            edFind.Properties.Buttons[3].Caption = Localization.ui.edFindButtons3Caption;
            edFind.Properties.Buttons[4].Caption = Localization.ui.edFindButtons4Caption;

        }

        public Microsoft.Office.Interop.Excel._Application ExcelApp
        {
            get
            {
                return AddinManager.Getinstance().Module.HostApplication as Microsoft.Office.Interop.Excel._Application;
            }
        }

        private bool CloseXlEvent
        {
            get
            {
                return AddinManager.Getinstance().closeExcelEvent;
            }
            set
            {
                AddinManager.Getinstance().closeExcelEvent = value;
            }
        }

        ~WBManagerMainForm() {
            if (excelApp != null)
            {
                ObroVik.AddIns.Common.obdelixUtils.ReleaseComObject(excelApp);
            }
        }

        internal void ControlsBarMenu()
        {
            this.resourcesBar = new System.ComponentModel.ComponentResourceManager(typeof(WBManagerTaskPane));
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
            this.barBtnSearch = new DevExpress.XtraBars.BarButtonItem();
            this.mnuPopup = new DevExpress.XtraBars.PopupMenu(this.components);
            this.mnuOpen = new DevExpress.XtraBars.PopupMenu(this.components);
            this.mnuSave = new DevExpress.XtraBars.PopupMenu(this.components);
            this.mnuNew = new DevExpress.XtraBars.PopupMenu(this.components);

            // 
            // miNewWBook
            // 
            this.miNewWBook.Caption = Localization.ui.miNewWBookCaption;
            this.miNewWBook.Id = 21;
            this.miNewWBook.ImageIndex = 0;
            this.miNewWBook.ItemShortcut = new DevExpress.XtraBars.BarShortcut((System.Windows.Forms.Keys.N | System.Windows.Forms.Keys.Control));
            this.miNewWBook.Name = "miNewWBook";
            this.miNewWBook.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.miNewWBook_ItemClick);

            // 
            // miWSheet
            // 
            this.miWSheet.Caption = Localization.ui.miWSheetCaption;
            this.miWSheet.Id = 23;
            this.miWSheet.ImageIndex = 1;
            this.miWSheet.ItemShortcut = new DevExpress.XtraBars.BarShortcut((System.Windows.Forms.Keys.W | System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.Alt));
            this.miWSheet.Name = "miWSheet";
            this.miWSheet.Tag = 200;
            this.miWSheet.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.miSheet_ItemClick);
            // 
            // miChart
            // 
            this.miChart.Caption = Localization.ui.miChartCaption;
            this.miChart.Id = 24;
            this.miChart.ImageIndex = 2;
            this.miChart.Name = "miChart";
            this.miChart.Tag = 201;
            this.miChart.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.miSheet_ItemClick);
            // 
            // miMacros
            // 
            this.miMacros.Caption = Localization.ui.miMacrosCaption;
            this.miMacros.Id = 25;
            this.miMacros.ImageIndex = 3;
            this.miMacros.Name = "miMacros";
            this.miMacros.Tag = 202;
            this.miMacros.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.miSheet_ItemClick);
            // 
            // miMacrosInt
            // 
            this.miMacrosInt.Caption = Localization.ui.miMacrosIntCaption;
            this.miMacrosInt.Id = 26;
            this.miMacrosInt.ImageIndex = 3;
            this.miMacrosInt.Name = "miMacrosInt";
            this.miMacrosInt.Tag = 203;
            this.miMacrosInt.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.miSheet_ItemClick);
            // 
            // miDialog
            // 
            this.miDialog.Caption = Localization.ui.miDialogCaption;
            this.miDialog.Id = 33;
            this.miDialog.ImageIndex = 4;
            this.miDialog.Name = "miDialog";
            this.miDialog.Tag = 204;
            this.miDialog.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.miSheet_ItemClick);
            // 
            // barBtn1
            // 
            this.barBtn1.Caption = Localization.ui.barBtn1Caption;
            this.barBtn1.Id = 53;
            this.barBtn1.Name = "barBtn1";
            // 
            // saveAsExecute
            // 
            this.saveAsExecute.Caption = Localization.ui.saveAsExecuteCaption;
            this.saveAsExecute.Id = 35;
            this.saveAsExecute.Glyph = resourcePng.SaveAsImage;
            this.saveAsExecute.Name = "saveAsExecute";
            this.saveAsExecute.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.saveAsExecute_ItemClick);
            // 
            // barBtSortAZ
            // 
            this.barBtSortAZ.Caption = Localization.ui.barBtSortAZCaption;
            this.barBtSortAZ.Hint = Localization.ui.barBtSortAZHint;
            this.barBtSortAZ.Id = 6;
            this.barBtSortAZ.Glyph = resourcePng.SortAzImage;
            this.barBtSortAZ.Name = "barBtSortAZ";
            this.barBtSortAZ.Tag = "400";
            this.barBtSortAZ.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.Sort_Click);
            // 
            // barBtSortZA
            // 
            this.barBtSortZA.Caption = Localization.ui.barBtSortZACaption;
            this.barBtSortZA.Hint = Localization.ui.barBtSortZAHint;
            this.barBtSortZA.Id = 7;
            this.barBtSortZA.Glyph = resourcePng.SortZaImage;
            this.barBtSortZA.Name = "barBtSortZA";
            this.barBtSortZA.Tag = "410";
            this.barBtSortZA.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.Sort_Click);
            // 
            // barBtnPageSetup
            // 
            this.barBtnPageSetup.Caption = Localization.ui.barBtnPageSetupCaption;
            this.barBtnPageSetup.Id = 38;
            this.barBtnPageSetup.ImageIndex = 6;
            this.barBtnPageSetup.Name = "barBtnPageSetup";
            this.barBtnPageSetup.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.barBtnPageSetup_ItemClick);
            // 
            // barBtnPrint
            // 
            this.barBtnPrint.Caption = Localization.ui.barBtnPrintCaption;
            this.barBtnPrint.Id = 39;
            this.barBtnPrint.ImageIndex = 7;
            this.barBtnPrint.ItemShortcut = new DevExpress.XtraBars.BarShortcut((System.Windows.Forms.Keys.P | System.Windows.Forms.Keys.Control));
            this.barBtnPrint.Name = "barBtnPrint";
            this.barBtnPrint.ShortcutKeyDisplayString = "Ctrl+P";
            this.barBtnPrint.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.barBtnPrint_ItemClick);
            // 
            // barBtRename
            // 
            this.barBtRename.Caption = Localization.ui.barBtRenameCaption;
            this.barBtRename.Hint = Localization.ui.barBtRenameHint;
            this.barBtRename.Id = 4;
            this.barBtRename.Glyph = resourcePng.EditImage;
            this.barBtRename.Name = "barBtRename";
            this.barBtRename.ItemShortcut = new DevExpress.XtraBars.BarShortcut(System.Windows.Forms.Keys.F2);
            this.barBtRename.ShortcutKeyDisplayString = "F2";
            this.barBtRename.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.barBtRename_ItemClick);
            // 
            // barBtDelete
            // 
            this.barBtDelete.Caption = Localization.ui.barBtDeleteCaption;
            this.barBtDelete.Hint = Localization.ui.barBtDeleteHint;
            this.barBtDelete.Id = 5;
            this.barBtDelete.Glyph = resourcePng.DeleteImage ;
            this.barBtDelete.ItemShortcut = new DevExpress.XtraBars.BarShortcut(System.Windows.Forms.Keys.Delete);
            this.barBtDelete.Name = "barBtDelete";
            this.barBtDelete.ShortcutKeyDisplayString = "Del";
            this.barBtDelete.Tag = "500";
            this.barBtDelete.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.barBtCommonMnu_ItemClick);
            // 
            // barBtDeleteClose
            // 
            this.barBtDeleteClose.Caption = Localization.ui.barBtDeleteCloseCaption;
            this.barBtDeleteClose.Hint = Localization.ui.barBtDeleteCloseHint;
            this.barBtDeleteClose.Id = 56;
            this.barBtDeleteClose.Glyph = resourcePng.DeleteImage;
            this.barBtDeleteClose.ItemShortcut = new DevExpress.XtraBars.BarShortcut(System.Windows.Forms.Keys.Delete);
            this.barBtDeleteClose.Name = "barBtDeleteClose";
            this.barBtDeleteClose.ShortcutKeyDisplayString = "Del";
            this.barBtDeleteClose.Tag = "500";
            this.barBtDeleteClose.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.barBtCommonMnu_ItemClick);
            // 
            // barBtCollapse
            // 
            this.barBtCollapse.Caption = Localization.ui.barBtCollapseCaption;
            this.barBtCollapse.Hint = Localization.ui.barBtCollapseHint;
            this.barBtCollapse.Id = 58;
            this.barBtCollapse.Name = "barBtCollapse";
            this.barBtCollapse.Tag = "595";
            this.barBtCollapse.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.ClickCollapse);
            // 
            // barBtExpand
            // 
            this.barBtExpand.Caption = Localization.ui.barBtExpandCaption;
            this.barBtExpand.Hint = Localization.ui.barBtExpandHint;
            this.barBtExpand.Id = 59;
            this.barBtExpand.Name = "barBtExpand";
            this.barBtExpand.Tag = "596";
            this.barBtExpand.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.ClickExpand);
            // 
            // barBtExportResult
            // 
            this.barBtExportResult.Caption = Localization.ui.barBtExportResultCaption;
            this.barBtExportResult.Hint = Localization.ui.barBtExportResultHint;
            this.barBtExportResult.Id = 60;
            this.barBtExportResult.Name = "barBtExportResult";
            this.barBtExportResult.Tag = "595";
            this.barBtExportResult.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.ExportWorkbookStructure);
            // 
            // barButtonItem7
            // 
            this.barButtonItem7.Caption = Localization.ui.barButtonItem7Caption;
            this.barButtonItem7.Id = 42;
            this.barButtonItem7.Name = "barButtonItem7";
            this.barButtonItem7.Tag = "510";
            this.barButtonItem7.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.barBtCommonMnu_ItemClick);
            // 
            // barButtonItem8
            // 
            this.barButtonItem8.Caption = Localization.ui.barButtonItem8Caption;
            this.barButtonItem8.Id = 43;
            this.barButtonItem8.Name = "barButtonItem8";
            this.barButtonItem8.Tag = "520";
            this.barButtonItem8.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.barBtCommonMnu_ItemClick);
            // 
            // barBtVeryHidden
            // 
            this.barBtVeryHidden.Caption = Localization.ui.barBtVeryHiddenCaption;
            this.barBtVeryHidden.Id = 55;
            this.barBtVeryHidden.Name = "barBtVeryHidden";
            this.barBtVeryHidden.Tag = "530";
            this.barBtVeryHidden.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.barBtCommonMnu_ItemClick);
            // 
            // barBtnCloseWbook
            // 
            this.barBtnCloseWbook.Caption = Localization.ui.barBtnCloseWbookCaption;
            this.barBtnCloseWbook.Id = 44;
            this.barBtnCloseWbook.Name = "barBtnCloseWbook";
            this.barBtnCloseWbook.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.barBtnCloseWbook_ItemClick);
            // 
            // barBtOpen
            // 
            this.barBtOpen.ButtonStyle = DevExpress.XtraBars.BarButtonStyle.DropDown;
            this.barBtOpen.Caption = Localization.ui.barBtOpenCaption;
            this.barBtOpen.DropDownControl = this.mnuOpen;
            this.barBtOpen.Hint = Localization.ui.barBtOpenHint;
            this.barBtOpen.Id = 1;
            this.barBtOpen.Glyph = resourcePng.OpenImage;
            this.barBtOpen.ItemShortcut = new DevExpress.XtraBars.BarShortcut((System.Windows.Forms.Keys.O | System.Windows.Forms.Keys.Control));
            this.barBtOpen.Name = "barBtOpen";
            this.barBtOpen.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.barBtOpen_ItemClick);
            // 
            // barSubItem1
            // 
            this.barSubItem1.Caption = Localization.ui.barSubItem1Caption;
            this.barSubItem1.Id = 46;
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
            this.barBtNew.Caption = Localization.ui.barBtNewCaption;
            this.barBtNew.DropDownControl = this.mnuNew;
            this.barBtNew.Hint = Localization.ui.barBtNewHint;
            this.barBtNew.Id = 0;
            this.barBtNew.Glyph = resourcePng.NewImage;
            this.barBtNew.Name = "barBtNew";
            this.barBtNew.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.miNewWBook_ItemClick);
            // 
            // barBtSave
            // 
            this.barBtSave.ButtonStyle = DevExpress.XtraBars.BarButtonStyle.DropDown;
            this.barBtSave.Caption = Localization.ui.barBtSaveCaption;
            this.barBtSave.DropDownControl = this.mnuSave;
            this.barBtSave.Hint = Localization.ui.barBtSaveHint;
            this.barBtSave.Id = 2;
            this.barBtSave.Glyph = resourcePng.SaveImage;
            this.barBtSave.Name = "barBtSave";
            this.barBtSave.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.barBtSave_ItemClick);
            // 
            // barBtRefresh
            // 
            this.barBtRefresh.Caption = Localization.ui.barBtRefreshCaption;
            this.barBtRefresh.Hint = Localization.ui.barBtRefreshHint;
            this.barBtRefresh.Id = 3;
            this.barBtRefresh.Name = "barBtRefresh";
            this.barBtRefresh.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.barBtRefresh_ItemClick);
            // 
            // barBtnCopySheet
            // 
            this.barBtnCopySheet.Caption = Localization.ui.barBtnCopySheetCaption;
            this.barBtnCopySheet.Id = 57;
            this.barBtnCopySheet.Name = "barBtnCopySheet";
            this.barBtnCopySheet.Visibility = DevExpress.XtraBars.BarItemVisibility.Never;
            this.barBtnCopySheet.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.barBtnCopySheet_ItemClick);
            // 
            // barBtnSearch
            // 
            this.barBtnSearch.Caption = Localization.ui.barBtnSearchCaption;
            this.barBtnSearch.Id = 61;
            this.barBtnSearch.Name = "barBtnSearch";
            this.barBtnSearch.Hint = Localization.ui.barBtnSearchHint;
            this.barBtnSearch.Glyph = resourcePng.SearchImage;
            this.barBtnSearch.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.barBtnSearch_ItemClick);
        }
        internal void InitializeControls() {
            this.ControlsBarMenu();
            DevExpress.XtraBars.Bar bar6 = new DevExpress.XtraBars.Bar();
            // 
            // bar6
            // 
            bar6.Appearance.BackColor = System.Drawing.Color.Transparent;
            bar6.Appearance.Options.UseBackColor = true;
            bar6.BarItemHorzIndent = 6;
            bar6.BarName = "Main menu";
            bar6.DockCol = 0;
            bar6.DockRow = 0;
            bar6.DockStyle = DevExpress.XtraBars.BarDockStyle.Standalone;
            bar6.FloatLocation = new System.Drawing.Point(43, 173);
            bar6.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
            new DevExpress.XtraBars.LinkPersistInfo(this.barBtNew),
            new DevExpress.XtraBars.LinkPersistInfo(this.barBtOpen),
            new DevExpress.XtraBars.LinkPersistInfo(this.barBtSave),
            new DevExpress.XtraBars.LinkPersistInfo(this.barBtRename, true),
            new DevExpress.XtraBars.LinkPersistInfo(this.barBtDelete),
            new DevExpress.XtraBars.LinkPersistInfo(this.barBtSortAZ, true),
            new DevExpress.XtraBars.LinkPersistInfo(this.barBtSortZA),
            new DevExpress.XtraBars.LinkPersistInfo(this.barBtnSearch, true) });
            bar6.OptionsBar.AllowQuickCustomization = false;
            bar6.OptionsBar.DisableCustomization = true;
            bar6.OptionsBar.DisableClose = true;
            bar6.OptionsBar.DrawDragBorder = false;
            bar6.OptionsBar.RotateWhenVertical = false;
            bar6.OptionsBar.UseWholeRow = true;
            bar6.StandaloneBarDockControl = this.headerBarDockControl;
            bar6.Text = Localization.ui.barMenuText;

            // 
            // bar manager
            // 
            DevExpress.XtraBars.BarManager bManager = this.taskPaneTemplate1.AddinBarManager;

            if (bManager != null) {
                bManager.ShortcutItemClick += new DevExpress.XtraBars.ShortcutItemClickEventHandler(this.barManager_ShortcutItemClick);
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
                this.mnuPopup.Manager = bManager;
                this.mnuPopup.Name = "mnuPopup";
                this.mnuPopup.CloseUp += new System.EventHandler(this.mnuPopup_CloseUp);
                this.mnuSave.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
                new DevExpress.XtraBars.LinkPersistInfo(this.saveAsExecute)});
                this.mnuSave.Manager = bManager;
                this.mnuSave.Name = "mnuSave";
                this.mnuOpen.Manager = bManager;
                this.mnuOpen.Name = "mnuOpen";
                this.mnuNew.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
                new DevExpress.XtraBars.LinkPersistInfo(this.miNewWBook),
                new DevExpress.XtraBars.LinkPersistInfo(this.miWSheet, true),
                new DevExpress.XtraBars.LinkPersistInfo(this.miChart),
                new DevExpress.XtraBars.LinkPersistInfo(this.miMacros),
                new DevExpress.XtraBars.LinkPersistInfo(this.miMacrosInt),
                new DevExpress.XtraBars.LinkPersistInfo(this.miDialog),
                new DevExpress.XtraBars.LinkPersistInfo(this.barBtn1, true)});
                this.mnuNew.Manager = bManager;
                this.mnuNew.Name = "mnuNew";

                // 
                // barManager1
                // 
                bManager.Bars.AddRange(new DevExpress.XtraBars.Bar[] { bar6 });
                bManager.DockControls.Add(this.headerBarDockControl);
                bManager.Images = this.imageList1;
                bManager.Items.AddRange(new DevExpress.XtraBars.BarItem[] {
                this.barBtNew,
                this.barBtOpen,
                this.barBtSave,
                this.barBtRefresh,
                this.barBtRename,
                this.barBtDelete,
                this.barBtDeleteClose,
                this.barBtSortAZ,
                this.barBtSortZA,
                this.miNewWBook,
                this.miWSheet,
                this.miChart,
                this.miMacros,
                this.miMacrosInt,
                this.miDialog,
                this.saveAsExecute,
                this.barBtnPageSetup,
                this.barBtnPrint,
                this.barButtonItem7,
                this.barButtonItem8,
                this.barBtVeryHidden,
                this.barBtnCloseWbook,
                this.barBtnSearch,
                this.barSubItem1,
                this.barBtn1});
                bManager.MaxItemId = 61;
            }
        }
        private void barManager_ShortcutItemClick(object sender, DevExpress.XtraBars.ShortcutItemClickEventArgs e) {
            if (e.Shortcut.Key == Keys.Delete) {
                e.Cancel = this.trLeft.OptionsBehavior.Editable;
            }
        }

        internal void RegistrySave() {
            String[] searchHistory = new String[] { };
            for (int i = 0; i <= this.edFind.Properties.Items.Count - 1; i++) {
                Array.Resize(ref searchHistory, i + 1);
                searchHistory[i] = this.edFind.Properties.Items[i].ToString();
            }
            this.Reg.edFind = searchHistory;
        }

        internal void RegistryLoad() {
            if (this.Reg.edFind != null) {
                this.edFind.Properties.Items.AddRange(this.Reg.edFind);
            }
        }

        public bool isOpenWBExists() {
            bool res = false;
            try {
                if (excelApp != null) {
                    var workbooks = excelApp.Workbooks;
                    if (workbooks != null) {
                        try {
                            res = workbooks.Count > 0;
                        } finally {
                            ObroVik.AddIns.Common.obdelixUtils.ReleaseComObject(workbooks);
                        }
                    }
                }
                return res;
            } catch { return res; }
        }

        private int WorkBooksCount() {
            int res = 0;
            try {
                if (excelApp != null) {
                    var workbooks = excelApp.Workbooks;
                    if (workbooks != null) {
                        try {
                            res = workbooks.Count;
                        } finally {
                            ObroVik.AddIns.Common.obdelixUtils.ReleaseComObject(workbooks);
                        }
                    }
                }
                return res;
            } catch { return res; }
        }

        public void GetAppContents(Microsoft.Office.Interop.Excel._Workbook Wb, bool dragDrop) {
            this.Cursor = Cursors.WaitCursor;
            try {
                trLeft.BeginUpdate();

                string CActiveWorkBook = string.Empty;
                string CActiveWorkSheet = string.Empty;

                if (isOpenWBExists()) {
                    var activeWorkbook = excelApp.ActiveWorkbook;
                    if (activeWorkbook != null) {
                        try {
                            CActiveWorkBook = activeWorkbook.Name;
                        } finally {
                            ObroVik.AddIns.Common.obdelixUtils.ReleaseComObject(activeWorkbook);
                        }
                    }

                    object activeSheet = excelApp.ActiveSheet;
                    if (activeSheet != null) {
                        try {
                            CActiveWorkSheet = (System.String)activeSheet.GetType().InvokeMember("Name", System.Reflection.BindingFlags.GetProperty, null, activeSheet, null);
                        } finally {
                            ObroVik.AddIns.Common.obdelixUtils.ReleaseComObject(activeSheet);
                        }
                    }
                }

                if (Wb == null) {
                    this.trLeft.ClearNodes();
                    for (int i = 1; i <= WorkBooksCount(); i++) {
                        var workbook = excelApp.Workbooks[i];
                        if (workbook != null) {
                            try {
                                TreeListNode TLwb = trLeft.AppendNode(new object[] { workbook.Name}, null);
                                var window = workbook.Windows[1];
                                try {
                                    if (window.Visible == false) {
                                        TLwb.Tag = WBHidden;
                                    }
                                } finally {
                                    ObroVik.AddIns.Common.obdelixUtils.ReleaseComObject(window);
                                }
                                TLwb.StateImageIndex = 0;
                                this.GetWorkBookSheets(workbook);
                            } finally {
                                ObroVik.AddIns.Common.obdelixUtils.ReleaseComObject(workbook);
                            }
                        }
                    }
                } else {
                    TreeListNode found = this.trLeft.FindNodeByFieldValue("Worksheets tree", Wb.Name);
                    if (found == null) {
                        found = trLeft.AppendNode(new object[] { Wb.Name}, null);
                        found.StateImageIndex = 0;
                        this.GetWorkBookSheets(Wb);
                        this.GetWorkBookProperties(Wb);
                    }

                    var window = Wb.Windows[1];
                    try {
                        if (window.Visible == false) {
                            found.Tag = WBHidden;
                        } else {
                            found.Tag = null;
                        }
                    } finally {
                        ObroVik.AddIns.Common.obdelixUtils.ReleaseComObject(window);
                    }
                }

                if (panelControl1.Visible) {
                    DoSearchTreeList(edFind.Text);
                }

                for (int i = 0; i < trLeft.Nodes.Count; i++) {
                    TreeListNode node = trLeft.Nodes[i];
                    if (node.GetValue(0).ToString() == CActiveWorkBook) {
                        foreach (TreeListNode node2 in node.Nodes) {
                            if (node2.GetValue(0).ToString() == CActiveWorkSheet) {
                                if (this.mouseLeftClick == false) {
                                    this.trLeft.Selection.Clear();
                                    node2.Selected = true;
                                }
                                trLeft.SetFocusedNode(node2);
                                this.mouseLeftClick = false;
                                break;
                            }
                        }
                    }
                }
            } finally {
                trLeft.EndUpdate();
                this.Cursor = Cursors.Default;
            }
        }

        public void GetWorkBookProperties(Microsoft.Office.Interop.Excel._Workbook CurBook) {
            this.trLeft.BeginUpdate();
            try {
                TreeListNode node = this.trLeft.FindNodeByFieldValue("Worksheets tree", CurBook.Name);
                if (node != null) {
                    trLeft.FocusedNode = node;
                    node.SetValue(3, Localization.strings.hProtected);
                    node.Tag = 1;
                }
            } finally {
                this.trLeft.EndUpdate();
            }
        }

        private void EnableItemMemuButton() {
            TreeListMultiSelection TlMS = this.trLeft.Selection;
            bool anyHiddenSheet = false;
            bool anyVisibleSheet = false;
            bool anyHiddenWorkbook = false;
            bool bTopLevel = true;

            if (TlMS.Count == 1) {
                this.trLeft.Columns[0].OptionsColumn.AllowEdit = true;
                if (TlMS[0].Level == 0) {
                    foreach (TreeListNode Node in TlMS[0].Nodes) {
                        if (Node.Tag == Hidden || Node.Tag == HiddenVery) {
                            anyHiddenSheet = true;
                        } else {
                            anyVisibleSheet = true;
                        }
                    }
                    if (TlMS[0].Tag == WBHidden) {
                        anyHiddenWorkbook = true;
                    }
                } else {

                    if (TlMS[0].Tag == Hidden || TlMS[0].Tag == HiddenVery) {
                        anyHiddenSheet = true;
                    } else {
                        anyVisibleSheet = true;
                    }
                    if (TlMS[0].ParentNode.Tag == WBHidden) {
                        anyHiddenWorkbook = true;
                    }

                }

                this.saveAsExecute.Enabled = true;
                if (trLeft.OptionsBehavior.Editable) {
                    this.barBtRename.Enabled = false;
                } else {
                    this.barBtRename.Enabled = true;
                }
                this.barBtnPrint.Enabled = true;

            } else if (TlMS.Count > 1) {
                int top = 0;
                int parenttop = 0;
                int lastparentid = -1;
                this.trLeft.Columns[0].OptionsColumn.AllowEdit = false;
                for (int i = 0; i < TlMS.Count; i++) {
                    if (TlMS[i].Level == 0) {
                        top += 1;
                        foreach (TreeListNode Node in TlMS[i].Nodes) {
                            if (Node.Tag == Hidden || Node.Tag == HiddenVery) {
                                anyHiddenSheet = true;
                            } else {
                                anyVisibleSheet = true;
                            }
                        }
                        if (TlMS[i].Tag == WBHidden) {
                            anyHiddenWorkbook = true;
                        }
                    } else {
                        if (TlMS[i].Tag == Hidden || TlMS[i].Tag == HiddenVery) {
                            anyHiddenSheet = true;
                        } else {
                            anyVisibleSheet = true;
                        }
                        if (lastparentid != TlMS[i].ParentNode.Id) {
                            parenttop += 1;
                        }
                        lastparentid = TlMS[i].ParentNode.Id;
                        if (TlMS[i].ParentNode.Tag == WBHidden) {
                            anyHiddenWorkbook = true;
                        }
                    }

                }
                if (top > 1 || parenttop > 1) {
                    bTopLevel = false;
                }

                this.barBtRename.Enabled = false;
                this.barBtnPrint.Enabled = false;
                this.saveAsExecute.Enabled = false;
            }

            this.barBtSortAZ.Enabled = !anyHiddenWorkbook;
            this.barBtSortZA.Enabled = !anyHiddenWorkbook;

            this.barBtVeryHidden.Enabled = anyVisibleSheet;
            this.barButtonItem8.Enabled = anyVisibleSheet;

            this.barButtonItem7.Enabled = anyHiddenSheet;

            this.miChart.Enabled = bTopLevel;
            this.miWSheet.Enabled = bTopLevel;
            this.miMacros.Enabled = bTopLevel;
            this.miMacrosInt.Enabled = bTopLevel;
            this.miDialog.Enabled = bTopLevel;

            for (int i = 6; i < this.mnuNew.ItemLinks.Count; i++) {
                this.mnuNew.ItemLinks[i].Item.Enabled = bTopLevel;
            }
        }
        private void mnuPopup_CloseUp(object sender, System.EventArgs e) {
            if (this.NeedRestoreFocused) {
                trLeft.FocusedNode = SavedFocused;
            }
        }

        private string GetNodeSheetName(TreeListNode NodeSheet) {
            string Name = NodeSheet.GetValue(0).ToString();
            if (NodeSheet.Tag == Hidden) {
                int l = Name.Length;
                if (Name.IndexOf("[Hidden]", l - 8, 8) >= 0) {
                    Name = (Name.Remove(l - 9, 9));
                }
            }
            if (NodeSheet.Tag == HiddenVery) {
                int l = Name.Length;
                if (Name.IndexOf("[VeryHidden]", l - 12, 12) >= 0) {
                    Name = (Name.Remove(l - 13, 13));
                }
            }
            return Name;
        }

        private void FillSortColumn(TreeListNode selectItem) {
            this.trLeft.BeginUpdate();
            for (int j = 0; j < selectItem.Nodes.Count; j++) {
                TreeListNode NodeSheet = selectItem.Nodes[j];
                NodeSheet.SetValue(1, this.GetNodeSheetName(NodeSheet));
            }
            this.trLeft.EndUpdate();
        }

        private object[] FillMultiSelectArray() {
            TreeListMultiSelection selection = this.trLeft.Selection;
            object[] MultiselectArray = new object[] { };
            int j = 0;
            for (int i = 0; i < selection.Count; i++) {
                if (selection[i].Level == 0) {
                    Array.Resize(ref MultiselectArray, j + 1);
                    MultiselectArray[j] = selection[i];
                    j++;
                } else {
                    if (selection[i].ParentNode.Selected) {
                    } else {
                        if (i != 0) {
                            if (selection[i - 1].Level == 0) {
                                Array.Resize(ref MultiselectArray, j + 1);
                                MultiselectArray[j] = selection[i].ParentNode;
                                j++;
                            } else {
                                if (selection[i].ParentNode.Id != selection[i - 1].ParentNode.Id) {
                                    Array.Resize(ref MultiselectArray, j + 1);
                                    MultiselectArray[j] = selection[i].ParentNode;
                                    j++;
                                }
                            }
                        } else {
                            Array.Resize(ref MultiselectArray, j + 1);
                            MultiselectArray[j] = selection[i].ParentNode;
                            j++;
                        }
                    }
                }
            }
            return MultiselectArray;
        }

        private void SetNameHidden(TreeListNode Item, string sheetname) {
            if (Item.Tag == Hidden || Item.Tag == HiddenVery) {
                if (Item.Tag == Hidden) {
                    Item.SetValue(0, sheetname + " [Hidden]");
                } else {
                    Item.SetValue(0, sheetname + " [VeryHidden]");
                }
            } else {
                Item.SetValue(0, sheetname);
            }
        }

        private static DragDropEffects GetDragDropEffect(TreeList tl, TreeListNode dragNode, int keyState) {
            TreeListNode targetNode;
            Point pt = tl.PointToClient(Control.MousePosition);
            targetNode = tl.CalcHitInfo(pt).Node;
            if ((dragNode != null) && (targetNode != null) && (!targetNode.Selected)) {
                if (targetNode.Level == 1) {
                    if (targetNode.ParentNode.Selected) {
                        return DragDropEffects.None;
                    } else {
                        return ((keyState & 8) == 8) ?
                            DragDropEffects.Copy | DragDropEffects.Scroll :
                            DragDropEffects.Move | DragDropEffects.Scroll;
                    }
                } else {
                    return ((keyState & 8) == 8) ?
                                   DragDropEffects.Copy | DragDropEffects.Scroll :
                                   DragDropEffects.Move | DragDropEffects.Scroll;
                }
            } else {
                return DragDropEffects.None;
            }
        }

        private void edFind_Properties_ButtonClick(object sender, DevExpress.XtraEditors.Controls.ButtonPressedEventArgs e) {
            switch (e.Button.Index) {
                case 2:
                    NextSearchResult();
                    break;
                case 3:
                    PreviousSearchResult();
                    break;
                case 4:
                    CloseSearch();
                    break;
            }
        }

        private void CloseSearch() {
            panelControl1.Visible = false;
            edFind.Text = string.Empty;
            searchNodes.Clear();
            if (!trLeft.Focused) {
                trLeft.Focus();
            }
        }

        private ArrayList searchNodes = new ArrayList();

        private int IndexSearch {
            get {
                int res = -1;
                for (int i = 0; i < searchNodes.Count; i++) {
                    if ((searchNodes[i] as TreeListNode).Selected) {
                        res = i;
                    }
                }
                return res;
            }
        }

        private void NextSearchResult() {
            int i = IndexSearch;
            if (i > -1) {
                int index;
                TreeListNode node;
                if (i != searchNodes.Count - 1) {
                    node = searchNodes[i + 1] as TreeListNode;
                    index = i + 2;
                } else {
                    node = searchNodes[0] as TreeListNode;
                    index = 1;
                }
                trLeft.Selection.Clear();
                trLeft.Selection.Add(node);
                trLeft.SetFocusedNode(node);
                FillLocationSearch(index.ToString());

                this.FocusedNodeChanged();
                edFind.Focus();
            } else {
                if (searchNodes.Count > 0) {
                    TreeListNode node = searchNodes[0] as TreeListNode;
                    trLeft.Selection.Clear();
                    trLeft.Selection.Add(node);
                    trLeft.SetFocusedNode(node);
                    FillLocationSearch("1");

                    this.FocusedNodeChanged();
                    edFind.Focus();
                }
            }
        }

        private void PreviousSearchResult() {
            int i = IndexSearch;
            if (i > -1) {
                int index;
                TreeListNode node;
                if (i != 0) {
                    node = searchNodes[i - 1] as TreeListNode;
                    index = i;
                } else {
                    node = searchNodes[searchNodes.Count - 1] as TreeListNode;
                    index = searchNodes.Count;
                }
                trLeft.Selection.Clear();
                trLeft.Selection.Add(node);
                trLeft.SetFocusedNode(node);
                FillLocationSearch(index.ToString());

                this.FocusedNodeChanged();
                edFind.Focus();
            } else {
                if (searchNodes.Count > 0) {
                    TreeListNode node = searchNodes[0] as TreeListNode;
                    trLeft.Selection.Clear();
                    trLeft.Selection.Add(node);
                    trLeft.SetFocusedNode(node);
                    FillLocationSearch("1");

                    this.FocusedNodeChanged();
                    edFind.Focus();
                }
            }
        }

        private void edFind_EditValueChanging(object sender, DevExpress.XtraEditors.Controls.ChangingEventArgs e) {
            DoSearchTreeList(e.NewValue.ToString());
        }

        private void DoSearchTreeList(string SearchValue) {
            TreeListNode oldFocus = this.trLeft.FocusedNode;

            edFind.Properties.Buttons[0].Visible =  FindClick;
            
            bool first = true;
       
            this.searchNodes.Clear();
            
            if (string.IsNullOrEmpty(SearchValue)) {
                edFind.Properties.Buttons[0].Visible = false;
            } else {
                edFind.Properties.Buttons[0].Visible = true;
                #region Find
                if (this.trLeft.Nodes.Count > 0) {
                    for (int i = 0; i < this.trLeft.Nodes.Count; i++) {
                        TreeListNode TLwb = this.trLeft.Nodes[i];
                        if (TLwb.GetValue(0).ToString().ToLower().IndexOf(SearchValue.ToLower()) > -1) {
                            if (first) {
                                first = false;
                                this.trLeft.Selection.Clear();
                                this.trLeft.Selection.Add(TLwb);
                                this.trLeft.SetFocusedNode(TLwb);
                            }
                            this.searchNodes.Add(TLwb);
                        }

                        for (int j = 0; j < TLwb.Nodes.Count; j++) {
                            TreeListNode NodeSheet = TLwb.Nodes[j];
                            if (NodeSheet.GetValue(0).ToString().ToLower().IndexOf(SearchValue.ToLower()) > -1) {
                                if (first) {
                                    first = false;
                                    this.trLeft.Selection.Clear();
                                    this.trLeft.Selection.Add(NodeSheet);
                                    this.trLeft.SetFocusedNode(NodeSheet);
                                }
                                this.searchNodes.Add(NodeSheet);
                            }
                        }
                    }
                }
                #endregion Find
            }
            if (first) {
                first = false;
                this.trLeft.Selection.Clear();
                if (this.trLeft.Nodes.Count != 0) {
                    if (oldFocus != null) {
                        this.trLeft.Selection.Add(oldFocus);
                        this.trLeft.SetFocusedNode(oldFocus);
                    } else {
                        this.trLeft.Selection.Add(this.trLeft.Nodes[0]);
                        this.trLeft.SetFocusedNode(this.trLeft.Nodes[0]);
                    }
                }
            }
            FillLocationSearch("1");
        }

        private void FillLocationSearch(string position) {
            if (this.searchNodes.Count == 0) {
                this.edFind.Properties.Buttons[0].Appearance.ForeColor = Color.Red;
                this.edFind.Properties.Buttons[0].Caption = "0 of 0";
            } else {
                this.edFind.Properties.Buttons[0].Appearance.ForeColor = Color.Green;
                this.edFind.Properties.Buttons[0].Caption = position + " of " + this.searchNodes.Count.ToString();
            }
            UpdateFindButtonWidth();

        }

        private void UpdateFindButtonWidth()
        {
            Graphics gr = Graphics.FromHwnd(Handle);
            this.edFind.Properties.Buttons[0].Width = (int)gr.MeasureString(this.edFind.Properties.Buttons[0].Caption, this.edFind.Properties.Buttons[0].Appearance.Font).Width + 1;
            this.edFind.Properties.Buttons[2].Width = (int)gr.MeasureString(this.edFind.Properties.Buttons[2].Caption, this.edFind.Properties.Buttons[2].Appearance.Font).Width + 1;
            this.edFind.Properties.Buttons[3].Width = (int)gr.MeasureString(this.edFind.Properties.Buttons[3].Caption, this.edFind.Properties.Buttons[3].Appearance.Font).Width + 1;
            gr.Dispose();
        }

        private void edFind_EditValueChanged(object sender, System.EventArgs e) {
            // The focus passes through the tree while a match is activated: a text still being typed is no search to keep.
            this.edFind.Leave -= new System.EventHandler(this.edFind_Leave);
            this.FocusedNodeChanged();
            this.edFind.Focus();
            this.edFind.Leave += new System.EventHandler(this.edFind_Leave);
        }

        private void edFind_Leave(object sender, System.EventArgs e) {
            this.SaveSearchHistory();
        }

        private void edFind_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e) {
            if (e.KeyChar == '\n' || e.KeyChar == '\r') {
                this.SaveSearchHistory();
            }
        }

        private void SaveSearchHistory() {
            if (!string.IsNullOrEmpty(edFind.Text) && edFind.Properties.Items.IndexOf(edFind.Text) == -1) {
                while (edFind.Properties.Items.Count >= 5) {
                    edFind.Properties.Items.Remove(edFind.Properties.Items[edFind.Properties.Items.Count - 1]);
                }
                edFind.Properties.Items.Insert(0, edFind.Text);
            }
        }

        private void barBtnCloseWbook_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e) {

            TreeListNode FNode = trLeft.FocusedNode;
            if (FNode != null) {
                string FWB;
                if (FNode.Level == 0) {
                    FWB = FNode.GetValue(0).ToString();
                } else {
                    FWB = FNode.ParentNode.GetValue(0).ToString();
                }

                Microsoft.Office.Interop.Excel._Workbook wb = null;
                var workbooks = excelApp.Workbooks;
                if (workbooks != null) {
                    try {
                        wb = workbooks[FWB];
                        wb.Close(Type.Missing, Type.Missing, Type.Missing);
                    } finally {
                        GetAppContents(null, false);
                        if (wb != null) {
                            ObroVik.AddIns.Common.obdelixUtils.ReleaseComObject(wb);
                        }
                        ObroVik.AddIns.Common.obdelixUtils.ReleaseComObject(workbooks);
                    }
                }
            } else {
                ObroVik.AddIns.Common.Messages.ShowInformation(Localization.messages.msgEmptyItem_2, Localization.strings.ProductNameShort);
            }
            trLeft.Focus();
        }

        private void barBtRefresh_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e) {
            this.GetAppContents(null, false);
            trLeft.Focus();
        }

        private void barBtRename_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e) {
            if (isOpenWBExists()) {
                trLeft.OptionsBehavior.Editable = true;
                trLeft.ShowEditor();
            }
            AddinManager.ShowMarketingNoticeIfNeeded();
        }

        private void barBtSave_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e) {
            try {
                object[] MultiselectArray = FillMultiSelectArray();

                for (int i = 0; i < MultiselectArray.Length; i++) {
                    TreeListNode item = MultiselectArray[i] as TreeListNode;
                    if (item != null) {
                        Microsoft.Office.Interop.Excel._Workbook wb = null;
                        var workbooks = excelApp.Workbooks;
                        if (workbooks != null) {
                            try {
                                CloseXlEvent = true;
                                wb = workbooks[item.GetValue(0).ToString()];
                                wb.Save();
                            } finally {
                                CloseXlEvent = false;
                                ObroVik.AddIns.Common.obdelixUtils.ReleaseComObject(workbooks);
                                if (wb != null) {
                                    ObroVik.AddIns.Common.obdelixUtils.ReleaseComObject(wb);
                                }
                            }
                        }
                    }
                }
                trLeft.Focus();
                this.GetAppContents(null, false);
            } catch (Exception exc) {
                ObroVik.AddIns.Common.Messages.ShowWarning((exc.InnerException ?? exc).Message, Localization.strings.ProductNameShort);
            }
        }

        private void Sort_Click(object sender, DevExpress.XtraBars.ItemClickEventArgs e) {
            TreeListMultiSelection selection = this.trLeft.Selection;
            if (selection.Count > 0) {
                System.Windows.Forms.SortOrder CSortOrder = System.Windows.Forms.SortOrder.None;
                try {
                    if (e.Item.Tag.ToString() == "400") {
                        CSortOrder = System.Windows.Forms.SortOrder.Ascending;
                    }
                    if (e.Item.Tag.ToString() == "410") {
                        CSortOrder = System.Windows.Forms.SortOrder.Descending;
                    }
                    this.dosort = true;
                    this.sorting = true;
                    this.trLeft.BeginUpdate();
                    this.trLeft.Columns[1].SortOrder = System.Windows.Forms.SortOrder.None;

                    for (int j = 0; j < selection.Count; j++) {
                        TreeListNode MultiselectNode = selection[j];
                        if (MultiselectNode != null && MultiselectNode.Tag != this.WBHidden && (MultiselectNode.ParentNode == null || MultiselectNode.ParentNode.Tag != WBHidden)) {
                            if (MultiselectNode.Level == 1) {
                                if (!MultiselectNode.ParentNode.Selected) {
                                    this.FillSortColumn(MultiselectNode.ParentNode);
                                }
                            } else {
                                this.FillSortColumn(MultiselectNode);
                            }
                        }
                    }
                    this.trLeft.EndUpdate();
                    this.trLeft.BeginUnboundLoad();
                    this.trLeft.BeginSort();
                    this.trLeft.Columns[1].SortOrder = CSortOrder;
                    this.trLeft.EndSort();
                    this.trLeft.EndUnboundLoad();
                    SetPosLikeInTree();
                    this.GetAppContents(null, false);
                } finally {
                    this.dosort = false;
                    this.sorting = false;
                    this.trLeft.Focus();
                    this.DoSearchTreeList(edFind.Text);
                    AddinManager.ShowMarketingNoticeIfNeeded();
                }
            }
        }

        private void barBtnCopySheet_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e) {
            
        }

        internal void CommonOpenItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e) {

            if (obdelixExcelUtils.Application.appVersion <= ExcelVersion.EXCEL_2010) {
                excelApp.ScreenUpdating = false;
            }
           
            try {
                this.CloseXlEvent = true;

                System.IO.FileInfo fl = new System.IO.FileInfo(e.Item.Description);
                if (fl.Exists) {
                    var workbooks = excelApp.Workbooks;
                    if (workbooks != null) {
                        try {
                            try {
                                workbooks.GetType().InvokeMember("Open", System.Reflection.BindingFlags.InvokeMethod, null, workbooks, new object[] { e.Item.Description} );
                            } catch (Exception exc) {
                                ObroVik.AddIns.Common.Messages.ShowWarning(new ObdelixHelper.API.WindowWrapper(this.Handle), exc.Message, ObroVik.AddIns.xlWorkbookManager.Localization.strings.ProductNameShort);
                            }
                            this.GetAppContents(null, false);
                        } finally {
                            ObroVik.AddIns.Common.obdelixUtils.ReleaseComObject(workbooks);
                        }
                    }
                } else {
                    ObroVik.AddIns.Common.Messages.ShowWarning(new ObdelixHelper.API.WindowWrapper(this.Handle), string.Format(Localization.messages.msgFileExsistsFormat, e.Item.Description), ObroVik.AddIns.xlWorkbookManager.Localization.strings.ProductNameShort);
                }
            } finally {
                this.CloseXlEvent = false;
                if (obdelixExcelUtils.Application.appVersion <= ExcelVersion.EXCEL_2010) {
                    excelApp.ScreenUpdating = true;
                }
            }
        }

        private void miNewWBook_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e) {
            Microsoft.Office.Interop.Excel._Workbook wb = null;
            var workbooks = excelApp.Workbooks;
            if (workbooks != null) {
                try {
                    wb = workbooks.Add(System.Type.Missing);
                  
                } finally {
                    if (wb != null) {
                        ObroVik.AddIns.Common.obdelixUtils.ReleaseComObject(wb);
                    }
                    ObroVik.AddIns.Common.obdelixUtils.ReleaseComObject(workbooks);
                    trLeft.Focus();
                }
            }
            AddinManager.ShowMarketingNoticeIfNeeded();
        }

        private void ClickExpand(object sender, DevExpress.XtraBars.ItemClickEventArgs e) {
            this.trLeft.ExpandAll();
        }

        private void ClickCollapse(object sender, DevExpress.XtraBars.ItemClickEventArgs e) {
            this.trLeft.CollapseAll();
        }

        private void barBtnSearch_ItemClick(object sender, DevExpress.XtraBars.ItemClickEventArgs e) {
            FindClick = true;
            panelControl1.Visible = true;
            edFind.Size = new System.Drawing.Size(plFind.ClientRectangle.Width - edFind.Left, edFind.Height);
            searchNodes.Clear();
            edFind.Focus();
        }

        private void trLeft_DragDrop(object sender, DragEventArgs e) {

            this.dosort = true;
            TreeListNode dragNode, targetNode;
            TreeList tl = sender as TreeList;
            Point pt = tl.PointToClient(new Point(e.X, e.Y));
            targetNode = tl.CalcHitInfo(pt).Node;

            Microsoft.Office.Interop.Excel.Workbooks list = excelApp.Workbooks;
            if (list != null) {
                try {
                    if (obdelixExcelUtils.Application.appVersion <= ExcelVersion.EXCEL_2010) {
                        this.ExcelApp.ScreenUpdating = false;
                    }
                    TreeListMultiSelection selection = tl.Selection;
                    for (int j = 0; j < selection.Count; j++) {
                        // Each sheet dropped after a row goes right after it, so those are placed last first.
                        dragNode = selection[this.dropTarget == DropTarget.Above ? selection.Count - 1 - j : j];
                        try {
                            if (dragNode != null && dragNode.Level == 1 && !dragNode.ParentNode.Selected) {
                                DoCopyMove(e, dragNode, targetNode, list);
                            }
                            if (dragNode != null && dragNode.Level == 0) {
                                for (int i = 0; i < dragNode.Nodes.Count; i++) {
                                    TreeListNode item = dragNode.Nodes[this.dropTarget == DropTarget.Above ? dragNode.Nodes.Count - 1 - i : i];
                                    if (item != null) {
                                        DoCopyMove(e, item, targetNode, list);
                                    }
                                }
                            }
                        } catch (Exception exc) {
                            ObroVik.AddIns.Common.Messages.ShowWarning((exc.InnerException ?? exc).Message, Localization.strings.ProductNameShort);
                        }
                    }
                    e.Effect = DragDropEffects.None;
                } finally {
                    this.GetAppContents(null, true);
                    this.dosort = false;
                    if (obdelixExcelUtils.Application.appVersion <= ExcelVersion.EXCEL_2010) {
                        this.ExcelApp.ScreenUpdating = true;
                    }
                    ObroVik.AddIns.Common.obdelixUtils.ReleaseComObject(list);
                }
            }
            trLeft.Focus();
        }

        private void trLeft_DragOver(object sender, DragEventArgs e) {
            e.Effect = DragDropEffects.None;
            TreeListNode dragNode = e.Data.GetData(typeof(TreeListNode)) as TreeListNode;
            e.Effect = GetDragDropEffect(sender as TreeList, dragNode, e.KeyState);
        }


        private void trLeft_FocusedNodeChanged(object sender, DevExpress.XtraTreeList.FocusedNodeChangedEventArgs e) {
        }

        private void trLeft_CalcNodeDragImageIndex(object sender, CalcNodeDragImageIndexEventArgs e) {
            int index = (-1);
            TreeList tl = sender as TreeList;
            if (GetDragDropEffect(tl, tl.FocusedNode, e.DragArgs.KeyState) == DragDropEffects.None) {
                e.ImageIndex = -1;
            } else {
                TreeListNode hoveredNode = e.Node;

                if (hoveredNode.Level == 0) {
                    e.ImageIndex = 0;
                    index = (int)DropTarget.AsChild;
                } else {
                    if (e.PtClient.Y > (this.trLeft.CalcHitInfo(e.PtClient).Bounds.Top + this.trLeft.CalcHitInfo(e.PtClient).Bounds.Bottom) / 2) {
                        e.ImageIndex = 0;
                        index = (int)DropTarget.Above;
                    }
                    if (e.PtClient.Y < (this.trLeft.CalcHitInfo(e.PtClient).Bounds.Top + this.trLeft.CalcHitInfo(e.PtClient).Bounds.Bottom) / 2) {
                        e.ImageIndex = 0;
                        index = (int)DropTarget.Below;
                    }
                }
                this.dropTarget = (DropTarget)index;
            }
        }

        private void trLeft_CustomDrawNodeCell(object sender, CustomDrawNodeCellEventArgs e) {
            if (e.Node.Tag == Hidden || e.Node.Tag == HiddenVery || e.Node.Tag == WBHidden ||
                (e.Node.ParentNode != null && e.Node.ParentNode.Tag == WBHidden)) {
                if (e.Node.Selected) {
                    if (e.Node.Focused) {
                        if (obdelixExcelUtils.Application.appVersion <= ExcelVersion.EXCEL_2010) {
                            e.Appearance.ForeColor = Color.LightGray;
                        } else {
                            e.Appearance.ForeColor = Color.Gray;
                        }
                    } else {
                        e.Appearance.ForeColor = Color.Gray;
                    }
                } else {
                    if (e.Node.Focused) {
                        if (obdelixExcelUtils.Application.appVersion <= ExcelVersion.EXCEL_2010) {
                            e.Appearance.ForeColor = Color.LightGray;
                        } else {
                            e.Appearance.ForeColor = Color.Gray;
                        }
                    } else {
                        e.Appearance.ForeColor = Color.Gray;
                    }
                }
            }

            if (this.trLeft.Focused == false && e.Node.Focused) {
                if (obdelixExcelUtils.Application.appVersion > ExcelVersion.EXCEL_2010) {
                    e.Appearance.BackColor = Color.FromArgb(235, 235, 235);
                    e.Appearance.ForeColor = Color.Empty;
                } else {
                    e.Appearance.BackColor = Color.FromArgb(157, 195, 234); 
                    e.Appearance.ForeColor = Color.Black;
                }
                if (e.Node.Tag == Hidden || e.Node.Tag == HiddenVery || e.Node.Tag == WBHidden ||
                    (e.Node.ParentNode != null && e.Node.ParentNode.Tag == WBHidden)) {
                    e.Appearance.ForeColor = Color.Gray;
                }

            }

            if (e.Column.FieldName != this.treeListColumn1.FieldName) return;
            string searchText = edFind.Text;

            if (String.IsNullOrEmpty(searchText)) return;
            string text = e.CellText;
            int ind = text.ToLower().IndexOf(searchText.ToLower());
            if (ind >= 0) {
                Rectangle r = e.Bounds;
                Font f = new Font(e.Appearance.Font, FontStyle.Bold);
                // clear background
                e.Appearance.FillRectangle(e.Cache, e.Bounds);
                if (ind == 0) {
           
                    r.X += 3;
                    searchText = e.CellText.Substring(ind, searchText.Length);
                    string after = e.CellText.Remove(ind, searchText.Length);
                    e.Graphics.FillRectangle(System.Drawing.Brushes.Gold, r.X, r.Y + 2, r.Width, r.Height - 4);
                    e.Appearance.DrawString(e.Cache, searchText, r, f, System.Drawing.Brushes.Black, e.Appearance.GetStringFormat());
                    r.X += e.Cache.CalcTextSize(searchText, f, e.Appearance.GetStringFormat(), e.Bounds.Width).ToSize().Width;
                    e.Graphics.FillRectangle(e.Appearance.GetBackBrush(e.Cache), r);
                    e.Appearance.DrawString(e.Cache, after, r);

                } else {
                    if (ind == (e.CellText.Length - searchText.Length)) {
                        r.X += 3;
                        searchText = e.CellText.Substring(ind, searchText.Length);
                        string before = e.CellText.Remove(ind, searchText.Length);
                        e.Appearance.DrawString(e.Cache, before, r);
                        r.X += e.Cache.CalcTextSize(before, e.Appearance.GetFont(), e.Appearance.GetStringFormat(), e.Bounds.Width).ToSize().Width;

                        e.Graphics.FillRectangle(System.Drawing.Brushes.Gold, r.X, r.Y + 2, r.Width, r.Height - 4);
                        e.Appearance.DrawString(e.Cache, searchText, r, f, System.Drawing.Brushes.Black, e.Appearance.GetStringFormat());
                        r.X += e.Cache.CalcTextSize(searchText, f, e.Appearance.GetStringFormat(), e.Bounds.Width).ToSize().Width;
                        e.Graphics.FillRectangle(e.Appearance.GetBackBrush(e.Cache), r);

                    } else {
                        r.X += 3;
                        searchText = e.CellText.Substring(ind, searchText.Length);
                        string before = e.CellText.Remove(ind);
                        e.Appearance.DrawString(e.Cache, before, r);
                        r.X += e.Cache.CalcTextSize(before, e.Appearance.GetFont(), e.Appearance.GetStringFormat(), e.Bounds.Width).ToSize().Width;

                        e.Graphics.FillRectangle(System.Drawing.Brushes.Gold, r.X, r.Y + 2, r.Width, r.Height - 4);
                        e.Appearance.DrawString(e.Cache, searchText, r, f, System.Drawing.Brushes.Black, e.Appearance.GetStringFormat());
                        r.X += e.Cache.CalcTextSize(searchText, f, e.Appearance.GetStringFormat(), e.Bounds.Width).ToSize().Width;

                        e.Graphics.FillRectangle(e.Appearance.GetBackBrush(e.Cache), r);
                        string after = e.CellText.Remove(0, ind + searchText.Length);
                        e.Appearance.DrawString(e.Cache, after, r);
                    }
                }
                f.Dispose();
                e.Handled = true;
            }
        }
        public class SyncActiveSelectionOperation : TreeListOperation {

            private bool aCheckActive;
            private string aWorkBookName = string.Empty;
            private string aSheetName = string.Empty;
            private bool FindNext = true;

            public SyncActiveSelectionOperation(string AWorkBookName,  string ASheetName,bool ACheckActive) {
                this.aWorkBookName  = AWorkBookName;
                this.aSheetName = ASheetName;
                this.aCheckActive = ACheckActive; 
            }

            public override bool CanContinueIteration(TreeListNode node) {
                return this.FindNext;
            }

            public override void Execute(TreeListNode node) {
                if (node.Level == 1 && node.GetValue(0).ToString() == this.aSheetName && node.ParentNode.GetValue(0).ToString() == this.aWorkBookName) {
                    if (this.aCheckActive) {
                        if (node.TreeList.FocusedNode != null ) {
                            node.TreeList.FocusedNode.Checked = false;
                        }
                        node.TreeList.SetFocusedNode(node);
                        if (node.TreeList.FocusedNode != null) {
                            node.TreeList.FocusedNode.Checked = true;
                        }
                    } else {
                        node.TreeList.SetFocusedNode(node);
                    }
                    this.FindNext = false;
                }
            }
        }

        private void trLeft_ShownEditor(object sender, System.EventArgs e) {
            newName = string.Empty;

            this.trLeft.OptionsBehavior.Editable = true;
            this.barBtRename.Enabled = false;
            this.barBtDeleteClose.Enabled = false;

            editNode = trLeft.FocusedNode;

            editNodeImageIndex = editNode.StateImageIndex;
            editName = GetNodeSheetName(editNode);
            this.trLeft.ActiveEditor.EditValue = editName;
            editNode.StateImageIndex = 8;
            if (this.Parent is WBManagerForm) {
                (this.Parent as WBManagerForm).KeyPreview = false;
            }
            userCancel = false;
        }

        private void trLeft_HiddenEditor(object sender, System.EventArgs e) {
            this.trLeft.OptionsBehavior.Editable = false;
            if (userCancel) {
                newName = string.Empty;
            }
            SetNewName(editNode);
            editNode.StateImageIndex = editNodeImageIndex;

            this.barBtRename.Enabled = true;
            this.barBtDeleteClose.Enabled = true;

            if (this.Parent is WBManagerForm) {
                (this.Parent as WBManagerForm).KeyPreview = true;
            }
        }

        private void repositoryItemTextEdit1_EditValueChanged(object sender, System.EventArgs e) {
            newName = trLeft.EditingValue.ToString();
        }

        private void repositoryItemTextEdit1_EditValueChanging(object sender, DevExpress.XtraEditors.Controls.ChangingEventArgs e) {
            e.Cancel = userCancel;
        }

        private void repositoryItemTextEdit1_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e) {
        }

        private void repositoryItemTextEdit1_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e) {
            if (e.KeyCode == System.Windows.Forms.Keys.Escape) {
                userCancel = true;
            }
        }

        private void trLeft_CellValueChanged(object sender, CellValueChangedEventArgs e) {
            newName = e.Value.ToString();
        }

        private void trLeft_SelectionChanged(object sender, System.EventArgs e) {
            this.EnableItemMemuButton();
        }

        private void trLeft_ShowingEditor(object sender, System.ComponentModel.CancelEventArgs e) {
            trLeft.Focus();
            if (trLeft.Selection.Count == 1 && !trLeft.FocusedNode.Selected) {
                e.Cancel = true;
            }
        }

        private void trLeft_MouseUp(object sender, MouseEventArgs e) {
            TreeList TL = sender as TreeList;
            Point p = TL.PointToClient(Control.MousePosition);
            TreeListHitInfo thInfo = TL.CalcHitInfo(p);

            // MultiSelect Popup menu
            if (e.Button == MouseButtons.Right && Control.ModifierKeys == (Keys.None) && TL.State == TreeListState.Regular) {
                if (thInfo.Node != null && (thInfo.HitInfoType == HitInfoType.Cell || thInfo.HitInfoType == HitInfoType.Column)) {
                    SavedFocused = TL.FocusedNode;

                    if (TL.Selection.Count < 1 || (!thInfo.Node.Selected)) {
                        TL.Selection.Clear();
                        TL.FocusedNode = thInfo.Node;
                        thInfo.Node.Selected = true;
                    }
                    NeedRestoreFocused = false;

                    this.EnableItemMemuButton();
                    mnuPopup.ShowPopup(Control.MousePosition);
                }
            }
            // Ctrl-click
            if (e.Button == MouseButtons.Left && Control.ModifierKeys == Keys.Control) {
                if (thInfo.Node != null && (thInfo.HitInfoType == HitInfoType.Cell || thInfo.HitInfoType == HitInfoType.Column ||
                    thInfo.HitInfoType == HitInfoType.RowIndicator)) {
                    thInfo.Node.Selected = !this.NodeSelection;
                }
            }
            if (e.Button == MouseButtons.Left || e.Button == MouseButtons.Middle) {
                if ((Control.ModifierKeys == Keys.None)) {
                    if (thInfo.Node != null && (thInfo.HitInfoType == HitInfoType.Cell || thInfo.HitInfoType == HitInfoType.Column ||
                     thInfo.HitInfoType == HitInfoType.RowIndicator)) {
                        TL.Selection.Clear();
                        TL.FocusedNode = thInfo.Node;
                        thInfo.Node.Selected = true;
                    }
                }
            }
            FocusedNodeChanged();
            trLeft.Focus();
        }

        private void trLeft_MouseDoubleClick(object sender, MouseEventArgs e) {
            trLeft.OptionsBehavior.Editable = true;
            trLeft.ShowEditor();

        }

        private void trLeft_MouseClick(object sender, MouseEventArgs e) {
        }

        private void trLeft_MouseDown(object sender, MouseEventArgs e) {
            TreeList TL = sender as TreeList;
            Point p = TL.PointToClient(Control.MousePosition);
            TreeListHitInfo thInfo = TL.CalcHitInfo(p);

            // Ctrl-click
            if (e.Button == MouseButtons.Left && Control.ModifierKeys == Keys.Control) {
                if (thInfo.Node != null && (thInfo.HitInfoType == HitInfoType.Cell || thInfo.HitInfoType == HitInfoType.Column ||
                    thInfo.HitInfoType == HitInfoType.RowIndicator)) {
                    this.NodeSelection = thInfo.Node.Selected;
                    if (thInfo.Node.Selected) {
                        thInfo.Node.Selected = false;
                    }
                }
            }
            if (e.Button == MouseButtons.Left || e.Button == MouseButtons.Middle) {
                if ((Control.ModifierKeys == Keys.None)) {
                    if (thInfo.Node != null && (thInfo.HitInfoType == HitInfoType.Cell || thInfo.HitInfoType == HitInfoType.Column ||
                     thInfo.HitInfoType == HitInfoType.RowIndicator)) {
                        if (!thInfo.Node.Selected) {
                            TL.Selection.Clear();
                            TL.FocusedNode = thInfo.Node;
                            thInfo.Node.Selected = true;
                        }
                    }
                }
            }
            this.EnableItemMemuButton();
        }

        private void trLeft_KeyDown(object sender, KeyEventArgs e) {
            int ShortcutItemPresed;
            ShortcutItemPresed = (int)e.KeyCode;
            if (e.Control) {
                ShortcutItemPresed = ShortcutItemPresed + (int)Keys.Control;
            }
            if (e.Alt) {
                ShortcutItemPresed = ShortcutItemPresed + (int)Keys.Alt;
            }
            if (e.Shift) {
                ShortcutItemPresed = ShortcutItemPresed + (int)Keys.Shift;
            }
            if (this.barBtDelete.Enabled && ShortcutItemPresed == (int)this.barBtDelete.ItemShortcut.Key) {
                DevExpress.XtraBars.ItemClickEventArgs e1 = new DevExpress.XtraBars.ItemClickEventArgs(this.barBtDelete, null);
                barBtCommonMnu_ItemClick(null, e1);
            }
            if (ShortcutItemPresed == (int)this.miNewWBook.ItemShortcut.Key) {
                DevExpress.XtraBars.ItemClickEventArgs e1 = new DevExpress.XtraBars.ItemClickEventArgs(this.miNewWBook, null);
                this.miNewWBook_ItemClick(null, e1);
            }
            if (ShortcutItemPresed == (int)this.miWSheet.ItemShortcut.Key) {
                DevExpress.XtraBars.ItemClickEventArgs e1 = new DevExpress.XtraBars.ItemClickEventArgs(this.miWSheet, null);
                this.miSheet_ItemClick(null, e1);
            }
            if (ShortcutItemPresed == (int)this.barBtnPrint.ItemShortcut.Key) {
                DevExpress.XtraBars.ItemClickEventArgs e1 = new DevExpress.XtraBars.ItemClickEventArgs(this.barBtnPrint, null);
                this.barBtnPrint_ItemClick(null, e1);
            }
            if (ShortcutItemPresed == (int)this.barBtOpen.ItemShortcut.Key) {
                DevExpress.XtraBars.ItemClickEventArgs e1 = new DevExpress.XtraBars.ItemClickEventArgs(this.barBtOpen, null);
                this.barBtOpen_ItemClick(null, e1);
            }
            if (ShortcutItemPresed == (int)System.Windows.Forms.Keys.F2) {
                trLeft.OptionsBehavior.Editable = true;
                trLeft.ShowEditor();
            }
            if (trLeft.Focused == false) {
                trLeft.Focus();
            }
            if (ShortcutItemPresed == (int)(Keys.Control | Keys.F)) {
                FindClick = true;
                this.panelControl1.Visible = true;
                this.searchNodes.Clear();
                edFind.Focus();
            }
        }

        private void trLeft_KeyUp(object sender, KeyEventArgs e) {
            int ShortcutItemPresed;
            ShortcutItemPresed = (int)e.KeyCode;

            if (ShortcutItemPresed == (int)Keys.Up ||
                ShortcutItemPresed == (int)Keys.Down ||
                ShortcutItemPresed == (int)Keys.Home ||
                ShortcutItemPresed == (int)Keys.End) {
                this.FocusedNodeChanged();
                trLeft.Focus();
            }
            if (!e.Control) {
                if (ShortcutItemPresed == (int)Keys.PageDown ||
                    ShortcutItemPresed == (int)Keys.PageUp) {
                    this.FocusedNodeChanged();
                    trLeft.Focus();
                }
            }
        }

        private void taskPaneTemplate1_ObdelixAboutClick(object sender, System.EventArgs e) {
            using (ObroVik.AddIns.Common.ObdelixThreadInfo info1 = new ObroVik.AddIns.Common.ObdelixThreadInfo(Consts.GetThreadInfoProperties())) {
                if ((int)obdelixExcelUtils.Application.appVersion > 14) {
                    info1.ShowAboutForm(false, true);
                } else {
                    info1.ShowAboutForm(false);
                }
            }
        }

        private void taskPaneTemplate1_ObdelixHelpClick(object sender, System.EventArgs e) {
            ObroVik.AddIns.Common.obdelixHtmlHelp.ShowHelpWithHostVersion(Localization.strings.ProductHelpLink, string.Empty);
        }

        private void taskPaneTemplate1_ObdelixSupportClick(object sender, System.EventArgs e) {
            using (ObroVik.AddIns.Common.ObdelixThreadInfo info1 = new ObroVik.AddIns.Common.ObdelixThreadInfo(Consts.GetThreadInfoProperties())) {
                System.Diagnostics.Process.Start(info1.GenerateSupportMail(null));
            }
        }

        private void taskPaneTemplate1_ObdelixActivateClick(object sender, System.EventArgs e) {
            System.Threading.Timer Tmpr = new System.Threading.Timer(TimerProc, null, 0, 1000);
            try {
                using (ObroVik.AddIns.Common.ObdelixThreadInfo info1 = new ObroVik.AddIns.Common.ObdelixThreadInfo(Consts.GetThreadInfoProperties())) {
                    if (info1.Method2(string.IsNullOrEmpty(Consts.GetThreadInfoProperties().ProductCollectionName) ? Consts.GetThreadInfoProperties().ProductName : Consts.GetThreadInfoProperties().ProductCollectionName, Consts.GetThreadInfoProperties().HelpFilename, "Excel")) {
                        ObroVik.AddIns.Common.ObdelixThreadInfoCache.Clear(info1);
                        this.taskPaneTemplate1.ShowActivateButton = DevExpress.XtraBars.BarItemVisibility.Never;
                    }
                }
            } finally {
                Tmpr.Dispose();
            }
        }

        private void TimerProc(object state) {
            ObroVik.AddIns.Common.Windows.WinAPI.ChildWindowTopMost("#32770");
        }

        private void taskPaneTemplate1_ObdelixLogoClick(object sender, System.EventArgs e) {
            System.Diagnostics.Process.Start(ObroVik.AddIns.xlWorkbookManager.Localization.strings.ProductHomePage);
        }

        internal void MainFormHide() {
            this.DisconnectExcelEvents();
        }

        internal void MainFormShow() {
            this.ConnectExcelEvents();
        }

        private void Application_NewWorkbook(object sender, object hostObj) {
            if (this.CloseXlEvent) {
                return;
            }
            this.GetAppContents(hostObj as Microsoft.Office.Interop.Excel.Workbook, false);
        }

        private void obdelixExcelEvents_ProtectedViewWindowActivate(object sender, object protectedViewWindow) {
            if (this.CloseXlEvent) {
                return;
            }
            if (this.ExcelApp.Workbooks.Count > 0) {
                if (obdelixExcelUtils.Application.appVersion > ExcelVersion.EXCEL_2010) { // 2013 не скрываем форму в просмотре
                    return;
                }
                if (!this.maintenanceItemVisible && this.Visible) {
                    this.maintenanceItemVisible = true;
                }
                ObroVik.AddIns.Common.Messages.ShowInformation(Localization.messages.msgProtectViewModeCloseForm, Localization.strings.ProductNameShort);
                this.Hide();
            }
        }

        private void Application_SheetActivate(object Sh) {
            if (this.CloseXlEvent) {
                return;
            }
            if (this.sorting || this.dosort || !(this.Visible)) {
                return;
            }
            this.GetAppContents(null, false);
        }

        private void Application_WorkbookNewSheet(Microsoft.Office.Interop.Excel.Workbook Wb, object sheet) {
            if (this.CloseXlEvent) {
                return;
            }
            if ((sheet is Microsoft.Office.Interop.Excel._Worksheet)) {
                if (((sheet as Microsoft.Office.Interop.Excel._Worksheet).Type == Microsoft.Office.Interop.Excel.XlSheetType.xlExcel4IntlMacroSheet) ||
                    ((sheet as Microsoft.Office.Interop.Excel._Worksheet).Type == Microsoft.Office.Interop.Excel.XlSheetType.xlExcel4MacroSheet)) {
                    if (!(this.Visible)) {
                        return;
                    }
                    GetAppContents(null, false);
                    if (Wb != null) {
                        TreeListNode found = this.trLeft.FindNodeByFieldValue("Worksheets tree", Wb.Name);
                        if (found != null) {
                            string sheetname = (System.String)sheet.GetType().InvokeMember("Name", System.Reflection.BindingFlags.GetProperty, null, sheet, null);
                            TreeListNode newnode = null;
                            foreach (TreeListNode node2 in found.Nodes) {
                                if (node2.GetValue(0).ToString() == sheetname) {
                                    newnode = node2;
                                    break;
                                }
                            }
                            if (newnode != null) {
                                this.trLeft.FocusedNode = newnode;
                            }
                        }
                    }
                }
            }
        }

        private void obdelixExcelEvents_WorkbookAfterSave(object sender, object workbook, bool success) {
            if (this.CloseXlEvent) {
                return;
            }
            if ((workbook != null)) {
                if (success && this.Visible) {
                    GetAppContents(null, false);
                }
            }
        }

        private void Application_WorkbookDeactivate(Microsoft.Office.Interop.Excel.Workbook Wb) {
            if (this.CloseXlEvent) {
                return;
            }
            this.NameDeleteWorkbook = Wb.Name;
            if (!(this.Visible) || this.dosort) {
                return;
            }
            GetAppContents(Wb, false);
            this.UpdateButton();
        }

        private void WorkbookClose(object sender) {
            if (this.CloseXlEvent) {
                return;
            }
            if (this.ExcelApp == null) {
                return;
            }
            if (obdelixExcelUtils.Application.appVersion > ExcelVersion.EXCEL_2010) {
                if (!(this.Visible)) {
                    return;
                }
                if (this.ExcelApp.Workbooks.Count == 0) {
                    if (this.Parent is WBManagerForm) {
                        (this.Parent as WBManagerForm).Close();
                    }
                }
            } else {
                if (!(this.Visible)) {
                    return;
                }
                if (this.ExcelApp.Workbooks.Count == 0) {
                    if (this.Parent is WBManagerTaskPane) {
                        (this.Parent as WBManagerTaskPane).Visible = false;
                    }
                }
            }
            if (this.trLeft != null) {
                TreeListNode found = this.trLeft.FindNodeByFieldValue("Worksheets tree", NameDeleteWorkbook);
                if (found != null) {
                    this.trLeft.DeleteNode(found);
                    UpdateButton();
                }
            }
        }

        private void WorkbookRefresh(object sender) {
            if (this.CloseXlEvent) {
                return;
            }
            if (this.ExcelApp == null) {
                return;
            }
            try {
                if (!(this.Visible)) {
                    return;
                }
                if (this.trLeft != null) {
                    this.GetAppContents(null, false);
                }
            } catch {
            }
        }

        private void Application_WorkbookBeforeClose(Microsoft.Office.Interop.Excel.Workbook Wb, ref bool Cancel) {
            if (this.CloseXlEvent) {
                return;
            }
            this.NameDeleteWorkbook = Wb.Name;
            if (obdelixExcelUtils.Application.appVersion > ExcelVersion.EXCEL_2010) {
                if (this.Parent is WBManagerForm) {
                    (this.Parent as WBManagerForm).SaveSetings();
                }
            }
        }

        private void Application_WorkbookActivate(Microsoft.Office.Interop.Excel.Workbook Wb) {
            if (this.CloseXlEvent) {
                return;
            }
            if (!(this.Visible) || this.dosort) {
                return;
            }
            GetAppContents(Wb, false);
            this.UpdateButton();
        }

        private void Application_WorkbookOpen(Microsoft.Office.Interop.Excel.Workbook Wb) {
            if (this.CloseXlEvent) {
                return;
            }
            GetAppContents(Wb, false);
        }

        internal void UpdateButton() {
            if (!isOpenWBExists()) {
                this.barBtSave.Enabled = false;
                this.barBtRename.Enabled = false;
                this.barBtDelete.Enabled = false;

                this.barBtSortAZ.Enabled = false;
                this.barBtSortZA.Enabled = false;
                return;
            }

            this.barBtSave.Enabled = true;
            this.barBtRename.Enabled = true;
            this.barBtDelete.Enabled = true;

            this.barBtSortAZ.Enabled = true;
            this.barBtSortZA.Enabled = true;
        }

        public struct ExportResult {
            public string WorkbookName;
            public string SheetName;
            public string Description;
            public ExportResult(string WorkbookName, string SheetName, string Description) {
                this.WorkbookName = WorkbookName;
                this.SheetName = SheetName;
                this.Description = Description;
            }
        }

        public class ExportResults : System.Collections.ArrayList {

            new public ExportResult this[int index] {
                get {
                    return (ExportResult)base[index];
                }
                set {
                    base[index] = value;
                }
            }

            public void AddResult(ExportResult value) {
                base.Add(value);
            }
        }

        private enum DropTarget {
            AsChild = 0,
            Above = 1,
            Below = 2
        }
    }
}
