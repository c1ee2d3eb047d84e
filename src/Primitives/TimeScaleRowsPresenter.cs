/*
 * Stacks the time scale's rows top to bottom, splitting the available height evenly among them.
 * Measure hides the grid line of the first row, shows it on the others and gives each row an equal
 * share; arrange hands out heights so that rounding leaves no gap or overflow at the bottom.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace ILOG.Controls.Gantt.Primitives {
    /// <summary>
    /// This class represents the container that arranges and presents the TimeScaleRow instances of a TimeScale.
    /// </summary>
    public sealed class TimeScaleRowsPresenter : Panel {
        
        /// <summary>
        /// Builds a presenter for TimeScaleRow instances.
        /// </summary>
        public TimeScaleRowsPresenter(){
        }

        internal TimeScale TimeScale { get; set; }

        protected override Size ArrangeOverride(Size finalSize) {
            if (TimeScale == null || TimeScale.Rows.Count == 0)
                return base.ArrangeOverride(finalSize);

            int n = TimeScale.Rows.Count;
            bool layoutRounding = base.UseLayoutRounding;
            double totalHeight = 0.0;
            double rowHeight;
            foreach (TimeScaleRow row in TimeScale.Rows) {
                // Each row takes an even share of the height still left, so rounding differences
                // are absorbed by later rows: with 100 pixels, 3 rows and rounding on, heights are
                // 33, then 34 (67 / 2 = 33.5 rounds to 34), then 33, totalling 100.
                rowHeight = (finalSize.Height - totalHeight) / n--;
                if(layoutRounding)
                    rowHeight = Math.Round(rowHeight);
                row.Arrange(new Rect(0, totalHeight, finalSize.Width, rowHeight));
                totalHeight += rowHeight;
            }
            return finalSize;
        }

        protected override Size MeasureOverride(Size availableSize) {
            // Infinite space yields zero size instead of being divided among rows.
            if (double.IsPositiveInfinity(availableSize.Width) || double.IsPositiveInfinity(availableSize.Height))
                return new Size(0, 0);
            if (TimeScale == null || TimeScale.Rows.Count == 0)
                return base.MeasureOverride(availableSize);

            double rowHeight = availableSize.Height / TimeScale.Rows.Count;
            bool first = true;
            foreach (TimeScaleRow row in TimeScale.Rows) {
                if (first)
                    row.SetGridLineVisibility(false);
                else
                    row.SetGridLineVisibility(true);
                row.Measure(new Size(availableSize.Width, rowHeight));
                first = false;
            }
            return new Size(availableSize.Width, availableSize.Height);
        }

    }
}
