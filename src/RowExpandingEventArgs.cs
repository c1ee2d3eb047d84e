using System;

namespace ILOG.Controls.Gantt
{
  /// <summary>
  /// Provides data for the <see cref="TreeTable.RowCollapsing"/> and <see cref="TreeTable.RowExpanding"/> events.
  /// </summary>
  public class RowExpandingEventArgs : EventArgs
  {
    /// <summary>
    /// Gets the item which is being expanded.
    /// </summary>
    public object Item { get; internal set; }

    /// <summary>
    /// Gets or sets whether the collapse or expand process will be cancelled.
    /// </summary>
    public bool Cancel { get; set; }
  }

  /// <summary>
  /// Provides data for the <see cref="TreeTable.RowCollapsed"/> and <see cref="TreeTable.RowExpanded"/> events.
  /// </summary>
  public class RowExpandedEventArgs : EventArgs
  {
    /// <summary>
    /// Gets the item that has been expanded.
    /// </summary>
    public object Item { get; internal set; }
  }
}
