/*
 * Indexes constraint links by the rows of their two tasks, so the links touching a range of
 * visible rows can be found without scanning every constraint. The tree of ConstraintCacheNode
 * objects splits a row range in halves. A link whose rows both fall in one half goes down to that
 * child, while a link crossing the midpoint stays in the node. Validate builds the cache lazily
 * from the sheet's ConstraintsSource and Invalidate drops it; Add, Remove and
 * OnConstraintTasksChanged update it only while it is valid. BuildDisplayedLinks walks the tree
 * and asks the sheet to create a displayed link for each hit.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace ILOG.Controls.Gantt {
    internal class ConstraintsCache {
        private TaskSheet _sheet;
        /// <summary>
        /// Whenever this is true, _root is non-null, because Validate creates the root before
        /// setting it.
        /// </summary>
        bool _valid;
        ConstraintCacheNode _root;

        internal sealed class ConstraintCacheNode {
            /// <summary>
            /// A node holds this many links before it tries to split; its arrays grow in steps of
            /// MaxObjects / 5, that is 20.
            /// </summary>
            const int MaxObjects = 100;
            ConstraintCacheNode _parent;
            int _fromIndex;
            int _toIndex;
            ConstraintDescr[] _objects;
            int _count;
            ConstraintCacheNode _top;
            ConstraintCacheNode _bottom;
            bool _divided;
            TaskSheet _sheet;

            /// <summary>
            /// Stores the link's rows as an ordered pair plus its direction, so tree routing uses
            /// upper and lower rows. Example: a link from row 7 to row 3 gets upper 3, lower 7 and
            /// _topToBottom false, so FromTaskIndex returns 7 and ToTaskIndex returns 3.
            /// </summary>
            private class ConstraintDescr {
                public ConstraintDescr(object constraint, int fromTaskIndex, int toTaskIndex) {
                    _constraint = constraint;
                    _upperRowIndex = Math.Min(fromTaskIndex, toTaskIndex);
                    _lowerRowIndex = Math.Max(fromTaskIndex, toTaskIndex);
                    _topToBottom = fromTaskIndex < toTaskIndex;
                }

                public object _constraint;
                public int _upperRowIndex;
                public int _lowerRowIndex;
                public bool _topToBottom;

                public int FromTaskIndex {
                    get {
                        if (!_topToBottom)
                            return _lowerRowIndex;
                        else
                            return _upperRowIndex;
                    }
                }

                public int ToTaskIndex {
                    get {
                        if (!_topToBottom)
                            return _upperRowIndex;
                        else
                            return _lowerRowIndex;
                    }
                }
            }

            public ConstraintCacheNode(TaskSheet sheet, ConstraintCacheNode parent, int from, int to) {
                _parent = parent;
                _sheet = sheet;
                _fromIndex = from;
                _toIndex = to;
            }

            /// <summary>
            /// Visits a child only if its row range can meet from..to. It then reports this node's
            /// links whose span overlaps the range, including links that start above it and end
            /// below it. Example: a link on rows 2..9 is reported for the range 5..6, since 9 &gt;=
            /// 5 and 2 &lt;= 6.
            /// </summary>
            public void BuildDisplayedLinks(int from, int to, bool inCache) {
                if (_top != null && from <= _top._toIndex) {
                    _top.BuildDisplayedLinks(from, to, inCache);
                }
                if (_bottom != null && to >= _bottom._fromIndex) {
                    _bottom.BuildDisplayedLinks(from, to, inCache);
                }
                for (int i = 0; i < _count; i++) {
                    ConstraintDescr descr = _objects[i];
                    if (descr._lowerRowIndex >= from && descr._upperRowIndex <= to)
                        _sheet.CreateDisplayedLink(descr._constraint, descr.FromTaskIndex, descr.ToTaskIndex, inCache);
                }
            }

            /// <summary>
            /// Appends to the unordered array, growing it by 20 slots when full.
            /// </summary>
            private void AddImpl(ConstraintDescr obj) {
                if (_objects == null) {
                    _objects = new ConstraintDescr[MaxObjects / 5];
                    _count = 0;
                }

                _count++;
                int l = _objects.Length;
                if (_count > l) {
                    ConstraintDescr[] nobjects = new ConstraintDescr[l + MaxObjects / 5];
                    Array.Copy(_objects, 0, nobjects, 0, l);
                    _objects = nobjects;
                }
                _objects[_count - 1] = obj;
            }

            /// <summary>
            /// Marks the node as split and re-adds its current links with dividing set, so each one
            /// moves into a child or stays here if it crosses the midpoint.
            /// </summary>
            private void Divide() {
                int c = _count;
                _divided = true;

                if (c != 0) {
                    ConstraintDescr[] objs = _objects;
                    _objects = null;
                    _count = 0;

                    for (int i = 0; i < c; i++) {
                        Add(objs[i], true);
                    }
                }
            }

            public void Add(object obj, int from, int to) {
                Add(new ConstraintDescr(obj, from, to), false);
            }

            /// <summary>
            /// An undivided node appends until it holds MaxObjects links. The next add splits it if
            /// it spans at least five rows; otherwise it keeps appending past the limit. Example:
            /// for rows 0..100, m is 50, so rows 60..70 go to the bottom child 51..100, rows 10..40
            /// go to the top child 0..50, and rows 40..60 stay here. Children are created on demand
            /// and receive dividing false, so each applies its own limit.
            /// </summary>
            private void Add(ConstraintDescr obj, bool dividing) {
                if (dividing || (_count >= MaxObjects || _divided)) {
                    if (_toIndex - _fromIndex >= 5) {
                        if (!dividing && !_divided)
                            Divide();
                        int m = (_fromIndex + _toIndex) / 2;
                        if (obj._upperRowIndex > m) {
                            if (_bottom == null)
                                _bottom = new ConstraintCacheNode(_sheet, this, m + 1, _toIndex);
                            _bottom.Add(obj, false);
                        }
                        else if (obj._lowerRowIndex <= m) {
                            if (_top == null)
                                _top = new ConstraintCacheNode(_sheet, this, _fromIndex, m);
                            _top.Add(obj, false);
                        }
                        else {
                            AddImpl(obj);
                        }
                    }
                    else {
                        AddImpl(obj);
                    }
                }
                else {
                    AddImpl(obj);
                }
            }

            /// <summary>
            /// Expects from &lt;= to. Descends into the child whose range wholly contains from..to,
            /// else searches this node. Removal swaps the last link into the freed slot, so order
            /// is not kept, and Clean prunes empty nodes.
            /// </summary>
            public void Remove(object obj, int from, int to) {
                if (_top != null && from >= _top._fromIndex && to <= _top._toIndex) {
                    _top.Remove(obj, from, to);
                    return;
                }

                if (_bottom != null && from >= _bottom._fromIndex && to <= _bottom._toIndex) {
                    _bottom.Remove(obj, from, to);
                    return;
                }

                for (int i = 0; i < _count; i++) {
                    ConstraintDescr o = _objects[i];
                    if (o._constraint == obj) {
                        if (_count > 1) {
                            _objects[i] = _objects[_count - 1];
                            _objects[_count - 1] = null;
                        }
                        _count--;
                        Clean();
                        return;
                    }
                }
            }

            public void Remove(object c) {
                // The rows the link was stored under are unknown, so every node is searched.
                if (_top != null)
                    _top.Remove(c);
                if (_bottom != null)
                    _bottom.Remove(c);
                Remove(c, _fromIndex, _toIndex);
            }

            /// <summary>
            /// An empty leaf unlinks itself from its parent, and the parent then checks itself in
            /// turn, so a chain of empty nodes is pruned upward; the root is never removed.
            /// </summary>
            private void Clean() {
                if (_count == 0) {
                    _objects = null;
                    if (_top == null && _bottom == null && _parent != null) {
                        if (_parent._top == this) {
                            _parent._top = null;
                        }
                        else {
                            if (_parent._bottom == this) {
                                _parent._bottom = null;
                            }
                        }
                        _parent.Clean();
                    }
                }
            }
        }

        public ConstraintsCache(TaskSheet sheet) {
            _sheet = sheet;
        }

        public void BuildDisplayedLinks(int from, int to, bool inCache) {
            Validate();
            if (_root != null)
                _root.BuildDisplayedLinks(from, to, inCache);
        }

        /// <summary>
        /// Links whose tasks have no row (-1) are ignored, as Add ignores them. Rows are put in
        /// order before the search because nodes are keyed by upper and lower row.
        /// </summary>
        public void Remove(Object c) {
            // While the cache is invalid nothing is done, because the next Validate rebuilds the
            // tree from the source.
            if (_valid) {
                int from = _sheet.GetRowIndex(_sheet.GetFromTask(c));
                if (from == -1)
                    return;
                int to = _sheet.GetRowIndex(_sheet.GetToTask(c));
                if (to == -1)
                    return;

                if (from < to)
                    _root.Remove(c, from, to);
                else
                    _root.Remove(c, to, from);
            }
        }

        public void Add(Object c) {
            if (_valid) {
                int from = _sheet.GetRowIndex(_sheet.GetFromTask(c));
                if (from == -1)
                    return;
                int to = _sheet.GetRowIndex(_sheet.GetToTask(c));
                if (to == -1)
                    return;

                _root.Add(c, from, to);
            }
        }

        /// <summary>
        /// The link's old rows are no longer known, so it is removed by a search of every node and
        /// then added at its current rows.
        /// </summary>
        internal void OnConstraintTasksChanged(object c) {
            if (_valid) {
                if (_root != null)
                    _root.Remove(c);
                Add(c);
            }
        }

        public bool IsValid {
            get { return _valid; }
        }

        public void Validate() {
            if (!_valid) {
                // The root range runs from 0 to RowCount inclusive; links with a task that has no
                // row are skipped.
                _root = new ConstraintCacheNode(_sheet, null, 0, _sheet.RowCount);
                if (_sheet.ConstraintsSource != null)
                    foreach (object c in _sheet.ConstraintsSource) {
                        int from = _sheet.GetRowIndex(_sheet.GetFromTask(c));
                        if (from == -1)
                            continue;
                        int to = _sheet.GetRowIndex(_sheet.GetToTask(c));
                        if (to == -1)
                            continue;
                        _root.Add(c, from, to);
                    }
                _valid = true;
            }
        }

        /// <summary>
        /// Dropping the root frees the tree; the next BuildDisplayedLinks or Validate rebuilds it.
        /// </summary>
        public void Invalidate() {
            _valid = false;
            _root = null;
        }
    }

}
