/*
 * Paints one row's background in a Gantt sheet and shows its selection through visual states.
 * After the template loads, the root panel gets a brush chosen from the control's own Background
 * or from the owning sheet's row brushes, and the selected brush is copied from the sheet.
 * Changing IsSelected moves between the Selected and UnSelected states. A left click on an
 * unselected row makes it the only selected row and the current row. OwningGanttSheet and
 * GanttSheetRow are used without null checks in OnApplyTemplate, Index and the click handler, so
 * they must be set first.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace ILOG.Controls.Gantt.Primitives
{
  [TemplateVisualState(Name = StateSelected, GroupName = SelectionStateGroup)]
  [TemplateVisualState(Name = StateUnSelected, GroupName = SelectionStateGroup)]

  public class GanttSheetRowBackground : Control
  {
    /// <summary>
    /// Changed only through IsSelected, so the visual state stays in step with it.
    /// </summary>
    private bool _isSelected;
    private const string CommonStateGroup = "CommonStates";
    private const string SelectionStateGroup = "Selection";
    private const string StateSelected = "Selected";
    private const string StateUnSelected = "UnSelected";

    public GanttSheetRowBackground()
    {
      DefaultStyleKey = typeof(GanttSheetRowBackground);
    }

    public override void OnApplyTemplate()
    {
      base.OnApplyTemplate();

      RootElement = (Panel)GetTemplateChild("RootElement");

      EnsureBackground();
      SelectedBackground = OwningGanttSheet.SelectedRowBackground;
      // IsSelected may have been set before the template existed, so the Selected state is entered
      // again once the template parts are present.
      if(IsSelected) VisualStateManager.GoToState(this, StateSelected, false);
    }

    public static readonly DependencyProperty SelectedBackgroundProperty =
        DependencyProperty.Register(
            "SelectedBackground",
            typeof(Brush),
            typeof(GanttSheetRowBackground),
            null

            );

    public Brush SelectedBackground
    {
      get { return (Brush)GetValue(SelectedBackgroundProperty); }
      set { SetValue(SelectedBackgroundProperty, value); }
    }

    internal bool IsSelected
    {
      get { return _isSelected; }
      set
      {
        // Setting the current value again runs no state transition.
        if (_isSelected != value)
        {
          _isSelected = value;

          if (_isSelected)
            VisualStateManager.GoToState(this, StateSelected, false);
          else
            VisualStateManager.GoToState(this, StateUnSelected, false);
        }
      }
    }

    private Panel RootElement
    {
      get;
      set;
    }

    internal GanttSheet OwningGanttSheet
    {
      get;
      set;
    }

    internal GanttSheetRow GanttSheetRow
    {
      get;
      set;
    }

    internal int Index
    {
      get { return GanttSheetRow.Index; }
    }

    /// <summary>
    /// The control's own Background wins. Otherwise even indexes get RowBackground and odd indexes
    /// get AlternatingRowBackground, falling back to RowBackground when that is null. For example,
    /// index 3 with both brushes set gets the alternating brush. With no brush found, the root
    /// background is set to null.
    /// </summary>
    internal void EnsureBackground()
    {
      if (RootElement != null)
      {
        Brush background = null;
        if (this.Background == null)
        {
          if (OwningGanttSheet != null)
          {

            if (Index % 2 == 0 || OwningGanttSheet.AlternatingRowBackground == null)
            {
              if (OwningGanttSheet.RowBackground != null)
              {
                background = OwningGanttSheet.RowBackground;
              }
            }
            else if (OwningGanttSheet.AlternatingRowBackground != null)
            {
              background = OwningGanttSheet.AlternatingRowBackground;
            }
          }
        }
        else
          background = this.Background;


        // Assigns only on change, which avoids a redundant property update.
        if (RootElement.Background != background)
          RootElement.Background = background;
      }

    }

    protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
    {
      base.OnMouseLeftButtonDown(e);

      // select row
      if (!e.Handled)
      {
        // Clicking an already selected row leaves the selection as it is. Otherwise the selection
        // becomes the single interval Index..Index.
        if (!OwningGanttSheet.RowController.IsSelected(Index))
        {
          OwningGanttSheet.RowController.SetSelectionInterval(Index, Index);
          OwningGanttSheet.RowController.CurrentRow = Index;
        }
      }
    }
  }
}
