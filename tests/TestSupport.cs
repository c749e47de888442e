// Test support: starts the add-in in the example host as Excel would, and answers the modal boxes
// that the code under test opens, as a person would.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Nodes;
using ObroVik.AddIns.Common;
using ObroVik.AddIns.xlWorkbookManager;
using ObroVik.XL;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WorkbookManager.Tests
{
    /// <summary>The example host with the add-in loaded; closing it shuts the add-in down.</summary>
    public sealed class Host : IDisposable
    {
        public readonly ExampleHost.HostWindow Window;

        public Host(string version = "16.0")
        {
            Window = new ExampleHost.HostWindow(version);
            Window.Show();
            Modal.Pump();
        }

        public Microsoft.Office.Interop.Excel.ApplicationClass App { get { return Window.App; } }

        public ToolStripItem RibbonItem(string caption)
        {
            return Window.Ribbon.Items.Cast<ToolStripItem>().First(i => i.Text == caption);
        }

        /// <summary>
        /// Opens the workbook manager as AddinManager.StartForm does once the licence check has
        /// passed: a window on Excel 2013 and later, the task pane before.
        /// </summary>
        public WBManagerMainForm OpenPane()
        {
            AddinManager manager = AddinManager.Getinstance();
            if (double.Parse(App.Version, CultureInfo.InvariantCulture) > 14)
            {
                manager.singleForm = new WBManagerForm();
                manager.singleForm.Show();
                Modal.Pump();
                return manager.singleForm.WBManagerAppForm;
            }
            var item = (OBDELIXExcelTaskPanesCollectionItem)typeof(AddinManager)
                .GetProperty("TaskPaneItem", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(manager);
            manager.enableTaskPane = true;
            XlTaskPanesManager.ShowTaskPane(item, true);
            Modal.Pump();
            return ((WBManagerTaskPane)item.TaskPaneInstance).WBManagerPanel;
        }

        public void Dispose()
        {
            foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f != Window).ToList())
                form.Close();
            Window.Close();
            Window.Dispose();
            Modal.Pump();
        }
    }

    /// <summary>
    /// Answers the modal boxes opened after <see cref="Answer"/>: each box's texts are kept in
    /// <see cref="Seen"/> and its button with the next given caption is pressed.
    /// </summary>
    public static class Modal
    {
        public static readonly List<string> Seen = new List<string>();
        static readonly Queue<string> answers = new Queue<string>();
        static Timer timer;

        public static void Answer(params string[] buttons)
        {
            Seen.Clear();
            answers.Clear();
            foreach (string button in buttons)
                answers.Enqueue(button);
            // A timer ticks on the thread that made it, and the tests may run on other threads.
            if (timer != null)
                timer.Dispose();
            timer = new Timer { Interval = 50 };
            timer.Tick += delegate { Press(); };
            timer.Start();
        }

        static void Press()
        {
            Form box = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal && f.Visible);
            if (box == null || answers.Count == 0)
                return;
            Seen.Add(box.Text + ": " + string.Join(" ", All(box).OfType<Label>().Select(l => l.Text)));
            string caption = answers.Dequeue();
            Button button = All(box).OfType<Button>().FirstOrDefault(b => b.Text.Replace("&", "") == caption);
            if (button != null)
                button.PerformClick();
            else
                box.Close();
            if (answers.Count == 0)
                timer.Stop();
        }

        static IEnumerable<Control> All(Control parent)
        {
            foreach (Control child in parent.Controls)
            {
                yield return child;
                foreach (Control inner in All(child))
                    yield return inner;
            }
        }

        /// <summary>Lets the windows handle what is waiting, as the message loop would.</summary>
        public static void Pump()
        {
            for (int i = 0; i < 5; i++)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(10);
            }
        }
    }

    /// <summary>The workbook manager pane's tree as a person reads and clicks it, and what Excel shows.</summary>
    public static class Pane
    {
        public static string Label(TreeListNode node) { return (string)node.GetValue(0); }
        public static string[] Labels(IEnumerable<TreeListNode> nodes) { return nodes.Select(Label).ToArray(); }
        public static string[] Names(Microsoft.Office.Interop.Excel.Workbook book) { return book.Sheets.Cast<Microsoft.Office.Interop.Excel._Sheet>().Select(s => s.Name).ToArray(); }
        public static T Field<T>(object o, string name) { return (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o); }

        // A workbook's node, or its sheet's, whose label may add the hidden state after the name.
        public static TreeListNode Node(WBManagerMainForm pane, string book, string sheet = null)
        {
            TreeListNode node = pane.trLeft.Nodes.First(n => Label(n) == book);
            return sheet == null ? node : node.Nodes.First(n => Label(n) == sheet || Label(n).StartsWith(sheet + " ["));
        }

        // A point in the node's row, in its upper or lower quarter.
        public static Point At(TreeList tree, TreeListNode node, bool lower = false)
        {
            tree.MakeNodeVisible(node);
            for (int y = 0; y < tree.Height; y++)
                if (tree.CalcHitInfo(new Point(tree.Width / 2, y)).Node == node)
                    return new Point(tree.Width / 2, y + (lower ? tree.RowHeight * 3 / 4 : tree.RowHeight / 4));
            throw new InvalidOperationException(Label(node) + " is not shown");
        }

        public static void Click(TreeList tree, TreeListNode node)
        {
            UserInput.Click(tree, At(tree, node), MouseButtons.Left, 1);
            Modal.Pump();
        }
    }
}
