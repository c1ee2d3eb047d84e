/*
 * Shows the items of a hierarchical view as a scrollable, editable table of rows and reports every
 * change of those rows to the sheet that shares them. ItemsSource, ParentBinding, the filter, the
 * sorts and the groupings feed a CollectionView. BuildRows flattens that view depth-first into the
 * parallel lists _rows, _levels and _rowIndexes, descending only into expanded nodes. Each
 * structural change runs BuildRows, then OnRowsChanged, which raises RowControllerChanged, drops
 * selected items that are no longer shown and asks for the displayed rows to be redrawn.
 * Expansion, per-row heights and the selection are kept by item rather than by index, so they
 * survive rebuilds. At most one cell is edited at a time, and that edit is ended before scrolling,
 * rebuilding or replacing the rows.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

using ILOG.Controls.Gantt.Primitives;

namespace ILOG.Controls.Gantt
{
    /// <summary>
    /// The table half of a chart: the items of <see cref="ItemsSource"/> as a tree of rows, with
    /// columns, selection, expansion and editing. It is the row controller of the sheet beside it.
    /// </summary>
    [TemplatePart(Name = RowsPresenterPart, Type = typeof(TreeTableRowsPresenter))]
    [TemplatePart(Name = ColumnHeadersPresenterPart, Type = typeof(TreeTableColumnHeadersPresenter))]
    [TemplatePart(Name = VerticalScrollBarPart, Type = typeof(ScrollBar))]
    [TemplatePart(Name = HorizontalScrollBarPart, Type = typeof(ScrollBar))]
    public class TreeTable : Control, IRowController
    {
        #region Constructor and template

        /// <summary>
        /// OnApplyTemplate looks these names up. A part missing from the template leaves its field
        /// null, and the uses of those fields in this class check for null.
        /// </summary>
        private const string RowsPresenterPart = "RowsPresenterElement";
        private const string ColumnHeadersPresenterPart = "ColumnHeadersPresenterElement";
        private const string VerticalScrollBarPart = "VerticalScrollBarElement";
        private const string HorizontalScrollBarPart = "HorizontalScrollBarElement";

        public TreeTable()
        {
            // Selects the theme style keyed by TreeTable, which supplies the template that holds
            // the parts above.
            DefaultStyleKey = typeof(TreeTable);
            _columns = new TreeTableColumnCollection(this);
            _sortDescriptions.CollectionChanged += OnDescriptionsChanged;
            _groupDescriptions.CollectionChanged += OnDescriptionsChanged;
            // Builds a first view here so that _view is set before the Filter, Sort or Group
            // setters assign to it, which they do without a null check.
            RebuildView();
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // The rows on screen are children of the previous template's rows presenter, so they
            // are dropped before the parts are replaced.
            RemoveDisplayedRows();
            // Handlers come off the old scroll bars first, so that a template applied again leaves
            // only the new bars driving this table.
            if (_verticalScrollBar != null)
            {
                _verticalScrollBar.ValueChanged -= OnVerticalScrollBarValueChanged;
            }
            if (_horizontalScrollBar != null)
            {
                _horizontalScrollBar.ValueChanged -= OnHorizontalScrollBarValueChanged;
            }
            _rowsPresenter = GetTemplateChild(RowsPresenterPart) as TreeTableRowsPresenter;
            _columnHeaders = GetTemplateChild(ColumnHeadersPresenterPart) as TreeTableColumnHeadersPresenter;
            _verticalScrollBar = GetTemplateChild(VerticalScrollBarPart) as ScrollBar;
            _horizontalScrollBar = GetTemplateChild(HorizontalScrollBarPart) as ScrollBar;
            if (_rowsPresenter != null)
            {
                _rowsPresenter.OwningTreeTable = this;
                _rowsPresenter.SizeChanged += OnRowsPresenterSizeChanged;
            }
            if (_columnHeaders != null)
            {
                _columnHeaders.Table = this;
            }
            if (_verticalScrollBar != null)
            {
                // The vertical bar counts rows: its value is FirstVisibleRow and a small step
                // moves one row.
                _verticalScrollBar.Minimum = 0;
                _verticalScrollBar.SmallChange = 1;
                _verticalScrollBar.ValueChanged += OnVerticalScrollBarValueChanged;
            }
            if (_horizontalScrollBar != null)
            {
                // The horizontal bar counts cell width, the unit of HorizontalOffset and column
                // widths, moving 10 units per small step.
                _horizontalScrollBar.Minimum = 0;
                _horizontalScrollBar.SmallChange = 10;
                _horizontalScrollBar.ValueChanged += OnHorizontalScrollBarValueChanged;
            }
            // The new header presenter starts empty, so the headers and their left margin are set
            // up again.
            RebuildColumnHeaders();
            UpdateColumnHeadersMargin();
        }

        #endregion

        #region Items and the tree

        /// <summary>
        /// Any change of ItemsSource rebuilds the whole view through RebuildView, which discards a
        /// pending edit rather than writing it back.
        /// </summary>
        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(TreeTable), new PropertyMetadata(OnViewPropertyChanged));

        /// <summary>
        /// Gets or sets the items shown as rows; ParentBinding gives the parent of each.
        /// </summary>
        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        /// <summary>
        /// Also reused as the change callback of any property whose change requires a new view.
        /// </summary>
        private static void OnViewPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((TreeTable)d).RebuildView();
        }

        /// <summary>
        /// Gets or sets the binding that gives the parent of an item, null for a top-level item.
        /// </summary>
        public Binding ParentBinding
        {
            get { return _parentBinding; }
            // ParentBinding is a plain property, so the rebuild is called here rather than from a
            // property-changed callback.
            set
            {
                _parentBinding = value;
                RebuildView();
            }
        }

        public Predicate<object> Filter
        {
            get { return _filter; }
            // The field keeps the filter for each view that RebuildView makes later. Setting it
            // only assigns it to the current view, without rebuilding.
            set
            {
                _filter = value;
                _view.Filter = value;
            }
        }

        public IComparer<object> Sort
        {
            get { return _sort; }
            // Kept for later views and passed to the current one, like Filter.
            set
            {
                _sort = value;
                _view.Sort = value;
            }
        }

        public Parent<object> Group
        {
            get { return _group; }
            // Kept for later views and passed to the current one, like Filter.
            set
            {
                _group = value;
                _view.Group = value;
            }
        }

        /// <summary>
        /// The constructor hooks this collection and GroupDescriptions, so adding, removing or
        /// replacing a description rebuilds the view.
        /// </summary>
        public ObservableCollection<SortDescription> SortDescriptions
        {
            get { return _sortDescriptions; }
        }

        public ObservableCollection<GroupDescription> GroupDescriptions
        {
            get { return _groupDescriptions; }
        }

        internal CollectionView CollectionView
        {
            get { return _view; }
        }

        private void OnDescriptionsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // The change is not applied to the current view: a new view is built and every
            // description is copied into it.
            RebuildView();
        }

        /// <summary>
        /// Makes a new view of ItemsSource with the parent rule, the filter, the sort and the
        /// grouping of the table, and shows it.
        /// </summary>
        private void RebuildView()
        {
            // The old view is unhooked and detached so that it can no longer raise ViewChanged
            // into this table once it is replaced.
            if (_view != null)
            {
                _view.ViewChanged -= OnViewChanged;
                _view.Detach();
            }
            // The delegate reads parents through the binding captured here. A later ParentBinding
            // triggers another rebuild with a new delegate. Without a binding, a null delegate is
            // passed to the view.
            Binding parentBinding = _parentBinding;
            _view = new CollectionView(ItemsSource, parentBinding == null ? null : (Parent<object>)(o => BindingControl.GetValue(o, parentBinding)));
            // Descriptions are copied in collection order, so their order in the table is the
            // order the view receives.
            foreach (SortDescription description in _sortDescriptions)
            {
                _view.SortDescriptions.Add(description);
            }
            foreach (GroupDescription description in _groupDescriptions)
            {
                _view.GroupDescriptions.Add(description);
            }
            _view.Filter = _filter;
            _view.Sort = _sort;
            _view.Group = _group;
            _view.ViewChanged += OnViewChanged;
            // A pending edit is discarded, not written back, because the edited item may not exist
            // in the new view.
            EndEdit(false);
            BuildRows();
            // The event with no arguments tells the sheet to take all its rows again.
            OnRowsChanged(new RowControllerChangeEventArgs());
        }

        private void OnViewChanged(object sender, CollectionViewChangeEventArgs e)
        {
            // The edit is written back before the rows move, because the edited cell could
            // otherwise end up showing a different item.
            EndEdit(true);
            // A precise add or delete event can be reported only when the view names exactly one
            // child. Anything else falls through to a full reset.
            object child = e.Children != null && e.Children.Length == 1 ? e.Children[0] : null;
            if (e.Action == CollectionViewAction.Delete && child != null)
            {
                // Row and count are measured before BuildRows, while the deleted item still has
                // its rows. Example: an item on row 4 with two shown children gives Delete at row
                // 4, count 3.
                int row = IndexOfRow(child);
                int count = row >= 0 ? SubtreeRowCount(row) : 0;
                BuildRows();
                // If the item was not shown, the null change makes OnRowsChanged redraw without
                // telling the sheet.
                OnRowsChanged(row >= 0 ? new RowControllerChangeEventArgs(RowControllerAction.Delete, row, count) : null);
            }
            else if (e.Action == CollectionViewAction.Add && child != null)
            {
                BuildRows();
                // An added item has a row only after BuildRows, so the lookup comes after the
                // rebuild.
                int row = IndexOfRow(child);
                OnRowsChanged(row >= 0 ? new RowControllerChangeEventArgs(RowControllerAction.Add, row, SubtreeRowCount(row)) : null);
            }
            else
            {
                BuildRows();
                OnRowsChanged(new RowControllerChangeEventArgs());
            }
        }

        /// <summary>
        /// Lists the rows: the nodes of the view in depth-first order, below expanded nodes only.
        /// </summary>
        private void BuildRows()
        {
            // The current row is remembered by item, because the rebuild shifts indices.
            object current = GetValueAt(_currentRow);
            _rows.Clear();
            _levels.Clear();
            _rowIndexes.Clear();
            // The null node stands for the root, whose children are the top-level rows at level 0.
            AddRows(null, 0);
            // The current row follows its item, or the nearest ancestor still shown.
            while (current != null && !_rowIndexes.ContainsKey(current))
            {
                current = _view.GetParent(current);
            }
            // Example: the current item's parent was collapsed, so the loop climbs to that parent
            // and the current row becomes the parent's row. Without an item, the index is clamped
            // to the last row, giving -1 when the table is empty. The field is set directly, so no
            // CurrentRow event is raised here.
            _currentRow = current != null ? _rowIndexes[current] : Math.Min(_currentRow, _rows.Count - 1);
        }

        private void AddRows(object node, int level)
        {
            // Depth-first order: each child's index is recorded before it is appended, so the
            // index equals its position, and its shown descendants follow it at once. If the same
            // object occurs twice, _rows lists it twice and _rowIndexes keeps its later position.
            int count = _view.GetChildCount(node);
            for (int i = 0; i < count; i++)
            {
                object child = _view.GetChildAt(node, i);
                _rowIndexes[child] = _rows.Count;
                _rows.Add(child);
                _levels.Add(level);
                if (IsItemExpanded(child))
                {
                    AddRows(child, level + 1);
                }
            }
        }

        /// <summary>
        /// The number of rows of the row and the rows below it.
        /// </summary>
        private int SubtreeRowCount(int row)
        {
            // Counts forward while the levels stay deeper than the row's own level. Example: with
            // levels [0,1,1,0], row 0 gives 3, which includes the row itself.
            int last = row + 1;
            while (last < _rows.Count && _levels[last] > _levels[row])
            {
                last++;
            }
            return last - row;
        }

        /// <summary>
        /// Follows a change of the rows: the selection keeps only rows that are still shown, the
        /// first visible row stays in range, the sheet hears of it and the rows are redrawn. A null
        /// change only redraws.
        /// </summary>
        private void OnRowsChanged(RowControllerChangeEventArgs e)
        {
            // Selected items without a row are collected before the sheet is told, so the change
            // event goes out before SelectionChanged.
            List<object> removed = _selection.Where(item => !_rowIndexes.ContainsKey(item)).ToList();
            // Clamps the top row into 0..MaxFirstVisibleRow, because the rows below it may have
            // gone.
            _firstVisibleRow = Math.Max(0, Math.Min(_firstVisibleRow, MaxFirstVisibleRow));
            if (e != null)
            {
                RaiseRowControllerChanged(e);
            }
            if (removed.Count != 0)
            {
                // Goes through ChangeSelection, so the rows, the sheet and SelectionChanged all
                // learn which items left the selection.
                ChangeSelection(_selection.Except(removed).ToList());
            }
            InvalidateDisplayedRows();
        }

        internal bool IsGroup(object item)
        {
            return _view.IsGroup(item);
        }

        internal bool IsLeaf(int row)
        {
            // A row is a leaf when its item has no children in the view, whatever its expansion
            // state.
            return _view.GetChildCount(GetValueAt(row)) == 0;
        }

        #endregion

        #region Expand and collapse

        public event EventHandler<RowExpandingEventArgs> RowExpanding;

        public event EventHandler<RowExpandedEventArgs> RowExpanded;

        public event EventHandler<RowExpandingEventArgs> RowCollapsing;

        public event EventHandler<RowExpandedEventArgs> RowCollapsed;

        public bool IsItemExpanded(object item)
        {
            // Nodes are expanded unless they are listed in _collapsed, so a new item shows its
            // children. The state is kept by item and survives rebuilds. Null is never expanded.
            return item != null && !_collapsed.Contains(item);
        }

        internal bool IsRowExpanded(int row)
        {
            return IsItemExpanded(GetValueAt(row));
        }

        public void ExpandItem(object item)
        {
            SetExpanded(item, true, false);
        }

        public void CollapseItem(object item)
        {
            SetExpanded(item, false, false);
        }

        public void ExpandAll()
        {
            // The null node makes SetExpandedBelow start from the root, so every node with
            // children is visited.
            SetExpandedBelow(null, level => true);
        }

        /// <summary>
        /// Expands item and every node below it.
        /// </summary>
        public void ExpandAll(object item)
        {
            // The item itself is changed with a row update and events of its own; the nodes below
            // it are changed in bulk and shown once at the end.
            SetExpanded(item, true, true);
            SetExpandedBelow(item, level => true);
        }

        public void CollapseAll()
        {
            SetExpandedBelow(null, level => false);
        }

        /// <summary>
        /// Collapses every node below item, which stays as it is.
        /// </summary>
        public void CollapseAll(object item)
        {
            // The item keeps its state because SetExpandedBelow only changes the nodes below the
            // one it starts from.
            SetExpandedBelow(item, level => false);
        }

        /// <summary>
        /// Shows the rows down to outline level (0 = the top-level rows only): the nodes above that
        /// level are expanded and the others collapsed.
        /// </summary>
        public void ShowOutlineLevel(int level)
        {
            // Example: ShowOutlineLevel(2) expands the nodes whose depth is below 2 and collapses
            // the deeper ones. Level 0 collapses every node.
            SetExpandedBelow(null, depth => depth < level);
        }

        /// <summary>
        /// Expands or collapses each node below node that has children, as expand says for its
        /// depth, then shows the rows again.
        /// </summary>
        private void SetExpandedBelow(object node, Func<int, bool> expand)
        {
            // An explicit stack walks the whole subtree without recursion. Nodes under collapsed
            // parents are visited too.
            Stack<object> nodes = new Stack<object>();
            nodes.Push(node);
            while (nodes.Count != 0)
            {
                object parent = nodes.Pop();
                // The child count is read again on each pass of the loop rather than stored once.
                for (int i = 0; i < _view.GetChildCount(parent); i++)
                {
                    object child = _view.GetChildAt(parent, i);
                    // Leaves are skipped, so their state is never changed.
                    if (_view.GetChildCount(child) != 0)
                    {
                        SetExpanded(child, expand(TreeModelUtil.GetDepth(_view, child)), true);
                        // The node is pushed even if a handler cancelled its change, so the nodes
                        // below it are still set.
                        nodes.Push(child);
                    }
                }
            }
            // The bulk calls did not rebuild, so a single rebuild and reset event cover all the
            // changes.
            BuildRows();
            OnRowsChanged(new RowControllerChangeEventArgs());
        }

        /// <summary>
        /// Raises RowExpanding or RowCollapsing, and unless a handler cancels, changes the state,
        /// shows the rows (unless bulk, whose caller does) and raises RowExpanded or RowCollapsed.
        /// </summary>
        private void SetExpanded(object item, bool expand, bool bulk)
        {
            // Nothing happens when the state already matches. In that case no events are raised
            // either.
            if (item == null || IsItemExpanded(item) == expand)
            {
                return;
            }
            RowExpandingEventArgs expanding = new RowExpandingEventArgs();
            expanding.Item = item;
            EventHandler<RowExpandingEventArgs> before = expand ? RowExpanding : RowCollapsing;
            if (before != null)
            {
                before(this, expanding);
            }
            // A cancelled change leaves the item's state and the rows untouched and raises no
            // after event.
            if (expanding.Cancel)
            {
                return;
            }
            // The row and the number of rows below it are measured before the state changes, for
            // the difference below.
            int row = IndexOfRow(item);
            int oldCount = row >= 0 ? SubtreeRowCount(row) : 0;
            if (expand)
            {
                _collapsed.Remove(item);
            }
            else
            {
                _collapsed.Add(item);
            }
            // In bulk, or when the item has no row, the rows are left alone: a node that is not
            // shown cannot change what is shown.
            if (!bulk && row >= 0)
            {
                EndEdit(true);
                BuildRows();
                int newCount = SubtreeRowCount(row);
                // Example: row 5 shows only itself (1 row) and, once expanded, shows 4 rows, so
                // Add at row 6 with count 3. Collapsing reverses this into a Delete. An equal
                // count reports nothing to the sheet.
                OnRowsChanged(newCount > oldCount ? new RowControllerChangeEventArgs(RowControllerAction.Add, row + 1, newCount - oldCount)
                    : oldCount > newCount ? new RowControllerChangeEventArgs(RowControllerAction.Delete, row + 1, oldCount - newCount)
                    : null);
            }
            // Raised after bulk changes too, before the caller has rebuilt the rows.
            RowExpandedEventArgs expanded = new RowExpandedEventArgs();
            expanded.Item = item;
            EventHandler<RowExpandedEventArgs> after = expand ? RowExpanded : RowCollapsed;
            if (after != null)
            {
                after(this, expanded);
            }
        }

        #endregion

        #region Sorting

        /// <summary>
        /// Sorts the siblings of the whole tree once with comparer.
        /// </summary>
        internal void SortRows(IComparer<object> comparer)
        {
            // -1 sorts at every depth below the root, so the whole tree is sorted once.
            SortRows(null, comparer, -1);
        }

        /// <summary>
        /// Sorts the children below item (null = the root) down to depth levels (-1 = all).
        /// </summary>
        public void SortRows(object item, IComparer<object> comparer, int depth)
        {
            // Delegates to the view, which is expected to announce the new order through
            // ViewChanged.
            _view.SortRows(item, comparer, depth);
        }

        /// <summary>
        /// Sorts the children below item by the property named mappingName.
        /// </summary>
        public void SortRows(object item, string mappingName, bool ascending, int depth)
        {
            // The comparer compares items by the property named mappingName, in the given
            // direction.
            SortRows(item, new TreeTableTemplateColumn.MappingNameComparer(mappingName, ascending), depth);
        }

        /// <summary>
        /// Sorts the rows by column alone, in direction; None shows the order of the view again.
        /// </summary>
        internal void SortByColumn(TreeTableColumn column, SortDirection direction)
        {
            // Only one column can show a sort direction, so every other sorted column is reset to
            // None.
            foreach (TreeTableColumn other in _columns)
            {
                if (other != column && other.SortDirection != SortDirection.None)
                {
                    other.SortDirection = SortDirection.None;
                }
            }
            column.SortDirection = direction;
            // Direction None yields no comparer, so the view's row sorts are cleared instead.
            IComparer<object> comparer = direction == SortDirection.None ? null : column.GetSortComparer(direction);
            if (comparer != null)
            {
                SortRows(comparer);
            }
            else
            {
                _view.ClearRowSorts();
            }
        }

        internal void UpdateSortedColumns(TreeTableColumn column)
        {
            _columns.UpdateSortedColumns(column);
        }

        #endregion

        #region IRowController

        /// <summary>
        /// Raised when rows are added, deleted, resized or scrolled, when the current row or the
        /// selection changes, and on a reset.
        /// </summary>
        internal event EventHandler<RowControllerChangeEventArgs> RowControllerChanged;

        /// <summary>
        /// The interface event is forwarded to the internal one, so both kinds of subscriber share
        /// one handler list.
        /// </summary>
        event EventHandler<RowControllerChangeEventArgs> IRowController.RowControllerChanged
        {
            add { RowControllerChanged += value; }
            remove { RowControllerChanged -= value; }
        }

        private void RaiseRowControllerChanged(RowControllerChangeEventArgs e)
        {
            // Read once, so the null check and the call use the same delegate.
            EventHandler<RowControllerChangeEventArgs> handler = RowControllerChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        public int RowCount
        {
            get { return _rows.Count; }
        }

        public object GetValueAt(int row)
        {
            // An index out of range gives null rather than an exception, and many callers depend
            // on that.
            return row >= 0 && row < _rows.Count ? _rows[row] : null;
        }

        public int IndexOfRow(object value)
        {
            int row;
            // Null, or an item that is not shown (collapsed, filtered or unknown), gives -1.
            return value != null && _rowIndexes.TryGetValue(value, out row) ? row : -1;
        }

        /// <summary>
        /// Gets or sets the row shown at the top.
        /// </summary>
        public int FirstVisibleRow
        {
            get { return _firstVisibleRow; }
            set
            {
                // The value is clamped first. Example: with MaxFirstVisibleRow 6, setting 10 gives
                // 6 and -2 gives 0. A value equal to the current one raises nothing.
                value = Math.Max(0, Math.Min(value, MaxFirstVisibleRow));
                if (value != _firstVisibleRow)
                {
                    // The pending edit is written back before the displayed rows are prepared for
                    // other indices.
                    CommitEdit();
                    _firstVisibleRow = value;
                    // The one-int constructor carries the new top row to the sheet.
                    RaiseRowControllerChanged(new RowControllerChangeEventArgs(value));
                    InvalidateDisplayedRows();
                }
            }
        }

        /// <summary>
        /// The first row from which the last rows fill the rows area.
        /// </summary>
        private int MaxFirstVisibleRow
        {
            get
            {
                // Walks back from the end while the rows still fit. Example: height 100, rows of
                // 24 and 10 rows: 76, 52, 28, 4 remain and first stops at 6, because 4 − 24 < 0.
                double height = RowsAreaHeight;
                int first = _rows.Count;
                while (first > 0 && height - GetRowHeight(first - 1) >= 0)
                {
                    height -= GetRowHeight(--first);
                }
                // With no room (height 0), first stays at the row count, so this caps it at the
                // last row. An empty table gives 0.
                return Math.Min(first, Math.Max(0, _rows.Count - 1));
            }
        }

        public int CurrentRow
        {
            get { return _currentRow; }
            set
            {
                // The value is not range-checked; -1 stands for no current row, as in the field's
                // initial value.
                if (value != _currentRow)
                {
                    _currentRow = value;
                    foreach (TreeTableRow row in _displayedRows)
                    {
                        // The second argument goes to SetCurrentRowVisualState on each displayed
                        // row, in every call made by this class.
                        row.SetCurrentRowVisualState(row.Index == value, true);
                    }
                    UpdateCellsFocus();
                    RaiseRowControllerChanged(new RowControllerChangeEventArgs(RowControllerAction.CurrentRow, value));
                }
            }
        }

        public void SetSelectionInterval(int index0, int index1)
        {
            // In Single mode only index1 counts. Example: (2,5) selects row 5 alone; in Extended
            // mode it selects rows 2 to 5.
            ChangeSelection(SelectionMode == TreeTableSelectionMode.Single ? RowsBetween(index1, index1) : RowsBetween(index0, index1));
        }

        public void AddSelectionInterval(int index0, int index1)
        {
            if (SelectionMode == TreeTableSelectionMode.Single)
            {
                // In Single mode, adding replaces the selection with the row index1.
                SetSelectionInterval(index1, index1);
            }
            else
            {
                // Union keeps the items already selected first and adds the new rows after them in
                // row order, without duplicates.
                ChangeSelection(_selection.Union(RowsBetween(index0, index1)).ToList());
            }
        }

        public void RemoveSelectionInterval(int index0, int index1)
        {
            ChangeSelection(_selection.Except(RowsBetween(index0, index1)).ToList());
        }

        public void SetSelected(int row, bool value)
        {
            if (value)
            {
                AddSelectionInterval(row, row);
            }
            else
            {
                RemoveSelectionInterval(row, row);
            }
        }

        public bool IsSelected(int row)
        {
            // Looked up by item through the set, so the answer follows the item when rows move.
            object item = GetValueAt(row);
            return item != null && _selectedSet.Contains(item);
        }

        public int[] GetSelection()
        {
            // Row indices in ascending order, not in the order the items were selected.
            return _selection.Select(IndexOfRow).OrderBy(row => row).ToArray();
        }

        public void ClearSelection()
        {
            ChangeSelection(new List<object>());
        }

        public double GetRowHeight(int row)
        {
            double height;
            object item = GetValueAt(row);
            // A per-row height is stored by item and moves with it. Other rows, and out-of-range
            // indices, take RowHeight.
            return item != null && _rowHeights.TryGetValue(item, out height) ? height : RowHeight;
        }

        public void SetRowHeight(int row, double height)
        {
            object item = GetValueAt(row);
            // Nothing is stored or raised for a row that is not shown or for a height it already
            // has. Example: setting 24 on a row that uses the default 24 leaves no per-row entry.
            if (item == null || height == GetRowHeight(row))
            {
                return;
            }
            _rowHeights[item] = height;
            RaiseRowControllerChanged(new RowControllerChangeEventArgs(row, height));
            InvalidateDisplayedRows();
        }

        /// <summary>
        /// Gives every row the same height.
        /// </summary>
        public void SetRowHeights(double height)
        {
            // Per-row heights are discarded. SetCurrentValue changes RowHeight without replacing a
            // binding or style that sets it.
            _rowHeights.Clear();
            SetCurrentValue(RowHeightProperty, height);
            // Raised here even when RowHeight was already equal to height, because clearing the
            // per-row heights alone changes the rows.
            RaiseRowControllerChanged(new RowControllerChangeEventArgs());
            InvalidateDisplayedRows();
        }

        #endregion

        #region Selection

        /// <summary>
        /// Extended by default. Any mode other than Extended behaves as single selection in the
        /// methods below.
        /// </summary>
        public static readonly DependencyProperty SelectionModeProperty =
            DependencyProperty.Register("SelectionMode", typeof(TreeTableSelectionMode), typeof(TreeTable), new PropertyMetadata(TreeTableSelectionMode.Extended));

        public TreeTableSelectionMode SelectionMode
        {
            get { return (TreeTableSelectionMode)GetValue(SelectionModeProperty); }
            set { SetValue(SelectionModeProperty, value); }
        }

        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;

        /// <summary>
        /// Gets or sets the first selected item; setting it selects that item alone and makes its
        /// row current.
        /// </summary>
        public object SelectedItem
        {
            // The first item in selection order, which is the order in which ChangeSelection last
            // stored it, not necessarily the lowest row.
            get { return _selection.Count != 0 ? _selection[0] : null; }
            set
            {
                // Setting an item that has no row ends with an empty selection, because
                // ChangeSelection drops items that are not shown.
                SetSelectedItems(value == null ? new object[0] : new object[] { value });
                // Only an item that is shown becomes current; otherwise the current row stays.
                if (value != null && IndexOfRow(value) >= 0)
                {
                    CurrentRow = IndexOfRow(value);
                }
            }
        }

        public int SelectedIndex
        {
            get { return IndexOfRow(SelectedItem); }
            // An index out of range yields null and so clears the selection.
            set { SelectedItem = GetValueAt(value); }
        }

        public IList SelectedItems
        {
            // The wrapper views the list current at the time of the call. ChangeSelection replaces
            // that list, so a wrapper kept from earlier still shows the old selection.
            get { return _selection.AsReadOnly(); }
        }

        public bool IsItemSelected(object item)
        {
            return item != null && _selectedSet.Contains(item);
        }

        public void AddSelectedItem(object item)
        {
            AddSelectedItems(new object[] { item });
        }

        public void AddSelectedItems(IList items)
        {
            // In Single mode adding replaces the selection, keeping the last non-null item of
            // items.
            if (SelectionMode == TreeTableSelectionMode.Single)
            {
                SetSelectedItems(items);
            }
            else
            {
                ChangeSelection(_selection.Union(items.Cast<object>()).ToList());
            }
        }

        public void RemoveSelectedItem(object item)
        {
            RemoveSelectedItems(new object[] { item });
        }

        public void RemoveSelectedItems(IList items)
        {
            // Items that are not selected are ignored.
            ChangeSelection(_selection.Except(items.Cast<object>()).ToList());
        }

        /// <summary>
        /// Selects items alone (in Single mode, the last one).
        /// </summary>
        /// <exception cref="ArgumentException">SelectionMode is Extended and an item is null.</exception>
        public void SetSelectedItems(IList items)
        {
            // items is read once into a list, so any IList that can be enumerated is accepted.
            List<object> selection = items.Cast<object>().ToList();
            if (SelectionMode == TreeTableSelectionMode.Extended)
            {
                if (selection.Contains(null))
                {
                    throw new ArgumentException("A selected item cannot be null.", "items");
                }
            }
            else
            {
                // Single mode keeps the last non-null item. Example: [a, null, b] gives [b]; an
                // empty list or all nulls gives an empty selection.
                selection = selection.Where(item => item != null).Reverse().Take(1).ToList();
            }
            ChangeSelection(selection);
        }

        private List<object> RowsBetween(int index0, int index1)
        {
            // The bounds can come in either order and are clamped. Example: (7,3) with 5 rows
            // gives rows 3 and 4; (-5,-2) gives an empty list.
            int first = Math.Max(0, Math.Min(index0, index1));
            int last = Math.Min(_rows.Count - 1, Math.Max(index0, index1));
            return first <= last ? _rows.GetRange(first, last - first + 1) : new List<object>();
        }

        /// <summary>
        /// Makes selection (of rows shown) the selection, and tells the rows, the sheet and the
        /// SelectionChanged handlers when it differs.
        /// </summary>
        private void ChangeSelection(List<object> selection)
        {
            // Nulls, items without a row and duplicates are removed, so the selection only ever
            // holds distinct shown items.
            selection = selection.Where(item => item != null && _rowIndexes.ContainsKey(item)).Distinct().ToList();
            List<object> removed = _selection.Except(selection).ToList();
            List<object> added = selection.Except(_selection).ToList();
            // The comparison is by set difference, so a new order of the same items counts as no
            // change and is not stored.
            if (removed.Count == 0 && added.Count == 0)
            {
                return;
            }
            // The list and the set are always replaced together; IsSelected reads the set and
            // SelectedItem reads the list.
            _selection = selection;
            _selectedSet = new System.Collections.Generic.HashSet<object>(selection);
            // The rows are updated first, then the sheet is told, and then the SelectionChanged
            // handlers are called.
            foreach (TreeTableRow row in _displayedRows)
            {
                row.IsSelected = IsSelected(row.Index);
            }
            RaiseRowControllerChanged(new RowControllerChangeEventArgs(RowControllerAction.SelectionChanged));
            EventHandler<SelectionChangedEventArgs> handler = SelectionChanged;
            if (handler != null)
            {
                // Uses the Selector's routed event identity and lists the items removed and added,
                // as a WPF selector does.
                handler(this, new SelectionChangedEventArgs(Selector.SelectionChangedEvent, removed, added));
            }
        }

        #endregion

        #region Mouse and keyboard

        /// <summary>
        /// A press on the expand button toggles the row; any other press selects (Ctrl toggles the
        /// row, Shift extends from the anchor in Extended mode) and makes the row and the cell
        /// current. A press on the current cell of a selected row edits it on release.
        /// </summary>
        internal bool OnRowMouseLeftButtonDown(MouseButtonEventArgs e, int row, int column, bool expandButton = false)
        {
            // A press outside the rows is not handled, and the caller sees false.
            if (row < 0 || row >= _rows.Count)
            {
                return false;
            }
            // A press on the expand button of a leaf falls through and selects the row like any
            // other press.
            if (expandButton && !IsLeaf(row))
            {
                SetExpanded(_rows[row], !IsRowExpanded(row), false);
                return true;
            }
            // The pending edit is written back and the table takes focus before the selection
            // changes.
            CommitEdit();
            Focus();
            bool ctrl;
            bool shift;
            ElementUtil.GetMetaKeyState(out ctrl, out shift);
            // Any earlier press that would have started an edit is forgotten.
            _pendingEditRow = -1;
            // Ctrl toggles only this row and moves the anchor to it, so a later Shift press
            // extends from here.
            if (SelectionMode == TreeTableSelectionMode.Extended && ctrl)
            {
                SetSelected(row, !IsSelected(row));
                _anchorRow = row;
            }
            else if (SelectionMode == TreeTableSelectionMode.Extended && shift && _anchorRow >= 0)
            {
                // Shift keeps the anchor, so repeated Shift presses all extend from the same row.
                SetSelectionInterval(_anchorRow, row);
            }
            else
            {
                // Checked before SetSelectionInterval, while the selection and the current cell
                // still describe the state before this press.
                if (column >= 0 && row == _currentRow && column == _currentColumn && IsSelected(row))
                {
                    _pendingEditRow = row;
                }
                SetSelectionInterval(row, row);
                _anchorRow = row;
            }
            CurrentRow = row;
            // A negative column leaves the current column as it is.
            if (column >= 0)
            {
                CurrentColumn = column;
            }
            return true;
        }

        internal bool OnRowMouseLeftButtonUp(int row, int column)
        {
            // An edit starts only when the release falls on the cell remembered at the press;
            // otherwise it is not handled.
            if (_pendingEditRow < 0 || row != _pendingEditRow || column != _currentColumn)
            {
                return false;
            }
            _pendingEditRow = -1;
            BeginEdit(GetCell(row, column), null);
            return true;
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Keys already handled by the base class or by an element inside the table are left
            // alone.
            base.OnKeyDown(e);
            if (e.Handled)
            {
                return;
            }
            switch (e.Key)
            {
                // The current cell must be displayed; off screen GetCell returns null and nothing
                // is edited, although the key is still marked handled.
                case Key.F2:
                    BeginEdit(GetCell(_currentRow, _currentColumn), e);
                    break;
                case Key.Enter:
                    CommitEdit();
                    break;
                case Key.Escape:
                    EndEdit(false);
                    break;
                case Key.Up:
                case Key.Down:
                    // While a cell is edited, Up and Down are left unhandled for the editing
                    // element.
                    if (_editingCell != null)
                    {
                        return;
                    }
                    int row = _currentRow + (e.Key == Key.Up ? -1 : 1);
                    // Moving below the last row first asks the host for a new row. The bound is
                    // checked again afterwards, so a row that exists by then is moved to.
                    if (row >= _rows.Count)
                    {
                        EventHandler handler = QueryNewRow;
                        if (handler != null)
                        {
                            handler(this, EventArgs.Empty);
                        }
                    }
                    if (row < 0 || row >= _rows.Count)
                    {
                        return;
                    }
                    // Arrow keys select the new row alone, move the anchor and the current row
                    // there, and scroll it into view.
                    SetSelectionInterval(row, row);
                    _anchorRow = row;
                    CurrentRow = row;
                    EnsureRowVisible(row);
                    break;
                default:
                    // Other keys are left unhandled.
                    return;
            }
            e.Handled = true;
        }

        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            base.OnMouseWheel(e);
            if (!e.Handled)
            {
                // Three rows per wheel event, whatever the size of the delta. Example: a delta of
                // +120 gives FirstVisibleRow −3, scrolling up.
                FirstVisibleRow -= Math.Sign(e.Delta) * 3;
                e.Handled = true;
            }
        }

        protected override void OnIsKeyboardFocusWithinChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnIsKeyboardFocusWithinChanged(e);
            // Gaining or losing focus within the table changes how the cells show focus, so each
            // cell refreshes its focus state.
            UpdateCellsFocus();
        }

        /// <summary>
        /// Occurs when the user moves down from the last row, so that the host may add a row.
        /// </summary>
        public event EventHandler QueryNewRow;

        #endregion

        #region Current cell and editing

        public int CurrentColumn
        {
            get { return _currentColumn; }
            set
            {
                // Like CurrentRow, the value is not range-checked.
                if (value != _currentColumn)
                {
                    _currentColumn = value;
                    UpdateCellsFocus();
                }
            }
        }

        internal bool ContainsFocus
        {
            get { return IsKeyboardFocusWithin; }
        }

        private void UpdateCellsFocus()
        {
            // Only displayed rows have cells. The others pick up the current state when they are
            // prepared for display.
            foreach (TreeTableRow row in _displayedRows)
            {
                if (row.CellPresenter != null)
                {
                    foreach (TreeTableCell cell in row.CellPresenter.Children)
                    {
                        cell.UpdateFocusState(true);
                    }
                }
            }
        }

        private TreeTableCell GetCell(int row, int column)
        {
            // Only displayed rows have cells, so a row off screen or a negative column gives null.
            TreeTableRow displayed = GetDisplayedRow(row);
            return displayed != null && column >= 0 ? displayed.GetCell(column) : null;
        }

        /// <summary>
        /// Fills the cell with the element its column generates for showing, or for editing.
        /// </summary>
        internal void PopulateCellContent(bool editing, TreeTableCell cell)
        {
            TreeTableColumn column = cell.OwningColumn;
            // The row's DataContext is the item it shows, and the column creates the element for
            // that item.
            object data = cell.OwningRow.DataContext;
            cell.Content = editing ? column.GenerateEditingElement(data) : column.GenerateElement(data);
            cell.HorizontalContentAlignment = column.HorizontalAlignment;
            cell.VerticalContentAlignment = column.VerticalAlignment;
        }

        /// <summary>
        /// Edits the cell when its column supports editing and its row is editable.
        /// </summary>
        private void BeginEdit(TreeTableCell cell, RoutedEventArgs e)
        {
            // A null cell, or the cell already being edited, is ignored.
            if (cell == null || cell == _editingCell)
            {
                return;
            }
            // Any other pending edit is written back first, so at most one cell is edited at a
            // time.
            CommitEdit();
            TreeTableColumn column = cell.OwningColumn;
            // A column that cannot edit, or a row it refuses, leaves the display content in place.
            if (!column.SupportsEditing || !column.IsRowEditable(cell.RowIndex))
            {
                return;
            }
            PopulateCellContent(true, cell);
            FrameworkElement element = cell.Content as FrameworkElement;
            // When the editing content is not a FrameworkElement, the display content is put back
            // and no edit is recorded.
            if (element == null)
            {
                PopulateCellContent(false, cell);
                column.PrepareRowForDisplay(cell.OwningRow);
                return;
            }
            _editingCell = cell;
            // The value returned here is kept for EndEdit to restore on cancel.
            _editingPreviousValue = column.PrepareCellForEdit(element, e);
            // Focus is queued through the dispatcher, so it is given after the current input
            // handling has finished.
            Dispatcher.BeginInvoke(new Action(() => element.Focus()));
        }

        /// <summary>
        /// Writes the edited value to the item and shows the cell again.
        /// </summary>
        internal bool CommitEdit()
        {
            return EndEdit(true);
        }

        private bool EndEdit(bool commit)
        {
            // _editingCell is cleared before anything else, so code reached from here, such as
            // Focus, sees no pending edit.
            TreeTableCell cell = _editingCell;
            if (cell == null)
            {
                return false;
            }
            _editingCell = null;
            FrameworkElement element = cell.Content as FrameworkElement;
            if (commit)
            {
                // On commit, each binding that BindingOperations.GetSourceUpdatingBindings returns
                // for the editing element writes its value to the item.
                foreach (BindingExpressionBase binding in BindingOperations.GetSourceUpdatingBindings(element))
                {
                    binding.UpdateSource();
                }
            }
            else
            {
                // On cancel, the column receives the value saved by BeginEdit to undo the edit.
                cell.OwningColumn.CancelEdit(element, _editingPreviousValue);
            }
            // In both cases the cell goes back to its display element and the column prepares the
            // row again.
            PopulateCellContent(false, cell);
            cell.OwningColumn.PrepareRowForDisplay(cell.OwningRow);
            // Focus returns to the table itself, so keys keep reaching OnKeyDown.
            Focus();
            return true;
        }

        /// <summary>
        /// Raised when a cell is prepared for display, so that the host may change it.
        /// </summary>
        public event EventHandler<PrepareCellEventArgs> PrepareCell;

        internal void InternalPrepareCell(PrepareCellEventArgs e)
        {
            // Read once, so the null check and the call use the same delegate.
            EventHandler<PrepareCellEventArgs> handler = PrepareCell;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        #endregion

        #region Displayed rows and scrolling

        /// <summary>
        /// The rows on screen, in row order.
        /// </summary>
        internal List<TreeTableRow> _displayedRows = new List<TreeTableRow>();

        internal IEnumerable<TreeTableRow> DisplayedRows
        {
            get { return _displayedRows; }
        }

        internal TreeTableRow GetDisplayedRow(int index)
        {
            // A linear search over the rows on screen by their row index; null when the row is not
            // displayed.
            return _displayedRows.FirstOrDefault(row => row.Index == index);
        }

        /// <summary>
        /// Sets the size the rows presenter may take.
        /// </summary>
        internal Size RowsPresenterAvailableSize { get; set; }

        private double RowsAreaHeight
        {
            get
            {
                // While the available height is unknown (infinite, NaN or 0), the presenter's
                // actual height is used; without a presenter the height is 0.
                double height = RowsPresenterAvailableSize.Height;
                return double.IsInfinity(height) || double.IsNaN(height) || height == 0
                    ? (_rowsPresenter != null ? _rowsPresenter.ActualHeight : 0) : height;
            }
        }

        /// <summary>
        /// Shows again every displayed row.
        /// </summary>
        internal void UpdateDisplayedRows()
        {
            InvalidateDisplayedRows();
        }

        private void InvalidateDisplayedRows()
        {
            // The flag makes the next UpdateDisplayedRowsAndScroll prepare every row again, even
            // when its range has not changed.
            _rowsInvalid = true;
            if (_rowsPresenter != null)
            {
                _rowsPresenter.InvalidateMeasure();
                _rowsPresenter.InvalidateArrange();
            }
            // The scroll bars are refreshed at once, without waiting for the rows to be laid out.
            UpdateScrollBars();
        }

        /// <summary>
        /// Brings the displayed rows in step with the first visible row and the height of the rows
        /// area, reusing the rows already created.
        /// </summary>
        internal void UpdateDisplayedRowsAndScroll()
        {
            if (_rowsPresenter == null)
            {
                return;
            }
            // The top row is clamped to the rows that exist; an empty table gives 0.
            int first = Math.Max(0, Math.Min(_firstVisibleRow, _rows.Count - 1));
            // The last row is computed from the first row, the row count, the height of the rows
            // area and each row's height.
            int last = ElementUtil.GetLastFittingRow(first, _rows.Count, RowsAreaHeight, GetRowHeight);
            // Nothing is done when the range is unchanged and no row was invalidated.
            if (!_rowsInvalid && first == _firstDisplayedIndex && last == _lastDisplayedIndex)
            {
                return;
            }
            // Rows already created are passed back for reuse. The three delegates create a row,
            // prepare a row for an index and discard a row.
            _displayedRows = ElementUtil.UpdateDisplayedRows(_displayedRows, r => r.Index, first, last, _rowsInvalid,
                () =>
                {
                    TreeTableRow row = new TreeTableRow();
                    row.TreeTable = this;
                    // A new row starts at index -1 until it is prepared for an actual row.
                    row.Index = -1;
                    _rowsPresenter.Children.Add(row);
                    row.ApplyTemplate();
                    return row;
                },
                (i, row) => row.PrepareRowForDisplay(i),
                row =>
                {
                    // A discarded row lets go of its item and leaves the presenter.
                    row.DataContext = null;
                    _rowsPresenter.Children.Remove(row);
                });
            _firstDisplayedIndex = first;
            _lastDisplayedIndex = last;
            _rowsInvalid = false;
            // The bars are refreshed again now that the number of displayed rows is known, since
            // the viewport and page size depend on it.
            UpdateScrollBars();
        }

        /// <summary>
        /// The rows that fit are known once the rows area has its size.
        /// </summary>
        private void OnRowsPresenterSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // A new size can change how many rows fit and how far the table can scroll.
            InvalidateDisplayedRows();
        }

        private void RemoveDisplayedRows()
        {
            if (_rowsPresenter != null)
            {
                _rowsPresenter.Children.Clear();
            }
            _displayedRows.Clear();
            // -1 guarantees that the next range differs from the stored one, so the rows are
            // created again.
            _lastDisplayedIndex = -1;
            // The edited cell is gone, so the edit is dropped without writing or cancelling.
            _editingCell = null;
            InvalidateDisplayedRows();
        }

        public void ScrollUp()
        {
            // The FirstVisibleRow setter clamps, so scrolling past either end does nothing.
            FirstVisibleRow--;
        }

        public void ScrollDown()
        {
            FirstVisibleRow++;
        }

        public void PageUp()
        {
            // A page is one row fewer than the displayed rows, so one row stays in view. Example:
            // 10 displayed rows move 9; at least 1.
            FirstVisibleRow -= Math.Max(1, _displayedRows.Count - 1);
        }

        public void PageDown()
        {
            FirstVisibleRow += Math.Max(1, _displayedRows.Count - 1);
        }

        private void EnsureRowVisible(int row)
        {
            // The last displayed row may be cut off, so only count − 1 rows are treated as fully
            // visible.
            if (row < _firstVisibleRow)
            {
                FirstVisibleRow = row;
            }
            else if (row >= _firstVisibleRow + Math.Max(1, _displayedRows.Count - 1))
            {
                // Example: top row 10 and 6 displayed rows: row 15 gives a top row of 15 − 5 + 1 =
                // 11; row 14 needs no scroll.
                FirstVisibleRow = row - Math.Max(1, _displayedRows.Count - 1) + 1;
            }
        }

        /// <summary>
        /// Auto by default. Changing it only refreshes the scroll bars.
        /// </summary>
        public static readonly DependencyProperty VerticalScrollBarVisibilityProperty =
            DependencyProperty.Register("VerticalScrollBarVisibility", typeof(ScrollBarVisibility), typeof(TreeTable),
                new PropertyMetadata(ScrollBarVisibility.Auto, OnScrollBarPropertyChanged));

        /// <summary>
        /// Gets or sets when the vertical scroll bar shows: Auto when rows are out of view.
        /// </summary>
        public ScrollBarVisibility VerticalScrollBarVisibility
        {
            get { return (ScrollBarVisibility)GetValue(VerticalScrollBarVisibilityProperty); }
            set { SetValue(VerticalScrollBarVisibilityProperty, value); }
        }

        private static void OnScrollBarPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((TreeTable)d).UpdateScrollBars();
        }

        private void UpdateScrollBars()
        {
            // Setting Value raises ValueChanged. The flag keeps that from being taken as a scroll
            // by the user.
            _updatingScrollBars = true;
            if (_verticalScrollBar != null)
            {
                // The maximum is the last top row that still fills the area, so the thumb cannot
                // scroll past the end.
                int max = MaxFirstVisibleRow;
                _verticalScrollBar.Maximum = max;
                // Viewport and page size are counted in displayed rows, at least 1.
                _verticalScrollBar.ViewportSize = Math.Max(1, _displayedRows.Count);
                _verticalScrollBar.LargeChange = Math.Max(1, _displayedRows.Count - 1);
                _verticalScrollBar.Value = _firstVisibleRow;
                ScrollBarVisibility visibility = VerticalScrollBarVisibility;
                // Visible always shows the bar; Auto shows it only when the rows can scroll; any
                // other value collapses it.
                _verticalScrollBar.Visibility = visibility == ScrollBarVisibility.Visible || (visibility == ScrollBarVisibility.Auto && max > 0)
                    ? Visibility.Visible : Visibility.Collapsed;
            }
            if (_horizontalScrollBar != null)
            {
                // The horizontal range is the width of the columns beyond the space available; it
                // is 0 when they fit.
                double max = Math.Max(0, CellsWidth - AvailableWidthCells);
                _horizontalScrollBar.Maximum = max;
                _horizontalScrollBar.ViewportSize = Math.Max(1, AvailableWidthCells);
                _horizontalScrollBar.LargeChange = Math.Max(1, AvailableWidthCells);
                _horizontalScrollBar.Value = _horizontalOffset;
                // The horizontal bar ignores VerticalScrollBarVisibility and shows only when the
                // columns can scroll.
                _horizontalScrollBar.Visibility = max > 0 ? Visibility.Visible : Visibility.Collapsed;
            }
            // Reset only at the end, so the ValueChanged calls raised by all the settings above
            // are ignored.
            _updatingScrollBars = false;
        }

        private void OnVerticalScrollBarValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The bar's value is rounded to the nearest whole row before it becomes the top row.
            if (!_updatingScrollBars)
            {
                FirstVisibleRow = (int)Math.Round(e.NewValue);
            }
        }

        private void OnHorizontalScrollBarValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // A change made by the user goes through UpdateHorizontalOffset, which clamps the
            // offset.
            if (!_updatingScrollBars)
            {
                UpdateHorizontalOffset(e.NewValue);
            }
        }

        #endregion

        #region Horizontal layout

        /// <summary>
        /// Gets the width of the cells scrolled out on the left.
        /// </summary>
        internal double HorizontalOffset
        {
            get { return _horizontalOffset; }
        }

        internal void UpdateHorizontalOffset(double offset)
        {
            // Min is taken before Max, so columns narrower than the space give 0. Example: cells
            // 500 wide in 300 give an offset between 0 and 200.
            offset = Math.Max(0, Math.Min(offset, CellsWidth - AvailableWidthCells));
            if (offset != _horizontalOffset)
            {
                _horizontalOffset = offset;
                InvalidateColumnsLayout();
            }
        }

        /// <summary>
        /// Gets the width left to the cells beside the row headers.
        /// </summary>
        internal double AvailableWidthCells
        {
            get
            {
                // The presenter's actual width is used while the available width is unknown
                // (infinite, NaN or 0).
                double width = RowsPresenterAvailableSize.Width;
                if (double.IsInfinity(width) || double.IsNaN(width) || width == 0)
                {
                    width = _rowsPresenter != null ? _rowsPresenter.ActualWidth : 0;
                }
                // Visible row headers take their width from the space left to the cells; the
                // result is never negative.
                return Math.Max(0, width - (RowHeadersVisible ? RowHeaderWidth : 0));
            }
        }

        /// <summary>
        /// Gets the width of all the columns.
        /// </summary>
        internal double CellsWidth
        {
            // Includes every column in the collection, by its Width.
            get { return _columns.Sum(column => column.Width); }
        }

        internal double CellsHeight
        {
            get { return _rowsPresenter != null ? _rowsPresenter.ActualHeight : 0; }
        }

        private void InvalidateColumnsLayout()
        {
            if (_columnHeaders != null)
            {
                _columnHeaders.InvalidateMeasure();
                _columnHeaders.InvalidateArrange();
            }
            // Each displayed row lays its cells out again with the new widths or offset.
            foreach (TreeTableRow row in _displayedRows)
            {
                row.InvalidateCellPresenterLayout();
                if (row.CellPresenter != null)
                {
                    row.CellPresenter.InvalidateArrange();
                }
            }
            UpdateScrollBars();
        }

        #endregion

        #region Columns

        public ObservableCollection<TreeTableColumn> Columns
        {
            get { return _columns; }
        }

        internal TreeTableColumnCollection ColumnsInternal
        {
            get { return _columns; }
        }

        internal ReadOnlyCollection<TreeTableColumn> DisplayedColumns
        {
            get { return _columns.DisplayedColumns; }
        }

        internal TreeTableColumnHeadersPresenter ColumnHeaders
        {
            get { return _columnHeaders; }
        }

        /// <summary>
        /// The rows hold one cell for each column, so they are made anew, with the headers.
        /// </summary>
        internal void ColumnCollectionChanged()
        {
            // The edit is written back while its cell still exists, then the rows are recreated
            // with one cell per current column.
            EndEdit(true);
            RemoveDisplayedRows();
            RebuildColumnHeaders();
        }

        private void RebuildColumnHeaders()
        {
            // The headers are removed from the columns of the previous snapshot, so columns
            // already gone from the collection are also told.
            foreach (TreeTableColumn column in _headerColumns)
            {
                column.RemoveColumnHeader();
            }
            // The snapshot is taken even without a header presenter, so the next rebuild can
            // remove what it holds.
            _headerColumns = _columns.ToList();
            if (_columnHeaders != null)
            {
                _columnHeaders.Children.Clear();
                foreach (TreeTableColumn column in _headerColumns)
                {
                    _columnHeaders.Children.Add(column.CreateColumnHeader());
                }
            }
            InvalidateColumnsLayout();
        }

        internal void ColumnDisplayIndexChanged(TreeTableColumn column, int newDisplayIndex)
        {
            // The collection reorders its columns; then the headers and cells are laid out again.
            _columns.ColumnDisplayIndexChanged(column, newDisplayIndex);
            InvalidateColumnsLayout();
        }

        internal void ColumnIsTreeChanged()
        {
            // Each displayed row is told that the tree column changed.
            foreach (TreeTableRow row in _displayedRows)
            {
                row.OnColumnIsTreeChanged();
            }
        }

        internal void ColumnWidthChanged(TreeTableColumn column)
        {
            InvalidateColumnsLayout();
        }

        /// <summary>
        /// 75 by default. A change lays the columns out again, as ColumnHeaderHeight does.
        /// </summary>
        public static readonly DependencyProperty ColumnWidthProperty =
            DependencyProperty.Register("ColumnWidth", typeof(double), typeof(TreeTable), new PropertyMetadata(75.0, OnColumnLayoutPropertyChanged));

        /// <summary>
        /// Gets or sets the width of the columns that have none of their own.
        /// </summary>
        public double ColumnWidth
        {
            get { return (double)GetValue(ColumnWidthProperty); }
            set { SetValue(ColumnWidthProperty, value); }
        }

        public static readonly DependencyProperty ColumnHeaderHeightProperty =
            DependencyProperty.Register("ColumnHeaderHeight", typeof(double), typeof(TreeTable), new PropertyMetadata(0.0, OnColumnLayoutPropertyChanged));

        public double ColumnHeaderHeight
        {
            get { return (double)GetValue(ColumnHeaderHeightProperty); }
            set { SetValue(ColumnHeaderHeightProperty, value); }
        }

        private static void OnColumnLayoutPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((TreeTable)d).InvalidateColumnsLayout();
        }

        public static readonly DependencyProperty ColumnHeaderStyleProperty =
            DependencyProperty.Register("ColumnHeaderStyle", typeof(Style), typeof(TreeTable), new PropertyMetadata(OnColumnHeaderStyleChanged));

        public Style ColumnHeaderStyle
        {
            get { return (Style)GetValue(ColumnHeaderStyleProperty); }
            set { SetValue(ColumnHeaderStyleProperty, value); }
        }

        private static void OnColumnHeaderStyleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Each column receives the old and the new style.
            foreach (TreeTableColumn column in ((TreeTable)d)._columns)
            {
                column.OnTableColumnHeaderStyleChanged(e.OldValue as Style, e.NewValue as Style);
            }
        }

        public static readonly DependencyProperty DragIndicatorStyleProperty =
            DependencyProperty.Register("DragIndicatorStyle", typeof(Style), typeof(TreeTable), null);

        /// <summary>
        /// Gets or sets the style of the copy of a column header dragged to reorder the columns.
        /// </summary>
        public Style DragIndicatorStyle
        {
            get { return (Style)GetValue(DragIndicatorStyleProperty); }
            set { SetValue(DragIndicatorStyleProperty, value); }
        }

        public static readonly DependencyProperty CanResizeColumnsProperty =
            DependencyProperty.Register("CanResizeColumns", typeof(bool), typeof(TreeTable), new PropertyMetadata(true));

        public bool CanResizeColumns
        {
            get { return (bool)GetValue(CanResizeColumnsProperty); }
            set { SetValue(CanResizeColumnsProperty, value); }
        }

        public static readonly DependencyProperty CanReorderColumnsProperty =
            DependencyProperty.Register("CanReorderColumns", typeof(bool), typeof(TreeTable), new PropertyMetadata(true));

        public bool CanReorderColumns
        {
            get { return (bool)GetValue(CanReorderColumnsProperty); }
            set { SetValue(CanReorderColumnsProperty, value); }
        }

        public static readonly DependencyProperty CanSortColumnsProperty =
            DependencyProperty.Register("CanSortColumns", typeof(bool), typeof(TreeTable), new PropertyMetadata(true));

        public bool CanSortColumns
        {
            get { return (bool)GetValue(CanSortColumnsProperty); }
            set { SetValue(CanSortColumnsProperty, value); }
        }

        #endregion

        #region Column reordering

        /// <summary>
        /// Gets the mark shown where a dragged column header would be dropped.
        /// </summary>
        internal Control ColumnDropLocationIndicator
        {
            get
            {
                // Created on first use, 2 wide and filled with the system highlight brush. It is
                // not hit-testable.
                if (_columnDropLocationIndicator == null)
                {
                    _columnDropLocationIndicator = new ContentControl
                    {
                        Width = 2,
                        IsHitTestVisible = false,
                        Content = new Rectangle { Fill = SystemColors.HighlightBrush }
                    };
                }
                return _columnDropLocationIndicator;
            }
        }

        /// <summary>
        /// Gets the popup that shows the drop mark, placed from the top left of the window.
        /// </summary>
        internal Popup ColumnDropLocationIndicatorPopup
        {
            get
            {
                if (_columnDropLocationIndicatorPopup == null)
                {
                    // Created on first use. The placement target is set again on every read,
                    // because the window root can change.
                    _columnDropLocationIndicatorPopup = new Popup
                    {
                        IsHitTestVisible = false,
                        AllowsTransparency = true,
                        Placement = PlacementMode.Relative
                    };
                }
                // Climbs the visual tree to its root, which becomes the placement target, so
                // offsets are measured from the top left of the window.
                DependencyObject root = this;
                while (VisualTreeHelper.GetParent(root) != null)
                {
                    root = VisualTreeHelper.GetParent(root);
                }
                _columnDropLocationIndicatorPopup.PlacementTarget = root as UIElement;
                return _columnDropLocationIndicatorPopup;
            }
        }

        public event EventHandler<TableColumnReorderingEventArgs> ColumnReordering;

        public event EventHandler<TableColumnReorderedEventArgs> ColumnReordered;

        public event EventHandler<DragStartedEventArgs> ColumnHeaderDragStarted;

        public event EventHandler<DragDeltaEventArgs> ColumnHeaderDragDelta;

        public event EventHandler<DragCompletedEventArgs> ColumnHeaderDragCompleted;

        /// <summary>
        /// Lets the handlers cancel the reordering or change its indicators, then lays the drop
        /// mark out so that its popup takes its size.
        /// </summary>
        internal void OnColumnReordering(TableColumnReorderingEventArgs e)
        {
            EventHandler<TableColumnReorderingEventArgs> handler = ColumnReordering;
            if (handler != null)
            {
                handler(this, e);
            }
            // The indicator may come from a handler. It is measured with unbounded space and
            // arranged at its desired size so that the popup takes that size.
            if (e.DropLocationIndicator != null)
            {
                e.DropLocationIndicator.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                e.DropLocationIndicator.Arrange(new Rect(e.DropLocationIndicator.DesiredSize));
            }
        }

        internal void OnColumnReordered(TableColumnReorderedEventArgs e)
        {
            EventHandler<TableColumnReorderedEventArgs> handler = ColumnReordered;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        internal void OnColumnHeaderDragStarted(DragStartedEventArgs e)
        {
            EventHandler<DragStartedEventArgs> handler = ColumnHeaderDragStarted;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        internal void OnColumnHeaderDragDelta(DragDeltaEventArgs e)
        {
            EventHandler<DragDeltaEventArgs> handler = ColumnHeaderDragDelta;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        internal void OnColumnHeaderDragCompleted(DragCompletedEventArgs e)
        {
            EventHandler<DragCompletedEventArgs> handler = ColumnHeaderDragCompleted;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        #endregion

        #region Rows appearance

        /// <summary>
        /// 24 by default. A change resets the sheet's rows and redraws them.
        /// </summary>
        public static readonly DependencyProperty RowHeightProperty =
            DependencyProperty.Register("RowHeight", typeof(double), typeof(TreeTable), new PropertyMetadata(24.0, OnRowHeightChanged));

        /// <summary>
        /// Gets or sets the height of the rows that have none of their own.
        /// </summary>
        public double RowHeight
        {
            get { return (double)GetValue(RowHeightProperty); }
            set { SetValue(RowHeightProperty, value); }
        }

        private static void OnRowHeightChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TreeTable table = (TreeTable)d;
            // A reset, because every row without a height of its own changes at once.
            table.RaiseRowControllerChanged(new RowControllerChangeEventArgs());
            table.InvalidateDisplayedRows();
        }

        public static readonly DependencyProperty CanResizeRowsProperty =
            DependencyProperty.Register("CanResizeRows", typeof(bool), typeof(TreeTable), new PropertyMetadata(true));

        public bool CanResizeRows
        {
            get { return (bool)GetValue(CanResizeRowsProperty); }
            set { SetValue(CanResizeRowsProperty, value); }
        }

        public static readonly DependencyProperty RowBackgroundProperty =
            DependencyProperty.Register("RowBackground", typeof(Brush), typeof(TreeTable), new PropertyMetadata(OnRowsAppearanceChanged));

        public Brush RowBackground
        {
            get { return (Brush)GetValue(RowBackgroundProperty); }
            set { SetValue(RowBackgroundProperty, value); }
        }

        public static readonly DependencyProperty AlternatingRowBackgroundProperty =
            DependencyProperty.Register("AlternatingRowBackground", typeof(Brush), typeof(TreeTable), new PropertyMetadata(OnRowsAppearanceChanged));

        public Brush AlternatingRowBackground
        {
            get { return (Brush)GetValue(AlternatingRowBackgroundProperty); }
            set { SetValue(AlternatingRowBackgroundProperty, value); }
        }

        public static readonly DependencyProperty SelectedRowBackgroundProperty =
            DependencyProperty.Register("SelectedRowBackground", typeof(Brush), typeof(TreeTable), new PropertyMetadata(OnRowsAppearanceChanged));

        public Brush SelectedRowBackground
        {
            get { return (Brush)GetValue(SelectedRowBackgroundProperty); }
            set { SetValue(SelectedRowBackgroundProperty, value); }
        }

        public static readonly DependencyProperty HorizontalGridLinesBrushProperty =
            DependencyProperty.Register("HorizontalGridLinesBrush", typeof(Brush), typeof(TreeTable), new PropertyMetadata(OnRowsAppearanceChanged));

        public Brush HorizontalGridLinesBrush
        {
            get { return (Brush)GetValue(HorizontalGridLinesBrushProperty); }
            set { SetValue(HorizontalGridLinesBrushProperty, value); }
        }

        public static readonly DependencyProperty VerticalGridLinesBrushProperty =
            DependencyProperty.Register("VerticalGridLinesBrush", typeof(Brush), typeof(TreeTable), new PropertyMetadata(OnRowsAppearanceChanged));

        public Brush VerticalGridLinesBrush
        {
            get { return (Brush)GetValue(VerticalGridLinesBrushProperty); }
            set { SetValue(VerticalGridLinesBrushProperty, value); }
        }

        public static readonly DependencyProperty GridLinesVisibilityProperty =
            DependencyProperty.Register("GridLinesVisibility", typeof(TreeTableGridLinesVisibility), typeof(TreeTable),
                new PropertyMetadata(TreeTableGridLinesVisibility.Vertical, OnRowsAppearanceChanged));

        public TreeTableGridLinesVisibility GridLinesVisibility
        {
            get { return (TreeTableGridLinesVisibility)GetValue(GridLinesVisibilityProperty); }
            set { SetValue(GridLinesVisibilityProperty, value); }
        }

        public static readonly DependencyProperty RowStyleProperty =
            DependencyProperty.Register("RowStyle", typeof(Style), typeof(TreeTable), new PropertyMetadata(OnRowStyleChanged));

        public Style RowStyle
        {
            get { return (Style)GetValue(RowStyleProperty); }
            set { SetValue(RowStyleProperty, value); }
        }

        private static void OnRowStyleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Only displayed rows are updated here; the rows created later pick up the style when
            // they are made.
            foreach (TreeTableRow row in ((TreeTable)d)._displayedRows)
            {
                row.EnsureRowStyle(e.OldValue as Style, e.NewValue as Style);
            }
        }

        /// <summary>
        /// 35 by default. A change moves the column headers and recreates the rows.
        /// </summary>
        public static readonly DependencyProperty RowHeaderWidthProperty =
            DependencyProperty.Register("RowHeaderWidth", typeof(double), typeof(TreeTable), new PropertyMetadata(35.0, OnRowHeadersChanged));

        public double RowHeaderWidth
        {
            get { return (double)GetValue(RowHeaderWidthProperty); }
            set { SetValue(RowHeaderWidthProperty, value); }
        }

        public static readonly DependencyProperty RowHeadersVisibleProperty =
            DependencyProperty.Register("RowHeadersVisible", typeof(bool), typeof(TreeTable), new PropertyMetadata(true, OnRowHeadersChanged));

        public bool RowHeadersVisible
        {
            get { return (bool)GetValue(RowHeadersVisibleProperty); }
            set { SetValue(RowHeadersVisibleProperty, value); }
        }

        /// <summary>
        /// The rows read their header, background and grid lines when they get their template, so
        /// they are made anew.
        /// </summary>
        private static void OnRowsAppearanceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((TreeTable)d).RemoveDisplayedRows();
        }

        private static void OnRowHeadersChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TreeTable table = (TreeTable)d;
            // The header margin has to match the new row-header width before the rows are made
            // again.
            table.UpdateColumnHeadersMargin();
            table.RemoveDisplayedRows();
        }

        /// <summary>
        /// The column headers start where the cells start, after the row headers.
        /// </summary>
        private void UpdateColumnHeadersMargin()
        {
            if (_columnHeaders != null)
            {
                // A negative width is treated as 0, so the headers never start left of the cells.
                _columnHeaders.Margin = new Thickness(RowHeadersVisible ? Math.Max(0, RowHeaderWidth) : 0, 0, 0, 0);
            }
        }

        #endregion

        #region Member data

        /// <summary>
        /// Replaced on each RebuildView and never null after the constructor.
        /// </summary>
        private CollectionView _view;
        /// <summary>
        /// _rows, _levels and _rowIndexes are rebuilt together by BuildRows and always have the
        /// same length: the item, its depth, and item-to-row.
        /// </summary>
        private readonly List<object> _rows = new List<object>();
        private readonly List<int> _levels = new List<int>();
        private readonly Dictionary<object, int> _rowIndexes = new Dictionary<object, int>();
        /// <summary>
        /// Items whose children are hidden. Any item not listed here counts as expanded.
        /// </summary>
        private readonly System.Collections.Generic.HashSet<object> _collapsed = new System.Collections.Generic.HashSet<object>();
        /// <summary>
        /// Row heights by item, so a height moves with its row through sorts and expansions.
        /// </summary>
        private readonly Dictionary<object, double> _rowHeights = new Dictionary<object, double>();
        private readonly ObservableCollection<SortDescription> _sortDescriptions = new ObservableCollection<SortDescription>();
        private readonly ObservableCollection<GroupDescription> _groupDescriptions = new ObservableCollection<GroupDescription>();
        private readonly TreeTableColumnCollection _columns;
        /// <summary>
        /// The columns whose headers were last created, so those headers can be removed later.
        /// </summary>
        private List<TreeTableColumn> _headerColumns = new List<TreeTableColumn>();
        private Binding _parentBinding;
        private Predicate<object> _filter;
        private IComparer<object> _sort;
        private Parent<object> _group;
        /// <summary>
        /// The selection in order, with _selectedSet holding the same items for fast lookup. Both
        /// are replaced together in ChangeSelection.
        /// </summary>
        private List<object> _selection = new List<object>();
        private System.Collections.Generic.HashSet<object> _selectedSet = new System.Collections.Generic.HashSet<object>();
        /// <summary>
        /// The row from which Shift extends the selection; -1 until a press or an arrow key sets
        /// it.
        /// </summary>
        private int _anchorRow = -1;
        /// <summary>
        /// -1 means no current row and no current column.
        /// </summary>
        private int _currentRow = -1;
        private int _currentColumn = -1;
        /// <summary>
        /// The row whose press on the current cell starts an edit on release; -1 when none.
        /// </summary>
        private int _pendingEditRow = -1;
        private int _firstVisibleRow;
        /// <summary>
        /// The range of rows last displayed, checked to skip an update that would change nothing.
        /// </summary>
        private int _firstDisplayedIndex;
        private int _lastDisplayedIndex = -1;
        /// <summary>
        /// Starts true, so the first update creates and prepares the rows.
        /// </summary>
        private bool _rowsInvalid = true;
        /// <summary>
        /// True only while UpdateScrollBars sets the bars.
        /// </summary>
        private bool _updatingScrollBars;
        private double _horizontalOffset;
        private TreeTableCell _editingCell;
        /// <summary>
        /// The value the column returned when the edit began, restored if the edit is cancelled.
        /// </summary>
        private object _editingPreviousValue;
        private TreeTableRowsPresenter _rowsPresenter;
        private TreeTableColumnHeadersPresenter _columnHeaders;
        private ScrollBar _verticalScrollBar;
        private ScrollBar _horizontalScrollBar;
        private Control _columnDropLocationIndicator;
        private Popup _columnDropLocationIndicatorPopup;

        #endregion
    }
}
