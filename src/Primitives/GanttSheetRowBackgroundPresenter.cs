/*
 * Stacks the row background elements vertically for a Gantt sheet. The owning sheet adds and
 * removes each row's background through RowAdded, RowRemoved and RemoveAllRows. Measure sums the
 * children's heights at the available width. Arrange takes its order from the sheet's
 * DisplayedRows, not from the Children order, so every displayed row's background must already be
 * a measured child.
 */
namespace ILOG.Controls.Gantt.Primitives
{
    using System;
    using System.Windows;
    using System.Windows.Controls;

    public class GanttSheetRowBackgroundPresenter : Panel
    {
        public GanttSheetRowBackgroundPresenter()
        { }

        internal GanttSheet OwningGanttSheet { get; set; }

        protected override Size ArrangeOverride(Size finalSize)
        {
            // With zero height or no owning sheet, nothing is placed here and the base arrange
            // result is returned.
            if (finalSize.Height == 0 || this.OwningGanttSheet == null)
                return base.ArrangeOverride(finalSize);

            double offset = 0;
            double width = finalSize.Width;
            // Each background sits directly below the previous one at full width. For example,
            // heights 20 and 25 give tops of 0 and 20 and an offset of 45.
            foreach (GanttSheetRow row in this.OwningGanttSheet.DisplayedRows)
            {
                GanttSheetRowBackground background = row.RowBackgroundUI;
                double height = background.DesiredSize.Height;
                background.Arrange(new Rect(0, offset, width, height));
                offset += height;
            }
            // Returns the stacked height when the rows are taller than the final height, so the
            // content is not reported as shorter than it is.
            return new Size(finalSize.Width, Math.Max(offset, finalSize.Height));
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            double height = 0;
            double width = 0;
            if (this.Children.Count == 0)
                return new Size(0, 0);
            foreach (UIElement background in this.Children)
            {
                // Infinite height lets each background report its natural height while its width
                // stays bounded.
                background.Measure(new Size(availableSize.Width, double.PositiveInfinity));
                height += background.DesiredSize.Height;
                width = Math.Max(width, background.DesiredSize.Width);
            }
            return new Size(width, height);
        }

        internal void RowAdded(GanttSheetRow row)
        {
            GanttSheetRowBackground background = row.RowBackgroundUI;
            this.Children.Add(background);
        }

        internal void RowRemoved(GanttSheetRow row)
        {
            GanttSheetRowBackground background = row.RowBackgroundUI;
            this.Children.Remove(background);
        }

        internal void RemoveAllRows()
        {
            this.Children.Clear();
        }
    }
}
