using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ILOG.Controls.Gantt.Primitives
{
    /// <summary>
    /// Class representing the panel hosting a TreeTabel column headers collection
    /// </summary>
    public class TreeTableColumnHeadersPresenter : Panel
    {
        private RectangleGeometry clipGeometry = new RectangleGeometry();

        public TreeTableColumnHeadersPresenter()
            : base()
        {
            // Clipping to the panel's bounds hides headers that are shifted outside it by
            // horizontal scrolling.
            this.Clip = this.clipGeometry;
        }

        /// <summary>
        /// The owning TreeTable control.
        /// </summary>
        internal TreeTable Table
        {
            get;
            set;
        }

        /// <summary>
        /// Get the ordered set of header to use.
        /// </summary>
        internal IEnumerable<TreeTableColumnHeader> GetOrderedHeaders()
        {
            // Header order follows DisplayedColumns. Table must be set before calling this.
            foreach (TreeTableColumn column in this.Table.DisplayedColumns)
            {
                yield return column.ColumnHeader;
            }
        }

        /// <summary>
        /// Compute the arrangement of this control's children.
        /// </summary>
        /// <param name="finalSize">The size and position in which to place elements.</param>
        /// <returns>
        /// Returns the actual rendered size of this panel.
        /// </returns>
        /// <remarks>
        /// It is recommended that ArrangeOverride should be implemented so that 
        /// it will process an arrangement for any style-based values or behaviors 
        /// that may have been specified on any particular child elements.
        ///  For example, an item within a panel might be restyled to be rendered 
        /// with a significantly different Width, Height, or Margin property value.
        /// </remarks>
        protected override Size ArrangeOverride(Size finalSize)
        {
            // The clip is updated before the null check, so it tracks the size even without a
            // table.
            this.clipGeometry.Rect = new Rect(0, 0, finalSize.Width, finalSize.Height);
            if (this.Table == null)
            {
                return base.ArrangeOverride(finalSize);
            }
            // Headers start at minus the scroll offset. Example: offset 50 and widths 100 and 80
            // place the headers at -50 and 50, and the width returned is 130.
            double x = - this.Table.HorizontalOffset;
            foreach (TreeTableColumnHeader column in this.GetOrderedHeaders())
            {
                if (column != null)
                {
                    column.Arrange(new Rect(x, 0 , column.OwningColumn.Width, finalSize.Height));
                    x += column.OwningColumn.Width;
                }
            }
            return new Size(x, this.Table.ColumnHeaderHeight);
        }

        /// <summary>
        /// When overridden in a derived class, measures the size in layout 
        /// required for child elements and determines a size for the 
        /// System.Windows.FrameworkElement derived class.
        /// </summary>
        /// <param name="availableSize">The available size that parent elements can give the child elements.</param>
        /// <returns>
        /// The size that this element determines it needs during layout, based on its 
        /// calculations of child element sizes.
        /// </returns>
        protected override Size MeasureOverride(Size availableSize)
        {
            if (this.Table == null)
            {
                return Size.Empty;
            }
            double x = - this.Table.HorizontalOffset;
            foreach (TreeTableColumnHeader column in this.GetOrderedHeaders())
            {
                if (column != null)
                {
                    // Each header is measured at its column width and the table's header height,
                    // whatever availableSize is.
                    column.Measure(new Size(column.OwningColumn.Width, this.Table.ColumnHeaderHeight));
                    x += column.OwningColumn.Width;
                }
            }
            return new Size(x, this.Table.ColumnHeaderHeight);
        }
    }
}
