/*
 * Row header that lets the user resize its row by dragging near the row's bottom edge, and that
 * shows whether its row is the current one through visual states. A left button press close to the
 * bottom, when the table allows resizing, records the start point and height and captures the
 * mouse; later mouse moves set the row height on the table, and releasing the button ends the
 * drag. When no drag is under way, mouse moves only switch the cursor to show the resize area.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ILOG.Controls.Gantt.Primitives;

namespace ILOG.Controls.Gantt.Primitives
{
    /// <summary>
    /// Represent a control which, according to its content, can be used :
    /// - as a row header, purely visual
    /// - as an editor element.
    /// </summary>
    [TemplateVisualState(Name = "NotCurrent", GroupName = "CurrentRowStates")]
    [TemplateVisualState(Name = "Current", GroupName = "CurrentRowStates")]
    public class TreeTableRowHeader : ContentControl
    {
        /// <summary>
        /// Width in pixels of the band above the row's bottom edge where a press starts a resize.
        /// </summary>
        private static double _dragAreaSize = 3;

        /// <summary>
        /// Press position in the owning row's coordinates, used as the base for the height change.
        /// </summary>
        private Point _dragStart;
        private bool _dragging = false;
        private double _rowHeightBeforeDrag;
        /// <summary>
        /// Last state applied, so a repeated call with the same value does not run the state change
        /// again.
        /// </summary>
        private bool _hasCurrentRowState = false;

        public TreeTableRowHeader()
            : base()
        {
            this.DefaultStyleKey = typeof(TreeTableRowHeader);
            this.MouseLeftButtonDown += OnMouseLeftButtonDown;
            this.MouseMove += OnMouseMove;
            this.MouseLeftButtonUp += OnMouseLeftButtonUp;
        }

        /// <summary>
        /// The row reading this item.
        /// </summary>
        internal TreeTableRow OwningRow
        {
            get;
            set;
        }

        internal TreeTable OwningTable
        {
            get
            {
                return (this.OwningRow == null) ? null : this.OwningRow.TreeTable;
            }
        }

        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_dragging)
            {
                _dragging = false;
                this.ReleaseMouseCapture();
            }
        }

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (_dragging && this.OwningTable != null)
            {
                Point pos = e.GetPosition(this.OwningRow);
                // New height is the start height plus the vertical mouse movement, never under 4;
                // for example height 20, press at y=18, mouse at y=30 gives 32.
                double height = Math.Max(4, _rowHeightBeforeDrag - _dragStart.Y + pos.Y);
                this.OwningTable.SetRowHeight(this.OwningRow.Index, height);
            }
            else
            {
                if (this.OwningRow != null && this.OwningTable != null && this.OwningTable.CanResizeRows)
                {
                    Point pos = e.GetPosition(this.OwningRow);
                    double bottomDiff = this.OwningRow.ActualHeight - pos.Y;
                    // The resize cursor shows only strictly inside the band above the bottom edge.
                    if (bottomDiff > 0 && bottomDiff < _dragAreaSize)
                    {
                        this.Cursor = Cursors.SizeNS;
                    }
                    else
                    {
                        this.Cursor = Cursors.Arrow;
                    }
                }
            }
        }


        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A press already handled elsewhere does not start a resize.
            if (this.OwningRow != null && this.OwningTable != null && this.OwningTable.CanResizeRows && ! e.Handled)
            {
                _dragStart = e.GetPosition(this.OwningRow);
                double bottomDiff = this.OwningRow.ActualHeight - _dragStart.Y;
                if (bottomDiff < _dragAreaSize)
                {
                    _rowHeightBeforeDrag = this.OwningTable.GetRowHeight(this.OwningRow.Index);
                    _dragging = true;
                    // Capturing the mouse keeps move and release events coming when the pointer
                    // leaves the header during the drag.
                    CaptureMouse();
                }
            }
        }

        /// <summary>
        /// Current row visual state
        /// </summary>
        /// <param name="value">Whether the row is the current one.</param>
        /// <param name="animate">If set to <c>true</c> [animate].</param>
        internal void SetCurrentRowVisualState(bool value, bool animate)
        {
            if (_hasCurrentRowState != value)
            {
                // The flag changes only when GoToState succeeds, so a state change that fails is
                // tried again on the next call.
                if (VisualStateManager.GoToState(this,
                    value ? "Current" : "NotCurrent", animate))
                {
                    _hasCurrentRowState = value;
                }
            }
        }
    }
}
