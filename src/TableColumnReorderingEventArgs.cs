/*
 * Carries the column about to move, a cancel flag, and replaceable drag indicator controls.
 */
using System;
using System.Windows.Controls;

namespace ILOG.Controls.Gantt {
	public class TableColumnReorderingEventArgs : EventArgs {
		public bool Cancel { get; set; }

		public TreeTableColumn Column { get; internal set; }

		public Control DropLocationIndicator { get; set; }

		public Control DragIndicator { get; set; }
	}
}
