// Stand-in for the DevExpress appearance, shortcut, skin and look-and-feel types (DevExpress.Utils,
// DevExpress.Skins, DevExpress.LookAndFeel, DevExpress.UserSkins, DevExpress.XtraGrid.ColumnSortMode).
using System;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using DevExpress.Utils.Drawing;

namespace DevExpress.Utils
{
    public class AppearanceOptions
    {
        public bool UseBackColor { get; set; }
        public bool UseBorderColor { get; set; }
        public bool UseFont { get; set; }
        public bool UseForeColor { get; set; }
    }

    // Holds the colours and font set on it; controls read it when they draw.
    public class AppearanceObject
    {
        Color backColor, backColor2, borderColor, foreColor;
        Font font;
        public event EventHandler Changed;
        public AppearanceOptions Options { get; } = new AppearanceOptions();
        public Color BackColor { get { return backColor; } set { backColor = value; Options.UseBackColor = true; OnChanged(); } }
        public Color BackColor2 { get { return backColor2; } set { backColor2 = value; OnChanged(); } }
        public Color BorderColor { get { return borderColor; } set { borderColor = value; Options.UseBorderColor = true; OnChanged(); } }
        public Color ForeColor { get { return foreColor; } set { foreColor = value; Options.UseForeColor = true; OnChanged(); } }
        public Font Font { get { return font ?? Control.DefaultFont; } set { font = value; Options.UseFont = value != null; OnChanged(); } }
        void OnChanged() { if (Changed != null) Changed(this, EventArgs.Empty); }

        public Font GetFont() { return Font; }
        public StringFormat GetStringFormat() { return new StringFormat(StringFormatFlags.NoWrap) { LineAlignment = StringAlignment.Center, Trimming = StringTrimming.EllipsisCharacter }; }
        public Brush GetBackBrush(GraphicsCache cache) { return cache.GetSolidBrush(backColor.IsEmpty ? SystemColors.Window : backColor); }
        public Brush GetForeBrush(GraphicsCache cache) { return cache.GetSolidBrush(foreColor.IsEmpty ? SystemColors.WindowText : foreColor); }
        public void FillRectangle(GraphicsCache cache, Rectangle bounds) { cache.Graphics.FillRectangle(GetBackBrush(cache), bounds); }
        public void DrawString(GraphicsCache cache, string text, Rectangle bounds) { DrawString(cache, text, bounds, Font, GetForeBrush(cache), GetStringFormat()); }
        public void DrawString(GraphicsCache cache, string text, Rectangle bounds, Font font, Brush brush, StringFormat format) { cache.Graphics.DrawString(text, font, brush, bounds, format); }
    }

    public class SerializableAppearanceObject : AppearanceObject { }

    public class KeyShortcut
    {
        /// <summary>
        /// The key passed in is thrown away, so this shortcut holds no key, unlike DevExpress,
        /// where the key is kept on the shortcut.
        /// </summary>
        public KeyShortcut(Keys key) { }
    }
}

namespace DevExpress.Utils.Drawing
{
    // Graphics of the cell being drawn, with the brushes made for it.
    public class GraphicsCache : IDisposable
    {
        readonly System.Collections.Generic.Dictionary<Color, SolidBrush> brushes = new System.Collections.Generic.Dictionary<Color, SolidBrush>();
        public GraphicsCache(Graphics g) { Graphics = g; }
        public Graphics Graphics { get; private set; }
        public Brush GetSolidBrush(Color color)
        {
            SolidBrush b;
            if (!brushes.TryGetValue(color, out b)) brushes[color] = b = new SolidBrush(color);
            return b;
        }
        public SizeF CalcTextSize(string text, Font font, StringFormat format, int maxWidth) { return Graphics.MeasureString(text, font, maxWidth, format); }
        public void Dispose() { foreach (var b in brushes.Values) b.Dispose(); brushes.Clear(); }
    }
}

namespace DevExpress.LookAndFeel
{
    public class UserLookAndFeel
    {
        /// <summary>
        /// Setting a skin name here only stores the text; in DevExpress, a default look-and-feel's
        /// skin name changes the skin of the application's controls.
        /// </summary>
        public string SkinName { get; set; }
    }

    public class DefaultLookAndFeel : Component
    {
        public DefaultLookAndFeel(IContainer container) { if (container != null) container.Add(this); }
        public UserLookAndFeel LookAndFeel { get; } = new UserLookAndFeel();
    }
}

namespace DevExpress.Skins
{
    public class SkinManager
    {
        public static SkinManager Default { get; } = new SkinManager();
        public System.Collections.Generic.List<Assembly> Assemblies { get; } = new System.Collections.Generic.List<Assembly>();
        /// <summary>
        /// The assembly is only added to the list here, while DevExpress registers the skins that
        /// the assembly contains.
        /// </summary>
        public void RegisterAssembly(Assembly assembly) { if (!Assemblies.Contains(assembly)) Assemblies.Add(assembly); }
    }
}

namespace DevExpress.UserSkins
{
    // The skin types whose assemblies the add-in registers; they only carry the skin names.
    public class ABSkin2015 { public const string SkinName = "Blue_buttons"; }
}

namespace DevExpress.XtraGrid
{
    public enum ColumnSortMode { Default, Value, DisplayText }
}
