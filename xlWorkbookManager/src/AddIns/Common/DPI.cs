using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using ObroVik.AddIns.Common.Windows;

namespace ObroVik.AddIns.Common
{
    /// <summary>Sizes scaled from 96 DPI to the screen's DPI.</summary>
    public static class DPIUtils
    {
        private static float Scale
        {
            get { return (int)WinAPI.GetSystemDpi / 96f; }
        }

        public static int GetSizeFromDpiInt(int size)
        {
            return (int)Math.Round(size * Scale);
        }

        public static int SmallIconSize
        {
            get { return GetSizeFromDpiInt(16); }
        }

        /// <summary>
        /// From 144 DPI on, the ribbon of the host window has no room for the long tab names.
        /// </summary>
        public static bool IsShortRibbonTabNames(IntPtr hostWindow)
        {
            return WinAPI.GetSystemDpi >= WinAPI.DpiScaleType.Dpi144;
        }

        /// <summary>
        /// Scales places and sizes laid out at 96 DPI: the control's children when children is
        /// true (the control itself is sized by its host), else the control with its children.
        /// </summary>
        public static void RelocateDPIManually(Control control, bool children)
        {
            SizeF factor = new SizeF(Scale, Scale);
            if (factor.Width == 1f)
                return;
            if (!children)
                control.Scale(factor);
            else
                foreach (Control child in control.Controls)
                    child.Scale(factor);
        }

        /// <summary>Windows XP draws the fonts larger: there the control's font is one point smaller.</summary>
        public static void DecreaseFontSize4XP(Control control)
        {
            OperatingSystem os = Environment.OSVersion;
            if (os.Platform == PlatformID.Win32NT && os.Version.Major == 5)
                control.Font = new Font(control.Font.FontFamily, control.Font.Size - 1, control.Font.Style);
        }
    }

    /// <summary>
    /// The add-in's pictures at the screen's DPI: blank placeholders of the right size, each made
    /// once.
    /// </summary>
    public static class DPIImages
    {
        private static readonly Dictionary<string, Bitmap> images = new Dictionary<string, Bitmap>();

        public static string SkinName
        {
            get { return DevExpress.UserSkins.ABSkin2015.SkinName; }
        }

        private static Bitmap Image(int width, int height, [CallerMemberName] string name = null)
        {
            Bitmap image;
            if (!images.TryGetValue(name, out image))
                images[name] = image = new Bitmap(DPIUtils.GetSizeFromDpiInt(width), DPIUtils.GetSizeFromDpiInt(height));
            return image;
        }

        public static Bitmap workbook { get { return Image(16, 16); } }
        public static Bitmap worksheet { get { return Image(16, 16); } }
        public static Bitmap chart { get { return Image(16, 16); } }
        public static Bitmap macros { get { return Image(16, 16); } }
        public static Bitmap dialogbox { get { return Image(16, 16); } }
        public static Bitmap xtemplate { get { return Image(16, 16); } }
        public static Bitmap arrow_right { get { return Image(16, 16); } }
        public static Bitmap wm_new { get { return Image(16, 16); } }
        public static Bitmap wm_open { get { return Image(16, 16); } }
        public static Bitmap wm_save { get { return Image(16, 16); } }
        public static Bitmap wm_saveas { get { return Image(16, 16); } }
        public static Bitmap wm_delete { get { return Image(16, 16); } }
        public static Bitmap wm_rename { get { return Image(16, 16); } }
        public static Bitmap wm_sortaz { get { return Image(16, 16); } }
        public static Bitmap wm_sortza { get { return Image(16, 16); } }
        public static Bitmap wm_search { get { return Image(16, 16); } }
        public static Bitmap wm_pagesetup { get { return Image(16, 16); } }
        public static Bitmap wm_print { get { return Image(16, 16); } }
        /// <summary>The company logo of the pane's foot and the about box.</summary>
        public static Bitmap logo { get { return Image(88, 24); } }
    }
}
