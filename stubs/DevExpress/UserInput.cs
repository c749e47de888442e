// Test aid of the controls stand-in (no counterpart in the vendor's library): drives any WinForms
// control the way a person's key presses, clicks and drops do, through the control's own handlers
// (ProcessCmdKey, OnKeyDown/OnKeyPress/OnKeyUp, OnMouseDown/OnClick/OnMouseUp, OnDragOver/OnDragDrop).
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace DevExpress.Utils
{
    public static class UserInput
    {
        static object Call(Control c, string name, params object[] args)
        {
            return typeof(Control).GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(c, args);
        }

        // A key press on the focused control: command and dialog keys first, then KeyDown (the form's first
        // when it previews keys), the typed character, KeyUp.
        public static void Key(Control target, Keys keyData)
        {
            if ((bool)Call(target, "ProcessCmdKey", new Message(), keyData)) return;
            if (!(bool)Call(target, "IsInputKey", keyData) && (bool)Call(target, "ProcessDialogKey", keyData)) return;
            var down = new KeyEventArgs(keyData);
            var form = target.FindForm();
            if (form != null && form != target && form.KeyPreview) Call(form, "OnKeyDown", down);
            if (!down.Handled) Call(target, "OnKeyDown", down);
            char ch = CharOf(keyData);
            if (!down.SuppressKeyPress && ch != '\0') Char(target, ch);
            Call(target, "OnKeyUp", new KeyEventArgs(keyData));
        }

        // Typing text: each character is offered as KeyPress, and a text box takes it in where the caret is.
        public static void Type(Control target, string text) { foreach (char ch in text) Char(target, ch); }

        static void Char(Control target, char ch)
        {
            var e = new KeyPressEventArgs(ch);
            Call(target, "OnKeyPress", e);
            var box = target as TextBoxBase;
            if (!e.Handled && box != null && !char.IsControl(ch)) box.SelectedText = ch.ToString();
        }

        static char CharOf(Keys k)
        {
            var code = k & Keys.KeyCode;
            if (code == Keys.Enter) return '\r';
            if (code == Keys.Escape) return (char)27;
            if ((k & (Keys.Control | Keys.Alt)) != 0) return '\0';
            if (code == Keys.Space) return ' ';
            if (code >= Keys.A && code <= Keys.Z) { char c = (char)('a' + (code - Keys.A)); return (k & Keys.Shift) != 0 ? char.ToUpper(c) : c; }
            if (code >= Keys.D0 && code <= Keys.D9) return (char)('0' + (code - Keys.D0));
            return '\0';
        }

        // A click (clicks = 2: a double click) at a point of the control; the mouse pointer is moved there first.
        public static void Click(Control target, Point client, MouseButtons button, int clicks)
        {
            Cursor.Position = target.PointToScreen(client);
            for (int i = 1; i <= clicks; i++)
            {
                var e = new MouseEventArgs(button, i, client.X, client.Y, 0);
                Call(target, "OnMouseDown", e);
                Call(target, i == 1 ? "OnClick" : "OnDoubleClick", e);
                Call(target, i == 1 ? "OnMouseClick" : "OnMouseDoubleClick", e);
                Call(target, "OnMouseUp", e);
            }
        }

        // Dropping data on a point of the control, as the drop target sees it; returns the effect it took.
        public static DragDropEffects Drop(Control target, object data, Point client, int keyState, DragDropEffects allowed)
        {
            var p = target.PointToScreen(client);
            Cursor.Position = p;
            var e = new DragEventArgs(data as IDataObject ?? new DataObject(data), keyState, p.X, p.Y, allowed, DragDropEffects.None);
            Call(target, "OnDragEnter", e);
            Call(target, "OnDragOver", e);
            if (e.Effect != DragDropEffects.None) Call(target, "OnDragDrop", e);
            else Call(target, "OnDragLeave", System.EventArgs.Empty);
            return e.Effect;
        }
    }
}
