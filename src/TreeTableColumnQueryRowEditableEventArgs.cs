/*
 * Lets QueryRowEditable handlers allow or block editing of one row index.
 */
using System;

namespace ILOG.Controls.Gantt {
	public class TreeTableColumnQueryRowEditableEventArgs : EventArgs {
		public int Row { get; internal set; }

		public bool CanEditRow { get; set; }
	}
}
