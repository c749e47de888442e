/*
 * Shows a message box whose text may carry HTML-like tags. If any tag is found, source newlines
 * become spaces, <br> becomes a carriage return and every other tag is stripped before the text
 * goes to Messages.Show.
 */
using System;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using System.Text;

namespace ObroVik.AddIns.Common
{
    public class MessageBoxHtml
    {
        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            return Show(null, text, caption, buttons, icon);
        }

        public static DialogResult Show(IWin32Window owner, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            string str = text;
            // Text with no tag passes through unchanged and keeps its own line breaks.
            if (Regex.IsMatch(str, @"<[^>]+>"))
            {
                StringBuilder buffer = new StringBuilder(str);
                // Newlines are flattened first so only <br> starts a line, e.g. "a\n<b>b</b><br>c"
                // becomes "a b\rc"; <br/> is not matched and is stripped like any tag.
                buffer.Replace("\n", " ");
                buffer.Replace("\r", " ");
                str = buffer.ToString();

                str = Regex.Replace(str, @"<br>", "\r", RegexOptions.IgnoreCase);
                str = Regex.Replace(str, @"<[^>]+>", string.Empty, RegexOptions.IgnoreCase);
            }
            return Messages.Show(owner, str, caption, buttons, icon);
        }
    }
}
