/*
 * Holds a tree table column's settings and keeps its header and displayed cells in step with them.
 * Setters push changes to the header made by CreateColumnHeader, to the cells of the table's
 * displayed rows, or back to the owning table through callbacks, and they skip table callbacks
 * while Table is null. Subclasses supply cell elements through GenerateElement. They may add
 * sorting by overriding SupportsSorting and GetSortComparer, and editing through SupportsEditing,
 * GenerateEditingElement, PrepareCellForEdit and CancelEdit.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using ILOG.Controls.Gantt.Primitives;

namespace ILOG.Controls.Gantt {
	public abstract class TreeTableColumn : DependencyObject {
		/// <summary>
		/// A value of -1 means no explicit width, so the Width getter falls back to a default.
		/// </summary>
		private double _width;
		/// <summary>
		/// Stays at -1 until a display index is assigned.
		/// </summary>
		private int _displayIndex = -1;
		private object _header;
		private TreeTable _table;
		private Style _headerStyle;
		private bool _isTree;
		/// <summary>
		/// The last header built by CreateColumnHeader, which later setters update. The reference
		/// is kept after RemoveColumnHeader.
		/// </summary>
		private TreeTableColumnHeader _columnHeader;
		private SortDirection _sortDirection;
		private HorizontalAlignment _hAlign;
		private VerticalAlignment _vAlign;

		protected TreeTableColumn() {
			_width = -1;
			_sortDirection = SortDirection.None;
			_hAlign = HorizontalAlignment.Left;
			_vAlign = VerticalAlignment.Center;
		}

		#region Properties

		public TreeTable Table {
			get { return _table; }
			// Registers the column's sort state with the new table. Assigning null is allowed, and
			// UpdateSortedColumns then does nothing.
			internal set {
				_table = value;
				UpdateSortedColumns();
			}
		}

		#region IsReadOnly Property

		public bool IsReadOnly {
			get { return (bool)GetValue(IsReadOnlyProperty); }
			set { SetValue(IsReadOnlyProperty, value); }
		}

		public static readonly DependencyProperty IsReadOnlyProperty =
			DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(TreeTableColumn),
			new PropertyMetadata(false));

		#endregion

		#region CanResize Property

		public bool CanResize {
			get { return (bool)GetValue(CanResizeProperty); }
			set { SetValue(CanResizeProperty, value); }
		}

		public static readonly DependencyProperty CanResizeProperty =
			DependencyProperty.Register("CanResize", typeof(bool), typeof(TreeTableColumn),
			new PropertyMetadata(true));
		#endregion

		#region CanReorder Property

		public bool CanReorder {
			get { return (bool)GetValue(CanReorderProperty); }
			set { SetValue(CanReorderProperty, value); }
		}

		public static readonly DependencyProperty CanReorderProperty =
			DependencyProperty.Register("CanReorder", typeof(bool), typeof(TreeTableColumn),
			new PropertyMetadata(true));

		#endregion

		#region CanSort Property

		public bool CanSort {
			get { return (bool)GetValue(CanSortProperty); }
			set { SetValue(CanSortProperty, value); }
		}

		public static readonly DependencyProperty CanSortProperty =
			DependencyProperty.Register("CanSort", typeof(bool), typeof(TreeTableColumn),
			new PropertyMetadata(true));
		#endregion

		public double MinWidth { get; set; }

		public double MaxWidth { get; set; }

		public HorizontalAlignment HorizontalAlignment {
			get { return _hAlign; }
			set {
				if (_hAlign != value) {
					_hAlign = value;
					if (_columnHeader != null) {
						_columnHeader.HorizontalContentAlignment = value;
					}
					if (Table != null) {
						// Updates only rows that are already displayed, using the cell at this
						// column's Index.
						foreach (TreeTableRow row in Table.DisplayedRows) {
							row.GetCell(Index).HorizontalContentAlignment = value;
						}
					}
				}
			}
		}

		public VerticalAlignment VerticalAlignment {
			get { return _vAlign; }
			set {
				if (_vAlign != value) {
					_vAlign = value;
					if (_columnHeader != null) {
						_columnHeader.VerticalContentAlignment = value;
					}
					if (Table != null) {
						foreach (TreeTableRow row in Table.DisplayedRows) {
							row.GetCell(Index).VerticalContentAlignment = value;
						}
					}
				}
			}
		}

		/// <summary>
		/// The cell position used with row.GetCell for this column.
		/// </summary>
		public int Index {
			get;
			internal set;
		}

		public int DisplayIndex {
			get { return _displayIndex; }
			set {
				if (_displayIndex != value) {
					if (Table != null) {
						// Out-of-range values, whether negative or past the end, move the column
						// to the last position: with 5 columns, both 7 and -2 become 4. The table
						// is notified before the field changes, so DisplayIndex still reads the
						// old value during that call.
						if (value < 0 || value >= Table.Columns.Count)
							value = Table.Columns.Count - 1;
						Table.ColumnDisplayIndexChanged(this, value);
					}
					SetDisplayIndex(value);
				}
			}
		}

		/// <summary>
		/// Stores the index without clamping it or notifying the table.
		/// </summary>
		internal void SetDisplayIndex(int index) {
			_displayIndex = index;
		}

		/// <summary>
		/// Set the sort direction applied to the column.
		/// This value affects the direction of the sort arrow
		/// visible in the column header if one is visible.
		/// Setting this value doesn't perform a sort operation.
		/// </summary>
		public SortDirection SortDirection {
			get { return _sortDirection; }
			set {
				// The support check runs before the equality test, so a non-None value throws even
				// when it equals the current one. None is always accepted.
				if (value != SortDirection.None && !SupportsSorting)
					throw new NotSupportedException("Cannot sort this column.");

				if (_sortDirection != value) {
					_sortDirection = value;
					if (_columnHeader != null)
						_columnHeader.SortDirection = value;
					UpdateSortedColumns();
				}
			}
		}

		public Style HeaderStyle {
			get { return _headerStyle; }
			set {
				if (_headerStyle != value) {
					_headerStyle = value;
					if (_columnHeader != null) {
						_columnHeader.Style = value;
					}
				}
			}
		}

		public bool IsTreeColumn {
			get { return _isTree; }
			set {
				if (_isTree != value) {
					_isTree = value;
					if (_table != null) {
						_table.ColumnIsTreeChanged();
					}
				}
			}
		}

		public object Header {
			get { return _header; }
			set {
				if (_header != value) {
					_header = value;
					if (_columnHeader != null) {
						_columnHeader.Content = _header;
					}
				}
			}
		}

		public double Width {
			get {
				// For example, setting -3 stores -1, and the getter then returns the table's
				// ColumnWidth, or 75 when there is no table.
				if (_width != -1)
					return _width;
				else if (_table != null)
					return _table.ColumnWidth;
				else
					return 75.0;
			}
			set {
				if (value < 0)
					value = -1;
				if (_width != value) {
					_width = value;
					if (_table != null) {
						_table.ColumnWidthChanged(this);
					}
				}
			}
		}

		internal TreeTableColumnHeader ColumnHeader {
			get { return _columnHeader; }
		}
		#endregion

		#region Public Methods

		/// <summary>
		/// The index is a displayed-row index, and the result is null when no row is displayed
		/// there. Table must be set.
		/// </summary>
		public TreeTableCell GetCell(int index) {
			TreeTableRow row = Table.GetDisplayedRow(index);
			if (row == null)
				return null;
			else
				return row.GetCell(Index);
		}
		#endregion

		#region Internal Methods
		/// <summary>
		/// Builds a new header through CreateColumnHeaderOverride, copies the column's sort,
		/// alignment, style and content into it, and keeps it as the header that later setters
		/// update.
		/// </summary>
		internal TreeTableColumnHeader CreateColumnHeader() {

			TreeTableColumnHeader result = CreateColumnHeaderOverride();
			result.OwningColumn = this;
			result.SortDirection = _sortDirection;
			result.HorizontalContentAlignment = HorizontalAlignment;
			result.VerticalContentAlignment = VerticalAlignment;

			Style style = HeaderStyle;
			// A column-level HeaderStyle takes precedence over the table's ColumnHeaderStyle.
			if (style == null && Table != null)
				style = Table.ColumnHeaderStyle;

			if (style != null)
				result.Style = style;
			result.Content = Header;

			_columnHeader = result;
			return result;
		}

		/// <summary>
		/// Only the content is cleared, and the header reference stays in place.
		/// </summary>
		internal void RemoveColumnHeader() {
			if (_columnHeader != null)
				_columnHeader.Content = null;
		}

		internal void UpdateSortedColumns() {
			if (Table != null) {
				Table.UpdateSortedColumns(this);
			}
		}

		internal void OnTableColumnHeaderStyleChanged(Style oldStyle, Style newStyle) {
			if (_columnHeader != null) {
				// Replaces the style only when the header has none or still uses the table's old
				// style, so a different column-specific style is kept.
				if ((_columnHeader.Style == null) || (_columnHeader.Style == oldStyle)) {
					_columnHeader.Style = newStyle;
				}
			}
		}
		#endregion
		#region Must implement

		internal protected abstract FrameworkElement GenerateElement(object data);
		#endregion

		#region Sorting

		/// <summary>
		/// Returns <code>true</code> if this column supports sorting programmatically.
		/// To sort the rows by this column invoke the <code>Sort</code> method.
		/// </summary>
		public virtual bool SupportsSorting {
			get { return false; }
		}

		/// <summary>
		/// Sorts the rows of the owning table by this column
		/// in the given direction.
		/// </summary>
		/// <param name="direction"></param>
		/// <exception cref="NotSupportedException">if the column doesn't support sorting</exception>
		public void Sort(SortDirection direction) {
			if (!SupportsSorting) {
				throw new NotSupportedException("This column doesn't support sorting");
			}
			// Sort never sets SortDirection, and a direction of None does nothing.
			if (Table != null && direction != SortDirection.None) {
				// A null comparer skips the sort without raising an error.
				IComparer<object> c = GetSortComparer(direction);
				if (c != null)
					Table.SortRows(c);
			}
		}

		/// <summary>
		/// Uses the current SortDirection. The base version returns null, so only overriding
		/// columns produce a comparer.
		/// </summary>
		public IComparer<object> GetSortComparer() {
			return GetSortComparer(SortDirection);
		}

		public virtual IComparer<object> GetSortComparer(SortDirection direction) {
			return null;
		}
		#endregion

		#region Internal Methods

		protected virtual TreeTableColumnHeader CreateColumnHeaderOverride() {
			return new TreeTableColumnHeader();
		}

		protected internal virtual void PrepareRowForDisplay(TreeTableRow row) {
			TreeTableCell cell = row.GetCell(Index);
			if (cell != null)
				cell.PrepareForDisplay();
		}
		#endregion

		#region Editing

		/// <summary>
		/// Returns <code>true</code> if this column may be able to edit cells rows.
		/// </summary>
		public virtual bool SupportsEditing {
			get { return false; }
		}

		#region QueryRowEditable Event

		public event EventHandler<TreeTableColumnQueryRowEditableEventArgs> QueryRowEditable;

		protected virtual void OnQueryRowEditable(TreeTableColumnQueryRowEditableEventArgs args) {
			if (QueryRowEditable != null)
				QueryRowEditable(this, args);
		}
		#endregion

		/// <summary>
		/// Returns whether or not the specified row is editable. Subclasses may
		/// override this to customize the logic at the column level.
		/// Applications can also work at the column level by handling the
		/// TableColumn.QueryRowEditable event which is raised only after the basic conditions
		/// listed are met (column exists in a table and isn't readonly).
		/// </summary>
		/// <param name="row">Index of row to test.</param>
		/// <returns>True if the row may be edited, false otherwise.</returns>
		public virtual bool IsRowEditable(int row) {
			if (IsReadOnly || Table == null)
				return false;

			// CanEditRow starts true, so the row stays editable unless a handler sets it to false.
			// With several handlers, the last write wins.
			TreeTableColumnQueryRowEditableEventArgs args = new TreeTableColumnQueryRowEditableEventArgs() {
				Row = row,
				CanEditRow = true
			};
			OnQueryRowEditable(args);
			return args.CanEditRow;
		}

		/// <summary>
		/// By default a column has no editing element, no previous value to restore, and a cancel
		/// that does nothing.
		/// </summary>
		protected internal virtual FrameworkElement GenerateEditingElement(object data) {
			return null;
		}

		protected internal virtual object PrepareCellForEdit(FrameworkElement editingElement, RoutedEventArgs editingEventArgs) {
			return null;
		}

		protected internal virtual void CancelEdit(FrameworkElement element, object previousValue) {
			// Do nothing
		}
		#endregion
	}
}
