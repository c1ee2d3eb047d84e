/*
 * Holds a tree table's columns and tracks three orders for them: list position, stored in each
 * column's Index; display order, given by DisplayIndex, which is shifted to make room or close
 * gaps; and the sorted columns, in the order their sort was last set. On every collection change
 * the collection sets or clears each column's Table, shifts display indexes around the change,
 * renumbers Index and notifies the table. It then drops the cached display order and only after
 * that raises CollectionChanged.
 */
using System;

using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace ILOG.Controls.Gantt
{
    internal class TreeTableColumnCollection : ObservableCollection<TreeTableColumn>
    {
        public TreeTable Table { get; set; }

        public TreeTableColumnCollection(TreeTable table)
        {
            this.Table = table;
        }

        Collection<TreeTableColumn> _sortedColumns = null;
        internal Collection<TreeTableColumn> SortedColumns
        {
            get
            {
                if (_sortedColumns == null)
                    _sortedColumns = new Collection<TreeTableColumn>();

                return _sortedColumns;
            }
        }

        internal void UpdateSortedColumns(TreeTableColumn tableColumn)
        {
            // Removing and then adding again moves a column to the end. Sorting A and then B gives
            // [A, B], and setting A's sort again gives [B, A]. A column set to None is only
            // removed.
            SortedColumns.Remove(tableColumn);
            if (tableColumn.SortDirection != SortDirection.None)
                SortedColumns.Add(tableColumn);
        }


        ReadOnlyCollection<TreeTableColumn> _displayedColumns = null;
        public ReadOnlyCollection<TreeTableColumn> DisplayedColumns
        {
            get
            {
                // Built once from the DisplayIndex values and reused until InvalidateSortedColumns
                // clears it.
                if (_displayedColumns == null)
                    _displayedColumns =
                        this.OrderBy(c => c.DisplayIndex).ToList().AsReadOnly();
                return _displayedColumns;
            }
        }

        void InvalidateSortedColumns()
        {
            _displayedColumns = null;
        }

        internal TreeTableColumn GetNextDisplayedColumn(TreeTableColumn column)
        {
            // Assumes display indexes run from 0 to Count - 1, so the next display index is also a
            // position in DisplayedColumns. The last column gives null.
            int index = column.DisplayIndex + 1;
            if (index >= this.Count)
                return null;

            return DisplayedColumns[index];
        }

        internal TreeTableColumn GetPreviousDisplayedColumn(TreeTableColumn column)
        {
            int index = column.DisplayIndex - 1;
            if (index < 0)
                return null;

            return DisplayedColumns[index];
        }

        internal void ColumnDisplayIndexChanged(TreeTableColumn tableColumn, int newDisplayIndex)
        {
            // Only the columns between the old and new positions move, and the moved column's own
            // DisplayIndex is left unchanged. A move from 4 to 1 shifts columns 1..3 up to 2..4,
            // freeing 1; a move from 1 to 3 shifts columns 2..3 down to 1..2, freeing 3.
            if (newDisplayIndex < tableColumn.DisplayIndex)
            {
                // Shift to the right
                ShiftColumnDisplayIndex(
                    newDisplayIndex, tableColumn.DisplayIndex - 1, true
                );
            }
            else
            {
                // Shift to the left
                ShiftColumnDisplayIndex(
                    tableColumn.DisplayIndex + 1, newDisplayIndex, false
                );
            }

            this.InvalidateSortedColumns();
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (TreeTableColumn c in e.NewItems)
                    {
                        c.Table = this.Table;
                        // -1 marks a column that has no display position yet, and such a column
                        // takes its list position.
                        int startIndex = c.DisplayIndex == -1 ? e.NewStartingIndex : c.DisplayIndex;
                        ShiftColumnDisplayIndex(startIndex, this.Count - 1, true);
                        // This is set after the shift because a column whose DisplayIndex already
                        // equals startIndex gets shifted with the others. With display indexes 0,
                        // 1, 2 and a new column at 1, the old 1 and 2 become 2 and 3 and the new
                        // column ends at 1.
                        c.SetDisplayIndex(startIndex);
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    foreach (TreeTableColumn c in e.OldItems)
                    {
                        c.Table = null;
                        // The removed column is no longer in the collection, so only the columns
                        // after it move down by one; the removed column keeps its old
                        // DisplayIndex.
                        ShiftColumnDisplayIndex(c.DisplayIndex, this.Count, false);
                        this.SortedColumns.Remove(c);
                    }
                    break;
                case NotifyCollectionChangedAction.Replace:
                    for (int i = 0; i < e.OldItems.Count; i++)
                    {
                        TreeTableColumn oldCol = e.OldItems[i] as TreeTableColumn;
                        TreeTableColumn newCol = e.NewItems[i] as TreeTableColumn;
                        // The new column takes over the old one's display position, so no other
                        // column moves.
                        newCol.SetDisplayIndex(oldCol.DisplayIndex);
                        oldCol.Table = null;
                        newCol.Table = this.Table;
                        this.SortedColumns.Remove(oldCol);
                    }
                    break;
                case NotifyCollectionChangedAction.Reset:
                    // A reset comes from Clear, so no column is left to be sorted by.
                    this.SortedColumns.Clear();
                    for (int i = 0; i < this.Count; i++)
                    {
                        TreeTableColumn c = this[i];
                        c.Table = this.Table;
                        if (c.DisplayIndex == -1)
                            c.SetDisplayIndex(i);
                    }
                    break;
            }

            // Index is renumbered before the table is notified, and the cached order is dropped
            // before listeners receive the event.
            UpdateColumnIndexes();
            Table.ColumnCollectionChanged();
            InvalidateSortedColumns();
            base.OnCollectionChanged(e);
        }

        private void UpdateColumnIndexes()
        {
            for (int i = 0; i < this.Count; i++)
                this[i].Index = i;
        }

        void ShiftColumnDisplayIndex(int startIndex, int endIndex, bool insert)
        {
            int shiftValue = insert ? 1 : -1;
            foreach (TreeTableColumn column in this)
            {
                if (startIndex <= column.DisplayIndex
                    && column.DisplayIndex <= endIndex)
                    column.SetDisplayIndex(column.DisplayIndex + shiftValue);
            }
        }
    }
}
