using System;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;

namespace ObroVik.AddIns.Common.Windows
{
    /// <summary>System facts the add-in asks of Windows, answered through WinForms and .NET.</summary>
    public static class WinAPI
    {
        /// <summary>The display scales Windows offers, by their DPI.</summary>
        public enum DpiScaleType { Dpi96 = 96, Dpi120 = 120, Dpi144 = 144, Dpi192 = 192 }

        /// <summary>The screen's DPI, rounded down to a scale Windows offers.</summary>
        public static DpiScaleType GetSystemDpi
        {
            get
            {
                float dpi;
                using (Graphics graphics = Graphics.FromHwnd(IntPtr.Zero))
                    dpi = graphics.DpiX;
                if (dpi >= 192) return DpiScaleType.Dpi192;
                if (dpi >= 144) return DpiScaleType.Dpi144;
                if (dpi >= 120) return DpiScaleType.Dpi120;
                return DpiScaleType.Dpi96;
            }
        }

        /// <summary>The user's locale.</summary>
        public static int GetUserDefaultLCID()
        {
            return CultureInfo.CurrentCulture.LCID;
        }

        /// <summary>
        /// Brings the open dialog boxes (className "#32770", the class of Windows dialog boxes; in
        /// WinForms the modal forms) on top of other windows. Safe to call from any thread.
        /// </summary>
        public static void ChildWindowTopMost(string className)
        {
            foreach (Form form in Application.OpenForms.Cast<Form>().ToArray())
                if (form.Modal && form.IsHandleCreated && !form.TopMost)
                    form.BeginInvoke((MethodInvoker)delegate { form.TopMost = true; });
        }
    }
}
