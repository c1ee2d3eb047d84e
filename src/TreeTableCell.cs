using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using ILOG.Controls.Gantt.Input;
using ILOG.Controls.Gantt.Primitives;
using EventTrigger = System.Windows.EventTrigger;
using FontFamily = System.Windows.Media.FontFamily;

namespace ILOG.Controls.Gantt
{
  /// <summary>
  /// Represents a single, customizable cell in a <see cref="ILOG.Controls.Gantt.TreeTable"/>.
  /// </summary>
  [TemplateVisualState(GroupName = TreeGroupState, Name = StateLeaf)]
  [TemplateVisualState(GroupName = TreeGroupState, Name = StateNonTree)]
  [TemplateVisualState(GroupName = TreeGroupState, Name = StateExpanded)]
  [TemplateVisualState(GroupName = TreeGroupState, Name = StateCollapsed)]
  [TemplatePart(Name = RootElementPart, Type = typeof(FrameworkElement))]
  [TemplatePart(Name = ExpandButtonPart, Type = typeof(ExpandCollapseButton))]
  [TemplatePart(Name = GridLinePart, Type = typeof(Rectangle))]
  public class TreeTableCell : ContentControl
  {
    public static readonly DependencyProperty IndentationProperty =
        DependencyProperty.Register(
            "Indentation",
            typeof(Thickness),
            typeof(TreeTableCell),
            null
            );
    private const string TreeGroupState = "TreeGroup";
    private const string StateLeaf = "Leaf";
    private const string StateNonTree = "NonTree";
    private const string StateExpanded = "Expanded";
    private const string StateCollapsed = "Collapsed";
    private const string RootElementPart = "RootElement";
    private const string ExpandButtonPart = "ExpandButtonElement";
    private const string GridLinePart = "GridLineElement";

    private ExpandCollapseButton _expandCollapseButton;
    private Rectangle _gridLine;
    internal FrameworkElement _rootElement;

    private RectangleGeometry clipGeometry = new RectangleGeometry();

    /// <summary>
    /// Initializes a new instance of the <see cref="TreeTableCell"/> class.
    /// </summary>
    public TreeTableCell()
    {
      DefaultStyleKey = typeof(TreeTableCell);
      // One clip geometry is created per cell and reused; ArrangeOverride only updates its
      // rectangle.
      Clip = clipGeometry;
    }

    /// <summary>
    /// Builds the visual tree for this <see cref="TreeTableCell"/>.
    /// </summary>
    /// <remarks>
    /// The <see cref="TreeTableCell"/> control's appearance is defined by a tree of child
    /// <see cref="UIElement"/> objects that are declared in the <see cref="TreeTableCell"/>
    /// control's template. To accommodate minimal template design, any dependency objects within
    /// the template that require programmatic interaction are defined as 'template parts'. In
    /// order to define the visual tree and therefore set up the interaction with the template
    /// tree, OnApplyTemplate checks to see if each of the expected named parts exists in
    /// GetTemplateChild. If parts do not exist no exception is reported.
    /// </remarks>
    public override void OnApplyTemplate()
    {
      _rootElement = GetTemplateChild(RootElementPart) as FrameworkElement;

      _expandCollapseButton = GetTemplateChild(ExpandButtonPart) as ExpandCollapseButton;
      _gridLine = GetTemplateChild(GridLinePart) as Rectangle;

      if (_expandCollapseButton != null)
      {
        // The button's template is applied now so its parts exist before the cell sets its Mode
        // and Visibility in the visual state updates.
        _expandCollapseButton.ApplyTemplate();
        // Clicks on the button reach the table with the expand flag true, unlike clicks on the
        // cell body.
        _expandCollapseButton.MouseLeftButtonDown += OnExpandButtonMouseLeftButtonDown;
      }

      EnsureGridLine();
    }

    /// <summary>
    /// Allows the child content to be drawn.
    /// </summary>
    /// <param name="finalSize">The final arrange size to be used on the content control.</param>
    /// <returns>the size of the render bounds</returns>
    protected override Size ArrangeOverride(Size finalSize)
    {
      // The clip follows the arranged size so indented or wide content never draws outside the
      // cell bounds.
      clipGeometry.Rect = new Rect(0, 0, finalSize.Width, finalSize.Height);

      return base.ArrangeOverride(finalSize);
    }

    /// <summary>
    /// Handles the MouseLeftButtonDown Event of the _expandCollapseButton Control.
    /// </summary>
    /// <param name="sender">Source object from the event.</param>
    /// <param name="e">Mouse event parameter.</param>
    private void OnExpandButtonMouseLeftButtonDown( object sender, MouseButtonEventArgs e )
    {
      // A click already handled elsewhere is not passed on, and the table's return value decides
      // whether the event counts as handled.
      if ( TreeTable != null && !e.Handled )
      {
        e.Handled = TreeTable.OnRowMouseLeftButtonDown( e, RowIndex, ColumnIndex, true );
      }
    }

    /// <summary>
    /// Gets or sets the indentation.
    /// </summary>
    /// <value>The indentation.</value>
    public Thickness Indentation
    {
      get
      {
        return (Thickness)GetValue(IndentationProperty);
      }
      set
      {
        SetValue(IndentationProperty, value);
      }
    }

    /// <summary>
    /// Called when the content changes
    /// </summary>
    /// <param name="oldContent">The old content</param>
    /// <param name="newContent">The new content</param>
    protected override void OnContentChanged(object oldContent, object newContent)
    {
      base.OnContentChanged(oldContent, newContent);
    }

    /// <summary>
    /// Gets the current index of the column.
    /// </summary>
    public int ColumnIndex
    {
      get
      {
        if ( OwningColumn != null )
          return OwningColumn.Index;
        // Returns -1 when the cell has no owning column yet, and that value is still passed on to
        // the table on clicks.
        return -1;
      }
    }

    /// <summary>
    /// Gets the current index of the row.
    /// </summary>
    public int RowIndex
    {
      get
      {
        if ( OwningRow != null )
          return OwningRow.Index;
        // Returns -1 when the cell has no owning row yet.
        return -1;
      }
    }

    /// <summary>
    /// Gets the column of this cell.
    /// </summary>
    internal TreeTableColumn OwningColumn
    {
      get;
      set;
    }

    /// <summary>
    /// Gets the owning row.
    /// </summary>
    /// <value>The owning row.</value>
    internal TreeTableRow OwningRow
    {
      get;
      set;
    }

    /// <summary>
    /// Gets the TreeTable.
    /// </summary>
    internal TreeTable TreeTable
    {
      get;
      set;
    }

    /// <summary>
    /// Handles the mouse down.
    /// </summary>
    /// <param name="e">The mouse event.</param>
    protected override void OnMouseLeftButtonDown( MouseButtonEventArgs e )
    {
      base.OnMouseLeftButtonDown( e );

      if ( TreeTable != null && !e.Handled )
      {
        e.Handled = TreeTable.OnRowMouseLeftButtonDown( e, RowIndex, ColumnIndex, false );
      }
    }

    /// <summary>
    /// Handles the mouse up.
    /// </summary>
    /// <param name="e">The mouse event.</param>
    protected override void OnMouseLeftButtonUp( MouseButtonEventArgs e )
    {
      base.OnMouseLeftButtonUp( e );

      if ( TreeTable != null && !e.Handled )
      {
        e.Handled = TreeTable.OnRowMouseLeftButtonUp( RowIndex, ColumnIndex );
      }
    }

    internal void SetFocusVisualState(bool set, bool animate)
    {
      VisualStateManager.GoToState(this, set ? VisualStates.StateFocused : VisualStates.StateUnfocused, animate);
    }

    /// <summary>
    /// Requires OwningRow, OwningColumn and TreeTable to be set; the indentation and state helpers
    /// read them without null checks.
    /// </summary>
    internal void UpdateVisualState( bool animate )
    {
      UpdateFocusState( animate );

      UpdateIndentation();

      UpdateExpandCollapseVisualState( animate );

    }

    internal void UpdateFocusState( bool animate )
    {
      // Only the single cell at the table's current row and column shows focus, and only while the
      // table contains focus.
      SetFocusVisualState( TreeTable.ContainsFocus &&
                           RowIndex == TreeTable.CurrentRow &&
                           ColumnIndex == TreeTable.CurrentColumn,
                           animate );
    }

    internal void UpdateIndentation()
    {
      // Each tree level indents by 15 pixels, only in the tree column; a row at level 2 gets a
      // left margin of 30, a non-tree cell gets 0.
      var indent = ( OwningColumn.IsTreeColumn ) ? OwningRow.Level * 15 : 0;

      Indentation = new Thickness( indent, 0, 0, 0 );
    }

    internal void UpdateExpandCollapseVisualState( bool animate )
    {
      // Leaf is checked before expansion, so a row with no children always shows the leaf state
      // whatever its expanded flag.
      int rowIndex = OwningRow.Index;

      if ( OwningColumn.IsTreeColumn )
      {
        if ( TreeTable.IsLeaf( rowIndex ) )
        {
          SetLeafVisualState( animate );
        }
        else if ( TreeTable.IsRowExpanded( OwningRow.Index ) )
        {
          SetExpandedVisualState( animate );
        }
        else
        {
          SetCollapsedVisualState( animate );
        }
      }
      else
      {
        SetNonTreeVisualState( animate );
      }
    }

    private void SetLeafVisualState( bool animate )
    {
      // Each state helper still changes the visual state when the template has no expand button.
      if ( _expandCollapseButton != null )
      {
        _expandCollapseButton.Visibility = Visibility.Visible;
        _expandCollapseButton.Mode = ExpandCollapseButtonMode.Leaf;
      }

      VisualStateManager.GoToState( this, StateLeaf, animate );
    }

    private void SetNonTreeVisualState( bool animate )
    {
      // Non-tree columns hide the button entirely, while leaf rows keep it visible in leaf mode.
      if ( _expandCollapseButton != null )
        _expandCollapseButton.Visibility = Visibility.Collapsed;

      VisualStateManager.GoToState( this, StateNonTree, animate );
    }

    private void SetExpandedVisualState( bool animate )
    {
      if ( _expandCollapseButton != null )
      {
        _expandCollapseButton.Visibility = Visibility.Visible;
        _expandCollapseButton.Mode = ExpandCollapseButtonMode.Expanded;
      }

      VisualStateManager.GoToState( this, StateExpanded, animate );
    }

    private void SetCollapsedVisualState( bool animate )
    {
      if ( _expandCollapseButton != null )
      {
        _expandCollapseButton.Visibility = Visibility.Visible;
        _expandCollapseButton.Mode = ExpandCollapseButtonMode.Collapsed;
      }

      VisualStateManager.GoToState( this, StateCollapsed, animate );
    }

    internal void PrepareForDisplay()
    {
      // Lets the owning table customise this cell just before it is displayed.
      PrepareCellEventArgs prepareArgs = new PrepareCellEventArgs
      {
        Cell = this,
      };
      TreeTable.InternalPrepareCell(prepareArgs);
    }

    internal void EnsureGridLine()
    {
      // Does nothing until both the table and the template's grid line are present;
      // OnApplyTemplate calls it again once the template exists.
      if (TreeTable != null && _gridLine != null)
      {
        _gridLine.Fill = TreeTable.VerticalGridLinesBrush;

        // The vertical line is shown for the Vertical and All settings and hidden for every other
        // value.
        _gridLine.Visibility = (TreeTable.GridLinesVisibility == TreeTableGridLinesVisibility.Vertical || TreeTable.GridLinesVisibility == TreeTableGridLinesVisibility.All) ?
                               Visibility.Visible : Visibility.Collapsed;
      }
    }
  }

  /// <summary>
  /// Carries the cell being prepared; only this assembly can set it.
  /// </summary>
  public class PrepareCellEventArgs : EventArgs
  {
    public TreeTableCell Cell { get; internal set; }
  }
}
