using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System;

namespace ILOG.Controls.Gantt.Primitives {

  /// <summary>
  /// Presenter for time grid.
  /// </summary>
  public class TimeGridPresenter : Panel {

    /// <summary>
    /// Arranges the rectangles at the horizontal position held in their tag; other children fill the panel.
    /// </summary>
    /// <param name="finalSize">The final size.</param>
    /// <returns></returns>
    protected override Size ArrangeOverride(Size finalSize) {
      //vertical lines
      foreach (UIElement element in base.Children) {
        // Each rectangle is a vertical line whose Tag must hold its x position as a double; any
        // other tag makes the cast throw.
        Rectangle rect = element as Rectangle;
        if (rect != null) {
          element.Arrange(
            new Rect((double)rect.Tag, 0, element.DesiredSize.Width, finalSize.Height)
            );
        } else {
          element.Arrange(
            new Rect(0, 0, finalSize.Width, finalSize.Height)
            );
        }
      }
      return finalSize;
    }

    /// <summary>
    /// No special measure needed here.
    /// </summary>
    /// <param name="availableSize">Available size.</param>
    /// <returns>Desired size.</returns>
    protected override Size MeasureOverride(Size availableSize) {
      foreach (UIElement element in base.Children) {
        element.Measure(availableSize);
      }
      // Returning an infinite size from measure is not allowed, so the panel asks for no space in
      // that case.
      if (Double.IsPositiveInfinity(availableSize.Width) || Double.IsPositiveInfinity(availableSize.Height))
        return new Size(0, 0);  // With an infinite size, avoid a crash and draw nothing.
      return availableSize;
    }
  }
}
