using System;
using System.Linq;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using ILOG.Controls.Gantt.Primitives;

namespace ILOG.Controls.Gantt
{
    /// <summary>
    /// Represents a row in the TreeTable.
    /// </summary>
    [TemplatePart(Name = RowHeaderElementPart, Type = typeof(TreeTableRowHeader))]//The part is the header of current row.
    [TemplatePart(Name = CellsPresenterElementPart, Type = typeof(TreeTableCellsPresenter))]//The part is the existing cells which hold all TreeTableCell.
    [TemplateVisualState(GroupName = CommonStateGroup, Name = StateNormal)]
    [TemplateVisualState(GroupName = CommonStateGroup, Name = StateMouseOver)]
    [TemplateVisualState(GroupName = SelectionStateGroup, Name = StateSelected)]
    [TemplateVisualState(GroupName = SelectionStateGroup, Name = StateUnSelected)]
    [TemplatePart(Name = RootElementPart, Type = typeof(Panel))]//The part is the Content Area of this row.
    [TemplatePart(Name = GridLineElementPart, Type = typeof(Rectangle))]//The part is the GridLine of current row.
    public class TreeTableRow : Control
    {
        /// <summary>
        /// The template part name identifying the panel which is the root element of the row.
        /// </summary>
        const string RootElementPart = "RootElement";

        /// <summary>
        /// The template part name identifying the rectangle object represents the gridline of current row.
        /// </summary>
        const string GridLineElementPart = "HorizontalGridLineElement";

        /// <summary>
        /// The template part name identifying the headers view of TreeTable.
        /// </summary>
        const string RowHeaderElementPart = "RowHeaderElement";

        /// <summary>
        /// The template part name identifying the cells of TreeTable.
        /// </summary>
        const string CellsPresenterElementPart = "CellsPresenterElement";

        /// <summary>
        /// Identifies the CommonState VisualStateGroup.
        /// </summary>
        const string CommonStateGroup = "CommonStates";

        /// <summary>
        /// Identifies the Selection VisualStateGroup.
        /// </summary>
        const string SelectionStateGroup = "Selection";

        /// <summary>
        /// Identifies the Selected VisualState.
        /// </summary>
        const string StateSelected = "Selected";

        /// <summary>
        /// Identifies the UnSelected VisualState.
        /// </summary>
        const string StateUnSelected = "UnSelected";

        /// <summary>
        /// Identifies the Normal VisualState.
        /// </summary>
        const string StateNormal = "Normal";

        /// <summary>
        /// Identifies the MouseOver VisualState.
        /// </summary>
        const string StateMouseOver = "MouseOver";

        /// <summary>
        /// Identifies the <see cref="TreeTableRow.SelectedBackground"/> property.
        /// </summary>
        public static readonly DependencyProperty SelectedBackgroundProperty =
            DependencyProperty.Register(
                "SelectedBackground",
                typeof(Brush),
                typeof(TreeTableRow),
                null);

        /// <summary>
        /// Gets or sets the background color for selected cells that are selected in the row of the TreeTable.
        /// <value>The default value is bound to the SelectedRowBackground property for the TreeTable which contains the row.</value>
        /// </summary>
        public Brush SelectedBackground
        {
            get { return (Brush)GetValue(SelectedBackgroundProperty); }
            set { SetValue(SelectedBackgroundProperty, value); }
        }

        /// <summary>
        /// Identifies the <see cref="TreeTableRow.IsSelected"/> property.
        /// </summary>
        public static readonly DependencyProperty IsSelectedProperty =
            DependencyProperty.Register(
                "IsSelected",
                typeof(bool),
                typeof(TreeTableRow),
                new PropertyMetadata(OnIsSelectedPropertyChanged));

        /// <summary>
        /// Remembers the last Selected or UnSelected state applied, so the same state is not
        /// applied twice.
        /// </summary>
        private bool _hasSelectedState;//Whether the row is in the state Selected

        /// <summary>
        /// Creates a new instance of the <see cref="TreeTableRow"/> class.
        /// </summary>
        public TreeTableRow()
        {
            this.DefaultStyleKey = typeof(TreeTableRow);
            this.MouseEnter += new MouseEventHandler(OnMouseEnter);
            this.MouseLeave += new MouseEventHandler(OnMouseLeave);
            this.MouseLeftButtonDown += new MouseButtonEventHandler(OnMouseLeftButtonDown);
            this.MouseLeftButtonUp += new MouseButtonEventHandler(OnMouseLeftButtonUp);
        }

        /// <summary>
        /// The GridLine of current row.
        /// </summary>
        internal Rectangle GridLine { get; set; }//Points to the gridline of current row  

        /// <summary>
        /// Gets or sets the <see cref="TreeTable"/> currently containing this <see cref="TreeTableRow"/>.
        /// </summary>
        internal TreeTable TreeTable { get; set; }

        /// <summary>
        /// The content area of current row
        /// </summary>
        internal Panel RootElement { get; set; }

        /// <summary>
        /// The element of current row header
        /// </summary>
        internal TreeTableRowHeader RowHeader { get; set; }

        /// <summary>
        /// The cells of current row
        /// </summary>
        internal TreeTableCellsPresenter CellPresenter { get; set; }

        /// <summary>
        /// Invoked whenever application code or internal processes (such as a rebuilding a layout pass) call ApplyTemplate. 
        /// In simplest terms, this means the method is called just before a UI element displays in an application. 
        /// </summary>
        public override void OnApplyTemplate()
        {
            // Every part is optional; a template without a part leaves the matching property null.
            this.RootElement = this.GetTemplateChild(RootElementPart) as Panel;
            this.RowHeader = this.GetTemplateChild(RowHeaderElementPart) as TreeTableRowHeader;
            this.CellPresenter = this.GetTemplateChild(CellsPresenterElementPart) as TreeTableCellsPresenter;
            this.GridLine = this.GetTemplateChild(GridLineElementPart) as Rectangle;

            //Ensure the background of row
            if (this.RootElement != null)
            {
                EnsureBackground();
            }

            //Ensure the SelectedBackground of current row
            if (this.TreeTable != null)
            {
                // The row takes the table's selected row background when its template is applied.
                this.SelectedBackground = this.TreeTable.SelectedRowBackground;
            }

            //Customize RowHeader
            if (this.RowHeader != null)
            {
                // The header template is applied before the owner is set, so the header has its
                // parts when it learns its row.
                this.RowHeader.ApplyTemplate();
                this.RowHeader.OwningRow = this;
            }

            //Customize CellsPresenter
            if (this.CellPresenter != null)
            {
                this.CellPresenter.OwningRow = this;
            }

            // Cells, states, header size and grid line all depend on the table, so a row without
            // one shows only its template.
            if (this.TreeTable != null)
            {
                //Create all cells of current row
                CreateAllCells();

                //Ensure the CurrentRow visual state
                SetCurrentRowVisualState(this.TreeTable.CurrentRow == this.Index, false);

                //Ensure the IsSelected visual state                
                SetSelectedVisualState(this.IsSelected, false);

                if (this.RowHeader != null)
                {
                    // A negative header width is raised to 0.
                    this.RowHeader.Width = Math.Max(0, this.TreeTable.RowHeaderWidth);
                    this.RowHeader.Visibility = this.TreeTable.RowHeadersVisible ? Visibility.Visible : Visibility.Collapsed;
                }

                //Ensure the gridline
                EnsureGridLine();
            }
        }

        /// <summary>
        /// Occurs when the left mouse button is pressed while the mouse pointer is located over this element.
        /// </summary>
        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!e.Handled && this.TreeTable != null)
            {
                // -1 is passed as the column argument for clicks on the row.
                e.Handled = this.TreeTable.OnRowMouseLeftButtonDown(e, this.Index, -1);
            }
        }

        /// <summary>
        /// Occurs when the left mouse button is released while the mouse pointer is located over this element.
        /// </summary>
        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!e.Handled && this.TreeTable != null)
            {
                e.Handled = this.TreeTable.OnRowMouseLeftButtonUp(this.Index, -1);
            }
        }

        private void OnMouseLeave(object sender, MouseEventArgs e)
        {
            VisualStateManager.GoToState(this, StateNormal, true);
        }

        private void OnMouseEnter(object sender, MouseEventArgs e)
        {
            VisualStateManager.GoToState(this, StateMouseOver, true);
        }

        /// <summary>
        /// Ensures the background brush object.
        /// </summary>
        internal void EnsureBackground()
        {
            if (this.RootElement != null)
            {
                Brush newBackground = null;
                // An explicit Background on the row wins; otherwise even rows, or every row when
                // no alternating brush is set, use RowBackground, and odd rows use
                // AlternatingRowBackground.
                if (this.Background == null)
                {
                    if (this.TreeTable != null)
                    {
                        if (this.Index % 2 == 0 || this.TreeTable.AlternatingRowBackground == null)
                        {
                            if (this.TreeTable.RowBackground != null)
                            {
                                newBackground = this.TreeTable.RowBackground;
                            }
                        }
                        else if (this.TreeTable.AlternatingRowBackground != null)
                        {
                            newBackground = this.TreeTable.AlternatingRowBackground;
                        }
                    }
                }
                else
                {
                    newBackground = this.Background;
                }

                // Sets the brush only when it changed.
                if (this.RootElement.Background != newBackground)
                {
                    this.RootElement.Background = newBackground;
                }
            }
        }

        /// <summary>
        /// Gets or sets the zero-based index of this row in the TreeTable.Rows.
        /// </summary>
        internal int Index { get; set; }//Identifies the vertical index of current row.

        /// <summary>
        /// The level of this row in a Tree sense.
        /// </summary>
        public int Level { get; internal set; }

        /// <summary>
        /// Updates the indentation of cells.
        /// </summary>
        private void UpdateCellsIndentation()
        {
            if (this.CellPresenter != null && this.TreeTable != null)
            {
                TreeTableCell cell;
                foreach (TreeTableColumn col in this.TreeTable.Columns)
                {
                    // GetCell returns null when the presenter holds fewer cells than the column
                    // index, so every column must have its cell.
                    cell = GetCell(col.Index);
                    cell.UpdateIndentation();
                }
            }
        }

        /// <summary>
        /// Invalidates the measure state of cell presenter.
        /// </summary>
        internal void InvalidateCellPresenterLayout()
        {
            if (this.CellPresenter != null)
            {
                this.CellPresenter.InvalidateMeasure();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether or not the row is selected.
        /// </summary>
        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }

        /// <summary>
        /// Occurs when the value of the IsSelected property changes.
        /// </summary>
        /// <param name="obj">The object has property value changed.</param>
        /// <param name="e">Event data for the TreeTableRow.IsSelectedProperty changed event.</param>
        private static void OnIsSelectedPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            TreeTableRow owner = obj as TreeTableRow;
            // Assumes the property is only set on a TreeTableRow.
            owner.SetSelectedVisualState((bool)e.NewValue, false);
        }

        /// <summary>
        /// Sets the visual state of current row as IsSelected state.
        /// </summary>
        /// <param name="value">The value of the IsSelected property.</param>
        /// <param name="useTransition">Whether using transition or not.</param>
        private void SetSelectedVisualState(bool value, bool useTransition)
        {
            if (this._hasSelectedState != value)
            {
                // _hasSelectedState changes only when the state was applied, so a failed change is
                // tried again on the next call.
                if (VisualStateManager.GoToState(this, value ? StateSelected : StateUnSelected, useTransition))
                {
                    this._hasSelectedState = value;
                }
            }
        }

        /// <summary>
        /// Sets the visual state of current row as IsCurrentRow state.
        /// </summary>
        /// <param name="value">Indicates whether this is current row or not.</param>
        /// <param name="animate">Whether using animation or not.</param>
        internal void SetCurrentRowVisualState(bool value, bool animate)
        {
            if (this.RowHeader != null)
            {
                this.RowHeader.SetCurrentRowVisualState(value, animate);
            }
        }

        /// <summary>
        /// Updates the visual states of cells relative to IsExpanded state.
        /// </summary>
        internal void UpdateExpandCollapseVisualState(bool animate)
        {
            if (this.CellPresenter != null && this.TreeTable != null)
            {
                foreach (TreeTableCell cell in this.CellPresenter.Children)
                {
                    cell.UpdateExpandCollapseVisualState(animate);
                }
            }
        }

        /// <summary>
        /// Updates the visual states of cells.
        /// </summary>
        /// <param name="animate">The value indicates whether we must make use of animation or if we must directly go to the visual state.</param>
        private void UpdateCellsVisualState(bool animate)
        {
            if (this.CellPresenter != null && this.TreeTable != null)
            {
                foreach (TreeTableCell cell in this.CellPresenter.Children)
                {
                    cell.UpdateVisualState(animate);
                }
            }
        }

        /// <summary>
        /// Invoked when the value of the IsTree changed the CellsPresenter.
        /// </summary>
        internal void OnColumnIsTreeChanged()
        {
            UpdateExpandCollapseVisualState(false);
            UpdateCellsIndentation();
        }

        /// <summary>
        /// Updates the visual states of current Row.
        /// </summary>
        /// <param name="animate">Whether it is need animation.</param>
        internal void UpdateVisualStates(bool animate)
        {
            // Level is recomputed from the item's depth in the table's collection view every time
            // the states are updated.
            Level = TreeModelUtil.GetDepth(TreeTable.CollectionView, DataContext);

            UpdateCellsVisualState(animate);

            UpdateExpandCollapseVisualState(animate);

            //ensure the isselected state
            this.IsSelected = TreeTable.IsSelected(Index);

            //ensure the row is the current row or not.
            SetCurrentRowVisualState(this.Index == this.TreeTable.CurrentRow, animate);
        }

        /// <summary>
        /// Prepares attributes of current row(Such as Height, Background... etc.).
        /// </summary>
        internal void PrepareRowForDisplay(int idx)
        {
            // Rows are reused for other items: the data, index, height and states are all reset
            // for the new index.
            this.DataContext = TreeTable.GetValueAt(idx);
            int oldIterator = Index;
            if (oldIterator != idx)
            {
                this.Index = idx;//Sets current row's vertical index in the TreeTable.
                // The background changes only when the index parity changes, because only parity
                // picks the alternating brush.
                if (idx % 2 != oldIterator % 2)
                {
                    EnsureBackground();//We need to ensure background of row is AlternatingRowBackground or not.
                }
            }
            double newHeight = TreeTable.GetRowHeight(idx);
            if (this.Height != newHeight)
            {
                this.Height = newHeight;
                this.InvalidateMeasure();
            }

            UpdateVisualStates(false);

            //Ensure the rowstyle
            EnsureRowStyle(null, this.TreeTable.RowStyle);

            //Let the columns to prepare themselvers for display too
            foreach (TreeTableColumn col in this.TreeTable.Columns)
            {
                col.PrepareRowForDisplay(this);
            }
        }

        /// <summary>
        /// Ensures the RowStyle of current TreeTableRow.
        /// </summary>
        /// <param name="oldValue">The old Style of current TreeTableRow.</param>
        /// <param name="newValue">The new Style of current TreeTableRow.</param>
        internal void EnsureRowStyle(Style oldValue, Style newValue)
        {
            if (newValue != null)
            {
                // A style set on the row itself is kept; only no style or the previous table style
                // is replaced.
                if (this.Style == null || this.Style == oldValue)
                {
                    this.Style = newValue;
                }
            }
        }

        /// <summary>
        /// Ensures the GridLine of current TreeTableRow.
        /// </summary>
        internal void EnsureGridLine()
        {
            // The grid line part is optional, like every part of the row template.
            if (this.TreeTable != null && this.GridLine != null)
            {
                this.GridLine.Fill = this.TreeTable.HorizontalGridLinesBrush;
                TreeTableGridLinesVisibility vis = this.TreeTable.GridLinesVisibility;
                this.GridLine.Visibility = vis == TreeTableGridLinesVisibility.All ||
                    vis == TreeTableGridLinesVisibility.Horizontal ? Visibility.Visible : Visibility.Collapsed;
            }

            if (this.CellPresenter != null)
            {
                foreach (TreeTableCell child in this.CellPresenter.Children)
                {
                    child.EnsureGridLine();
                }
            }
        }

        /// <summary>
        /// Creates all cell of current TreeTableRow.
        /// </summary>
        internal void CreateAllCells()
        {
            if (this.TreeTable != null && this.CellPresenter != null)
            {
                TreeTableCell cell;
                foreach (TreeTableColumn col in this.TreeTable.Columns)
                {
                    //Create TreeTableCell and add to current row.
                    cell = new TreeTableCell();
                    // The cell is added before its table, column and row are set and before its
                    // content is filled; its position in Children must match the column index for
                    // GetCell.
                    this.CellPresenter.Children.Add(cell);
                    cell.TreeTable = this.TreeTable;
                    cell.OwningColumn = col;
                    cell.OwningRow = this;

                    //populate the cell content
                    this.TreeTable.PopulateCellContent(false, cell);
                    cell.ApplyTemplate();
                    cell.UpdateVisualState(false);
                }
            }
        }

        /// <summary>
        /// Gets the cell of current row specified by columnIndex.
        /// </summary>
        /// <param name="columnIndex">The columnIndex of the cell needed.</param>
        internal TreeTableCell GetCell(int columnIndex)
        {
            // Returns null for an index past the cells created so far.
            if (this.CellPresenter == null || columnIndex >= this.CellPresenter.Children.Count)
            {
                return null;
            }

            return this.CellPresenter.Children[columnIndex] as TreeTableCell;
        }
    }
}
