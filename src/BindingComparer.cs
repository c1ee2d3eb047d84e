/*
 * Orders data items for a table sort by reading each item's value through the binding path with
 * BindingControl.GetValue and comparing those values. Null values come first, and the sign is
 * reversed for a descending direction.
 */
using System;
using System.Collections.Generic;
using System.Windows.Data;

namespace ILOG.Controls.Gantt {
	/// <summary>
	/// An implementation of IComparer for comparing rows in a TreeTable.
	/// The items are compared through a Binding.
	/// </summary>
	class BindingComparer : IComparer<object> {
		private Binding _binding;
		private SortDirection _direction;

		public BindingComparer(Binding binding, SortDirection direction) {
			_binding = binding;
			_direction = direction;
		}

		#region IComparer<object> Members

		public int Compare(object x, object y) {
			// With no direction, every pair compares equal.
			if (_direction == SortDirection.None) {
				return 0;
			}

			if (x.GetType() != y.GetType()) {
				throw new InvalidCastException("Cannot compare objects of different types !");
			}

			object xValue = BindingControl.GetValue(x, _binding);
			object yValue = BindingControl.GetValue(y, _binding);

			int result;

			// In ascending order, a null value sorts before any non-null value, and two nulls tie.
			if (xValue == null) {
				result = yValue == null ? 0 : -1;
			} else if (yValue == null) {
				result = 1;
			} else {
				if (xValue is IComparable && xValue.GetType() == yValue.GetType()) {
					result = ((IComparable)xValue).CompareTo(yValue);
				} else {
					string sxValue = xValue.ToString();
					string syValue = yValue.ToString();
					result = String.Compare(sxValue, syValue, StringComparison.Ordinal);
				}
			}

			return _direction == SortDirection.Descending ? -result : result;
		}

		#endregion
	}
}
