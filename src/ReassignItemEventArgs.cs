using System;

namespace ILOG.Controls.Gantt
{
	//
	// Summary:
	//     Provides information about the Microsoft Silverlight ScheduleSheet.ReassignItem
	//     event.
	public class ReassignItemEventArgs : EventArgs
	{
		//
		// Summary:
		//     Gets the item being reassigned.
		//
		// Returns:
		//     The item being reassigned.
		public object Item
		{
			get;
			internal set;
		}

		//
		// Summary:
		//     Gets the other item (can be a resource or task).
		//
		// Returns:
		//     The other item (can be a resource or task).
		public object ReassignmentDestination
		{
			// This is the row data object under the pointer when the drag ended. For a copy, it is
			// the last row that CanDropReservation accepted.
			get;
			internal set;
		}

		//
		// Summary:
		//     Gets a value that indicates whether the item is copied. If true, the item is
		//     copied,
		//
		// Returns:
		//     true if the item is copied; otherwise, false.
		public bool CopyItem
		{
			get;
			internal set;
		}

		/// <summary>
		/// The constructor and setters are internal, so only the library creates these arguments
		/// and handlers can only read them.
		/// </summary>
		internal ReassignItemEventArgs()
		{
		}
	}
}
