/*
 * Lays out a row's cells side by side in the order of the table's displayed columns, shifted left
 * by the table's horizontal scroll offset. Measuring collapses cells wholly outside the visible
 * cell width, and arranging places cells at the same running offsets and resizes a clip so
 * scrolled-off parts are not drawn. Both passes reach the table through the owning row and fall
 * back when no row is set.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ILOG.Controls.Gantt.Primitives
{
  /// <summary>
  /// Represents a control that displays a set of <see cref="TreeTableCell"/> instances.
  /// </summary>
  /// <seealso cref="TreeTableCell"/>
  public sealed class TreeTableCellsPresenter : Panel
  {
    public TreeTableCellsPresenter()
    {
      // The field initializer has already created the geometry; ArrangeOverride only updates its
      // Rect.
      this.Clip = clipGeometry;
    }

    internal TreeTableRow OwningRow { get; set; }

    internal TreeTable Table
    {
      get
      {
        if (this.OwningRow != null)
        {
          return this.OwningRow.TreeTable;
        }

        return null;
      }
    }

    private IEnumerable<TreeTableCell> GetOrderedCells()
    {
      foreach (var column in this.Table.DisplayedColumns)
      {
        // Children are looked up by column Index, so child positions must match column indices.
        yield return this.Children[column.Index] as TreeTableCell;
      }
    }

    protected override Size ArrangeOverride(Size finalSize)
    {
      clipGeometry.Rect = new Rect(0, 0, finalSize.Width, finalSize.Height);
      if (this.Table == null)
      {
        return base.ArrangeOverride(finalSize);
      }

      // With offset 30 and widths 50 and 80, cells start at -30 and 20.
      double left = -this.Table.HorizontalOffset;

      foreach (var cell in this.GetOrderedCells())
      {
        cell.Arrange(new Rect(left, 0, cell.OwningColumn.Width, finalSize.Height));

        left += cell.OwningColumn.Width;
      }

      return new Size(finalSize.Width, finalSize.Height);
    }

    protected override Size MeasureOverride(Size availableSize)
    {
      if (this.Table == null)
      {
        return Size.Empty;
      }
      if (this.Children.Count == 0)
      {
        return new Size(0, availableSize.Height);
      }

      double left = -this.Table.HorizontalOffset;

      foreach (var cell in this.GetOrderedCells())
      {
        // Collapsed cells are still measured below.
        if ((left + cell.OwningColumn.Width) < 0 || left > this.Table.AvailableWidthCells)
        {
          cell.Visibility = Visibility.Collapsed;
        }
        else
        {
          cell.Visibility = Visibility.Visible;
        }

        cell.Measure(new Size(cell.OwningColumn.Width, availableSize.Height));

        left += cell.OwningColumn.Width;
      }

      // The width is the right edge after scrolling, not the summed column widths.
      return new Size(left, availableSize.Height);

    }

    private RectangleGeometry clipGeometry = new RectangleGeometry();


  }
}
