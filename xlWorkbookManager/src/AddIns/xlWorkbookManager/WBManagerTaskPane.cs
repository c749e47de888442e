/*
 * Hosts the workbook manager form inside an Excel task pane and ties the pane's events to it.
 * BeforeShow hides the pane unless the manager has the pane enabled and the worksheet launch check
 * passes. The first AfterShow creates the form, docks it to fill the pane and loads its contents;
 * later shows reuse the same form. Hiding or closing the pane saves the form's state to the
 * registry, and closing also clears the manager's shown and enabled flags. While Excel edits a
 * cell, the form's toolbar buttons and tree window are disabled and then re-enabled afterwards.
 * The pane also swallows mouse-wheel messages and refuses to shrink below a DPI-scaled width.
 */
namespace ObroVik.AddIns.xlWorkbookManager {

    /// <summary>
    ///   Excel Task Pane class
    /// </summary>
    public partial class WBManagerTaskPane : ObroVik.XL.OBDELIXExcelTaskPane {
        /// <summary>
        /// Stays null until the first AfterShow; the Activated and AfterHide handlers check it, but
        /// the other handlers use it directly.
        /// </summary>
        internal WBManagerMainForm WBManagerPanel;
        System.ComponentModel.IContainer components;
        /// <summary>
        /// Unmanaged UTF-16 copy of the short product name, allocated once for each pane instance
        /// and freed by Dispose.
        /// </summary>
        System.IntPtr strIntPtr = System.Runtime.InteropServices.Marshal.StringToHGlobalUni(ObroVik.AddIns.xlWorkbookManager.Localization.strings.ProductNameShort);

        public WBManagerTaskPane()
            : base()
        {
            // The finally block puts the cursor back even when InitializeComponent throws.
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
            try
            {
                // This call is required by the Windows Form Designer.
                InitializeComponent();
            }
            finally
            {
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
            }
        }

        /// <summary>
        ///   Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing) {
                if ((components != null))
                    components.Dispose();
            }
            // Freed outside the disposing test, so the memory is also released on the finalizer
            // path; after the reset a second Dispose passes Zero, which FreeHGlobal ignores.
            System.Runtime.InteropServices.Marshal.FreeHGlobal(strIntPtr);
            strIntPtr = System.IntPtr.Zero;
            base.Dispose(disposing);
        }
        /// <summary>
        ///   Returns a typed reference to the host application object
        /// </summary>
        public Microsoft.Office.Interop.Excel._Application ExcelApp
        {
            // Gets the host through the manager's singleton module, not through the pane's own
            // ExcelAppObj used in AfterShow.
            get { return ObroVik.AddIns.xlWorkbookManager.AddinManager.Getinstance().Module.HostApplication as Microsoft.Office.Interop.Excel._Application; }
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1804:RemoveUnusedLocals", MessageId = "GetThemes")]
        protected override void WndProc(ref System.Windows.Forms.Message m)
        {
            // WM_MOUSEWHEEL
            if (m.Msg == 0x020A)
            {
                // Returning before base.WndProc means neither the pane nor its form ever handles
                // the wheel message.
                m.Result = System.IntPtr.Zero;
                return;
            }

            base.WndProc(ref m);
        }


        #region Designer generated code

        private void onTaskPaneActivated(object sender, System.EventArgs e)
        {
            // Reloads the form's contents whenever the pane becomes active.
            if (WBManagerPanel != null)
                WBManagerPanel.GetAppContents(null, false);
        }

        private void onTaskPaneAfterHide(object sender, ObroVik.XL.OBDELIXAfterTaskPaneHideEventArgs e)
        {
            if (WBManagerPanel != null)
            {
                // Hides the panel, clears the search box and closes any open tree editor before
                // the state is saved and the form is hidden.
                WBManagerPanel.panelControl1.Visible = false;

                WBManagerPanel.edFind.Text = string.Empty;
                WBManagerPanel.trLeft.HideEditor();
                WBManagerPanel.RegistrySave();

                WBManagerPanel.MainFormHide();
            }
        }

        private void onTaskPanePostMessageReceived(object sender, ObroVik.XL.OBDELIXPostMessageReceivedEventArgs e)
        {
            
        }

        private void onTaskPaneAfterShow(object sender, ObroVik.XL.OBDELIXAfterTaskPaneShowEventArgs e)
        {
            if (WBManagerPanel == null)
            {
                // Runs only once, using the pane's own host object; later shows reuse this form.
                WBManagerPanel = new WBManagerMainForm(this.ExcelAppObj as Microsoft.Office.Interop.Excel._Application);
                WBManagerPanel.Parent = this;
                WBManagerPanel.Dock = System.Windows.Forms.DockStyle.Fill;
                WBManagerPanel.Size = this.ClientSize;
                WBManagerPanel.GetAppContents(null, false);
            }

            if (WBManagerPanel != null)
                WBManagerPanel.MainFormShow();

            // Called on every show, whether or not the form was just created.
            WBManagerPanel.UpdateButton();

            this.Activate();
        }

        private void onTaskPaneCloseButtonClick(object sender, ObroVik.XL.OBDELIXCloseButtonClickEventArgs e)
        {
            // Clearing enableTaskPane makes the next BeforeShow hide the pane.
            WBManagerPanel.RegistrySave();
            AddinManager.Getinstance().taskPaneShown = false;
            AddinManager.Getinstance().enableTaskPane = false;
        }

        private void onTaskPaneBeforeCellEdit(object sender, ObroVik.XL.OBDELIXBeforeCellEditEventArgs e)
        {
            // Closes any open tree editor first; AfterCellEdit re-enables the same seven buttons
            // and the tree window.
            WBManagerPanel.trLeft.HideEditor();

            WBManagerPanel.barBtNew.Enabled = false;
            WBManagerPanel.barBtOpen.Enabled = false;
            WBManagerPanel.barBtRename.Enabled = false;
            WBManagerPanel.barBtDelete.Enabled = false;
            WBManagerPanel.barBtSortAZ.Enabled = false;
            WBManagerPanel.barBtSortZA.Enabled = false;
            WBManagerPanel.barBtnSearch.Enabled = false;

            // Disables the tree's native window, so it takes no input while Excel is editing a
            // cell.
            WinAPI_WM.EnableWindow(WBManagerPanel.trLeft.Handle, false);
        }

        private void onTaskPaneAfterCellEdit(object sender, ObroVik.XL.OBDELIXAfterCellEditEventArgs e)
        {
            WBManagerPanel.barBtNew.Enabled = true;
            WBManagerPanel.barBtOpen.Enabled = true;
            WBManagerPanel.barBtRename.Enabled = true;
            WBManagerPanel.barBtDelete.Enabled = true;
            WBManagerPanel.barBtSortAZ.Enabled = true;
            WBManagerPanel.barBtSortZA.Enabled = true;
            WBManagerPanel.barBtnSearch.Enabled = true;

            WinAPI_WM.EnableWindow(WBManagerPanel.trLeft.Handle, true);
        }

        private void onTaskPaneKeyFilter(object sender, ObroVik.XL.OBDELIXKeyFilterEventArgs e)
        {
            
        }

        private void onTaskPaneSplitterMove(object sender, ObroVik.XL.OBDELIXExcelTaskPane.OBDELIXSplitterMoveEventArgs e)
        {
            // Example, with a scaled limit of 350: a pane 400 wide dragged to 300 gives 400 - 300
            // = 100 > 0, so the move is cancelled. A pane 200 wide dragged to 300 gives a negative
            // result and is allowed, so a narrow pane can still grow.
            if (e.NewRegionSize.Width < ObroVik.AddIns.Common.DPIUtils.GetSizeFromDpiInt(350))
            {
                if (this.Width - e.NewRegionSize.Width > 0)
                    e.Cancel = true;
            }
        }

        private void onTaskPaneBeforeShow(object sender, ObroVik.XL.OBDELIXBeforeTaskPaneShowEventArgs e)
        {
            bool enable = AddinManager.Getinstance().enableTaskPane;
            // Assigns the flag and then tests it; when the pane is disabled it is hidden and the
            // launch check is skipped.
            if (this.Visible = enable)
            {
                string strMsg = string.Empty;
                // With the pane enabled, a failed worksheet launch check hides it again.
                if (ObroVik.AddIns.Common.XL.LaunchConditions.Check(ref strMsg,
                    ObroVik.AddIns.Common.XL.LaunchConditions.lcKind.lcXLWorksheet)
                    == ObroVik.AddIns.Common.XL.LaunchConditions.CheckResult.crFail)
                {
                    this.Visible = false;
                    return;
                }
            }
        }

        private void onTaskPaneShown(object sender, System.EventArgs e)
        {
            
        }
        
        #endregion
    }
}
