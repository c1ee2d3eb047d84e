using System.Windows;
using System.Windows.Controls;

namespace ILOG.Controls.Gantt.Primitives {
  /// <summary>
  /// Presenter for time scale cells.
  /// </summary>
  public class TimeScaleCellsPresenter : Panel {

    #region Constructors

    /// <summary>
    /// Constructs a new <see cref="TimeScaleCellsPresenter" />.
    /// </summary>
    public TimeScaleCellsPresenter() { }
    #endregion

    internal TimeScaleRow OwningTimeScaleRow { get; set; }


    #region Overridden Methods

    /// <summary>
    /// Measures each cell with an unlimited width and the available height.
    /// </summary>
    /// <param name="availableSize">The available size.</param>
    /// <returns>The desired size.</returns>
    protected override Size MeasureOverride(Size availableSize) {
      // Infinite width lets each cell report its natural width; height stays bounded by the row.
      var childSizeConstraint = new Size(double.PositiveInfinity, availableSize.Height);
      foreach (TimeScaleCell header in this.Children) {
        header.Measure(childSizeConstraint);
      }
      // The desired size comes from the base panel, not from the cells.
      return base.MeasureOverride(availableSize);
    }

    /// <summary>
    /// Arranges the cells side by side, each one with its own width.
    /// </summary>
    /// <param name="finalSize">The final size.</param>
    /// <returns>The used size</returns>
    protected override Size ArrangeOverride(Size finalSize) {
      // Without an owning row the cells are left to the base panel's arrangement.
      if (OwningTimeScaleRow == null)
        return base.ArrangeOverride(finalSize);

      var height = finalSize.Height;
      double x = 0.0;
      // Cells are laid out left to right using their explicit Width, e.g. widths 40 and 60 place
      // the second cell at x 40; a cell with no set Width gets NaN.
      foreach (TimeScaleCell header in this.Children) {
        double width = header.Width;
        header.Arrange(new Rect(x, 0.0, width, height));
        x += width;
      }
      return finalSize;
    }

    #endregion
  }
}
