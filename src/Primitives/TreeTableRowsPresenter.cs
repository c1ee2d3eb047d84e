/*
 * Stacks the tree table's rows top to bottom at their desired sizes. Measure records the available
 * size on the owning table, lets it update its displayed rows and scroll, then measures every
 * child with unlimited space and reports the widest row and the summed heights; arrange places
 * only the rows the table lists as displayed.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace ILOG.Controls.Gantt.Primitives {
    /// <summary>
    /// This class represents the container that arranges and presents TreeTableRow instances in a TreeTable.
    /// </summary>
    public sealed class TreeTableRowsPresenter : Panel {

        /// <summary>
        /// Gets the TreeTable that owns this presenter object.
        /// </summary>
        internal TreeTable OwningTreeTable { get; set; }

        protected override Size ArrangeOverride(Size finalSize) {
            if (finalSize.Height == 0 || OwningTreeTable == null) {
                return base.ArrangeOverride(finalSize);
            }
            double totalHeight = 0.0;
            OwningTreeTable.UpdateDisplayedRowsAndScroll();
            foreach (TreeTableRow row in OwningTreeTable._displayedRows) {
                row.Arrange(new Rect(0, totalHeight, row.DesiredSize.Width, row.DesiredSize.Height));
                totalHeight += row.DesiredSize.Height;
            }

            // Reports at least the final height, more if the displayed rows are taller than the
            // space given.
            return new Size(finalSize.Width, Math.Max(totalHeight, finalSize.Height));
        }

        protected override Size MeasureOverride(Size availableSize) {
            // With no children the owning table is neither updated nor given the available size.
            if (Children.Count == 0) {
                return new Size(0, 0);
            }

            OwningTreeTable.RowsPresenterAvailableSize = availableSize;

            double cumulativeHeight = 0.0;
            double maxWidth = 0.0;
            OwningTreeTable.UpdateDisplayedRowsAndScroll();
            foreach (TreeTableRow row in Children) {
                row.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                cumulativeHeight += row.DesiredSize.Height;
                maxWidth = Math.Max(maxWidth, row.DesiredSize.Width);
            }
            return new Size(maxWidth, cumulativeHeight);
        }
    }
}
