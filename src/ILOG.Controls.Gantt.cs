/*
 * Declares enumerations, two event interfaces and a generic delegate for the Gantt control and its
 * Primitives namespace; nothing here holds logic or state.
 */
using System;

namespace ILOG.Controls.Gantt
{
  public enum BarInteractionMode
  {
    None = 0,
    Move = 1,
    ResizeAtEnd = 2,
  }

  public enum BarMovingMode
  {
    ChangeStartOnly = 0,
    ChangeStartAndFinish = 1,
  }

  internal enum CollectionViewAction
  {
    Add = 0,
    Delete = 1,
    Move = 2,
    Reset = 3,
  }

  /// <summary>
  /// Reset and Sort are 0 and 1 here but 2 and 3 in CollectionViewRefreshPolicy, so converting
  /// between the two enums must go by name, not by casting the integer.
  /// </summary>
  internal enum CollectionViewRefreshAction
  {
    Reset = 0,
    Sort = 1,
    None = 2,
  }

  internal enum CollectionViewRefreshPolicy
  {
    None = 0,
    Auto = 1,
    Reset = 2,
    Sort = 3,
    Custom = 4,
  }

  public enum ConstraintType
  {
    StartToStart = 0,
    StartToEnd = 1,
    EndToStart = 2,
    EndToEnd = 3,
  }

  public enum HorizontalBarAlignment
  {
    Stretch = 0,
    Start = 1,
    End = 2,
  }

  /// <summary>
  /// Pairs a per-item change event with two plain events marking a change session's start and
  /// finish; nothing in this contract makes them come in pairs.
  /// </summary>
  public interface INotifyItemPropertyChanged
  {
    event EventHandler<ItemPropertyChangedEventArgs> ItemPropertyChanged;
    event EventHandler PropertyChangeSessionStarted;
    event EventHandler PropertyChangeSessionFinished;
  }

  /// <summary>
  /// Rows are reached both ways, by index through GetValueAt and by value through IndexOfRow;
  /// selection works on index intervals, and height is set per row or for all rows at once.
  /// </summary>
  internal interface IRowController
  {
    event EventHandler<RowControllerChangeEventArgs> RowControllerChanged;
    int RowCount { get; }
    object GetValueAt(int row);
    int IndexOfRow(object value);
    int FirstVisibleRow { get; set; }
    int CurrentRow { get; set; }
    void SetSelectionInterval(int index0, int index1);
    void AddSelectionInterval(int index0, int index1);
    void RemoveSelectionInterval(int index0, int index1);
    void SetSelected(int row, bool value);
    bool IsSelected(int row);
    int[] GetSelection();
    void ClearSelection();
    double GetRowHeight(int row);
    void SetRowHeight(int row, double height);
    void SetRowHeights(double height);
  }

  public delegate T Parent<T>(T obj);

  public enum ReassignmentMode
  {
    Free = 0,
    Automatic = 1,
    WithKeyboardOnly = 2,
  }

  public enum RowControllerAction
  {
    Scroll = 0,
    Add = 1,
    Delete = 2,
    Resize = 3,
    CurrentRow = 4,
    SelectionChanged = 5,
    Reset = 6,
  }

  /// <summary>
  /// None is the last member, so a default-initialized SortDirection is Ascending, not None.
  /// </summary>
  public enum SortDirection
  {
    Ascending = 0,
    Descending = 1,
    None = 2,
  }

  public enum TimeScaleRowPolicy
  {
    Manual = 0,
    OneRow = 1,
    TwoRows = 2,
  }

  /// <summary>
  /// Members run from longest span to shortest, so for values 0 to 12 a smaller number means a
  /// coarser unit; None, at 13, is outside that order.
  /// </summary>
  public enum TimeUnit
  {
    Century = 0,
    Decade = 1,
    Year = 2,
    HalfYear = 3,
    Quarter = 4,
    Month = 5,
    Week = 6,
    Day = 7,
    HalfDay = 8,
    Hour = 9,
    Minute = 10,
    Second = 11,
    Millisecond = 12,
    None = 13,
  }

  public enum TreeTableGridLinesVisibility
  {
    Vertical = 0,
    Horizontal = 1,
    All = 2,
    None = 3,
  }

  public enum TreeTableSelectionMode
  {
    Single = 0,
    Extended = 1,
  }
}

namespace ILOG.Controls.Gantt.Primitives {
  /// <summary>
  /// Identifies the state of an ExpandCollapseButton.
  /// </summary>
  public enum ExpandCollapseButtonMode
  {
    Expanded = 0,
    Collapsed = 1,
    Leaf = 2,
  }
}
