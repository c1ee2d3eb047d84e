/*
 * Base class for columns whose cells show a data item's value through a binding. It picks a
 * binding for each row and binds each displayed cell through the subclass's BindElement. The same
 * Binding is used to build sort comparers and to decide whether a row can be edited.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace ILOG.Controls.Gantt {
	public abstract class TreeTableBoundColumn : TreeTableColumn {
		private Binding _binding;
		private Binding _groupBinding;

		internal Binding GetDisplayBinding(object data) {
			// Group rows use GroupBinding when it is set. Otherwise a PropertyGroup in the tree
			// column shows its GroupName, and any other group falls back to Binding.
			if (Table.IsGroup(data)) {
				if (GroupBinding != null)
					return GroupBinding;
				else if ((data is PropertyGroup) && IsTreeColumn)
					return new Binding("GroupName");
			}

			return Binding;
		}

		public Binding Binding {
			get { return _binding; }
			set {
				if (_binding != value) {
					_binding = value;
					if (_binding != null) {
						// The assigned Binding object itself is switched to TwoWay, so the
						// caller's instance changes too.
						_binding.Mode = BindingMode.TwoWay;
					}
					if (Table != null) {
						Table.UpdateDisplayedRows();
					}
				}
			}
		}

		public Binding GroupBinding {
			get { return _groupBinding; }
			set {
				if (_groupBinding != value) {
					_groupBinding = value;
					if (_groupBinding != null) {
						_groupBinding.Mode = BindingMode.TwoWay;
					}
					if (Table != null) {
						Table.UpdateDisplayedRows();
					}
				}
			}
		}

		public override bool IsRowEditable(int row) {
			if (IsReadOnly || Table == null)
				return false;

			object data = Table.GetValueAt(row);
			Binding binding = GetDisplayBinding(data);
			// A row is editable only when the column isn't read-only, the path is writable on that
			// row's item, and the base checks plus QueryRowEditable handlers agree.
			if (PropertyUtil.IsBindingReadOnly(binding, data))
				return false;

			return base.IsRowEditable(row);
		}

		public override bool SupportsSorting {
			get { return Binding != null; }
		}

		public override IComparer<object> GetSortComparer(SortDirection direction) {
			if (Binding == null)
				return null;
			else {
				return new BindingComparer(Binding, direction);
			}
		}

		protected internal override void PrepareRowForDisplay(TreeTableRow row) {
			TreeTableCell cell = row.GetCell(Index);
			if (cell != null) {
				Binding binding = GetDisplayBinding(row.DataContext);
				// With no binding, the cell is left unbound.
				if(binding != null)
					BindElement(cell, binding);
			}
			base.PrepareRowForDisplay(row);
		}

		protected abstract void BindElement(TreeTableCell cell, Binding binding);
	}
}
