namespace ObroVik.AddIns.xlWorkbookManager {

    public partial class WBManagerTaskPane {

        /// <summary>
        ///   Required method for Designer support. The pane's content, a WBManagerMainForm, is
        ///   created when the pane is first shown (onTaskPaneAfterShow).
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WBManagerTaskPane));
            this.components = new System.ComponentModel.Container();
            this.SuspendLayout();
            // 
            // WBManagerTaskPane
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(350, 657);
            this.Name = "WBManagerTaskPane";
            this.Text = resources.GetString("$this.Text");
            this.Activated += new System.EventHandler(this.onTaskPaneActivated);
            this.Shown += new System.EventHandler(this.onTaskPaneShown);
            this.OBDELIXAfterTaskPaneHide += this.onTaskPaneAfterHide;
            this.OBDELIXAfterTaskPaneShow += this.onTaskPaneAfterShow;
            this.OBDELIXBeforeTaskPaneShow += this.onTaskPaneBeforeShow;
            this.OBDELIXCloseButtonClick += this.onTaskPaneCloseButtonClick;
            this.OBDELIXBeforeCellEdit += this.onTaskPaneBeforeCellEdit;
            this.OBDELIXAfterCellEdit += this.onTaskPaneAfterCellEdit;
            this.OBDELIXKeyFilter += this.onTaskPaneKeyFilter;
            this.OBDELIXSplitterMove += this.onTaskPaneSplitterMove;
            this.OBDELIXPostMessageReceived += this.onTaskPanePostMessageReceived;
            this.ResumeLayout(false);
        }
    }
}
