/*
 * Lays out an owning Gantt sheet's rows as a vertical stack clipped to the panel's own bounds, and
 * keeps a row background presenter in step as rows are added or removed. Measure adds up the
 * desired heights of the child rows. Arrange first asks the owning sheet to refresh its displayed
 * rows, then stacks those rows from the top.
 */
using System;

using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ILOG.Controls.Gantt.Primitives
{
	public sealed class GanttSheetRowsPresenter : Panel
	{
		#region Init

		public GanttSheetRowsPresenter()
		{
			_clippingRectangle = new RectangleGeometry();
			this.Clip = _clippingRectangle;
		}

		RectangleGeometry _clippingRectangle;

		internal GanttSheet OwningGanttSheet { get; set; }

		internal GanttSheetRowBackgroundPresenter RowBackgroundPresenter { get; set; }

		#endregion

		#region Layout

		protected override Size ArrangeOverride(Size finalSize)
		{
			// Reset on every arrange so that rows stacked past the bottom edge are not drawn
			// outside the panel.
			_clippingRectangle.Rect = new Rect(0, 0, finalSize.Width, finalSize.Height);

			if (finalSize.Height == 0 || OwningGanttSheet == null)
				return base.ArrangeOverride(finalSize);

			OwningGanttSheet.TimeRectangle =
				new Rect(0, 0, finalSize.Width, finalSize.Height);

			double y = 0;
			double width = finalSize.Width;

			OwningGanttSheet.UpdateDisplayedRowsAndScroll();
			foreach (GanttSheetRow row in OwningGanttSheet._displayedRows)
			{
				double height = row.DesiredSize.Height;
				row.Arrange(new Rect(0, y, width, height));
				y += height;
			}

			// The result is never smaller than the given size: three 25-pixel rows in a 200-pixel
			// panel still report a height of 200.
			return new Size(finalSize.Width, Math.Max(y, finalSize.Height));
		}

		protected override Size MeasureOverride(Size availableSize)
		{
			double height = 0;
			double width = 0;

			if (this.Children.Count == 0)
				return new Size(0, 0);

			OwningGanttSheet.UpdateDisplayedRowsAndScroll();
			foreach (GanttSheetRow row in this.Children)
			{
				row.Measure(new Size(availableSize.Width, Double.PositiveInfinity));
				height += row.DesiredSize.Height;
				width = Math.Max(width, row.DesiredSize.Width);
			}
			return new Size(width, height);
		}

		#endregion

		/// <summary>
		/// RowBackgroundPresenter must be set before any of these row methods is called, because
		/// each one passes the change on to it.
		/// </summary>
		internal void RemoveRow(GanttSheetRow row)
		{
			this.Children.Remove(row);
			this.RowBackgroundPresenter.RowRemoved(row);
		}

		internal void AddRow(GanttSheetRow row)
		{
			this.Children.Add(row);
			this.RowBackgroundPresenter.RowAdded(row);
		}

		internal void RemoveAllRows()
		{
			this.Children.Clear();
			this.RowBackgroundPresenter.RemoveAllRows();
		}
	}
}
