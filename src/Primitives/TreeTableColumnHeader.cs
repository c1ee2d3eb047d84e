// --------------------------------------------------------------------------------------------------------------------
// TreeTableColumnHeader.cs
// ILOG.Controls.Gantt.Primitives
// --------------------------------------------------------------------------------------------------------------------

using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace ILOG.Controls.Gantt.Primitives
{
    ///<summary>
    /// Represents a TreeTableColumn header.
    ///</summary>
    [TemplateVisualState(Name = "Normal", GroupName = "CommonStates")]
    [TemplateVisualState(Name = "MouseOver", GroupName = "CommonStates")]
    [TemplateVisualState(Name = "AscendingSort", GroupName = "SortStates")]
    [TemplateVisualState(Name = "DescendingSort", GroupName = "SortStates")]
    [TemplateVisualState(Name = "NotSorted", GroupName = "SortStates")]
    public class TreeTableColumnHeader : ContentControl
    {
        #region SortDirection

        ///<summary>
        /// Gets or sets the sort direction of the column.
        ///</summary>
        public SortDirection SortDirection
        {
            get { return (SortDirection)GetValue(SortDirectionProperty); }
            set { SetValue(SortDirectionProperty, value); }
        }

        ///<summary>
        /// Identifies the <see cref="SortDirection"/> dependency property.
        ///</summary>
        public static readonly DependencyProperty SortDirectionProperty =
            DependencyProperty.Register("SortDirection", typeof(SortDirection), typeof(TreeTableColumnHeader),
                new PropertyMetadata(ILOG.Controls.Gantt.SortDirection.None, SortDirectionChanged));

        /// <summary>
        /// The callback is registered only for this type, so the cast holds. Changes to the sort
        /// direction switch the visual state without a transition.
        /// </summary>
        private static void SortDirectionChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            TreeTableColumnHeader header = obj as TreeTableColumnHeader;
            header.SetSortedVisualState((SortDirection)e.NewValue, false);
        }

        /// <summary>
        /// _hasSortDirectionState holds the last sort state that was applied, and GoToState runs
        /// only when the direction differs from it. The cache changes only when GoToState reports
        /// success, so a failed switch is tried again on the next change. Because the cache starts
        /// at None, setting None before any other value requests no state.
        /// </summary>
        private void SetSortedVisualState(SortDirection value, bool useTransition)
        {
            if (_hasSortDirectionState != value)
            {
                string sortStateName;
                switch (value)
                {
                    case ILOG.Controls.Gantt.SortDirection.Ascending:
                        sortStateName = StateAscendingSort;
                        break;
                    case ILOG.Controls.Gantt.SortDirection.Descending:
                        sortStateName = StateDescendingSort;
                        break;
                    default:
                        sortStateName = StateNotSorted;
                        break;
                }

                if (VisualStateManager.GoToState(this, sortStateName, useTransition))
                {
                    _hasSortDirectionState = value;
                }
            }
        }
        #endregion SortDirection

        #region VisualState
        /// <summary>
        /// DefaultStyleKey selects this type's default template. The handlers run the press, move
        /// and release sequence for sorting, resizing and reordering, and losing capture resets
        /// that sequence.
        /// </summary>
        public TreeTableColumnHeader()
        {
            DefaultStyleKey = typeof(TreeTableColumnHeader);
            MouseLeftButtonDown += TableColumnHeader_MouseLeftButtonDown;
            MouseMove += TableColumnHeader_MouseMove;
            MouseLeftButtonUp += TableColumnHeader_MouseLeftButtonUp;
            MouseEnter += TableColumnHeader_OnMouseEnter;
            MouseLeave += TableColumnHeader_OnMouseLeave;
            LostMouseCapture += TableColumnHeader_LostMouseCapture;
        }

        private const string CommonGroup = "CommonStates";
        private const string StateNormal = "Normal";
        private const string StateMouseOver = "MouseOver";
        private const string SortGroup = "SortStates";
        private const string StateNotSorted = "NotSorted";
        private const string StateAscendingSort = "AscendingSort";
        private const string StateDescendingSort = "DescendingSort";
        private SortDirection _hasSortDirectionState = ILOG.Controls.Gantt.SortDirection.None;

        #endregion VisualState

        #region Column
        /// <summary>
        /// Gets the <see cref="TreeTableColumn"/> associated with this TreeTableColumnHeader.
        /// </summary>
        public TreeTableColumn OwningColumn { get; internal set; }

        /// <summary>
        /// Null while no column owns this header; the mouse handlers check OwningColumn before they
        /// use this.
        /// </summary>
        internal TreeTable OwningTable
        {
            get
            {
                return OwningColumn != null ? OwningColumn.Table : null;
            }
        }

        /// <summary>
        /// Each permission needs both the table-wide flag and the column's own flag, and sorting
        /// also needs SupportsSorting. These read column.Table, so the column must belong to a
        /// table.
        /// </summary>
        private static bool CanSort(TreeTableColumn column)
        {
            return column.Table.CanSortColumns && column.SupportsSorting && column.CanSort;
        }

        private static bool CanResize(TreeTableColumn column)
        {
            return column.Table.CanResizeColumns && column.CanResize;
        }

        private static bool CanReorder(TreeTableColumn column)
        {
            return column.Table.CanReorderColumns && column.CanReorder;
        }
        #endregion Column

        #region Mouse Drag
        #region EventHandler
        /// <summary>
        /// Presses that are already handled, or that land on a disabled or unowned header, are
        /// ignored. The handled flag is passed by ref and written back to the event.
        /// </summary>
        void TableColumnHeader_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (OwningColumn != null && !e.Handled && IsEnabled)
            {
                bool handled = e.Handled;
                OnMouseLeftButtonDown(ref handled, e.GetPosition(this));
                e.Handled = handled;
            }
        }

        /// <summary>
        /// Takes the position relative to this header and relative to the root (GetPosition(null));
        /// the handled result is not written back to the event.
        /// </summary>
        void TableColumnHeader_MouseMove(object sender, MouseEventArgs e)
        {
            if (OwningColumn != null && IsEnabled)
            {
                Point mouse = e.GetPosition(this);
                Point mouseInGrid = e.GetPosition(null);

                bool handled = false;
                OnMouseMove(ref handled, mouse, mouseInGrid);
            }
        }

        void TableColumnHeader_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (OwningColumn != null && !e.Handled && IsEnabled)
            {
                Point mousePosition = e.GetPosition(this);
                bool handled = e.Handled;
                OnMouseLeftButtonUp(ref handled, mousePosition);
                e.Handled = handled;
            }
        }
        #endregion EventHandler

        private void OnMouseLeftButtonDown(ref bool handled, Point mousePosition)
        {
            // Capture keeps move and release events coming to this header while the button is
            // down, even when the pointer leaves it.
            CaptureMouse();

            _dragMode = DragMode.MouseDown;
            _lastMousePosition = this.Translate(OwningTable, mousePosition);

            TreeTableColumn draggedColumn = OwningColumn;
            TreeTableColumn previousColumn = OwningTable.ColumnsInternal.GetPreviousDisplayedColumn(draggedColumn);

            // _draggedColumn is static and shared by all headers, so a resize target is chosen
            // only when no header already holds one.
            if (_draggedColumn == null)
            {
                // The grip is _dragAreaSize (5) pixels wide at each edge. With ActualWidth 100, a
                // press at X 97 (100 − 97 = 3) resizes this column, and a press at X 3 resizes the
                // previous displayed column. The first header has no left grip.
                if (ActualWidth - mousePosition.X <= _dragAreaSize)
                {
                    _draggedColumn = draggedColumn;
                }
                else if (mousePosition.X <= _dragAreaSize && previousColumn != null)
                {
                    _draggedColumn = previousColumn;
                }
                if (_draggedColumn != null && CanResize(_draggedColumn))
                {
                    _dragMode = DragMode.Resize;
                }
                else
                {
                    // A press outside a grip, or on a column that cannot be resized, stays in
                    // MouseDown mode and can later become a click, a drag or a reorder.
                    _draggedColumn = null;
                }
            }

            if (_dragMode == DragMode.Resize)
            {
                // The start point, the width and the table's scroll offset are kept so that each
                // move computes the width from the press, not from the previous move.
                _dragStartPoint = _lastMousePosition;
                _widthBeforeDrag = _draggedColumn.Width;
                _horizontalOffsetBeforeDrag = OwningTable.HorizontalOffset;
                handled = true;
            }
        }

        private void OnMouseMove(ref bool handled, Point mousePosition, Point mousePositionGridParent)
        {
            Point mouseInHeaders = this.Translate(OwningTable.ColumnHeaders, mousePosition);
            Point mouse = this.Translate(OwningTable, mousePosition);

            if (_dragMode == DragMode.Resize)
            {
                //the column being dragged
                double dragPixels = mouse.X - _dragStartPoint.X;
                // A MaxWidth of zero or less means there is no upper limit.
                double maxWidth = _draggedColumn.MaxWidth > 0 ? _draggedColumn.MaxWidth : Double.PositiveInfinity;

                // Clamps the new width: with a width of 80 before the drag, the pointer moved +30
                // and MaxWidth 100, the result is min(100, max(MinWidth, 110)) = 100. If MinWidth
                // is larger than MaxWidth, the Max on the next assignment makes MinWidth win.
                double targetWidth = Math.Min(maxWidth, Math.Max(_draggedColumn.MinWidth, _widthBeforeDrag + dragPixels));
                if (targetWidth != _draggedColumn.Width)
                {
                    _draggedColumn.Width = Math.Max(_draggedColumn.MinWidth, targetWidth);
                    // After each width change, the scroll offset is set back to its value at the
                    // press.
                    OwningTable.UpdateHorizontalOffset(_horizontalOffsetBeforeDrag);
                }

                handled = true;
            }
            else if (_dragMode == DragMode.MouseDown && _draggedColumn == null &&
                     ActualWidth - mousePosition.X > _dragAreaSize &&
                     mousePosition.X > _dragAreaSize)
            {
                // DragStarted is raised even when the column cannot be reordered; its delta is
                // measured from the press point.
                DragStartedEventArgs started = new DragStartedEventArgs(mouse.X - _lastMousePosition.X, mouse.Y - _lastMousePosition.Y);
                OwningTable.OnColumnHeaderDragStarted(started);

                // A column that cannot be reordered leaves handled false, and the mode then
                // becomes Drag further down.
                handled = CanReorder(OwningColumn);
                if (handled)
                {
                    // clone of the ColumnHeader & clone of the Content
                    object content = (Content is FrameworkElement) ? String.Empty : Content;
                    TreeTableColumnHeader dragCopy = new TreeTableColumnHeader
                    {
                        OwningColumn = OwningColumn,
                        IsEnabled = false,
                        Content = content,
                        ContentTemplate = ContentTemplate,
                        HorizontalContentAlignment = HorizontalContentAlignment,
                        VerticalContentAlignment = VerticalContentAlignment
                    };
                    if (OwningTable.DragIndicatorStyle != null)
                    {
                        dragCopy.Style = OwningTable.DragIndicatorStyle;
                    }
                    // Sizes left unset on the copy and on the drop indicator are taken from this
                    // header's actual size, so the copy matches the header.
                    if (double.IsNaN(dragCopy.Width))
                    {
                        dragCopy.Width = ActualWidth;
                    }

                    if (double.IsNaN(dragCopy.Height))
                    {
                        dragCopy.Height = ActualHeight;
                    }

                    if (double.IsNaN(OwningTable.ColumnDropLocationIndicator.Height))
                    {
                        OwningTable.ColumnDropLocationIndicator.Height = ActualHeight;
                    }
                    TableColumnReorderingEventArgs reordering = new TableColumnReorderingEventArgs
                    {
                        Column = OwningColumn,
                        DropLocationIndicator = OwningTable.ColumnDropLocationIndicator,
                        DragIndicator = dragCopy
                    };
                    // Handlers may cancel, or may replace the drag or drop indicator; the code
                    // reads both indicators back from the arguments after the call.
                    OwningTable.OnColumnReordering(reordering);
                    // On cancel the mode stays MouseDown and _lastMousePosition is not updated, so
                    // the next move raises DragStarted and ColumnReordering again.
                    if (reordering.Cancel) return;

                    _draggedColumn = OwningColumn;
                    _dragMode = DragMode.Reorder;
                    _dragStartParentPoint = mousePositionGridParent;
                    // The press point in header coordinates, passed through the table's render
                    // transform, is used to offset the popup so the copy keeps its place under the
                    // pointer.
                    _dragStartPoint = OwningTable.RenderTransform.Transform(mousePosition);

                    // Each header has one popup, created on its first reorder and reused after
                    // that.
                    if (_reorderingPopup == null)
                    {
                        _reorderingPopup = new Popup();
                    }
                    _reorderingPopup.Child = reordering.DragIndicator;
                    _reorderingPopup.IsOpen = true;

                    if (reordering.DropLocationIndicator != null)
                    {
                        // The drop indicator popup is closed and sized here; each later move
                        // reopens it and positions it.
                        Popup indicatorPopup = OwningTable.ColumnDropLocationIndicatorPopup;
                        indicatorPopup.IsOpen = false;
                        indicatorPopup.Child = reordering.DropLocationIndicator;
                        indicatorPopup.Height = reordering.DropLocationIndicator.ActualHeight;
                        indicatorPopup.Width = reordering.DropLocationIndicator.ActualWidth;
                    }
                }
            }

            // Runs on the move that started the reorder and on every move after it.
            if (_dragMode == DragMode.Reorder)
            {
                //the column being dragged
                DragDeltaEventArgs changed = new DragDeltaEventArgs(mouse.X - _lastMousePosition.X, mouse.Y - _lastMousePosition.Y);
                OwningTable.OnColumnHeaderDragDelta(changed);

                // The copy follows the pointer horizontally, while its vertical offset stays fixed
                // at the row of the press.
                _reorderingPopup.HorizontalOffset = mousePositionGridParent.X - _dragStartPoint.X;
                _reorderingPopup.VerticalOffset = _dragStartParentPoint.Y - _dragStartPoint.Y;

                // Subtracting the pointer's position in the headers from its position in the root
                // gives the headers' origin in root coordinates. The clip, shifted by the popup
                // offset, keeps the copy inside the area of the table's cells and headers.
                Point gridTopLeft = OwningTable.RenderTransform.Transform(mouseInHeaders);
                double mouseOffsetX = mousePositionGridParent.X - gridTopLeft.X;
                double mouseOffsetY = mousePositionGridParent.Y - gridTopLeft.Y;
                double gridLocalHeight = OwningTable.CellsHeight + OwningTable.ColumnHeaders.ActualHeight;
                Point gridMostDownRight = OwningTable.RenderTransform.Transform(new Point(OwningTable.CellsWidth, gridLocalHeight));
                RectangleGeometry clip = new RectangleGeometry();
                clip.Rect = new Rect(
                    mouseOffsetX - _reorderingPopup.HorizontalOffset,
                    mouseOffsetY - _reorderingPopup.VerticalOffset,
                    gridMostDownRight.X,
                    gridMostDownRight.Y);
                _reorderingPopup.Child.Clip = clip;

                // When the copy is scaled, the clip gets the reciprocal scale, cancelling the
                // child's scale for the clip. A zero scale is skipped so there is no division by
                // zero.
                ScaleTransform childScaleTransform = _reorderingPopup.Child.RenderTransform as ScaleTransform;
                if (childScaleTransform != null
                    && childScaleTransform.ScaleY != 0
                    && childScaleTransform.ScaleX != 0)
                {
                    _reorderingPopup.Child.Clip.Transform = new ScaleTransform()
                    {
                        ScaleX = 1 / childScaleTransform.ScaleX,
                        ScaleY = 1 / childScaleTransform.ScaleY
                    };
                }

                if (OwningTable.ColumnDropLocationIndicator != null)
                {
                    Popup indicatorPopup = OwningTable.ColumnDropLocationIndicatorPopup;
                    // An index of -1 hides the indicator; Columns.Count places it at the right
                    // edge of the last displayed header; any other index places it at the left
                    // edge of that displayed column's header.
                    _dropColumnIndex = GetReorderingTargetColumnIndex(mousePosition);

                    if (_dropColumnIndex == -1)
                    {
                        indicatorPopup.IsOpen = false;
                    }
                    else if (_dropColumnIndex == OwningTable.Columns.Count)
                    {
                        //left part of last displayed column
                        TreeTableColumn last = OwningTable.DisplayedColumns.Last();
                        Point lastColumnPosition = OwningTable.RenderTransform.Transform(this.Translate(last.ColumnHeader, mousePosition));
                        indicatorPopup.IsOpen = true;
                        indicatorPopup.HorizontalOffset = mousePositionGridParent.X - lastColumnPosition.X + last.ColumnHeader.ActualWidth;
                        indicatorPopup.VerticalOffset = mousePositionGridParent.Y - lastColumnPosition.Y;
                    }
                    else
                    {
                        //left part of a found column
                        TreeTableColumn column = OwningTable.DisplayedColumns[_dropColumnIndex];
                        Point columnPosition = OwningTable.RenderTransform.Transform(this.Translate(column.ColumnHeader, mousePosition));
                        indicatorPopup.IsOpen = true;
                        indicatorPopup.HorizontalOffset = mousePositionGridParent.X - columnPosition.X;
                        indicatorPopup.VerticalOffset = mousePositionGridParent.Y - columnPosition.Y;
                    }

                    //check if the pop up is not located outside the grid's fractional area
                    if (indicatorPopup.HorizontalOffset < mouseOffsetX
                        || indicatorPopup.HorizontalOffset > mouseOffsetX + gridMostDownRight.X)
                    {
                        //the top left point of the indicator popup is not within the grid
                        indicatorPopup.IsOpen = false;
                    }
                }


                handled = true;
            }
            else if (_dragMode == DragMode.MouseDown)
            {
                _dragMode = DragMode.Drag;
            }
            // Updated after every move, so the drag deltas are measured from the previous move.
            _lastMousePosition = mouse;

            UpdateCursor(mousePosition);
        }

        internal Point Translate(UIElement toElement, Point fromPoint)
        {
            return TransformToVisual(toElement).Transform(fromPoint);
        }

        /// <summary>
        /// True when the pointer is left of the element's horizontal middle.
        /// </summary>
        private bool IsReorderTargeted(Point mousePosition, FrameworkElement element)
        {
            return Translate(element, mousePosition).X < element.ActualWidth / 2;
        }

        /// <summary>
        /// Only X is tested, and both edges are excluded.
        /// </summary>
        internal bool Within(Point referencePoint, FrameworkElement targetElement)
        {
            Point relativePosition = TransformToVisual(targetElement).Transform(referencePoint);
            return relativePosition.X > 0 && relativePosition.X < targetElement.ActualWidth;
        }

        /// <summary>
        /// The result is the first header in display order whose left half lies right of the
        /// pointer. With three headers 100 wide, a pointer at X 130 gives DisplayIndex 1, and X 160
        /// gives 2 (the third header's relative X is −40).
        /// </summary>
        private int GetReorderingTargetColumnIndex(Point mousePosition)
        {
            if (!Within(mousePosition, OwningTable) || !Within(mousePosition, OwningTable.ColumnHeaders))
            {
                return -1;
            }
            TreeTableColumnHeader targetHeader = OwningTable.ColumnHeaders.GetOrderedHeaders().
                FirstOrDefault(h => IsReorderTargeted(mousePosition, h));
            if (targetHeader != null)
            {
                return targetHeader.OwningColumn.DisplayIndex;
            }
            // When the pointer is past the middle of the last header, the result is Columns.Count,
            // meaning after the last column.
            return OwningTable.Columns.Count;
        }

        /// <summary>
        /// Changes the cursor only when idle. Over a grip whose column may be resized, it shows the
        /// horizontal resize cursor; elsewhere it shows the arrow.
        /// </summary>
        private void UpdateCursor(Point mousePosition)
        {
            if (_dragMode == DragMode.None)
            {
                double mouseX = mousePosition.X;
                double mouseInvertedX = ActualWidth - mouseX;

                TreeTableColumn column = OwningColumn;
                TreeTableColumn previousColumn = OwningTable.ColumnsInternal.GetPreviousDisplayedColumn(column);

                if (mouseInvertedX <= _dragAreaSize && column != null && CanResize(column))
                {
                    Cursor = Cursors.SizeWE;
                }
                else if (mouseX <= _dragAreaSize && previousColumn != null && CanResize(previousColumn))
                {
                    Cursor = Cursors.SizeWE;
                }
                else
                {
                    Cursor = Cursors.Arrow;
                }
            }
        }
        #endregion Mouse Drag

        #region Sorting
        /// <summary>
        /// The cycle goes None, then Descending, then None. Ascending, set from code, goes to
        /// Descending. The result is never Ascending.
        /// </summary>
        private static SortDirection GetNextSortDirection(SortDirection direction)
        {
            if (direction == ILOG.Controls.Gantt.SortDirection.None)
                direction = ILOG.Controls.Gantt.SortDirection.Descending;
            else if (direction == ILOG.Controls.Gantt.SortDirection.Descending)
                direction = ILOG.Controls.Gantt.SortDirection.None;
            else
                direction = ILOG.Controls.Gantt.SortDirection.Descending;
            return direction;
        }
        #endregion Sorting

        #region End management
        /// <summary>
        /// Finishes the press according to its mode. A press with no movement is a click: it makes
        /// the column current and advances its sort. A reorder moves the column, and both a reorder
        /// and a plain drag raise DragCompleted. A resize needs nothing more.
        /// </summary>
        internal void OnMouseLeftButtonUp(ref bool handled, Point mousePosition)
        {
            if (!handled)
            {
                if (_dragMode == DragMode.MouseDown)
                {
                    // The current column is set from Index, not from DisplayIndex.
                    OwningTable.CurrentColumn = OwningColumn.Index;

                    if (CanSort(OwningColumn))
                    {
                        // Sort descending by default
                        // Sort indeterminately if already sorted descending
                        OwningTable.SortByColumn(OwningColumn,
                            GetNextSortDirection(OwningColumn.SortDirection));
                    }
                }
                else if (_dragMode == DragMode.Reorder)
                {
                    if (_dropColumnIndex != -1)
                    {
                        // The column leaves its old slot first, so drops to its right shift down
                        // by one: DisplayIndex 1 dropped at index 4 ends at 3, and a drop at
                        // Columns.Count ends at Count − 1, the last place.
                        if (_dropColumnIndex > OwningColumn.DisplayIndex) _dropColumnIndex--;
                        OwningColumn.DisplayIndex = _dropColumnIndex;
                        OwningTable.OnColumnReordered(new TableColumnReorderedEventArgs { Column = OwningColumn });
                    }
                    {
                        // DragCompleted is raised whether or not the column moved; its delta is
                        // measured from the stored start point.
                        DragCompletedEventArgs completed = new DragCompletedEventArgs(
                            mousePosition.X - _dragStartPoint.X,
                            mousePosition.Y - _dragStartPoint.Y, false);
                        OwningTable.OnColumnHeaderDragCompleted(completed);
                    }
                }
                else if (_dragMode == DragMode.Drag)
                {
                    OwningTable.OnColumnHeaderDragCompleted(new DragCompletedEventArgs(0, 0, false));
                }
                UpdateCursor(mousePosition);

                // Releasing capture raises LostMouseCapture, which resets the drag state and
                // closes the popups.
                ReleaseMouseCapture();
                handled = true;
            }
        }
        #endregion End management

        #region mouse management
        private void TableColumnHeader_OnMouseLeave(object sender, MouseEventArgs e)
        {
            // Hover states apply only to sortable columns, and never during a press or drag.
            if (OwningColumn != null && _dragMode == DragMode.None && CanSort(OwningColumn))
                VisualStateManager.GoToState(this, StateNormal, true);

        }

        private void TableColumnHeader_OnMouseEnter(object sender, MouseEventArgs e)
        {
            if (OwningColumn != null && _dragMode == DragMode.None && CanSort(OwningColumn))
                VisualStateManager.GoToState(this, StateMouseOver, true);

        }
        #endregion mouse management

        #region attributes
        //Attributes
        private static double _dragAreaSize = 5;
        /// <summary>
        /// These fields are static, so every header shares one value for each: one resize target,
        /// one start width, one last pointer position and one scroll offset.
        /// </summary>
        private static TreeTableColumn _draggedColumn;
        private static double _widthBeforeDrag;
        private static Point _lastMousePosition;
        private static double _horizontalOffsetBeforeDrag;

        /// <summary>
        /// None is idle, and MouseDown is pressed but not yet moved. Resize is set at a press on a
        /// grip; Drag and Reorder are set on the first move.
        /// </summary>
        private enum DragMode
        {
            None,
            MouseDown,
            Drag,
            Resize,
            Reorder
        }

        /// <summary>
        /// Drag state kept for each header separately, unlike the static fields above.
        /// </summary>
        private DragMode _dragMode;
        private Point _dragStartPoint;
        private Point _dragStartParentPoint;
        private Popup _reorderingPopup;
        /// <summary>
        /// -1 means there is no drop target; Columns.Count means after the last column.
        /// </summary>
        private int _dropColumnIndex;
        #endregion attributes

        #region LostMouseCapture
        /// <summary>
        /// Runs on any loss of capture, including the release in OnMouseLeftButtonUp. It returns
        /// the header to idle and hides both popups.
        /// </summary>
        void TableColumnHeader_LostMouseCapture(object sender, MouseEventArgs e)
        {
            _dragMode = DragMode.None;
            _draggedColumn = null;
            _dropColumnIndex = -1;
            if (_reorderingPopup != null) _reorderingPopup.IsOpen = false;
            if (OwningTable != null) OwningTable.ColumnDropLocationIndicatorPopup.IsOpen = false;
        }
        #endregion LostMouseCapture
    }
}
