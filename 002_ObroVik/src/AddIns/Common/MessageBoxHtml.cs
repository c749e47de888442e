using System;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using System.Text;

namespace ObroVik.Addins.Common
{
    public class MessageBoxHtml
    {
        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            string str = text;
            // Text with no tags is shown unchanged. When tags are present, existing line breaks
            // become spaces and only <br> produces a new line.
            if (Regex.IsMatch(str, @"<[^>]+>"))
            {
                StringBuilder buffer = new StringBuilder(str);
                buffer.Replace("\n", " ");
                buffer.Replace("\r", " ");
                str = buffer.ToString();

                str = Regex.Replace(str, @"<br>", "\r", RegexOptions.IgnoreCase);
                // Every remaining tag is removed without replacement.
                str = Regex.Replace(str, @"<[^>]+>", string.Empty, RegexOptions.IgnoreCase);
            }
            return MessageBox.Show(str, caption, buttons, icon);
        }
    }
}
