// Stand-in for the DevExpress tree list's nodes, columns, hit info, event arguments and options
// (DevExpress.XtraTreeList and its Nodes, Columns and Data namespaces).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.Utils.Drawing;
using DevExpress.XtraTreeList.Columns;
using DevExpress.XtraTreeList.Nodes;

namespace DevExpress.XtraTreeList.Nodes
{
    public class TreeListNode
    {
        readonly List<object> values = new List<object>();
        int stateImageIndex = -1;
        bool expanded, isChecked;
        internal TreeListNodes Owner;

        internal TreeListNode(int id, object[] data, TreeListNodes owner)
        {
            Id = id; Owner = owner;
            if (data != null) values.AddRange(data);
            Nodes = new TreeListNodes(owner.TreeList, this);
        }
        public int Id { get; private set; }
        public object Tag { get; set; }
        public TreeListNodes Nodes { get; private set; }
        public TreeList TreeList { get { return Owner == null ? null : Owner.TreeList; } }
        public TreeListNode ParentNode { get { return Owner == null ? null : Owner.ParentNode; } }
        public int Level { get { return ParentNode == null ? 0 : ParentNode.Level + 1; } }
        public bool HasChildren { get { return Nodes.Count > 0; } }
        public int StateImageIndex { get { return stateImageIndex; } set { stateImageIndex = value; Changed(false); } }
        public bool Checked { get { return isChecked; } set { isChecked = value; Changed(false); } }
        public bool Expanded { get { return expanded; } set { if (expanded != value) { expanded = value; Changed(true); } } }
        public bool Focused { get { return TreeList != null && TreeList.FocusedNode == this; } }
        public bool Selected
        {
            get { return TreeList != null && TreeList.Selection.Contains(this); }
            set { if (TreeList == null) return; if (value) TreeList.Selection.Add(this); else TreeList.Selection.Remove(this); }
        }

        public object GetValue(object columnID)
        {
            int i = ColumnIndex(columnID);
            return i >= 0 && i < values.Count ? values[i] : null;
        }
        public void SetValue(object columnID, object value)
        {
            int i = ColumnIndex(columnID);
            if (i < 0) return;
            while (values.Count <= i) values.Add(null);
            values[i] = value;
            Changed(false);
        }
        /// <summary>
        /// The text is always the value's ToString, or an empty string for null; DevExpress instead
        /// builds it from the column's display format and its ColumnEdit, both of which this stub
        /// ignores.
        /// </summary>
        public string GetDisplayText(object columnID) { var v = GetValue(columnID); return v == null ? "" : v.ToString(); }

        int ColumnIndex(object columnID)
        {
            if (columnID is int) return (int)columnID;
            var c = columnID as TreeListColumn ?? (TreeList == null ? null : TreeList.Columns.ColumnByFieldName(columnID as string));
            return c == null ? -1 : c.AbsoluteIndex;
        }

        public void ExpandAll() { Expanded = true; foreach (var n in Nodes) n.ExpandAll(); }
        public void CollapseAll() { Expanded = false; foreach (var n in Nodes) n.CollapseAll(); }

        void Changed(bool layout) { if (TreeList != null) TreeList.NodeChanged(layout); }
    }

    public class TreeListNodes : IEnumerable<TreeListNode>
    {
        internal readonly List<TreeListNode> list = new List<TreeListNode>();
        internal TreeListNodes(TreeList tree, TreeListNode parent) { TreeList = tree; ParentNode = parent; }
        public TreeList TreeList { get; private set; }
        public TreeListNode ParentNode { get; private set; }
        public int Count { get { return list.Count; } }
        public TreeListNode this[int index] { get { return list[index]; } }
        public TreeListNode LastNode { get { return list.Count > 0 ? list[list.Count - 1] : null; } }
        public int IndexOf(TreeListNode node) { return list.IndexOf(node); }
        public void RemoveAt(int index) { TreeList.RemoveNode(list[index]); }
        public IEnumerator<TreeListNode> GetEnumerator() { return list.ToList().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}

namespace DevExpress.XtraTreeList.Nodes.Operations
{
    public abstract class TreeListOperation
    {
        public abstract void Execute(TreeListNode node);
        public virtual bool CanContinueIteration(TreeListNode node) { return true; }
    }
}

namespace DevExpress.XtraTreeList.Data
{
    public enum UnboundColumnType { Bound, Integer, Decimal, DateTime, String, Boolean, Object }
}

namespace DevExpress.XtraTreeList.Columns
{
    public class TreeListOptionsColumn
    {
        public bool AllowEdit { get; set; } = true;
        public bool AllowMove { get; set; } = true;
        public bool AllowMoveToCustomizationForm { get; set; } = true;
        public bool AllowSort { get; set; } = true;
        public bool ShowInCustomizationForm { get; set; } = true;
    }

    public class TreeListColumn
    {
        SortOrder sortOrder;
        string caption;
        public TreeList TreeList { get; internal set; }
        public string Name { get; set; }
        public string FieldName { get; set; }
        public string Caption { get { return caption; } set { caption = value; if (TreeList != null) TreeList.Invalidate(); } }
        public XtraEditors.Repository.RepositoryItem ColumnEdit { get; set; }
        public int MinWidth { get; set; }
        public int Width { get; set; } = 75;
        public bool Visible { get; set; }
        public int VisibleIndex { get; set; } = -1;
        public XtraGrid.ColumnSortMode SortMode { get; set; }
        public Data.UnboundColumnType UnboundType { get; set; }
        public TreeListOptionsColumn OptionsColumn { get; } = new TreeListOptionsColumn();
        public int AbsoluteIndex { get { return TreeList == null ? -1 : TreeList.Columns.IndexOf(this); } }
        // Setting an order sorts the nodes of every level by this column's text (at EndSort inside BeginSort).
        public SortOrder SortOrder
        {
            get { return sortOrder; }
            set { sortOrder = value; if (TreeList != null && value != SortOrder.None) TreeList.SortBy(this); }
        }
    }

    public class TreeListColumnCollection : Collection<TreeListColumn>
    {
        readonly TreeList tree;
        internal TreeListColumnCollection(TreeList tree) { this.tree = tree; }
        public void AddRange(TreeListColumn[] columns) { foreach (var c in columns) Add(c); }
        public TreeListColumn Add() { var c = new TreeListColumn(); Add(c); return c; }
        public TreeListColumn ColumnByFieldName(string fieldName) { return this.FirstOrDefault(c => c.FieldName == fieldName); }
        protected override void InsertItem(int index, TreeListColumn item) { item.TreeList = tree; base.InsertItem(index, item); tree.Invalidate(); }
        protected override void RemoveItem(int index) { this[index].TreeList = null; base.RemoveItem(index); tree.Invalidate(); }
    }
}

namespace DevExpress.XtraTreeList
{
    public enum TreeListDragNodesMode { Standard, Advanced }
    public enum ShowButtonModeEnum { Default, ShowAlways, ShowForFocusedRow, ShowForFocusedCell, ShowOnlyInEditor }
    public enum DrawFocusRectStyle { None, RowFocus, CellFocus, RowFullFocus }
    public enum HitInfoType { None, Empty, Column, ColumnEdge, Cell, Row, RowIndicator, Button, StateImage, Indent }
    public enum TreeListState { Regular, Editing, NodeDragging, ColumnDragging }

    public class TreeListHitInfo
    {
        public HitInfoType HitInfoType { get; internal set; }
        public TreeListNode Node { get; internal set; }
        public Rectangle Bounds { get; internal set; }
    }

    // The selected nodes, in the order they were selected.
    public class TreeListMultiSelection : IEnumerable
    {
        readonly List<TreeListNode> list = new List<TreeListNode>();
        readonly TreeList tree;
        internal TreeListMultiSelection(TreeList tree) { this.tree = tree; }
        public int Count { get { return list.Count; } }
        public TreeListNode this[int index] { get { return list[index]; } }
        public bool Contains(TreeListNode node) { return list.Contains(node); }
        public void Add(TreeListNode node)
        {
            if (node == null || list.Contains(node)) return;
            if (!tree.OptionsSelection.MultiSelect) list.Clear();
            list.Add(node);
            tree.RaiseSelectionChanged();
        }
        public void Remove(TreeListNode node) { if (list.Remove(node)) tree.RaiseSelectionChanged(); }
        public void Clear() { if (list.Count == 0) return; list.Clear(); tree.RaiseSelectionChanged(); }
        internal void Set(IEnumerable<TreeListNode> nodes)
        {
            var now = nodes.Distinct().ToList();
            if (now.SequenceEqual(list)) return;
            list.Clear(); list.AddRange(now);
            tree.RaiseSelectionChanged();
        }
        public IEnumerator GetEnumerator() { return list.ToList().GetEnumerator(); }
    }

    public class TreeListOptionsBehavior
    {
        public bool AllowExpandOnDblClick { get; set; } = true;
        public bool AutoSelectAllInEditor { get; set; } = true;
        public bool CloseEditorOnLostFocus { get; set; } = true;
        public bool DragNodes { get; set; }
        public bool Editable { get; set; } = true;
        public bool ShowEditorOnMouseUp { get; set; }
    }
    public class TreeListOptionsMenu { public bool EnableColumnMenu { get; set; } = true; public bool EnableFooterMenu { get; set; } = true; }
    public class TreeListOptionsNavigation { public bool MoveOnEdit { get; set; } = true; }
    public class TreeListOptionsSelection { public bool EnableAppearanceFocusedCell { get; set; } = true; public bool MultiSelect { get; set; } }
    public class TreeListOptionsView
    {
        public DrawFocusRectStyle FocusRectStyle { get; set; } = DrawFocusRectStyle.CellFocus;
        public bool ShowIndicator { get; set; } = true;
        public bool ShowVertLines { get; set; } = true;
    }
    public class TreeListAppearanceCollection
    {
        public AppearanceObject HeaderPanel { get; } = new AppearanceObject();
        public AppearanceObject Row { get; } = new AppearanceObject();
    }
    public class TreeListPainter
    {
        public ImageList NodeDragImages { get; } = new ImageList();
    }

    public class FocusedNodeChangedEventArgs : EventArgs { }
    public delegate void FocusedNodeChangedEventHandler(object sender, FocusedNodeChangedEventArgs e);

    public class CellValueChangedEventArgs : EventArgs
    {
        public CellValueChangedEventArgs(object value) { Value = value; }
        public object Value { get; private set; }
    }
    public delegate void CellValueChangedEventHandler(object sender, CellValueChangedEventArgs e);

    public class CalcNodeDragImageIndexEventArgs : EventArgs
    {
        public CalcNodeDragImageIndexEventArgs(TreeListNode node, Point ptClient, DragEventArgs dragArgs) { Node = node; PtClient = ptClient; DragArgs = dragArgs; }
        public TreeListNode Node { get; private set; }
        public Point PtClient { get; private set; }
        public DragEventArgs DragArgs { get; private set; }
        public int ImageIndex { get; set; }
    }
    public delegate void CalcNodeDragImageIndexEventHandler(object sender, CalcNodeDragImageIndexEventArgs e);

    public class CustomDrawEventArgs : EventArgs
    {
        public CustomDrawEventArgs(GraphicsCache cache, Rectangle bounds, TreeListNode node) { Cache = cache; Bounds = bounds; Node = node; }
        public GraphicsCache Cache { get; private set; }
        public Graphics Graphics { get { return Cache.Graphics; } }
        public Rectangle Bounds { get; private set; }
        public TreeListNode Node { get; private set; }
        public bool Handled { get; set; }
    }

    public class CustomDrawNodeIndentEventArgs : CustomDrawEventArgs
    {
        public CustomDrawNodeIndentEventArgs(GraphicsCache cache, Rectangle bounds, TreeListNode node) : base(cache, bounds, node) { }
    }
    public delegate void CustomDrawNodeIndentEventHandler(object sender, CustomDrawNodeIndentEventArgs e);

    public class CustomDrawNodeCellEventArgs : CustomDrawEventArgs
    {
        public CustomDrawNodeCellEventArgs(GraphicsCache cache, Rectangle bounds, AppearanceObject appearance, TreeListNode node, TreeListColumn column)
            : base(cache, bounds, node) { Appearance = appearance; Column = column; CellText = node.GetDisplayText(column); }
        public AppearanceObject Appearance { get; private set; }
        public TreeListColumn Column { get; private set; }
        public string CellText { get; set; }
    }
    public delegate void CustomDrawNodeCellEventHandler(object sender, CustomDrawNodeCellEventArgs e);
}
