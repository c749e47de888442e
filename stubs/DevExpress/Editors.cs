// Stand-in for the DevExpress editors (DevExpress.XtraEditors): panel, label, text and combo box
// editors, their repository items, editor buttons and the events they raise.
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.LookAndFeel;
using DevExpress.Utils;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;

namespace DevExpress.XtraEditors.Controls
{
    public enum BorderStyles { Default, NoBorder, Simple, Flat, HotFlat, UltraFlat, Style3D, Office2003 }
    public enum ButtonPredefines { Glyph, Combo, Close, Ellipsis, DropDown }

    public class EditorButton
    {
        string caption; bool visible; int width;
        public EditorButton(ButtonPredefines kind, string caption, int width, bool enabled, bool visible, bool isLeft, ImageLocation imageLocation,
            Image image, KeyShortcut shortcut, AppearanceObject appearance, string toolTip, object tag, object superTip, bool enableImageTransparency)
        {
            Kind = kind; this.caption = caption; this.width = width; Enabled = enabled; this.visible = visible;
            Appearance = appearance ?? new AppearanceObject();
            Appearance.Changed += delegate { Changed(); };
        }
        internal EditorButtonCollection Collection;
        public ButtonPredefines Kind { get; set; }
        public bool Enabled { get; set; }
        public AppearanceObject Appearance { get; private set; }
        public string Caption { get { return caption; } set { caption = value; Changed(); } }
        public bool Visible { get { return visible; } set { visible = value; Changed(); } }
        public int Width { get { return width; } set { width = value; Changed(); } }
        public int Index { get { return Collection == null ? -1 : Collection.IndexOf(this); } }
        void Changed() { if (Collection != null && Collection.Changed != null) Collection.Changed(); }
    }

    public class EditorButtonCollection : Collection<EditorButton>
    {
        internal Action Changed;
        public void AddRange(EditorButton[] buttons) { foreach (var b in buttons) Add(b); }
        protected override void InsertItem(int index, EditorButton item) { item.Collection = this; base.InsertItem(index, item); if (Changed != null) Changed(); }
    }

    public class ComboBoxItemCollection : Collection<object>
    {
        public void AddRange(object[] items) { foreach (var i in items) Add(i); }
    }

    public class ButtonPressedEventArgs : EventArgs
    {
        public ButtonPressedEventArgs(EditorButton button) { Button = button; }
        public EditorButton Button { get; private set; }
    }
    public delegate void ButtonPressedEventHandler(object sender, ButtonPressedEventArgs e);

    public class ChangingEventArgs : CancelEventArgs
    {
        public ChangingEventArgs(object newValue) { NewValue = newValue; }
        public object NewValue { get; private set; }
    }
    public delegate void ChangingEventHandler(object sender, ChangingEventArgs e);
}

namespace DevExpress.XtraEditors.Repository
{
    // Settings and events of an editor kind, shared by the editors made from it.
    public class RepositoryItem : Component, ISupportInitialize
    {
        public string Name { get; set; }
        public AppearanceObject Appearance { get; } = new AppearanceObject();
        public bool AutoHeight { get; set; } = true;
        public bool AllowFocused { get; set; } = true;
        public event EventHandler EditValueChanged;
        public event ChangingEventHandler EditValueChanging;
        public event KeyEventHandler KeyDown;
        public event KeyPressEventHandler KeyPress;
        public void BeginInit() { }
        public void EndInit() { }
        internal void RaiseChanged(object editor) { if (EditValueChanged != null) EditValueChanged(editor, EventArgs.Empty); }
        internal bool RaiseChanging(object editor, object newValue)
        {
            var e = new ChangingEventArgs(newValue);
            if (EditValueChanging != null) EditValueChanging(editor, e);
            return !e.Cancel;
        }
        internal void RaiseKeyDown(object editor, KeyEventArgs e) { if (KeyDown != null) KeyDown(editor, e); }
        internal void RaiseKeyPress(object editor, KeyPressEventArgs e) { if (KeyPress != null) KeyPress(editor, e); }
    }

    public class RepositoryItemTextEdit : RepositoryItem
    {
        public bool HideSelection { get; set; } = true;
    }

    public class RepositoryItemComboBox : RepositoryItemTextEdit
    {
        public int ActionButtonIndex { get; set; }
        public bool AutoComplete { get; set; } = true;
        public EditorButtonCollection Buttons { get; } = new EditorButtonCollection();
        public ComboBoxItemCollection Items { get; } = new ComboBoxItemCollection();
        public event ButtonPressedEventHandler ButtonClick;
        internal void RaiseButtonClick(object editor, EditorButton b) { if (ButtonClick != null) ButtonClick(editor, new ButtonPressedEventArgs(b)); }
    }

    public class RepositoryItemCollection : Collection<RepositoryItem>
    {
        public void AddRange(RepositoryItem[] items) { foreach (var i in items) Add(i); }
    }
}

namespace DevExpress.XtraEditors
{
    public enum ImageLocation { Default, TopLeft, TopCenter, TopRight, MiddleLeft, MiddleCenter, MiddleRight, BottomLeft, BottomCenter, BottomRight }

    static class Look
    {
        // Puts the colours and font set on an appearance onto the control.
        internal static void Bind(Control c, AppearanceObject a)
        {
            a.Changed += delegate
            {
                if (a.Options.UseBackColor && !a.BackColor.IsEmpty) c.BackColor = a.BackColor;
                if (a.Options.UseForeColor && !a.ForeColor.IsEmpty) c.ForeColor = a.ForeColor;
                if (a.Options.UseFont) c.Font = a.Font;
            };
        }
    }

    public class PanelControl : Panel, ISupportInitialize
    {
        BorderStyles borderStyle = BorderStyles.Default;
        public PanelControl()
        {
            SetStyle(ControlStyles.SupportsTransparentBackColor | ControlStyles.ResizeRedraw, true);
            Look.Bind(this, Appearance);
        }
        public AppearanceObject Appearance { get; } = new AppearanceObject();
        public UserLookAndFeel LookAndFeel { get; } = new UserLookAndFeel();
        public new BorderStyles BorderStyle { get { return borderStyle; } set { borderStyle = value; Invalidate(); } }
        public void BeginInit() { }
        public void EndInit() { }
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (borderStyle != BorderStyles.NoBorder)
                e.Graphics.DrawRectangle(SystemPens.ControlDark, 0, 0, Width - 1, Height - 1);
        }
    }

    public class LabelControl : Label
    {
        public LabelControl()
        {
            SetStyle(ControlStyles.SupportsTransparentBackColor, true);
            AutoSize = true;
            Look.Bind(this, Appearance);
        }
        public AppearanceObject Appearance { get; } = new AppearanceObject();
    }

    public class XtraUserControl : UserControl
    {
        public XtraUserControl()
        {
            SetStyle(ControlStyles.SupportsTransparentBackColor, true);
            Look.Bind(this, Appearance);
        }
        public AppearanceObject Appearance { get; } = new AppearanceObject();
        public UserLookAndFeel LookAndFeel { get; } = new UserLookAndFeel();
    }

    // The in-place editor the tree shows over a cell: a real text box.
    public class TextEdit : TextBox
    {
        string value = "";
        bool fromCode;
        public TextEdit(RepositoryItemTextEdit properties)
        {
            Properties = properties ?? new RepositoryItemTextEdit();
            BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            HideSelection = Properties.HideSelection;
        }
        public RepositoryItemTextEdit Properties { get; private set; }
        public object EditValue
        {
            get { return value; }
            set { fromCode = true; try { Text = value == null ? "" : value.ToString(); } finally { fromCode = false; } }
        }
        protected override void OnTextChanged(EventArgs e)
        {
            if (Text == value) return;
            if (!fromCode && !Properties.RaiseChanging(this, Text))
            {
                int at = Math.Max(0, SelectionStart - (Text.Length - value.Length));
                fromCode = true; try { Text = value; SelectionStart = Math.Min(at, value.Length); } finally { fromCode = false; }
                return;
            }
            value = Text;
            base.OnTextChanged(e);
            Properties.RaiseChanged(this);
        }
        protected override bool IsInputKey(Keys keyData) { return keyData == Keys.Enter || keyData == Keys.Escape || base.IsInputKey(keyData); }
        protected override void OnKeyDown(KeyEventArgs e)
        {
            Properties.RaiseKeyDown(this, e);
            base.OnKeyDown(e);
            var tree = Parent as XtraTreeList.TreeList;
            if (e.Handled || tree == null) return;
            if (e.KeyCode == Keys.Enter) { e.Handled = e.SuppressKeyPress = true; tree.CloseEditor(); }
            else if (e.KeyCode == Keys.Escape) { e.Handled = e.SuppressKeyPress = true; tree.HideEditor(); }
        }
        protected override void OnKeyPress(KeyPressEventArgs e) { Properties.RaiseKeyPress(this, e); base.OnKeyPress(e); }
    }

    // A text box with the editor's buttons drawn on its right and a drop-down list of Items.
    public class ComboBoxEdit : Control
    {
        readonly TextBox box = new TextBox { BorderStyle = System.Windows.Forms.BorderStyle.None };
        string value = "";
        bool fromCode;
        EditorButton pressed;
        public ComboBoxEdit()
        {
            SetStyle(ControlStyles.ResizeRedraw | ControlStyles.OptimizedDoubleBuffer, true);
            BackColor = SystemColors.Window;
            Properties.Buttons.Changed = delegate { PerformLayout(); Invalidate(); };
            Look.Bind(box, Properties.Appearance);
            box.TextChanged += delegate { Changed(); };
            box.KeyDown += delegate(object s, KeyEventArgs e) { OnKeyDown(e); };
            box.KeyUp += delegate(object s, KeyEventArgs e) { OnKeyUp(e); };
            box.KeyPress += delegate(object s, KeyPressEventArgs e) { OnKeyPress(e); };
            Controls.Add(box);
            Size = new Size(150, 22);
        }
        public RepositoryItemComboBox Properties { get; } = new RepositoryItemComboBox();
        public event EventHandler EditValueChanged;
        public event ChangingEventHandler EditValueChanging;
        public override string Text
        {
            get { return box.Text; }
            set { fromCode = true; try { box.Text = value ?? ""; } finally { fromCode = false; } }
        }
        public TextBox TextBox { get { return box; } }

        void Changed()
        {
            if (box.Text == value) return;
            if (!fromCode)
            {
                var e = new ChangingEventArgs(box.Text);
                if (EditValueChanging != null) EditValueChanging(this, e);
                if (e.Cancel || !Properties.RaiseChanging(this, box.Text)) { fromCode = true; try { box.Text = value; } finally { fromCode = false; } return; }
            }
            value = box.Text;
            OnTextChanged(EventArgs.Empty);
            if (EditValueChanged != null) EditValueChanged(this, EventArgs.Empty);
            Properties.RaiseChanged(this);
        }

        // Where each visible button is drawn: the buttons stand in their order at the right edge.
        public Rectangle GetButtonBounds(EditorButton b)
        {
            var widths = new System.Collections.Generic.List<int>();
            foreach (var x in Properties.Buttons)
            {
                int w = !x.Visible ? 0 : x.Width > 0 ? x.Width : TextRenderer.MeasureText(x.Caption ?? "", x.Appearance.Font).Width + 4;
                widths.Add(x.Visible && x.Kind != ButtonPredefines.Glyph ? Math.Max(w, 16) : w);
            }
            int left = ClientSize.Width - 1;
            foreach (int w in widths) left -= w;
            for (int i = 0; i < widths.Count; i++)
            {
                if (Properties.Buttons[i] == b) return b.Visible ? new Rectangle(left, 1, widths[i], ClientSize.Height - 2) : Rectangle.Empty;
                left += widths[i];
            }
            return Rectangle.Empty;
        }

        EditorButton ButtonAt(Point p)
        {
            foreach (var b in Properties.Buttons) if (b.Visible && GetButtonBounds(b).Contains(p)) return b;
            return null;
        }

        protected override void OnLayout(LayoutEventArgs e)
        {
            base.OnLayout(e);
            int left = ClientSize.Width - 1;
            foreach (var b in Properties.Buttons) if (b.Visible) left = Math.Min(left, GetButtonBounds(b).Left);
            box.SetBounds(3, Math.Max(1, (ClientSize.Height - box.Height) / 2), Math.Max(1, left - 4), box.Height);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            var g = e.Graphics;
            g.DrawRectangle(SystemPens.ControlDark, 0, 0, Width - 1, Height - 1);
            foreach (var b in Properties.Buttons)
            {
                if (!b.Visible) continue;
                var r = GetButtonBounds(b);
                if (b.Kind == ButtonPredefines.Glyph)
                {
                    var fore = b.Appearance.Options.UseForeColor ? b.Appearance.ForeColor : b.Enabled ? ForeColor : SystemColors.GrayText;
                    TextRenderer.DrawText(g, b.Caption, b.Appearance.Font, r, fore, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
                    continue;
                }
                ControlPaint.DrawButton(g, r, b == pressed ? ButtonState.Pushed : ButtonState.Normal);
                int cx = r.Left + r.Width / 2, cy = r.Top + r.Height / 2;
                if (b.Kind == ButtonPredefines.Close)
                    using (var pen = new Pen(ForeColor, 1.5f)) { g.DrawLine(pen, cx - 3, cy - 3, cx + 3, cy + 3); g.DrawLine(pen, cx - 3, cy + 3, cx + 3, cy - 3); }
                else
                    g.FillPolygon(SystemBrushes.ControlText, new[] { new Point(cx - 4, cy - 2), new Point(cx + 4, cy - 2), new Point(cx, cy + 2) });
            }
        }

        protected override void OnGotFocus(EventArgs e) { base.OnGotFocus(e); box.Focus(); }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            var b = ButtonAt(e.Location);
            if (b == null || !b.Enabled || e.Button != MouseButtons.Left) return;
            pressed = b;
            Invalidate();
            if (b.Index == Properties.ActionButtonIndex || b.Kind == ButtonPredefines.Combo) ShowPopup();
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            var b = pressed;
            pressed = null;
            Invalidate();
            if (b != null && b == ButtonAt(e.Location)) Properties.RaiseButtonClick(this, b);
        }

        // Opens the list of Items under the editor; picking one puts it in the text as typing would.
        public void ShowPopup()
        {
            var menu = new ContextMenuStrip();
            foreach (var item in Properties.Items)
            {
                var text = item == null ? "" : item.ToString();
                menu.Items.Add(text, null, delegate { box.Text = text; box.SelectAll(); box.Focus(); });
            }
            menu.Closed += delegate { BeginInvokeDispose(menu); };
            if (menu.Items.Count > 0) menu.Show(this, new Point(0, Height)); else menu.Dispose();
        }

        void BeginInvokeDispose(ContextMenuStrip menu) { if (IsHandleCreated) BeginInvoke((Action)menu.Dispose); }

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            return XtraBars.BarManager.IsCommandKey(keyData) && XtraBars.BarManager.ProcessShortcut(this, keyData) || base.ProcessCmdKey(ref msg, keyData);
        }
    }
}
