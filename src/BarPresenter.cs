using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
// Resharper disable CheckNamespace
namespace ILOG.Controls.Gantt
{
    /// <summary>
    /// The bar presenter is the control that is responsible of presenting a task. By default, a BarPresenter will display
    /// a <see cref="GanttBar"/> and some text at its right and/or its left. For your convenience, the BarPresenter
    /// provide the default <see cref="GanttBar"/> control, the text at its left (<see cref="LeftPresenter"/>) and its
    /// right (<see cref="RightPresenter"/>). Or you can model your own task presentation with data templates for instance. 
    /// However, whatever the presentation of the content of the BarPresenter, a BarPresenter must have a start date
    /// and a finish date (the style), related to a specific timeItem (the time).
    ///
    /// The presentation of a <see cref="BarPresenter"/> is determined by its parent
    /// that is the <see cref="GanttSheetRow"/>. Since the <see cref="BarPresenter"/> can have siblings, it determines
    /// his sibling index by asking its parent to determine it using a <see cref="BarPresenter"/> as a model.
    ///
    /// Normally, the user do not interact directly with the <see cref="BarPresenter"/> content model, but rather with its
    /// container, the <see cref="GanttSheet"/>.
    /// 
    /// </summary>
    /// <example>
    ///  <para>
    ///    The first step is to design the categories (<see cref="GanttSheetDefinition.ContentDefinitions"/>) that
    ///    determines the <see cref="BarPresenter"/> presentation programmatically.
    ///  </para>
    ///  <para>
    /// <code>
    ///      gantt.SheetDefinition.ContentDefinitions.Add(new BarDefinition()
    ///      {
    ///          Binding = "Projects",
    ///          CanResizeBar = false,
    ///          BarTemplate =  (DataTemplate)Resources["projectBarTemplate"],
    ///      });
    ///      gantt.SheetDefinition.ContentDefinitions.Add(new BarDefinition()
    ///      {
    ///          Binding = "Tasks",
    ///          RightTemplate = (DataTemplate)Resources["dueDateTemplate"],
    ///      });
    ///  </code>
    ///  </para>
    ///  <para>
    ///    Alternatively, you can use XAML.
    ///  </para>
    ///     <para>
    /// <code>
    ///    <ilog:presenters:BarDefinition Binding="Projects"
    ///        CanResizeBar="False"
    ///        BarTemplate="{StaticResource projectBarTemplate}" />
    ///    <ilog:presenters:BarDefinition Binding="Tasks"
    ///        RightTemplate="{StaticResource dueDateTemplate}"/>
    /// </code>
    ///  </para>
    ///  <para>
    ///    Given that the BarPresenter is a render of your data, changing any of the templates, the binding or other properties
    ///    on of the BarDefinition of your <see cref="GanttSheet"/> will update every BarPresenter that renders your data.
    ///    You understand that doing so may be a performance issue if you have many bars since every bar will be
    ///    redrawn.
    ///  </para>
    ///  <para>
    ///    Your classic Gantt item sources are collections of <i>record</i> classes, I'll call <i>Task</i> in this introduction.
    ///    Once your are convinced to use a ListCollectionView as the <see cref="GanttSheet.Records"/> and added
    ///    the relevant <see cref="BarDefinition" />, you will notice that BarPresenters that renders your data is still
    ///    empty. This is because you must tell the framework who to locate your StartDate and FinishDate in your
    ///    <i>Task</i>.
    ///  </para>
    ///    <para>
    ///     Do it like this, when the start date of a <i>Task</i> is on the property <i>Start</i> and its finish date
    ///     is on the property <i>Finish</i>: 
    /// <code>
    ///    <ilog:presenters:BarDefinition Binding="Tasks"
    ///            RightTemplate="{StaticResource dueDateTemplate}">
    ///            <ilog:presenters:BarDefinition.StartBinding>
    ///                <Binding Path="Start" />
    ///            </ilog:presenters:BarDefinition.StartBinding>
    ///            <ilog:presenters:BarDefinition.FinishBinding>
    ///                <Binding Path="Finish" />
    ///            </ilog:presenters:BarDefinition.FinishBinding>
    ///    </ilog:presenters:BarDefinition>
    /// </code>
    ///  </para>
    ///  <para>
    ///    The Start and Finish values are <see cref="DateTime"/> values.
    ///  </para>
    /// </example>
    /// <seealso cref="GanttSheet"/>
    /// <seealso cref="GanttSheetRow"/>
    /// <seealso cref="GanttSheet.BarPresenterPrepared"/>
    /// <seealso cref="GanttBar"/>
    /// <seealso cref="BarDefinition"/>
    public class BarPresenter : Panel
    {
        /// <summary>
        /// Gap in pixels kept between the bar and each side text; added together with txtOffset, so
        /// each side text sits 14 pixels away from the bar and adds that much to the desired width.
        /// </summary>
        internal const double leftRightPropertiesMargin = 10.0;
        internal const double txtOffset = 4.0;

        /// <summary>
        /// The bar is created once and is always the first child; side presenters are only created
        /// and added when a matching template is set.
        /// </summary>
        public BarPresenter()
        {
            _bar = new GanttBar() {OwningBarPresenter = this};
            Children.Add(_bar);
        }

        #region --- Private members ---

        private readonly GanttBar _bar;
        private ContentControl _rightPresenter;
        private ContentControl _leftPresenter;
        private object _timeItem;
        private BarDefinition _barDefinition;
        private DataTemplate _barTemplate;
        private DataTemplate _rightTemplate;
        private DataTemplate _leftTemplate;
        internal static DependencyProperty StartProperty = DependencyProperty.Register(
            "Start", 
            typeof(DateTime), 
            typeof(BarPresenter),
            new PropertyMetadata(OnStartFinishChanged));
        internal static DependencyProperty FinishProperty = DependencyProperty.Register(
            "Finish", 
            typeof(DateTime),
            typeof(BarPresenter),
            new PropertyMetadata(OnStartFinishChanged));

        #endregion

        internal GanttBar GanttBar { get { return _bar; } }
        
        #region --- Internal methods, events ---

        /// <summary>
        /// Replaces the bar style only when the bar has no style or still uses the previous sheet
        /// style, so a style set on the bar by other means is kept. A null new style never clears
        /// the current one.
        /// </summary>
        internal void EnsureGanttBarStyle(Style oldStyle, Style newStyle)
        {
            if (newStyle!=null)
            {
                if (_bar.Style == null || _bar.Style == oldStyle)
                {
                    _bar.Style = newStyle;
                }
            }
        }

        /// <summary>
        /// Setting the time item pushes it as DataContext and as Content of the bar and of both
        /// side presenters, so bindings in all three templates resolve against the same record.
        /// Setting the same reference again does nothing.
        /// </summary>
        internal object TimeItem
        {
            get { return _timeItem; }
            set
            {
                if (_timeItem != value)
                {
                    DataContext = value;
                    _timeItem = value;
                    _bar.Content = _timeItem;
                    if (_rightPresenter != null)
                    {
                        _rightPresenter.Content = _timeItem;
                    }
                    if (_leftPresenter != null)
                    {
                        _leftPresenter.Content = _timeItem;
                    }
                    InvalidateMeasure();
                    InvalidateArrange();
                }
            }
        }

        internal GanttSheetRow OwningGanttSheetRow { get; set;}

        internal GanttSheet OwningGanttSheet
        {
            get
            {
                if (OwningGanttSheetRow == null)
                {
                    return null;
                }
                return OwningGanttSheetRow.OwningGanttSheet;
            }
        }
        /// <summary>
        /// The order matters: layout properties first, then templates, then the Start/Finish
        /// bindings. A null definition is not supported, since every update step dereferences it.
        /// </summary>
        internal BarDefinition BarDefinition
        {
            get { return _barDefinition; }
            set
            {
                if (_barDefinition != value)
                {
                    _barDefinition = value;
                    UpdateBarDefinitionProperties();
                    UpdateTemplates();
                    UpdateStartFinishBindings();
                }
            }
        }

        private void UpdateBarDefinitionProperties()
        {
            // Only the top and bottom of the definition margin are applied; the horizontal
            // position comes entirely from the start and finish dates during arrange.
            Margin = new Thickness(0.0, BarDefinition.Margin.Top, 0.0, BarDefinition.Margin.Bottom);
            VerticalAlignment = BarDefinition.VerticalAlignment;
            if (_bar != null)
            {
                _bar.VerticalAlignment = BarDefinition.BarPresenterVerticalAlignment;
                _bar.Margin = BarDefinition.BarMargin;
            }
            if (_leftPresenter != null)
            {
                _leftPresenter.VerticalAlignment = BarDefinition.LeftPresenterVerticalAlignment;
            }
            if (_rightPresenter != null)
            {
                _rightPresenter.VerticalAlignment = BarDefinition.RightPresenterVerticalAlignment;
            }
        }

        /// <summary>
        /// A missing binding clears the local value, so Start or Finish falls back to the default
        /// DateTime instead of keeping a date from a previous definition.
        /// </summary>
        private void UpdateStartFinishBindings()
        {
            BarDefinition barDefinition = BarDefinition;
            if (barDefinition.StartBinding != null)
            {
                SetBinding(StartProperty, barDefinition.StartBinding);
            }
            else
            {
                ClearValue(StartProperty);
            }
            if (barDefinition.FinishBinding != null)
            {
                SetBinding(FinishProperty, barDefinition.FinishBinding);

            }
            else
            {
                ClearValue(FinishProperty);
            }
        }

        internal void OnBarDefinitionTemplatesChanged()
        {
            UpdateTemplates();
        }

        internal void OnBarDefinitionStartFinishBindingChanged()
        {
            UpdateStartFinishBindings();
        }

        private void UpdateTemplates()
        {
            BarTemplate = BarDefinition.BarTemplate;
            RightTemplate = BarDefinition.RightTemplate;
            LeftTemplate = BarDefinition.LeftTemplate;
        }

        internal void OnBarDefinitionLayoutChanged()
        {
            UpdateBarDefinitionProperties();
            InvalidateMeasure();
            InvalidateArrange();
        }

        #endregion

        #region --- Presenter overrides ---

        /// <summary>
        /// Selects the row only when it is not selected yet, so clicking a bar in an already
        /// selected row keeps any multi-row selection intact.
        /// </summary>
        internal void SelectOwningRow()
        {
            if (OwningGanttSheet != null)
            {
                int rowIndex = OwningGanttSheetRow.Index;
                if (!OwningGanttSheet.RowController.IsSelected(rowIndex))
                {
                    OwningGanttSheet.RowController.SetSelectionInterval(rowIndex, rowIndex);
                    OwningGanttSheet.RowController.CurrentRow = rowIndex;
                }
            }
        }

        /// <summary>
        /// Desired width is the bar width plus the room for each side text. Example: start at 100
        /// px, finish at 160 px, right text 30 px wide gives 60 + 30 + 14 = 104.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            GanttSheet ganttSheet = OwningGanttSheet;
            if (ganttSheet == null)
            {
                return base.MeasureOverride(availableSize);
            }
            BarDefinition barDefinition = BarDefinition;
            double barWidth;
            double startpx = ganttSheet.GetClippedLocation(Start);
            double finishpx = ganttSheet.GetClippedLocation(Finish);
            // This stretch computation must stay in step with the same branch in ArrangeOverride,
            // or the measured and arranged widths will differ.
            if (barDefinition.HorizontalAlignment == HorizontalBarAlignment.Stretch)
            {
                // A finish before the start is clamped to a zero width rather than a negative one.
                barWidth = Math.Max(0.0, finishpx - startpx);
                double barOpacity = 1.0;
                // When a bar represents an instant (Start == Finish) and the bar definition allows resizing,
                // the bar gets a width of 5 pixels for hit testing but is fully transparent.
                // Otherwise, a very small bar is widened to 2 pixels so that it stays visible.
                if (Start == Finish)
                {
                    if (barDefinition.CanResizeBar)
                    {
                        barWidth = 5.0;
                        barOpacity = 0.0;
                    }
                }
                else if (barWidth > 0.0 && barWidth < 2.0)
                {
                    barWidth = 2.0;
                }
                _bar.Opacity = barOpacity;
                _bar.Measure(new Size(barWidth, availableSize.Height));
            }
            else
            {
                // Start and End alignments show the bar at its natural size, so the opacity set
                // for a zero-length stretched bar must be reset here.
                _bar.Opacity = 1.0;
                // For 'Start' and 'End' positions, we must obtain the real desired width.
                // For this, we measure with infinite values
                _bar.Measure(new Size(Double.PositiveInfinity, availableSize.Height));
                barWidth = Math.Max(0.0, _bar.DesiredSize.Width);
            }
            double left = 0.0;
            double right = 0.0;
            double currentHeight = _bar.DesiredSize.Height;
            // A side presenter counts only while its template is set; a presenter removed from
            // Children keeps its reference but must take no space.
            if (_rightPresenter != null && RightTemplate != null)
            {
                _rightPresenter.Measure(new Size(Double.PositiveInfinity, availableSize.Height));
                right = _rightPresenter.DesiredSize.Width + leftRightPropertiesMargin + txtOffset;
                currentHeight = Math.Max(currentHeight, _rightPresenter.DesiredSize.Height);
            }
            if (_leftPresenter != null && LeftTemplate != null)
            {
                _leftPresenter.Measure(new Size(Double.PositiveInfinity, availableSize.Height));
                left = _leftPresenter.DesiredSize.Width + leftRightPropertiesMargin + txtOffset;
                currentHeight = Math.Max(currentHeight, _leftPresenter.DesiredSize.Height);
            }
            // Height is the tallest of the bar and the side texts, so a tall side template can
            // make the row content taller than the bar.
            return new Size(left + barWidth + right, currentHeight);
        }

        /// <summary>
        /// Children are placed at absolute sheet pixels from GetClippedLocation, not relative to a
        /// measured origin, so the presenter spans the sheet coordinate space.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            GanttSheet ganttSheet = OwningGanttSheet;
            if (ganttSheet == null)
            {
                return finalSize;
            }
            BarDefinition barDefinition = BarDefinition;
            double startpx = ganttSheet.GetClippedLocation(Start);
            double finishpx = ganttSheet.GetClippedLocation(Finish);

            double startpxUsed;
            double barWidth;
            switch (barDefinition.HorizontalAlignment)
            {
                case HorizontalBarAlignment.Stretch:
                // Unknown alignment values are handled like Stretch.
                default:
                    startpxUsed = startpx;
                    barWidth = Math.Max(0.0, finishpx - startpx);
                    double opacity = 1.0;
                    if (Start == Finish)
                    {
                        if (barDefinition.CanResizeBar)
                        {
                            barWidth = 5.0;
                            opacity = 0.0;
                        }
                    }
                    else if (barWidth > 0.0 && barWidth < 2.0)
                    {
                        barWidth = 2.0;
                    }
                    _bar.Opacity = opacity;
                    break;
                case HorizontalBarAlignment.Start:
                    barWidth = _bar.DesiredSize.Width;
                    // Start alignment centres the bar on the start date. Example: desired width 12
                    // at start 200 places the bar from 194 to 206.
                    startpxUsed = startpx - _bar.DesiredSize.Width / 2.0;
                    _bar.Opacity = 1.0;
                    break;
                case HorizontalBarAlignment.End:
                    barWidth = _bar.DesiredSize.Width;
                    // End alignment centres the bar on the finish date instead.
                    startpxUsed = finishpx - _bar.DesiredSize.Width / 2.0;
                    _bar.Opacity = 1.0;
                    break;
            }
            // Without a bar template the bar shows its default look, arranged like any other.
            if (_bar != null)
            {
                _bar.Arrange(new Rect(startpxUsed, 0.0, barWidth, finalSize.Height));
            }
            if (_rightPresenter != null && RightTemplate != null)
            {
                double rightWidth = _rightPresenter.DesiredSize.Width;
                _rightPresenter.Arrange(
                    new Rect(
                        startpxUsed + barWidth + leftRightPropertiesMargin + txtOffset, 
                        0.0,
                        rightWidth,
                        finalSize.Height));
            }
            if (_leftPresenter != null && LeftTemplate != null)
            {
                double leftWidth = _leftPresenter.DesiredSize.Width;
                _leftPresenter.Arrange(
                    new Rect(
                        startpxUsed - leftRightPropertiesMargin - txtOffset - leftWidth, 
                        0.0,
                        leftWidth,
                        finalSize.Height));
            }
            return finalSize;
        }

        #endregion

        #region --- Content presenter properties ---

        internal DataTemplate BarTemplate
        {
            get { return _barTemplate; }
            set
            {
                if (_barTemplate != value)
                {
                    _barTemplate = value;
                    OnDataTemplatesChanged();
                }
            }
        }

        internal DataTemplate RightTemplate
        {
            get { return _rightTemplate; }
            set
            {
                if (_rightTemplate != value)
                {
                    _rightTemplate = value;
                    OnDataTemplatesChanged();
                }
            }
        }

        internal DataTemplate LeftTemplate
        {
            get { return _leftTemplate; }
            set
            {
                if (_leftTemplate != value)
                {
                    _leftTemplate = value;
                    OnDataTemplatesChanged();
                }
            }
        }

        /// <summary>
        /// Presenters are reused when a template is removed and set again, and only taken out of
        /// Children, so later template changes need no new controls.
        /// </summary>
        private void OnDataTemplatesChanged()
        {
            _bar.BarTemplate = BarTemplate;
            // This reads the _barDefinition field directly, so templates must only change while a
            // definition is assigned.
            _bar.VerticalAlignment = _barDefinition.BarPresenterVerticalAlignment;

            if (RightTemplate == null)
            {
                // The Parent check avoids removing a presenter that is already detached.
                if (_rightPresenter != null && _rightPresenter.Parent != null)
                {
                    Children.Remove(_rightPresenter);
                }
            }
            else
            {
                if (_rightPresenter == null)
                {
                    _rightPresenter = new ContentControl();
                }
                _rightPresenter.VerticalAlignment = _barDefinition.RightPresenterVerticalAlignment;
                // The content is set again because the time item may have changed while this
                // presenter was detached and TimeItem skipped it.
                _rightPresenter.Content = _timeItem;
                _rightPresenter.ContentTemplate = RightTemplate;
                _rightPresenter.InvalidateMeasure();
                if (_rightPresenter.Parent == null)
                {
                    Children.Add(_rightPresenter);
                }
            }
            if (LeftTemplate == null)
            {
                if (_leftPresenter != null)
                {
                    Children.Remove(_leftPresenter);
                }
            }
            else
            {
                if (_leftPresenter == null)
                {
                    _leftPresenter = new ContentControl();
                }
                _leftPresenter.VerticalAlignment = _barDefinition.LeftPresenterVerticalAlignment;
                _leftPresenter.Content = _timeItem;
                _leftPresenter.ContentTemplate = LeftTemplate;
                _leftPresenter.InvalidateMeasure();
                if (_leftPresenter.Parent == null)
                {
                    Children.Add(_leftPresenter);
                }
            }
            InvalidateMeasure();
            InvalidateArrange();
        }

        #endregion

        #region --- Start - Finish Date properties ---

        internal DateTime Start
        {
            get { return (DateTime)GetValue(StartProperty); }
            set { SetValue(StartProperty, value); }
        }

        internal DateTime Finish
        {
            get { return (DateTime)GetValue(FinishProperty); }
            set { SetValue(FinishProperty, value); }
        }

        /// <summary>
        /// Start and Finish share this callback; either change triggers a new layout pass so the
        /// bar follows the dates.
        /// </summary>
        private static void OnStartFinishChanged(DependencyObject obj, DependencyPropertyChangedEventArgs prop)
        {
            (obj as BarPresenter).OnStartFinishChanged();
        }

        private void OnStartFinishChanged()
        {
            InvalidateMeasure();
            InvalidateArrange();
        }

        #endregion

        /// <summary>
        /// Detaches the record and the owning row so the presenter can be reused or released;
        /// afterwards measure and arrange fall back to the no-sheet paths.
        /// </summary>
        internal void CleanUp()
        {
            TimeItem = null;
            OwningGanttSheetRow = null;
        }
    }
}
