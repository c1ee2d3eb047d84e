/*
 * Carries the column that was moved by a reorder.
 */
using System;

namespace ILOG.Controls.Gantt {
	public class TableColumnReorderedEventArgs : EventArgs {
		public TreeTableColumn Column { get; internal set; }
	}
}
