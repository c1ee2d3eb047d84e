using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Linq;

namespace ILOG.Controls.Gantt
{
    /// <summary>
    /// The hierarchical view of a flat list of items whose parent a <see cref="Parent{T}"/> gives
    /// (null for a top-level item): filtered, sorted and grouped, and kept in step with the source
    /// and its items. A null node stands for the root of the hierarchy.
    /// </summary>
    internal class CollectionView
    {
        #region Constructors

        /// <summary>
        /// Builds the view of source, in source order.
        /// </summary>
        public CollectionView(IEnumerable source, Parent<object> parent)
        {
            _source = source ?? new object[0];
            _parent = parent;
            SortDescriptions = new ObservableCollection<SortDescription>();
            SortDescriptions.CollectionChanged += OnDescriptionsChanged;
            GroupDescriptions = new ObservableCollection<GroupDescription>();
            GroupDescriptions.CollectionChanged += OnDescriptionsChanged;
            INotifyCollectionChanged collection = _source as INotifyCollectionChanged;
            if (collection != null)
            {
                collection.CollectionChanged += OnSourceCollectionChanged;
            }
            INotifyItemPropertyChanged items = _source as INotifyItemPropertyChanged;
            if (items != null)
            {
                items.ItemPropertyChanged += OnSourceItemPropertyChanged;
                items.PropertyChangeSessionStarted += OnPropertyChangeSessionStarted;
                items.PropertyChangeSessionFinished += OnPropertyChangeSessionFinished;
            }
            Build();
        }

        #endregion

        #region Events

        /// <summary>
        /// Raised after the view changed: an Add or Delete of Children at Index under the parent
        /// Node, a Move from OldIndex to Index, or a Reset.
        /// </summary>
        public event EventHandler<CollectionViewChangeEventArgs> ViewChanged;

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the rule that rejects an item (and so its descendants) when it returns
        /// false. Setting it neither re-sorts nor re-groups the items.
        /// </summary>
        public Predicate<object> Filter
        {
            get { return _filter; }
            set
            {
                _filter = value;
                _visible.Clear();
                RaiseViewChanged(new CollectionViewChangeEventArgs());
            }
        }

        /// <summary>
        /// Gets or sets the comparer that orders siblings, after the sort descriptions.
        /// </summary>
        public IComparer<object> Sort
        {
            get { return _sort; }
            set
            {
                _sort = value;
                Refresh();
            }
        }

        /// <summary>
        /// Gets or sets the rule that gives the group node of a top-level item (null = not grouped).
        /// </summary>
        public Parent<object> Group
        {
            get { return _group; }
            set
            {
                _group = value;
                Refresh();
            }
        }

        /// <summary>
        /// Gets the properties by which siblings are sorted, in order of priority.
        /// </summary>
        public ObservableCollection<SortDescription> SortDescriptions { get; private set; }

        /// <summary>
        /// Gets the levels of <see cref="PropertyGroup"/> nodes under which top-level items are grouped.
        /// </summary>
        public ObservableCollection<GroupDescription> GroupDescriptions { get; private set; }

        private bool IsSorted
        {
            get { return _sort != null || SortDescriptions.Any(d => d.Direction != SortDirection.None); }
        }

        private bool IsGrouped
        {
            get { return _group != null || GroupDescriptions.Count != 0; }
        }

        #endregion

        #region Tree

        /// <summary>
        /// Returns the parent node of node, null for a top-level node.
        /// </summary>
        public object GetParent(object node)
        {
            object parent;
            if (node == null || !_parents.TryGetValue(node, out parent) || parent == Root)
            {
                return null;
            }
            return parent;
        }

        /// <summary>
        /// Returns the number of displayed children of node.
        /// </summary>
        public int GetChildCount(object node)
        {
            return Visible(node).Count;
        }

        /// <summary>
        /// Returns the displayed child of node at index.
        /// </summary>
        public object GetChildAt(object node, int index)
        {
            return Visible(node)[index];
        }

        /// <summary>
        /// Returns the index of child among the displayed children of parent, -1 if it is not one.
        /// </summary>
        public int GetIndexOfChild(object parent, object child)
        {
            return Visible(parent).IndexOf(child);
        }

        /// <summary>
        /// Returns whether node is a group node made by <see cref="Group"/> or the group descriptions.
        /// </summary>
        public bool IsGroup(object node)
        {
            return node != null && _groups.ContainsKey(node);
        }

        #endregion

        #region Sort and refresh

        /// <summary>
        /// Sorts the children below item (null = the root) with comparer, down to depth levels
        /// (-1 = the whole tree, 1 = the direct children only). The order is kept when the view is
        /// rebuilt; a sort of the whole tree replaces the sorts before it.
        /// </summary>
        public void SortRows(object item, IComparer<object> comparer, int depth)
        {
            if (item == null && depth < 0)
            {
                _rowSorts.Clear();
            }
            _rowSorts.Add(Tuple.Create(item ?? Root, comparer, depth));
            SortBelow(item ?? Root, comparer, depth);
            _visible.Clear();
            RaiseViewChanged(new CollectionViewChangeEventArgs(item));
        }

        /// <summary>
        /// Forgets the sorts made by SortRows and rebuilds the view in the order of its source and
        /// of its sort descriptions.
        /// </summary>
        public void ClearRowSorts()
        {
            _rowSorts.Clear();
            Refresh();
        }

        /// <summary>
        /// Rebuilds the whole view from the source.
        /// </summary>
        public void Refresh()
        {
            Build();
            RaiseViewChanged(new CollectionViewChangeEventArgs());
        }

        /// <summary>
        /// Stops following the source and its items.
        /// </summary>
        public void Detach()
        {
            INotifyCollectionChanged collection = _source as INotifyCollectionChanged;
            if (collection != null)
            {
                collection.CollectionChanged -= OnSourceCollectionChanged;
            }
            INotifyItemPropertyChanged items = _source as INotifyItemPropertyChanged;
            if (items != null)
            {
                items.ItemPropertyChanged -= OnSourceItemPropertyChanged;
                items.PropertyChangeSessionStarted -= OnPropertyChangeSessionStarted;
                items.PropertyChangeSessionFinished -= OnPropertyChangeSessionFinished;
            }
            foreach (object item in _dataParents.Keys)
            {
                Unwatch(item);
            }
        }

        private void Build()
        {
            foreach (object item in _dataParents.Keys)
            {
                Unwatch(item);
            }
            _children.Clear();
            _parents.Clear();
            _dataParents.Clear();
            _groups.Clear();
            _visible.Clear();
            foreach (object item in _source)
            {
                Watch(item);
                object parent = DataParentOf(item);
                _dataParents[item] = parent;
                object node = parent == Root ? GroupOf(item) : parent;
                _parents[item] = node;
                ChildrenOf(node).Add(item);
            }
            foreach (List<object> list in _children.Values.ToArray())
            {
                SortList(list, CompareItems);
            }
            foreach (Tuple<object, IComparer<object>, int> sort in _rowSorts)
            {
                SortBelow(sort.Item1, sort.Item2, sort.Item3);
            }
        }

        private void SortBelow(object node, IComparer<object> comparer, int depth)
        {
            List<object> list;
            if (depth == 0 || !_children.TryGetValue(node, out list))
            {
                return;
            }
            SortList(list, comparer.Compare);
            foreach (object child in list)
            {
                SortBelow(child, comparer, depth - 1);
            }
        }

        /// <summary>
        /// Stable sort that keeps the group nodes first, in their own order.
        /// </summary>
        private void SortList(List<object> list, Comparison<object> comparison)
        {
            List<object> groups = list.Where(IsGroup).OrderBy(g => g, Comparer<object>.Create(CompareValues)).ToList();
            List<object> items = list.Where(o => !IsGroup(o)).ToList();
            if (comparison != null)
            {
                items = items.OrderBy(o => o, Comparer<object>.Create(comparison)).ToList();
            }
            list.Clear();
            list.AddRange(groups);
            list.AddRange(items);
        }

        private Comparison<object> CompareItems
        {
            get
            {
                if (!IsSorted)
                {
                    return null;
                }
                return delegate(object x, object y)
                {
                    foreach (SortDescription d in SortDescriptions)
                    {
                        if (d.Direction == SortDirection.None)
                        {
                            continue;
                        }
                        int result = CompareValues(ReadProperty(x, d.PropertyName), ReadProperty(y, d.PropertyName));
                        if (result != 0)
                        {
                            return d.Direction == SortDirection.Descending ? -result : result;
                        }
                    }
                    return _sort != null ? _sort.Compare(x, y) : 0;
                };
            }
        }

        private static object ReadProperty(object item, string name)
        {
            System.Reflection.PropertyInfo property = item.GetType().GetProperty(name);
            return property != null ? property.GetValue(item, null) : null;
        }

        /// <summary>
        /// Nulls come first; values of one comparable type compare as such, others by their text.
        /// </summary>
        private static int CompareValues(object x, object y)
        {
            if (x == null)
            {
                return y == null ? 0 : -1;
            }
            if (y == null)
            {
                return 1;
            }
            if (x is IComparable && x.GetType() == y.GetType())
            {
                return ((IComparable)x).CompareTo(y);
            }
            return String.Compare(x.ToString(), y.ToString(), StringComparison.Ordinal);
        }

        #endregion

        #region Nodes

        private object DataParentOf(object item)
        {
            object parent = _parent != null ? _parent(item) : null;
            return parent ?? Root;
        }

        /// <summary>
        /// Returns the group node of a top-level item, creating the group nodes it needs, or Root.
        /// A level whose value is null leaves the item under the groups of the levels above it.
        /// </summary>
        private object GroupOf(object item)
        {
            object node = Root;
            if (GroupDescriptions.Count != 0)
            {
                object[] values = new object[GroupDescriptions.Count];
                for (int level = 0; level < values.Length; level++)
                {
                    values[level] = GroupDescriptions[level].GetGroupNameFromItem(item, CultureInfo.CurrentCulture);
                    if (values[level] == null)
                    {
                        break;
                    }
                    object[] path = new object[level + 1];
                    Array.Copy(values, path, level + 1);
                    node = AddGroup(node, GroupDescriptions[level].CreateGroup(path));
                }
            }
            else if (_group != null)
            {
                object group = _group(item);
                if (group != null)
                {
                    node = AddGroup(node, group);
                }
            }
            return node;
        }

        private object AddGroup(object parent, object group)
        {
            object existing;
            if (_groups.TryGetValue(group, out existing))
            {
                return existing;
            }
            _groups[group] = group;
            _parents[group] = parent;
            ChildrenOf(parent).Add(group);
            return group;
        }

        private List<object> ChildrenOf(object node)
        {
            List<object> list;
            if (!_children.TryGetValue(node, out list))
            {
                list = new List<object>();
                _children[node] = list;
            }
            return list;
        }

        private List<object> Visible(object node)
        {
            node = node ?? Root;
            List<object> list;
            if (!_visible.TryGetValue(node, out list))
            {
                List<object> all;
                list = !_children.TryGetValue(node, out all) ? new List<object>()
                    : _filter == null ? all
                    : all.Where(o => IsGroup(o) || _filter(o)).ToList();
                _visible[node] = list;
            }
            return list;
        }

        private void Insert(object item)
        {
            Watch(item);
            object parent = DataParentOf(item);
            _dataParents[item] = parent;
            int groupCount = _groups.Count;
            object node = parent == Root ? GroupOf(item) : parent;
            _parents[item] = node;
            if (_groups.Count != groupCount)
            {
                Refresh();
                return;
            }
            List<object> list = ChildrenOf(node);
            list.Insert(InsertIndex(list, item), item);
            _visible.Clear();
            int index = GetIndexOfChild(node, item);
            if (index >= 0)
            {
                RaiseViewChanged(new CollectionViewChangeEventArgs(CollectionViewAction.Add, NodeOrNull(node), index, new object[] { item }));
            }
        }

        /// <summary>
        /// The sorted position when the view is sorted; else the source order among the siblings.
        /// </summary>
        private int InsertIndex(List<object> siblings, object item)
        {
            Comparison<object> comparison = CompareItems;
            if (comparison != null)
            {
                int index = siblings.FindIndex(o => !IsGroup(o) && comparison(o, item) > 0);
                return index < 0 ? siblings.Count : index;
            }
            return _source.Cast<object>().TakeWhile(o => !Equals(o, item)).Count(siblings.Contains) + siblings.Count(IsGroup);
        }

        private void Remove(object item)
        {
            object node;
            if (!_parents.TryGetValue(item, out node))
            {
                return;
            }
            Unwatch(item);
            int index = GetIndexOfChild(node, item);
            _children[node].Remove(item);
            _parents.Remove(item);
            _dataParents.Remove(item);
            _visible.Clear();
            if (index >= 0)
            {
                RaiseViewChanged(new CollectionViewChangeEventArgs(CollectionViewAction.Delete, NodeOrNull(node), index, new object[] { item }));
            }
            if (IsGroup(node) && _children[node].Count == 0)
            {
                _groups.Remove(node);
                Remove(node);
            }
        }

        /// <summary>
        /// Puts item back at the place the order gives it among its siblings.
        /// </summary>
        private void Reposition(object item)
        {
            object node = _parents[item];
            int oldIndex = GetIndexOfChild(node, item);
            List<object> list = _children[node];
            list.Remove(item);
            list.Insert(InsertIndex(list, item), item);
            _visible.Clear();
            int index = GetIndexOfChild(node, item);
            if (oldIndex >= 0 && index != oldIndex)
            {
                RaiseViewChanged(new CollectionViewChangeEventArgs(NodeOrNull(node), oldIndex, index));
            }
        }

        private static object NodeOrNull(object node)
        {
            return node == Root ? null : node;
        }

        private void RaiseViewChanged(CollectionViewChangeEventArgs e)
        {
            EventHandler<CollectionViewChangeEventArgs> handler = ViewChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        #endregion

        #region Change tracking

        private void OnDescriptionsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Refresh();
        }

        private void OnSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                case NotifyCollectionChangedAction.Remove:
                case NotifyCollectionChangedAction.Replace:
                    foreach (object item in e.OldItems ?? new object[0])
                    {
                        Remove(item);
                    }
                    foreach (object item in e.NewItems ?? new object[0])
                    {
                        Insert(item);
                    }
                    break;
                case NotifyCollectionChangedAction.Move:
                    foreach (object item in e.NewItems)
                    {
                        Reposition(item);
                    }
                    break;
                default:
                    Refresh();
                    break;
            }
        }

        private void Watch(object item)
        {
            INotifyPropertyChanged notifier = item as INotifyPropertyChanged;
            if (notifier != null && !(_source is INotifyItemPropertyChanged))
            {
                notifier.PropertyChanged += OnItemPropertyChanged;
            }
        }

        private void Unwatch(object item)
        {
            INotifyPropertyChanged notifier = item as INotifyPropertyChanged;
            if (notifier != null)
            {
                notifier.PropertyChanged -= OnItemPropertyChanged;
            }
        }

        private void OnItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            ItemPropertyChanged(sender, e.PropertyName);
        }

        private void OnSourceItemPropertyChanged(object sender, ItemPropertyChangedEventArgs e)
        {
            ItemPropertyChanged(e.Item, e.PropertyName);
        }

        private void OnPropertyChangeSessionStarted(object sender, EventArgs e)
        {
            _sessionDepth++;
        }

        /// <summary>
        /// The changes made during a session are followed by one reset at its end.
        /// </summary>
        private void OnPropertyChangeSessionFinished(object sender, EventArgs e)
        {
            if (_sessionDepth > 0 && --_sessionDepth == 0 && _sessionChanged)
            {
                _sessionChanged = false;
                Refresh();
            }
        }

        /// <summary>
        /// A changed parent moves the item; any other change runs the refresh action it calls for.
        /// </summary>
        private void ItemPropertyChanged(object item, string propertyName)
        {
            object parent;
            if (item == null || !_dataParents.TryGetValue(item, out parent))
            {
                return;
            }
            if (_sessionDepth > 0)
            {
                _sessionChanged = true;
                return;
            }
            if (!Equals(DataParentOf(item), parent))
            {
                Remove(item);
                Insert(item);
                return;
            }
            switch (GetRefreshAction(propertyName))
            {
                case CollectionViewRefreshAction.Reset:
                    Refresh();
                    break;
                case CollectionViewRefreshAction.Sort:
                    Reposition(item);
                    break;
            }
        }

        /// <summary>
        /// A filter or a grouping rebuilds the view; a change of what the siblings are sorted by
        /// moves the item.
        /// </summary>
        private CollectionViewRefreshAction GetRefreshAction(string propertyName)
        {
            if (_filter != null || IsGrouped)
            {
                return CollectionViewRefreshAction.Reset;
            }
            if (_sort != null || SortDescriptions.Any(d => d.Direction != SortDirection.None && d.PropertyName == propertyName))
            {
                return CollectionViewRefreshAction.Sort;
            }
            return CollectionViewRefreshAction.None;
        }

        #endregion

        #region Member data

        private static readonly object Root = new object();
        private readonly IEnumerable _source;
        private readonly Parent<object> _parent;
        private readonly Dictionary<object, List<object>> _children = new Dictionary<object, List<object>>();
        private readonly Dictionary<object, object> _parents = new Dictionary<object, object>();
        private readonly Dictionary<object, object> _dataParents = new Dictionary<object, object>();
        private readonly Dictionary<object, object> _groups = new Dictionary<object, object>();
        private readonly Dictionary<object, List<object>> _visible = new Dictionary<object, List<object>>();
        private readonly List<Tuple<object, IComparer<object>, int>> _rowSorts = new List<Tuple<object, IComparer<object>, int>>();
        private Predicate<object> _filter;
        private IComparer<object> _sort;
        private Parent<object> _group;
        private int _sessionDepth;
        private bool _sessionChanged;

        #endregion
    }
}
