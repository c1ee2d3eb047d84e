using System;

namespace ILOG.Controls.Gantt
{
    /// <summary>
    /// This event class handles updates in collection view.
    /// </summary>
    class CollectionViewChangeEventArgs : EventArgs
    {
        /// <summary>
        /// Create a 'Reset' event args
        /// </summary>
        public CollectionViewChangeEventArgs()
            : this(null)
        {
        }

        /// <summary>
        /// Create a 'Reset' event args on a node
        /// </summary>
        public CollectionViewChangeEventArgs(object node)
        {
            // A null node means the reset applies to the whole view. Index, OldIndex and Children
            // keep their default values.
            this.Action = CollectionViewAction.Reset;
            this.Node = node;
        }

        /// <summary>
        /// Create an 'Insert' or 'Remove' event with a unique item
        /// </summary>
        public CollectionViewChangeEventArgs(CollectionViewAction action, object node, int index, object[] children)
        {
            // None of the constructors set Nodes, so it stays null unless it is assigned
            // internally later.
            this.Action = action;
            this.Node = node;
            this.Index = index;
            this.Children = children;
        }

        /// <summary>
        /// Create a 'Move' event
        /// </summary>
        public CollectionViewChangeEventArgs(object node, int oldIndex, int index)
        {
            // Children stays null for a move; only the two positions describe it.
            this.Action = CollectionViewAction.Move;
            this.Node = node;
            this.Index = index;
            this.OldIndex = oldIndex;
        }

        /// <summary>
        /// The parent node.
        /// </summary>
        public object Node
        {
            get;
            internal set;
        }

        /// <summary>
        /// The array of removed or added nodes.
        /// </summary>
        public object[] Nodes
        {
            get;
            internal set;
        }

        /// <summary>
        /// The insertion index.
        /// </summary>
        public int Index
        {
            get;
            internal set;
        }

        /// <summary>
        /// The removed index.
        /// </summary>
        public int OldIndex
        {
            get;
            internal set;
        }

        /// <summary>
        /// Child nodes which are affected by the action
        /// In case of a collection changed with multiple children, children is set to null.
        /// </summary>
        public object[] Children
        {
            get;
            internal set;
        }

        /// <summary>
        /// Action which provokes this event
        /// </summary>
        public CollectionViewAction Action
        {
            get;
            internal set;
        }
    }

    /// <summary>
    /// EventArgs helper class for the QueryItemIndex event
    /// </summary>
    public class QueryItemIndexEventArgs : EventArgs
    {
        /// <summary>
        /// Creates an instance
        /// </summary>
        internal QueryItemIndexEventArgs() { }

        /// <summary>
        /// Initialize the instance
        /// </summary>
        internal void Initialize(object parent, object child, int index)
        {
            // One instance is meant to be filled, raised and cleaned for each query instead of
            // being allocated anew.
            this.Parent = parent;
            this.Child = child;
            this.Index = index;
        }

        /// <summary>
        /// Clean all fields
        /// </summary>
        internal void Clean()
        {
            // Only the references are dropped; Index keeps its last value.
            this.Parent = this.Child = null;
        }

        /// <summary>
        /// Parent object to use to search for the child object.
        /// </summary>
        public object Parent
        {
            get;
            internal set;
        }

        /// <summary>
        /// Child object to search for in the parent object.
        /// </summary>
        public object Child
        {
            get;
            internal set;
        }
        /// <summary>
        /// Index of the child object in the parent object.
        /// </summary>
        public int Index
        {
            // The setter is public so that handlers can write the answer back.
            get;
            set;
        }
    }

    /// <summary>
    /// Represents a Property Changed event for a given item
    /// </summary>
    public class ItemPropertyChangedEventArgs : System.ComponentModel.PropertyChangedEventArgs
    {
        public ItemPropertyChangedEventArgs(object item, string propertyName)
            : base(propertyName)
        {
            // Identifies which item changed, since the base class carries only the property name.
            this.Item = item;
        }

        /// <summary>
        /// Item who triggered the event
        /// </summary>
        public object Item
        {
            get;
            internal set;
        }
    }

    /// <summary>
    /// Event class which handle refresh action on collections.
    /// </summary>
    class QueryRefreshActionEventArgs : EventArgs
    {
        /// <summary>
        /// Action refresh on collections
        /// </summary>
        public CollectionViewRefreshAction RefreshAction
        {
            // Handlers set the action; it starts at the enum's default value.
            get;
            set;
        }


        public QueryRefreshActionEventArgs()
            : base()
        {
        }
    }
}
