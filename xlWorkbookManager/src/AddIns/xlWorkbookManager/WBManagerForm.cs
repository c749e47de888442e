namespace ObroVik.AddIns.xlWorkbookManager {
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>
    /// The workbook manager as a window, for Excel 2013 and later, where task panes belong to one
    /// workbook window. It keeps its size and place in the registry.
    /// </summary>
    internal class WBManagerForm : Form
    {
        internal WBManagerMainForm WBManagerAppForm;

        obdelixRegistry Reg
        {
            get { return AddinManager.Getinstance().Reg; }
        }

        public WBManagerForm()
        {
            Text = Localization.strings.ProductNameShort;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            // Escape closes the window; the manager turns this off while a name is edited in the
            // tree, so that Escape cancels the edit instead.
            KeyPreview = true;
            WBManagerAppForm = new WBManagerMainForm(AddinManager.Getinstance().Module.HostApplication as Microsoft.Office.Interop.Excel._Application);
            WBManagerAppForm.Parent = this;
            WBManagerAppForm.Dock = DockStyle.Fill;
        }

        protected override void OnLoad(System.EventArgs e)
        {
            Size = new Size(Reg.frmWidth, Reg.frmHeight);
            // -1 in both means no place was saved yet.
            if (Reg.frmPointX == -1 && Reg.frmPointY == -1)
                CenterToScreen();
            else
                Location = new Point(Reg.frmPointX, Reg.frmPointY);
            WBManagerAppForm.MainFormShow();
            WBManagerAppForm.GetAppContents(null, false);
            WBManagerAppForm.UpdateButton();
            base.OnLoad(e);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape)
                Close();
            base.OnKeyDown(e);
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            WBManagerAppForm.trLeft.HideEditor();
            WBManagerAppForm.RegistrySave();
            WBManagerAppForm.MainFormHide();
            SaveSetings();
            base.OnFormClosing(e);
        }

        /// <summary>
        /// Stores the window's normal size and place, also when it is minimized or maximized.
        /// </summary>
        internal void SaveSetings()
        {
            Rectangle r = WindowState == FormWindowState.Normal ? Bounds : RestoreBounds;
            Reg.frmWidth = r.Width;
            Reg.frmHeight = r.Height;
            Reg.frmPointX = r.X;
            Reg.frmPointY = r.Y;
        }
    }
}
