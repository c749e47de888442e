// Stand-in for the DevExpress bars (DevExpress.XtraBars): bar manager, bars shown in dock controls,
// bar items, popup menus, links and shortcuts, built on WinForms tool strips.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Utils;

namespace DevExpress.XtraBars
{
    public enum BarButtonStyle { Default, Check, DropDown }
    public enum BarItemVisibility { Always, Never, OnlyInCustomizing, OnlyInRuntime }
    public enum BarDockStyle { None, Left, Top, Right, Bottom, Standalone }

    public class BarShortcut
    {
        public BarShortcut(Keys key) { Key = key; }
        public Keys Key { get; private set; }
        public override string ToString() { return Key == Keys.None ? "" : new KeysConverter().ConvertToString(Key); }
    }

    public class ItemClickEventArgs : EventArgs
    {
        /// <summary>
        /// The link argument is dropped and there is no Link property, unlike DevExpress, whose
        /// ItemClickEventArgs also exposes the link that was clicked.
        /// </summary>
        public ItemClickEventArgs(BarItem item, BarItemLink link) { Item = item; }
        public BarItem Item { get; private set; }
    }
    public delegate void ItemClickEventHandler(object sender, ItemClickEventArgs e);

    public class ShortcutItemClickEventArgs : CancelEventArgs
    {
        public ShortcutItemClickEventArgs(BarShortcut shortcut) { Shortcut = shortcut; }
        public BarShortcut Shortcut { get; private set; }
    }
    public delegate void ShortcutItemClickEventHandler(object sender, ShortcutItemClickEventArgs e);

    public class LinkPersistInfo
    {
        public LinkPersistInfo(BarItem item) : this(item, false) { }
        public LinkPersistInfo(BarItem item, bool beginGroup) { Item = item; BeginGroup = beginGroup; }
        public BarItem Item { get; private set; }
        public bool BeginGroup { get; set; }
    }

    public class BarItemLink
    {
        internal BarItemLink(BarItem item, bool beginGroup) { Item = item; BeginGroup = beginGroup; }
        public BarItem Item { get; private set; }
        public bool BeginGroup { get; set; }
    }

    public class BarItemLinkReadOnlyCollection : Collection<BarItemLink> { }

    // The links of a bar, menu or sub item; whoever shows them is told of each change.
    public class BarItemLinkCollection : BarItemLinkReadOnlyCollection
    {
        internal Action Changed;
        protected override void InsertItem(int index, BarItemLink item) { base.InsertItem(index, item); OnChanged(); }
        protected override void RemoveItem(int index) { base.RemoveItem(index); OnChanged(); }
        protected override void SetItem(int index, BarItemLink item) { base.SetItem(index, item); OnChanged(); }
        protected override void ClearItems() { base.ClearItems(); OnChanged(); }
        void OnChanged() { if (Changed != null) Changed(); }
        internal BarItemLink Add(BarItem item, bool beginGroup) { var l = new BarItemLink(item, beginGroup); Add(l); return l; }

        // Makes menu or tool strip items for the visible links.
        internal void Fill(ToolStripItemCollection into, bool inMenu)
        {
            foreach (var old in System.Linq.Enumerable.ToList(System.Linq.Enumerable.Cast<ToolStripItem>(into))) old.Dispose();
            into.Clear();
            foreach (var link in this)
            {
                if (link.BeginGroup && into.Count > 0) into.Add(new ToolStripSeparator());
                into.Add(link.Item.CreateView(link, inMenu));
            }
        }
    }

    public class LinksInfo : Collection<LinkPersistInfo>
    {
        readonly BarItemLinkCollection links;
        internal LinksInfo(BarItemLinkCollection links) { this.links = links; }
        public void AddRange(LinkPersistInfo[] infos) { foreach (var i in infos) Add(i); }
        protected override void InsertItem(int index, LinkPersistInfo item) { base.InsertItem(index, item); links.Add(item.Item, item.BeginGroup); }
    }

    public abstract class BarItem : Component
    {
        string caption, hint, shortcutText;
        Image glyph, glyphDisabled;
        int imageIndex = -1;
        bool enabled = true;
        BarItemVisibility visibility;
        readonly List<ToolStripItem> views = new List<ToolStripItem>();

        public int Id { get; set; }
        public string Name { get; set; }
        public object Tag { get; set; }
        public string Description { get; set; }
        public BarShortcut ItemShortcut { get; set; } = new BarShortcut(Keys.None);
        BarManager manager;
        public BarManager Manager { get { return manager; } set { manager = value; Update(); } }
        public string Caption { get { return caption; } set { caption = value; Update(); } }
        public string Hint { get { return hint; } set { hint = value; Update(); } }
        public Image Glyph { get { return glyph; } set { glyph = value; Update(); } }
        public Image GlyphDisabled { get { return glyphDisabled; } set { glyphDisabled = value; Update(); } }
        public int ImageIndex { get { return imageIndex; } set { imageIndex = value; Update(); } }
        public bool Enabled { get { return enabled; } set { enabled = value; Update(); } }
        public BarItemVisibility Visibility { get { return visibility; } set { visibility = value; Update(); } }
        public string ShortcutKeyDisplayString { get { return shortcutText; } set { shortcutText = value; Update(); } }
        public event ItemClickEventHandler ItemClick;

        // What a click on the item does: raises the item's ItemClick.
        public void PerformClick()
        {
            if (!enabled || visibility == BarItemVisibility.Never) return;
            if (ItemClick != null) ItemClick(this, new ItemClickEventArgs(this, null));
        }

        internal Image Image
        {
            get
            {
                if (glyph != null) return !enabled && glyphDisabled != null ? glyphDisabled : glyph;
                var list = Manager == null ? null : Manager.Images as ImageList;
                return list != null && imageIndex >= 0 && imageIndex < list.Images.Count ? list.Images[imageIndex] : null;
            }
        }

        internal virtual ToolStripItem CreateView(BarItemLink link, bool inMenu)
        {
            ToolStripItem v = inMenu ? (ToolStripItem)new ToolStripMenuItem() : new ToolStripButton();
            v.Click += delegate { PerformClick(); };
            return Track(v, link);
        }

        internal ToolStripItem Track(ToolStripItem v, BarItemLink link)
        {
            v.Tag = link;
            v.AutoToolTip = false;
            v.Disposed += delegate { views.Remove(v); };
            views.Add(v);
            Apply(v);
            return v;
        }

        void Apply(ToolStripItem v)
        {
            v.Text = caption;
            v.ToolTipText = hint ?? caption;
            v.Image = Image;
            v.DisplayStyle = v is ToolStripMenuItem ? ToolStripItemDisplayStyle.ImageAndText : v.Image == null ? ToolStripItemDisplayStyle.Text : ToolStripItemDisplayStyle.Image;
            v.Enabled = enabled;
            v.Visible = visibility != BarItemVisibility.Never;
            var m = v as ToolStripMenuItem;
            if (m != null) m.ShortcutKeyDisplayString = shortcutText ?? ItemShortcut.ToString();
        }

        void Update() { foreach (var v in views.ToArray()) Apply(v); }
    }

    public class BarButtonItem : BarItem
    {
        public BarButtonStyle ButtonStyle { get; set; }
        public PopupMenu DropDownControl { get; set; }

        internal override ToolStripItem CreateView(BarItemLink link, bool inMenu)
        {
            if (inMenu || ButtonStyle != BarButtonStyle.DropDown || DropDownControl == null) return base.CreateView(link, inMenu);
            var v = new ToolStripSplitButton();
            v.ButtonClick += delegate { PerformClick(); };
            v.DropDownItems.Add(new ToolStripSeparator());
            v.DropDownOpening += delegate { DropDownControl.ItemLinks.Fill(v.DropDownItems, true); };
            v.DropDown.Closed += delegate { DropDownControl.RaiseCloseUp(); };
            return Track(v, link);
        }
    }

    public class BarSubItem : BarItem
    {
        public BarSubItem() { LinksPersistInfo = new LinksInfo(ItemLinks); }
        public BarItemLinkCollection ItemLinks { get; } = new BarItemLinkCollection();
        public LinksInfo LinksPersistInfo { get; private set; }

        internal override ToolStripItem CreateView(BarItemLink link, bool inMenu)
        {
            ToolStripDropDownItem v = inMenu ? (ToolStripDropDownItem)new ToolStripMenuItem() : new ToolStripDropDownButton();
            v.DropDownItems.Add(new ToolStripSeparator());
            v.DropDownOpening += delegate { ItemLinks.Fill(v.DropDownItems, true); };
            return Track(v, link);
        }
    }

    public class BarOptions
    {
        public bool AllowQuickCustomization { get; set; } = true;
        public bool DisableCustomization { get; set; }
        public bool DisableClose { get; set; }
        public bool DrawDragBorder { get; set; } = true;
        public bool RotateWhenVertical { get; set; } = true;
        public bool UseWholeRow { get; set; }
    }

    // A tool bar; docked in a StandaloneBarDockControl it shows its links as buttons there.
    public class Bar
    {
        StandaloneBarDockControl dock;
        public Bar() { LinksPersistInfo = new LinksInfo(ItemLinks); ItemLinks.Changed = delegate { if (dock != null) dock.ShowBar(this); }; }
        public AppearanceObject Appearance { get; } = new AppearanceObject();
        public int BarItemHorzIndent { get; set; }
        public string BarName { get; set; }
        public string Text { get; set; }
        public int DockCol { get; set; }
        public int DockRow { get; set; }
        /// <summary>
        /// DockStyle, DockCol, DockRow and FloatLocation are only stored in this stub, and a bar
        /// appears only through StandaloneBarDockControl. In DevExpress, the bar manager places
        /// bars by these values.
        /// </summary>
        public BarDockStyle DockStyle { get; set; }
        public Point FloatLocation { get; set; }
        public BarOptions OptionsBar { get; } = new BarOptions();
        public BarItemLinkCollection ItemLinks { get; } = new BarItemLinkCollection();
        public LinksInfo LinksPersistInfo { get; private set; }
        public StandaloneBarDockControl StandaloneBarDockControl
        {
            get { return dock; }
            set { dock = value; if (dock != null) dock.ShowBar(this); }
        }
    }

    public class BarDockControl : Control
    {
        public BarDockControl() { SetStyle(ControlStyles.SupportsTransparentBackColor, true); XtraEditors.Look.Bind(this, Appearance); }
        public AppearanceObject Appearance { get; } = new AppearanceObject();
    }

    // Shows a bar's items as tool strip buttons.
    public class StandaloneBarDockControl : BarDockControl
    {
        readonly ToolStrip strip = new ToolStrip { Dock = DockStyle.Fill, GripStyle = ToolStripGripStyle.Hidden, CanOverflow = true, BackColor = Color.Transparent };
        public StandaloneBarDockControl() { Controls.Add(strip); }
        public ToolStrip ToolStrip { get { return strip; } }
        internal void ShowBar(Bar bar)
        {
            strip.SuspendLayout();
            bar.ItemLinks.Fill(strip.Items, false);
            strip.ResumeLayout();
        }
    }

    public class PopupMenu : Component
    {
        ContextMenuStrip strip, last;
        public PopupMenu(IContainer container) { LinksPersistInfo = new LinksInfo(ItemLinks); if (container != null) container.Add(this); }
        public BarManager Manager { get; set; }
        public string Name { get; set; }
        public BarItemLinkCollection ItemLinks { get; } = new BarItemLinkCollection();
        public LinksInfo LinksPersistInfo { get; private set; }
        public event EventHandler CloseUp;
        public BarItemLink AddItem(BarItem item) { return ItemLinks.Add(item, false); }
        public void RemoveLink(BarItemLink link) { ItemLinks.Remove(link); }

        // The menu on screen while the popup is open.
        public ContextMenuStrip Strip { get { return strip; } }

        public void ShowPopup(Point screenPoint)
        {
            HidePopup();
            if (last != null) last.Dispose();
            var s = strip = last = new ContextMenuStrip();
            ItemLinks.Fill(s.Items, true);
            s.Closed += delegate
            {
                if (strip == s) strip = null;
                RaiseCloseUp();
            };
            s.Show(screenPoint);
        }

        public void HidePopup() { if (strip != null) strip.Close(); }
        internal void RaiseCloseUp() { if (CloseUp != null) CloseUp(this, EventArgs.Empty); }
    }

    public class BarManager : Component
    {
        static readonly List<BarManager> managers = new List<BarManager>();
        public BarManager(IContainer container) { Items = new BarItems(this); Bars = new BarsCollection(); managers.Add(this); if (container != null) container.Add(this); }
        public Control Form { get; set; }
        public object Images { get; set; }
        public int MaxItemId { get; set; }
        public BarsCollection Bars { get; private set; }
        public BarItems Items { get; private set; }
        public Collection<BarDockControl> DockControls { get; } = new Collection<BarDockControl>();
        public event ShortcutItemClickEventHandler ShortcutItemClick;

        // Puts this manager first when a key is matched against the managers' shortcuts.
        void Activate() { managers.Remove(this); managers.Insert(0, this); }

        // Keys that stay with a text box: those without Ctrl or Alt, but for F1..F24.
        internal static bool IsCommandKey(Keys k)
        {
            var code = k & Keys.KeyCode;
            return (k & (Keys.Control | Keys.Alt)) != 0 || (code >= Keys.F1 && code <= Keys.F24);
        }

        // A key pressed in a control on a manager's Form: the enabled item with that shortcut is clicked.
        public static bool ProcessShortcut(Control source, Keys keyData)
        {
            foreach (var m in managers.ToArray())
                if (m.Form != null && (m.Form == source || m.Form.Contains(source)) && m.ProcessShortcut(keyData)) return true;
            return false;
        }

        bool ProcessShortcut(Keys keyData)
        {
            if (keyData == Keys.None) return false;
            foreach (var item in Items)
            {
                if (item.ItemShortcut.Key != keyData || !item.Enabled || item.Visibility == BarItemVisibility.Never) continue;
                var e = new ShortcutItemClickEventArgs(item.ItemShortcut);
                if (ShortcutItemClick != null) ShortcutItemClick(this, e);
                if (e.Cancel) return false;
                item.PerformClick();
                return true;
            }
            return false;
        }

        protected override void Dispose(bool disposing) { managers.Remove(this); base.Dispose(disposing); }

        public class BarItems : Collection<BarItem>
        {
            readonly BarManager manager;
            internal BarItems(BarManager manager) { this.manager = manager; }
            public void AddRange(BarItem[] items) { foreach (var i in items) Add(i); }
            protected override void InsertItem(int index, BarItem item) { item.Manager = manager; base.InsertItem(index, item); }
        }

        public class BarsCollection : Collection<Bar>
        {
            internal BarsCollection() { }
            public void AddRange(Bar[] bars) { foreach (var b in bars) Add(b); }
        }
    }
}
