/*
 * Lays out constraint links over the whole area given to it and clips them to that area. Infinite
 * space measures as zero size; otherwise each link is measured with the full space. Arrange
 * resizes the clip, asks the owning task sheet to update its displayed rows and scroll, and then
 * arranges each link across the full rectangle.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;

namespace ILOG.Controls.Gantt.Primitives {
    /// <summary>
    /// This class represents the container that arranges and presents the ConstraintLink
    /// instances in a GanttSheet.
    /// </summary>
    public sealed class ConstraintsPresenter : Panel {
        /// <summary>
        /// Assigned to Clip once in the constructor; ArrangeOverride only changes its Rect.
        /// </summary>
        private RectangleGeometry clipGeometry = new RectangleGeometry();

        public ConstraintsPresenter() {
            Clip = clipGeometry;
        }

        /// <summary>
        /// Gets the GanttSheet that owns this presenter.
        /// </summary>
        internal TaskSheet OwningTaskSheet { get; set; }

        protected override Size MeasureOverride(Size availableSize) {
            if (double.IsInfinity(availableSize.Width) || double.IsInfinity(availableSize.Height)) {
                return new Size(0, 0);
            }
            foreach (ConstraintLink child in Children) {
                child.Measure(availableSize);
            }
            return availableSize;
        }

        protected override Size ArrangeOverride(Size finalSize) {
            Rect arrangeRect = new Rect(0, 0, finalSize.Width, finalSize.Height);
            clipGeometry.Rect = arrangeRect;
            OwningTaskSheet.UpdateDisplayedRowsAndScroll();
            foreach (ConstraintLink linkControl in Children) {
                linkControl.Arrange(arrangeRect);
            }
            return finalSize;
        }
    }
}
