/*
 * Tests how CollectionView turns a flat ObservableCollection into a tree through a parent
 * selector, then filters, sorts and groups it and reports each change through ViewChanged. xUnit
 * builds a fresh instance per test, so the constructor recreates the same five items, and
 * CreateView both builds the view and appends every ViewChanged argument to _changes for later
 * assertions. Tree levels are read back through GetChildCount and GetChildAt by the Children
 * helper. The last test swaps the plain collection for a Session source that raises its own
 * item-change and session events.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Xunit;

namespace ILOG.Controls.Gantt.Tests
{
    public class CollectionViewTests
    {
        /// <summary>
        /// Only the Parent and Priority setters raise PropertyChanged; Name is fixed after
        /// construction, and ToString returns it so Children output and the name comparers work on
        /// names.
        /// </summary>
        private class Item : INotifyPropertyChanged
        {
            private Item _parent;
            private int _priority;

            public Item(string name, Item parent, int priority)
            {
                Name = name;
                _parent = parent;
                _priority = priority;
            }

            public string Name { get; private set; }

            public Item Parent
            {
                get { return _parent; }
                set { _parent = value; Changed("Parent"); }
            }

            public int Priority
            {
                get { return _priority; }
                set { _priority = value; Changed("Priority"); }
            }

            public event PropertyChangedEventHandler PropertyChanged;

            /// <summary>
            /// With no handler attached the setter only stores the value.
            /// </summary>
            private void Changed(string name)
            {
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs(name));
            }

            public override string ToString()
            {
                return Name;
            }
        }

        private readonly ObservableCollection<Item> _items = new ObservableCollection<Item>();
        /// <summary>
        /// Source order is A, A1, A11, A2, B; priorities are A 2, A1 3, A11 1, A2 1, B 1, which the
        /// sort and group tests depend on.
        /// </summary>
        private readonly Item _a, _a1, _a2, _a11, _b;
        /// <summary>
        /// Filled in raise order by views made with CreateView or wired by hand, so tests read
        /// either the last entry or a fixed index.
        /// </summary>
        private readonly List<CollectionViewChangeEventArgs> _changes = new List<CollectionViewChangeEventArgs>();

        /// <summary>
        /// Parents are added before their children, and this insertion order is the "source order"
        /// the unsorted view keeps.
        /// </summary>
        public CollectionViewTests()
        {
            _a = Add("A", null, 2);
            _a1 = Add("A1", _a, 3);
            _a11 = Add("A11", _a1, 1);
            _a2 = Add("A2", _a, 1);
            _b = Add("B", null, 1);
        }

        /// <summary>
        /// Once a view exists, appending here is a source change the view reports, as
        /// SourceChangesRaiseTheMatchingAction checks.
        /// </summary>
        private Item Add(string name, Item parent, int priority)
        {
            Item item = new Item(name, parent, priority);
            _items.Add(item);
            return item;
        }

        private CollectionView CreateView()
        {
            // The selector casts every element to Item, so the source must hold only Items; a null
            // parent makes a top-level row.
            CollectionView view = new CollectionView(_items, o => ((Item)o).Parent);
            view.ViewChanged += (sender, e) => _changes.Add(e);
            return view;
        }

        private static string Children(CollectionView view, object node)
        {
            // A null node lists the top level; with the default view Children(view, null) gives
            // "A,B".
            return string.Join(",", Enumerable.Range(0, view.GetChildCount(node)).Select(i => view.GetChildAt(node, i)));
        }

        [Fact]
        public void FlatListBecomesAHierarchyInSourceOrder()
        {
            CollectionView view = CreateView();

            Assert.Equal("A,B", Children(view, null));
            Assert.Equal("A1,A2", Children(view, _a));
            // A11 sits two levels below the top level, under A and A1.
            Assert.Equal(2, view.GetDepth(_a11));
            Assert.Null(view.GetParent(_a));
            Assert.Same(_a1, view.GetParent(_a11));
            Assert.Same(_a2, view.GetSibling(_a1));
            // GetSibling returns the next sibling and GetUpSibling the previous one; A1 is first
            // under A, so it has none before it.
            Assert.Null(view.GetUpSibling(_a1));
            Assert.Same(_b, view.GetSibling(_a));
            Assert.Same(_a2, view.GetLastChild(_a));
            Assert.Null(view.GetFirstChild(_b));
        }

        [Fact]
        public void FilterHidesAnItemWithItsDescendantsWithoutResorting()
        {
            CollectionView view = CreateView();
            // Reversed ordinal name order at depth 1 puts A2 before A1 under A; the test then
            // checks that setting and clearing a filter keeps that order.
            view.SortRows(_a, Comparer<object>.Create((x, y) => -string.CompareOrdinal(x.ToString(), y.ToString())), 1);

            // The predicate rejects A1 only, and the expected children show A1 disappears from
            // under A.
            view.Filter = o => o != _a1;

            Assert.Equal("A2", Children(view, _a));
            Assert.Equal(-1, view.GetIndexOfChild(_a, _a1));
            // A filter change is expected to end in a Reset rather than per-row events.
            Assert.Equal(CollectionViewAction.Reset, _changes.Last().Action);
            view.Filter = null;
            Assert.Equal("A2,A1", Children(view, _a));
        }

        [Fact]
        public void SortByComparerAndByDescriptionInBothDirections()
        {
            CollectionView view = CreateView();

            // Reversed ordinal names apply at every level: B before A at the top, A2 before A1
            // under A.
            view.Sort = Comparer<object>.Create((x, y) => string.CompareOrdinal(y.ToString(), x.ToString()));
            Assert.Equal("B,A", Children(view, null));
            Assert.Equal("A2,A1", Children(view, _a));

            // Sort is cleared so that only the Priority description orders rows: ascending gives
            // B(1) before A(2) and A2(1) before A1(3).
            view.Sort = null;
            view.SortDescriptions.Add(new SortDescription { PropertyName = "Priority", Direction = SortDirection.Ascending });
            Assert.Equal("B,A", Children(view, null));
            Assert.Equal("A2,A1", Children(view, _a));
            // Replacing the element in SortDescriptions re-sorts the view; descending turns both
            // levels around.
            view.SortDescriptions[0] = new SortDescription { PropertyName = "Priority", Direction = SortDirection.Descending };
            Assert.Equal("A,B", Children(view, null));
            Assert.Equal("A1,A2", Children(view, _a));
        }

        [Fact]
        public void SortRowsBelowAnItemToDepthOneLeavesDeeperLevels()
        {
            Item a12 = Add("A12", _a1, 0);
            // Move takes A12 out and reinserts it at A11's index, pushing A11 down, so A1's source
            // order becomes A12, A11.
            _items.Move(_items.IndexOf(a12), _items.IndexOf(_a11));
            CollectionView view = CreateView();
            Comparer<object> byPriority = Comparer<object>.Create((x, y) => ((Item)x).Priority.CompareTo(((Item)y).Priority));

            // Depth 1 from A sorts A's direct children by priority, A2(1) before A1(3), while the
            // top level stays in source order A, B.
            view.SortRows(_a, byPriority, 1);

            Assert.Equal("A2,A1", Children(view, _a));
            Assert.Equal("A12,A11", Children(view, _a1));
            Assert.Equal("A,B", Children(view, null));
            // A null node with depth -1 sorts from the top level down: reversed names give B, A at
            // the top and A12, A11 under A1.
            view.SortRows(null, Comparer<object>.Create((x, y) => -string.CompareOrdinal(x.ToString(), y.ToString())), -1);
            Assert.Equal("B,A", Children(view, null));
            Assert.Equal("A12,A11", Children(view, _a1));
            // With a row sort and a filter active, an item property change is expected to end in a
            // Reset, and the top level keeps the B, A order from the last SortRows.
            view.Filter = o => o != a12;
            _a2.Priority = 5;
            Assert.Equal(CollectionViewAction.Reset, _changes.Last().Action);
            Assert.Equal("B,A", Children(view, null));
        }

        [Fact]
        public void GroupRulePlacesGroupNodesAboveTheTopLevelItems()
        {
            CollectionView view = CreateView();

            // Only top-level items are grouped here: A (priority 2) gets the key "urgent", B (1)
            // gets null and stays ungrouped.
            view.Group = o => ((Item)o).Priority > 1 ? "urgent" : null;

            // The group node is listed before the ungrouped B, and it adds a level, so A1 moves to
            // depth 2.
            Assert.Equal("urgent,B", Children(view, null));
            Assert.True(view.IsGroup("urgent"));
            Assert.Same(_a, view.GetChildAt("urgent", 0));
            Assert.Equal(2, view.GetDepth(_a1));
        }

        [Fact]
        public void SourceChangesRaiseTheMatchingAction()
        {
            CollectionView view = CreateView();

            // A3 is the third child of A after A1 and A2, so the Add event names A as node, index
            // 2 and A3 as its only child.
            Item a3 = Add("A3", _a, 0);
            CollectionViewChangeEventArgs added = _changes.Last();
            Assert.Equal(CollectionViewAction.Add, added.Action);
            Assert.Same(_a, added.Node);
            Assert.Equal(2, added.Index);
            Assert.Same(a3, added.Children.Single());

            // A1 was A's first child, so the Delete reports index 0 under A.
            _items.Remove(_a1);
            CollectionViewChangeEventArgs deleted = _changes.Last();
            Assert.Equal(CollectionViewAction.Delete, deleted.Action);
            Assert.Same(_a, deleted.Node);
            Assert.Equal(0, deleted.Index);
            Assert.Equal("A2,A3", Children(view, _a));

            // Clearing the source is reported as a Reset and leaves an empty top level.
            _items.Clear();
            Assert.Equal(CollectionViewAction.Reset, _changes.Last().Action);
            Assert.Equal(0, view.GetChildCount(null));
        }

        [Fact]
        public void ItemChangesMoveTheItem()
        {
            CollectionView view = CreateView();

            // Reparenting through PropertyChanged is reported as a Delete from A followed by an
            // Add under B, as the first two events.
            _a2.Parent = _b;
            Assert.Equal(CollectionViewAction.Delete, _changes[0].Action);
            Assert.Equal(CollectionViewAction.Add, _changes[1].Action);
            Assert.Same(_b, _changes[1].Node);
            Assert.Equal("A1", Children(view, _a));
            Assert.Same(_b, view.GetParent(_a2));
            _changes.Clear();
            // Without any sort, a priority change alters no position and the test expects no event
            // at all.
            _a1.Priority = 4;
            Assert.Empty(_changes);

            // Ascending priority puts B(1) at index 0 and A(2) at 1; raising B to 5 swaps them and
            // is expected as one Move from 0 to 1.
            view.SortDescriptions.Add(new SortDescription { PropertyName = "Priority", Direction = SortDirection.Ascending });
            _changes.Clear();
            _b.Priority = 5;
            Assert.Equal(CollectionViewAction.Move, _changes.Single().Action);
            Assert.Equal(0, _changes[0].OldIndex);
            Assert.Equal(1, _changes[0].Index);
            Assert.Equal("A,B", Children(view, null));
        }

        /// <summary>
        /// Stands in as a source that reports item edits and session bounds itself; Change, Start
        /// and Finish invoke their events directly, and the test calls them only after a view is
        /// built over this source.
        /// </summary>
        private class Session : ObservableCollection<Item>, INotifyItemPropertyChanged
        {
            public event EventHandler<ItemPropertyChangedEventArgs> ItemPropertyChanged;
            public event EventHandler PropertyChangeSessionStarted;
            public event EventHandler PropertyChangeSessionFinished;

            public void Change(Item item, string name)
            {
                ItemPropertyChanged(this, new ItemPropertyChangedEventArgs(item, name));
            }

            public void Start() { PropertyChangeSessionStarted(this, EventArgs.Empty); }

            public void Finish() { PropertyChangeSessionFinished(this, EventArgs.Empty); }
        }

        [Fact]
        public void ChangesInAPropertySessionEndInOneReset()
        {
            Session source = new Session();
            Item a = new Item("A", null, 2);
            Item b = new Item("B", null, 1);
            source.Add(a);
            source.Add(b);
            CollectionView view = new CollectionView(source, o => ((Item)o).Parent);
            view.ViewChanged += (sender, e) => _changes.Add(e);

            // Between Start and Finish neither the Item's own PropertyChanged nor the Change call
            // may produce a view event; Finish then yields a single Reset with B under A.
            source.Start();
            b.Parent = a;
            source.Change(b, "Parent");
            Assert.Empty(_changes);
            source.Finish();

            Assert.Equal(CollectionViewAction.Reset, _changes.Single().Action);
            Assert.Equal("B", Children(view, a));
        }
    }
}
