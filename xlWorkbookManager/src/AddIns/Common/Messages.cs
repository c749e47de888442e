/*
 * Builds the add-in's modal message dialogs. The ShowWarning, ShowInformation and ShowError pairs
 * fix the buttons to OK and pick the icon kind, let the owner default to null, and pass the call
 * to MessageBoxHtml.Show. Show builds a MessageForm and returns the button that closed it. The
 * nested form lays out a picture, a wrapping label and a row of buttons aligned to the right, then
 * sizes itself from the label's measured text. MessageIcon and ProductIcon are static, so a value
 * set once applies to every dialog opened after it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ObroVik.AddIns.Common
{
    /// <summary>
    /// The add-in's message boxes. Text goes through MessageBoxHtml, so tags in it are handled, and
    /// is shown in a plain dialog carrying the product's pictures.
    /// </summary>
    public static class Messages
    {
        /// <summary>Picture shown beside the text; when null, the system icon of the message kind.</summary>
        public static Image MessageIcon { get; set; }

        /// <summary>Window icon of the dialog; when null, the default one.</summary>
        public static Image ProductIcon { get; set; }

        public static DialogResult ShowWarning(string text, string caption)
        {
            return ShowWarning(null, text, caption);
        }

        public static DialogResult ShowWarning(IWin32Window owner, string text, string caption)
        {
            // Every kind passes the single OK button, so these overloads differ only in the icon
            // kind they hand on.
            return MessageBoxHtml.Show(owner, text, caption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        public static DialogResult ShowInformation(string text, string caption)
        {
            return ShowInformation(null, text, caption);
        }

        public static DialogResult ShowInformation(IWin32Window owner, string text, string caption)
        {
            return MessageBoxHtml.Show(owner, text, caption, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        public static DialogResult ShowError(string text, string caption)
        {
            return ShowError(null, text, caption);
        }

        public static DialogResult ShowError(IWin32Window owner, string text, string caption)
        {
            return MessageBoxHtml.Show(owner, text, caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        /// <summary>Shows the text as it is and returns the button pressed.</summary>
        public static DialogResult Show(IWin32Window owner, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            // ShowDialog blocks until a button or the window's close ends the dialog, and the
            // using block then disposes the form together with its controls.
            using (MessageForm form = new MessageForm(text, caption, buttons, icon))
                return form.ShowDialog(owner);
        }

        /// <summary>
        /// Built entirely in code: every control, button and size is set in the constructor.
        /// </summary>
        private sealed class MessageForm : Form
        {
            internal MessageForm(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
            {
                Text = caption;
                FormBorderStyle = FormBorderStyle.FixedDialog;
                MinimizeBox = MaximizeBox = ShowInTaskbar = false;
                StartPosition = FormStartPosition.CenterParent;
                // The product picture becomes the window icon through a bitmap's icon handle;
                // without a product picture the title bar shows no icon at all.
                if (ProductIcon != null)
                    Icon = Icon.FromHandle(new Bitmap(ProductIcon).GetHicon());
                else
                    ShowIcon = false;

                // A MessageIcon that is set replaces the kind's picture in every dialog; with
                // neither one, as for MessageBoxIcon.None, the picture box is hidden and the text
                // keeps its place at x 56.
                Image image = MessageIcon ?? IconOf(icon);
                PictureBox picture = new PictureBox { Image = image, SizeMode = PictureBoxSizeMode.Zoom, Bounds = new Rectangle(12, 12, 32, 32), Visible = image != null };
                // MaximumSize caps the label at 420 pixels wide with no height limit, so long text
                // wraps onto more lines instead of widening the dialog.
                Label label = new Label { Name = "message", Text = text, AutoSize = true, MaximumSize = new Size(420, 0), Location = new Point(56, 14) };
                FlowLayoutPanel panel = new FlowLayoutPanel { FlowDirection = FlowDirection.RightToLeft, Dock = DockStyle.Bottom, Height = 42, Padding = new Padding(6) };
                DialogResult[] results = ResultsOf(buttons);
                // Buttons are added from the last result to the first because the panel flows
                // right to left. For OKCancel, Cancel lands at the right edge and OK to its left,
                // so the buttons read in the order ResultsOf gives.
                for (int i = results.Length - 1; i >= 0; i--)
                {
                    // Captions are the enum names, such as OK, Yes or Retry, and clicking a button
                    // closes the dialog with that result.
                    Button button = new Button { Text = results[i].ToString(), DialogResult = results[i] };
                    panel.Controls.Add(button);
                    // Enter presses the first button. Escape presses Cancel when there is one, or
                    // the only button of an OK dialog; for YesNo and AbortRetryIgnore no button is
                    // bound to Escape.
                    if (i == 0)
                        AcceptButton = button;
                    if (results[i] == DialogResult.Cancel || results.Length == 1)
                        CancelButton = button;
                }
                Controls.Add(label);
                Controls.Add(picture);
                Controls.Add(panel);
                // The width fits the wrapped text plus 72, but is at least wide enough for the
                // buttons at 81 each plus 12. The height fits the text, at least the 32 of the
                // picture, plus 28 and the button row. Example: text 200 by 15 with OK and Cancel
                // gives max(272, 174) = 272 wide by 32 + 28 + 42 = 102 high.
                Size textSize = label.GetPreferredSize(new Size(420, 0));
                ClientSize = new Size(Math.Max(Math.Min(textSize.Width, 420) + 72, results.Length * 81 + 12), Math.Max(textSize.Height, 32) + 28 + panel.Height);
            }

            private static Image IconOf(MessageBoxIcon icon)
            {
                switch (icon)
                {
                    case MessageBoxIcon.Error: return SystemIcons.Error.ToBitmap();
                    case MessageBoxIcon.Warning: return SystemIcons.Warning.ToBitmap();
                    case MessageBoxIcon.Information: return SystemIcons.Information.ToBitmap();
                    case MessageBoxIcon.Question: return SystemIcons.Question.ToBitmap();
                    // Other kinds, such as None, give no picture, which hides the picture box.
                    default: return null;
                }
            }

            private static DialogResult[] ResultsOf(MessageBoxButtons buttons)
            {
                switch (buttons)
                {
                    case MessageBoxButtons.OKCancel: return new[] { DialogResult.OK, DialogResult.Cancel };
                    case MessageBoxButtons.AbortRetryIgnore: return new[] { DialogResult.Abort, DialogResult.Retry, DialogResult.Ignore };
                    case MessageBoxButtons.YesNoCancel: return new[] { DialogResult.Yes, DialogResult.No, DialogResult.Cancel };
                    case MessageBoxButtons.YesNo: return new[] { DialogResult.Yes, DialogResult.No };
                    case MessageBoxButtons.RetryCancel: return new[] { DialogResult.Retry, DialogResult.Cancel };
                    // OK and any value not listed above give the single OK button.
                    default: return new[] { DialogResult.OK };
                }
            }
        }
    }
}
