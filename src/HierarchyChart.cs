using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Collections.Specialized;
using System.ComponentModel;

namespace ILOG.Controls.Gantt {
    /// <summary>
    /// A HierarchyChart is the base class for Gantt and PERT charts.
    /// It is composed of a <b>TreeTable</b> which displays the hierarchy
    /// of activity objects and a <b>GanttSheet</b> which displays the data related
    /// to these activities, on which bars (a complex graphical representation of an activity)
    /// are drawn.
    /// Use the <see cref="TimeScale"/> property to access the <see cref="ILOG.Controls.Gantt.TimeScale"/> element which is the panel located at the top of this subcontrol.
    /// Use the <see cref="SplitterPosition"/> property to set or get the position of the splitter.
    /// <para>
    /// Some properties can be shared by both the <b>TreeTable</b> and the <b>GanttSheet</b> panels such as
    /// common properties for hierarchical data sources (like <see cref="Filter"/>), <see cref="SelectedItem"/> or <see cref="HeaderHeight"/>.<br/>
    /// They only exist once in the <b>HierarchyChart</b> class hierarchy.
    /// </para>
    /// </summary>
    [TemplatePart(Name="GridSplitterElement", Type=typeof(GridSplitter))]
    [TemplatePart(Name="GanttSheetElement", Type=typeof(GanttSheet))]
    [TemplatePart(Name="TreeTableElement", Type=typeof(TreeTable))]
    [TemplatePart(Name="TimeScaleElement", Type=typeof(TimeScale))]
    public abstract class HierarchyChart : Control {

        #region Constructors

        /// <summary>
        /// These names must match the TemplatePart attributes and the element names in the control
        /// template. A mismatch makes GetTemplateChild return null.
        /// </summary>
        private const string GanttSheetPart = "GanttSheetElement";
        private const string GanttTablePart = "TreeTableElement";
        private const string TimeScalePart = "TimeScaleElement";
        private const string SplitterElementPart = "GridSplitterElement";

        private GanttSheet _sheet;
        private TreeTable _table;
        private GridSplitter _splitter;
        private TimeScale _timeScale;
        /// <summary>
        /// This is the re-entrancy guard shared by the SelectedItem and SelectedIndex callbacks and
        /// UpdateSelectedItem. While it is set, none of them writes the selection back.
        /// </summary>
        private bool _internalSelection;
        /// <summary>
        /// This is the only time scale row whose DisplayedCellUnitChanged is currently subscribed.
        /// It is kept so that it can be unsubscribed when Rows changes.
        /// </summary>
        private TimeScaleRow _latestBoundRow;

        /// <summary>
        /// Default constructor.
        /// </summary>
        public HierarchyChart() {
            // The class is abstract, so every derived chart looks up the HierarchyChart default
            // style unless it sets its own key.
            DefaultStyleKey = typeof(HierarchyChart);
        }

        /// <summary>
        /// Used to paint a HierarchyChart subcontrol.
        /// </summary>
        public override void OnApplyTemplate() {
            base.OnApplyTemplate();

            // Get reference to the template's GanttSheet
            _sheet = (GanttSheet)GetTemplateChild(GanttSheetPart);

            // Get reference to the template's table
            _table = (TreeTable)GetTemplateChild(GanttTablePart);

            // Get reference to the template's splitter
            _splitter = (GridSplitter)GetTemplateChild(SplitterElementPart);

            // Get reference to the template's timeScale
            _timeScale = (TimeScale)GetTemplateChild(TimeScalePart);

            // Register for change events for SplitterPosition
            _splitter.LayoutUpdated += OnSplitterLayoutUpdated;

            // Parse the _sheet.XAML to associate the UI to the code
            _sheet.ApplyTemplate();

            // Associate TreeTable with GanttSheet
            _sheet.RowController = _table;

            // Forward some of the GanttSheet events
            _sheet.SnapTimeOnEditingBar += OnGanttSheetSnapTimeOnEditingBar;
            _sheet.BeforeEditBar += OnGanttSheetBeforeEditBar;
            _sheet.QueryGanttBarEditable += OnGanttSheetQueryGanttBarEditable;

            // Sync TimeGrid with TimeScale
            // TimeGrid is managed by GanttSheet.XAML
            TimeGrid timeGrid = _sheet.TimeGrid;
            // if timeGrid is not null then the GanttSheet xaml has been loaded
            if (timeGrid != null) {
                // The time scale template is applied before binding so that its Rows collection is
                // populated when the last row is chosen. Both steps happen only when the sheet
                // supplied a TimeGrid.
                _timeScale.ApplyTemplate();
                BindTimeGridAndTimeScale();
            }
            // Subscribing after the initial bind means the first binding is not repeated. Later
            // row additions or removals rebind through the collection handler.
            _timeScale.TimeLineChanged += OnTimeScaleTimeLineChanged;
            _sheet.TimeLineChanged += OnGanttSheetTimeLineChanged;
            _timeScale.Rows.CollectionChanged += OnTimeScaleRowsCollectionChanged;

            // Populate the various dependency properties
            UpdateTable();
            // Buffered bar definitions are moved into the sheet only after the sheet has applied
            // its template.
            UpdateGanttSheet();
            UpdateSplitterPosition();

            // Force TimeScale and Gantt to be in sync
            SyncSheetAndTimeScaleTime();
        }

        /// <summary>
        /// This method forwards a method from the TreeTable object.
        /// </summary>
        /// <param name="sender">  (as in the forwarded method).</param>
        /// <param name="e">  (as in the forwarded method).</param>
        private void OnTableRowExpanding(object sender, RowExpandingEventArgs e) {
            // The same event-args instance the table raised is passed on, with this chart as
            // sender. Values a host handler sets on it are therefore visible to the table that
            // raised it.
            if (RowExpanding != null) {
                RowExpanding(this, e);
            }
        }

        /// <summary>
        /// This method forwards a method from the TreeTable object.
        /// </summary>
        /// <param name="sender">  (as in the forwarded method).</param>
        /// <param name="e">  (as in the forwarded method).</param>
        private void OnTableRowExpanded(object sender, RowExpandedEventArgs e) {
            if (RowExpanded != null) {
                RowExpanded(this, e);
            }
        }

        /// <summary>
        /// This method forwards a method from the TreeTable object.
        /// </summary>
        /// <param name="sender">  (as in the forwarded method).</param>
        /// <param name="e">  (as in the forwarded method).</param>
        private void OnTableRowCollapsing(object sender, RowExpandingEventArgs e) {
            if (RowCollapsing != null) {
                RowCollapsing(this, e);
            }
        }

        /// <summary>
        /// This method forwards a method from the TreeTable object.
        /// </summary>
        /// <param name="sender">  (as in the forwarded method).</param>
        /// <param name="e">  (as in the forwarded method).</param>
        private void OnTableRowCollapsed(object sender, RowExpandedEventArgs e) {
            if (RowCollapsed != null) {
                RowCollapsed(this, e);
            }
        }

        /// <summary>
        /// This method forwards a method from the GanttSheet object.
        /// </summary>
        /// <param name="sender">  (as in the forwarded method).</param>
        /// <param name="e">  (as in the forwarded method).</param>
        private void OnGanttSheetQueryGanttBarEditable(object sender, QueryGanttBarEditableEventArgs e) {
            // The args object is the one the sheet raised, so properties a host handler sets on it
            // reach the sheet unchanged.
            if (QueryGanttBarEditable != null) {
                QueryGanttBarEditable(this, e);
            }
        }

        /// <summary>
        /// This method forwards a method from the GanttSheet object.
        /// </summary>
        /// <param name="sender">  (as in the forwarded method).</param>
        /// <param name="e">  (as in the forwarded method).</param>
        private void OnGanttSheetBeforeEditBar(object sender, BeforeEditBarEventArgs e) {
            // A host handler setting Cancel on these args sets it on the sheet's own instance.
            if (BeforeEditBar != null) {
                BeforeEditBar(this, e);
            }
        }

        /// <summary>
        /// This method forwards a method from the GanttSheet object.
        /// </summary>
        /// <param name="sender">  (as in the forwarded method).</param>
        /// <param name="e">  (as in the forwarded method).</param>
        private void OnGanttSheetSnapTimeOnEditingBar(object sender, SnapTimeEventArgs e) {
            // A snapped time set by a host handler is written into the sheet's own args instance.
            if (SnapTimeOnEditingBar != null) {
                SnapTimeOnEditingBar(this, e);
            }
        }

        // When SplitterPosition is manually changed, the columns are resized.
        // This method updates the SplitterPosition from the first column's ActualWidth
        private void OnSplitterLayoutUpdated(object sender, EventArgs e) {
            Grid root = _splitter.Parent as Grid;
            if (root != null && root.ColumnDefinitions.Count != 0) {
                GridLength current = root.ColumnDefinitions[0].Width;
                // UpdateSplitterPosition always writes a pixel width, so once it has run this
                // branch is taken.
                if (current.GridUnitType == GridUnitType.Pixel) {
                    SplitterPosition = current.Value;
                }
            }
        }

        /// <summary>
        /// The chart's properties are updated before the event is raised, so SelectionChanged
        /// handlers already see the new SelectedItem and SelectedIndex.
        /// </summary>
        private void _table_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            UpdateSelectedItem();
            if (SelectionChanged != null) {
                SelectionChanged(this, e);
            }
        }

        private void _table_RowExpanding(object sender, RowExpandingEventArgs e) {
            if (RowExpanding != null) {
                RowExpanding(this, e);
            }
        }

        private void _table_RowExpanded(object sender, RowExpandedEventArgs e) {
            if (RowExpanded != null) {
                RowExpanded(this, e);
            }
        }

        private void _table_RowCollapsing(object sender, RowExpandingEventArgs e) {
            if (RowCollapsing != null) {
                RowCollapsing(this, e);
            }
        }

        private void _table_RowCollapsed(object sender, RowExpandedEventArgs e) {
            if (RowCollapsed != null) {
                RowCollapsed(this, e);
            }
        }

        private void _table_QueryNewRow(object sender, EventArgs e) {
            if (QueryNewRow != null) {
                QueryNewRow(this, e);
            }
        }

        // when a time scale row is added or removed, rebind with new last row
        private void OnTimeScaleRowsCollectionChanged(object sender,
                NotifyCollectionChangedEventArgs e) {
            BindTimeGridAndTimeScale();
        }

        /// <summary>
        /// Exactly one time scale row drives the TimeGrid, and it is the last row in Rows. The
        /// previous row is unsubscribed first, so a row that is no longer last stops changing the
        /// grid. With an empty Rows collection nothing is subscribed. Binding does not copy the
        /// unit right away; the grid is updated only on the next DisplayedCellUnitChanged.
        /// </summary>
        private void BindTimeGridAndTimeScale() {
            if (_latestBoundRow != null) {
                _latestBoundRow.DisplayedCellUnitChanged -= OnTimeScaleRowUnitChanged;
            }
            if (_timeScale != null
                && _timeScale.Rows.Count != 0) {
                // TimeGrid unit is the value of the last time scale row
                TimeScaleRow timeUnitRow = _timeScale.Rows[_timeScale.Rows.Count - 1];
                _latestBoundRow = timeUnitRow;
                _latestBoundRow.DisplayedCellUnitChanged += OnTimeScaleRowUnitChanged;
            }
        }

        /// <summary>
        /// Copies the unit, the duration and the steps of the bound row into the sheet's TimeGrid,
        /// so that grid lines follow the cells of that time scale row. Nothing happens before the
        /// template is applied or when the sheet has no TimeGrid.
        /// </summary>
        private void OnTimeScaleRowUnitChanged(object sender, EventArgs e) {
            if (_latestBoundRow != null
                && _sheet != null
                && _sheet.TimeGrid != null) {
                // All three values come from the same row, so the grid always matches that row's
                // cells.
                _sheet.TimeGrid.TimeUnit = _latestBoundRow.TimeUnit;
                _sheet.TimeGrid.UnitDuration = _latestBoundRow.UnitDuration;
                _sheet.TimeGrid.Steps = _latestBoundRow.Steps;
            }
        }

        // when the TimeScale is zoomed or scrolled, update the GanttSheet's time line
        // to show the same interval
        private void OnTimeScaleTimeLineChanged(object sender, EventArgs e) {
            // This is skipped while the chart itself is pushing values into the panes. Otherwise
            // the echo would overwrite the chart's properties. Each assignment below that changes
            // a value starts a full sync back into both panes through the property-changed
            // callbacks, so both values are read before the first of them pushes the other back.
            if (!_synchronizingTime) {
                DateTime firstVisibleTime = _timeScale.FirstVisibleTime;
                double zoomFactor = _timeScale.ZoomFactor;
                FirstVisibleTime = firstVisibleTime;
                ZoomFactor = zoomFactor;
            }
        }

        // when the GanttSheet scrolls, or is zoomed, update the TimeScale's time line
        // to show the same interval
        private void OnGanttSheetTimeLineChanged(object sender, EventArgs e) {
            // This is the mirror of the TimeScale handler. Scrolling or zooming the sheet updates
            // the chart's properties, and they in turn resync the TimeScale. The same guard stops
            // the echo during a chart-driven sync. Both values are read first, as above.
            if (!_synchronizingTime) {
                DateTime firstVisibleTime = _sheet.FirstVisibleTime;
                double zoomFactor = _sheet.ZoomFactor;
                FirstVisibleTime = firstVisibleTime;
                ZoomFactor = zoomFactor;
            }
        }

        #endregion


        #region Public Properties

        /// <summary>
        /// Gets the <see cref="ILOG.Controls.Gantt.GanttSheet"/> instance used by this HierarchyChart.
        /// </summary> /// <value>A <b>GanttSheet</b> instance</value>
		public GanttSheet GanttSheet {
            get { return _sheet; }
        }

        /// <summary>
        /// Gets or sets the visibility for the vertical ScrollBar.
        /// </summary>
        /// <value>A value taken from the <see cref="System.Windows.Controls.ScrollBarVisibility"/> enumeration:
        ///   <list type="bullet">
        ///   <item>
        ///         <description>Auto: the vertical scrollbar appears if necessary, when there are more rows than visible in the <see cref="TreeTable"/>'s viewport;</description>
        ///     </item>
        ///   <item>
        ///         <description>Hidden: the vertical scrollbar is always hidden;</description>
        ///     </item>
        ///   <item>
        ///         <description>Visible: the vertical scrollbar is always visible.</description>
        ///     </item>
        ///   </list>
        /// </value>
        public ScrollBarVisibility VerticalScrollBarVisibility {
            get { return (ScrollBarVisibility)GetValue(VerticalScrollBarVisibilityProperty); }
            set { SetValue(VerticalScrollBarVisibilityProperty, value); }
        }

        /// <summary> Property holder for the <see cref="VerticalScrollBarVisibility"/>. 
        /// </summary>
        public static readonly DependencyProperty VerticalScrollBarVisibilityProperty =
            DependencyProperty.Register(
              "VerticalScrollBarVisibility",
              typeof(ScrollBarVisibility),
              typeof(HierarchyChart),
              new PropertyMetadata(ScrollBarVisibility.Auto));


        /// <summary>
        /// Gets or sets the time unit which determines from where an object can be dropped 
        /// and start date recalculated (once dropped) in the <see cref="ILOG.Controls.Gantt.GanttSheet"/>.
        /// </summary> /// <value>A value from the <see cref="TimeUnit"/> enumeration. The default value is <c>Hour</c>.</value>
		public TimeUnit SnapUnit {
            get { return (TimeUnit)GetValue(SnapUnitProperty); }
            set { SetValue(SnapUnitProperty, value); }
        }

        /// <summary>
        /// Fired when an end-user edits an object's position via drag'n'drop in a <see cref="GanttChart"/>.
        /// The date that fires this event represents the closest period from where the user 
        /// drops the object. If for example, the <see cref="GanttChart.ZoomFactor"/>
        /// is set to a <see cref="TimeUnit.Day"/> then if the user drops an object in the middle of a day, 
        /// this event will fire the closest start date which would be either the beginning or
        /// the end of the day. If the user wants to use another resolution than the displayed resolution,
        /// he has to catch this event and set it to another value. This event is used as well when resizing
        /// an object's end date in <b>GanttChart</b>.
        /// <b>SnapTimeOnEditingBar</b> is the equivalent of <see cref="GanttSheet.SnapTimeOnEditingBar"/>.
        /// </summary>
		public event EventHandler<SnapTimeEventArgs> SnapTimeOnEditingBar;

        /// <summary>
        /// Gets or sets whether to show the selected rows in the TreeTable also on the GanttSheet
        /// with a transparent selection highlight. The default value is true.
        /// </summary>
		/// <value>A boolean.</value>
        public bool ShowSelectedRowsOnGanttSheet {
            get { return (bool)GetValue(ShowSelectedRowsOnGanttSheetProperty); }
            set { SetValue(ShowSelectedRowsOnGanttSheetProperty, value); }
        }

        /// <summary>
        /// Gets or sets whether to show the tooltips that display the exact dates while the
        /// user is editing a bar. The default value is true.
        /// </summary>
		/// <value>A boolean.</value>
        public bool ShowEditingToolTips {
            get { return (bool)GetValue(ShowEditingToolTipsProperty); }
            set { SetValue(ShowEditingToolTipsProperty, value); }
        }

        /// <summary>
        /// This style is applied on indicator item that appears when the user edits a bar's
        /// position in a GanttChart. (Only ItemStyle from the Style will be taken into account).
        /// </summary>
        /// <value>An instance of <see cref="Style"/>.</value>
		public Style EditedBarLocationIndicatorStyle {
            get { return (Style)GetValue(EditedBarLocationIndicatorStyleProperty); }
            set { SetValue(EditedBarLocationIndicatorStyleProperty, value); }
        }

        /// <summary>
        /// Gets or sets whether the user can manipulate the time interval by dragging
        /// the cursor over the gantt sheet.
        /// </summary>
        /// <value>A <see cref="Boolean"/>. The default value is <c>true</c>.</value>
        public bool CanPanTimeLine {
            get { return (bool)GetValue(CanPanTimeLineProperty); }
            set { SetValue(CanPanTimeLineProperty, value); }
        }

        /// <summary>
        /// Gets or sets whether the user can change the unit of the time scale by rolling
        /// the mouse wheel.
        /// </summary>
        /// <value>A <see cref="Boolean"/>. The default value is <c>true</c>.</value>
        public bool CanZoomTimeScale {
            get { return (bool)GetValue(CanZoomTimeScaleProperty); }
            set { SetValue(CanZoomTimeScaleProperty, value); }
        }

        /// <summary>
        /// Gets or sets the background of a <b>TimeScaleRow</b>s that compose the <see cref="TimeScale"/> element.
        /// </summary>
		public Brush TimeScaleRowBackground {
            get { return (Brush)GetValue(TimeScaleRowBackgroundProperty); }
            set { SetValue(TimeScaleRowBackgroundProperty, value); }
        }

		public TimeScaleRowPolicy TimeScaleRowPolicy {
            get { return (TimeScaleRowPolicy)GetValue(TimeScaleRowPolicyProperty); }
            set { SetValue(TimeScaleRowPolicyProperty, value); }
        }

        /// <summary>
        /// Gets or sets the position of the <b>Splitter</b> that divides the <see cref="TreeTable"/> from the <see cref="GanttSheet"/>.
        /// </summary>
        /// <value>A <see cref="Double"/> number. It
        /// must be a positive number.</value>
        public double SplitterPosition {
            get { return (double)GetValue(SplitterPositionProperty); }
            set { SetValue(SplitterPositionProperty, value); }
        }

        /// <summary>
        /// Negative positions become 0. Re-setting re-enters this callback with the clamped value,
        /// so the column is sized only once, with a valid width. For example, -20 is stored, then 0
        /// is set, and the grid column becomes 0 pixels wide.
        /// </summary>
        private static void OnSplitterPositionChanged(DependencyObject source, DependencyPropertyChangedEventArgs e) {
            HierarchyChart h = source as HierarchyChart;
            double value = CoercePositiveValue(source, (double)e.NewValue);
            if (value != (double)e.NewValue) {
                h.SplitterPosition = value;
            } else {
                h.UpdateSplitterPosition();
            }
        }

        /// <summary>
        /// Writes SplitterPosition as a pixel width on the first column of the splitter's parent
        /// Grid. This does nothing before the template is applied, or when the splitter's parent is
        /// not a Grid with at least one column. OnApplyTemplate calls it again so that a value set
        /// earlier takes effect.
        /// </summary>
        private void UpdateSplitterPosition() {
            if (_splitter != null) {
                Grid root = _splitter.Parent as Grid;
                if (root != null && root.ColumnDefinitions.Count != 0) {
                    root.ColumnDefinitions[0].Width = new GridLength(SplitterPosition, GridUnitType.Pixel);
                }
            }
        }

        /// <summary>
        /// Gets or sets the width of the splitter that divides the <see cref="TreeTable"/> from the <see cref="GanttSheet"/>.
        /// </summary>
        /// <value>A <see cref="double"/> value. It must be a positive value.</value>
        public double SplitterWidth {
            get { return (double)GetValue(SplitterWidthProperty); }
            set { SetValue(SplitterWidthProperty, value); }
        }

        /// <summary>
        /// Only clamps negative widths to 0 through the same re-entrant set. Nothing in this class
        /// applies the width to the template.
        /// </summary>
        private static void OnSplitterWidthChanged(DependencyObject source, DependencyPropertyChangedEventArgs e) {
            HierarchyChart h = source as HierarchyChart;
            double value = CoercePositiveValue(source, (double)e.NewValue);
            if (value != (double)e.NewValue) {
                h.SplitterWidth = value;
            }
        }

        /// <summary>
        /// Gets or sets whether a preview is displayed when the splitter is moved.
        /// </summary>
		/// <value>A boolean.</value>
        public bool ShowSplitterPreview {
            get { return (bool)GetValue(ShowSplitterPreviewProperty); }
            set { SetValue(ShowSplitterPreviewProperty, value); }
        }

        /// <summary>
        /// Gets or sets margin used to display gantt bars.
        /// </summary>
        /// <value>A <see cref="double"/> number. It must be a positive number.
        /// A value of 0 means no margin. The default value is 50.</value>
        public double TimeMargin {
            get { return (double)GetValue(TimeMarginProperty); }
            set { SetValue(TimeMarginProperty, value); }
        }

        /// <summary>
        /// Gets or sets the earliest time value allowed to be displayed in the chart,
        /// whatever the zoom factor.
        /// </summary>		
        /// <value>A <see cref="DateTime"/> structure.  The default value is MinValue.</value>
        [TypeConverter(typeof(DateTimeTypeConverter))]
        public DateTime MinimumTime {
            get { return (DateTime)GetValue(MinimumTimeProperty); }
            set { SetValue(MinimumTimeProperty, value); }
        }

        /// <summary>
        /// Gets or sets the latest time value allowed to be displayed in the chart,
        /// whatever the zoom factor.
        /// </summary>		
        /// <value>A <see cref="DateTime"/> structure.  The default value is MaxValue.</value>
        [TypeConverter(typeof(DateTimeTypeConverter))]
        public DateTime MaximumTime {
            get { return (DateTime)GetValue(MaximumTimeProperty); }
            set { SetValue(MaximumTimeProperty, value); }
        }

        /// <summary>
        /// Zoom in time scale, centered on clock time, if any, 
        /// otherwise centered on the first visible time.
        /// </summary>
        public void ZoomIn(bool animate) {
            // The sheet's resulting TimeLineChanged carries the new zoom to the chart and then to
            // the time scale. Before the template is applied this does nothing.
            if (_sheet != null)
                _sheet.ZoomIn(animate);
        }

        /// <summary>
        /// Zoom out time scale, centered on clock time, if any, 
        /// otherwise centered on the first visible time.
        /// </summary>
        public void ZoomOut(bool animate) {
            // The new zoom reaches the time scale by the same route as ZoomIn.
            if (_sheet != null)
                _sheet.ZoomOut(animate);
        }

        /// <summary>
        /// Gets or sets the first visible time. This property is shared by the <see cref="GanttSheet"/> and
        /// the <see cref="TimeScale"/>. This means that the value will be identical whether the user sets the property
        /// on the gantt sheet or on the time scale.
        /// </summary>
        /// <value>A <see cref="DateTime"/> structure.</value>
        [TypeConverter(typeof(DateTimeTypeConverter))]
        public DateTime FirstVisibleTime {
            get { return (DateTime)GetValue(FirstVisibleTimeProperty); }
            set { SetValue(FirstVisibleTimeProperty, value); }
        }

        /// <summary>
        /// Any change, from code, a binding or a pane echo, resyncs both panes with the current
        /// FirstVisibleTime and ZoomFactor.
        /// </summary>
        private static void OnFirstVisibleTimeChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e) {
            HierarchyChart h = (HierarchyChart)obj;
            h.OnTimeLineChanged();
        }

        private void OnTimeLineChanged() {
            SyncSheetAndTimeScaleTime();
        }

        /// <summary>
        /// This is true only inside SyncSheetAndTimeScaleTime, and it mutes both pane
        /// TimeLineChanged handlers.
        /// </summary>
        private bool _synchronizingTime;

        /// <summary>
        /// Pushes the chart's FirstVisibleTime and ZoomFactor into both panes. Each assignment can
        /// make a pane raise TimeLineChanged, and that handler would write the pane's half-updated
        /// values back into the chart. An example is a sheet that already has the new time but
        /// still has the old zoom. _synchronizingTime makes those handlers do nothing until both
        /// panes hold both values. The finally block clears the flag even if a pane throws, so
        /// later user scrolling is still forwarded.
        /// </summary>
        private void SyncSheetAndTimeScaleTime() {
            try {
                _synchronizingTime = true;
                // update GanttSheet's time
                if (_sheet != null) {
                    _sheet.FirstVisibleTime = FirstVisibleTime;
                    _sheet.ZoomFactor = ZoomFactor;
                }
                // update TimeScale's time
                if (_timeScale != null) {
                    _timeScale.FirstVisibleTime = FirstVisibleTime;
                    _timeScale.ZoomFactor = ZoomFactor;
                }
            } finally {
                _synchronizingTime = false;
            }
        }

        /// <summary>
        /// Gets or sets the magnification factor for the view in <see cref="ILOG.Controls.Gantt.HierarchyChart"/> control.
        /// Zoom factor is a multiplicator for time unit,
        /// e.g. if it equals 1, a represented time unit (hour) will correspond to one pixel.
        /// </summary>		
        /// <value>A <see cref="Double"/> number. It must be a positive value.
        /// A value of 1 means actual size.  A value of 0.5 means the control
        /// shows objects at a zoom level of 50% of their normal size.
        /// The default value is 1.</value>
        public double ZoomFactor {
            get { return (double)GetValue(ZoomFactorProperty); }
            set { SetValue(ZoomFactorProperty, value); }
        }

        /// <summary>
        /// Clamps to [MinZoomFactor, MaxZoomFactor]. The maximum is checked last, so if the range
        /// is inverted the maximum wins. For example, with Min 10 and Max 5, a value of 1 becomes
        /// 10 and then 5.
        /// </summary>
        static double CoerceZoomFactor(DependencyObject d, double value) {
            HierarchyChart h = d as HierarchyChart;
            if (value < h.MinZoomFactor) {
                value = h.MinZoomFactor;
            }
            if (value > h.MaxZoomFactor) {
                value = h.MaxZoomFactor;
            }
            return value;
        }

        /// <summary>
        /// Silverlight dependency properties have no coerce callback, so coercion happens after the
        /// fact. An out-of-range value is stored first, then replaced by the clamped value. The
        /// replacement re-enters this callback, where the value now passes and the sync runs. For
        /// example, with the defaults 0.005 and 500, setting 1000 stores 1000 briefly, then 500 is
        /// set and synced. Only in-range values ever reach the panes.
        /// </summary>
        static void OnZoomFactorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            HierarchyChart h = (HierarchyChart)d;
            double value = CoerceZoomFactor(d, (double)e.NewValue);
            if (value != (double)e.NewValue) {
                h.ZoomFactor = value;
            } else {
                h.OnTimeLineChanged();
            }
        }

        /// <summary>
        /// Gets or sets the maximum value for the <see cref="ZoomFactor"/>.
        /// </summary> /// <value>A <see cref="Double"/> number.</value>
		public double MaxZoomFactor {
            get { return (double)GetValue(MaxZoomFactorProperty); }
            set { SetValue(MaxZoomFactorProperty, value); }
        }

        /// <summary>
        /// Gets or sets the minimum value for the <see cref="ZoomFactor"/>.
        /// </summary> /// <value>A <see cref="Double"/> number.</value>
		public double MinZoomFactor {
            get { return (double)GetValue(MinZoomFactorProperty); }
            set { SetValue(MinZoomFactorProperty, value); }
        }

        /// <summary>
        /// Re-clamps the current zoom whenever either bound changes. If the current zoom is already
        /// inside the new range, the assignment stores an equal value, and no change callback or
        /// sync follows.
        /// </summary>
        static void OnMaxMinZoomFactorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            HierarchyChart h = (HierarchyChart)d;
            h.ZoomFactor = CoerceZoomFactor(d, h.ZoomFactor);
        }

        ///<summary>
        /// Sets the time interval visualized in the gantt sheet. Vistually, this method
        /// scrolls to the start time and coerces the zoom factor to fit the
        /// interval calculation in the Gantt.
        ///</summary>
        ///<param name="animate">Whether a scrolling animation has to be applied.</param>
        public void SetTimeInterval(DateTime startTime,
                                    DateTime endTime,
                                    bool animate) {

            // The interval is set on the time scale only. Its TimeLineChanged then updates the
            // chart's FirstVisibleTime and ZoomFactor, which sync the sheet. Before the template
            // is applied this does nothing.
            if (_timeScale != null) {
                _timeScale.SetTimeInterval(startTime, endTime, animate);
            }
        }

        /// <summary>
        /// Gets whether an item in the Items object collection is currently selected.
        /// </summary>
        /// <param name="item">The object to evaluate.</param>
        /// <returns>Returns true if the object is one of the selection state in the item collection; otherwise, it returns false.</returns>
        public bool IsItemSelected(object item) {
            // Before the template is applied, nothing counts as selected.
            if (_table == null)
                return false;
            return _table.IsItemSelected(item);
        }

        /// <summary>
        /// Helper method wrapping the TreeTable.IsSelected method.
        /// </summary>
        /// <param name="rowIndex">The index of the row for which to get the selection state.</param>
        public bool IsSelected(int rowIndex) {
            if (_table == null)
                return false;
            return _table.IsSelected(rowIndex);
        }

        /// <summary>
        /// Gets an <see cref="IList"/> interface representing the collection of all the <see cref="TreeTableRow"/>'s currently selected in the <see cref="TreeTable"/>.
        /// </summary> /// <value>An IList object.</value>
        public IList SelectedItems {
            // Before the template is applied, a new empty array is returned on every call. It is
            // fixed-size, so IList.Add or Remove on it throws NotSupportedException, and nothing
            // done to it reaches the selection.
            get {
                if (_table == null)
                    return new object[0];
                return _table.SelectedItems;
            }
        }

        /// <summary>
        /// Gets or sets the item that is currently selected. This is a dependency property.
        /// </summary>
		/// <value>Any <see cref="System.Object"/>.</value>
        public object SelectedItem {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        static void OnSelectedItemChanged(DependencyObject d,
                                          DependencyPropertyChangedEventArgs e) {
            HierarchyChart h = d as HierarchyChart;
            h.OnSelectedItemChanged(e);
        }

        /// <summary>
        /// The flag is set before touching the table. The table's SelectionChanged then reaches
        /// UpdateSelectedItem, which skips its write-back, and the nested SelectedIndex assignment
        /// returns early instead of reselecting by index. The host's SelectionChanged event is
        /// still raised from inside this call. Before the template is applied, the value is only
        /// stored and is not passed to any table later.
        /// </summary>
        void OnSelectedItemChanged(DependencyPropertyChangedEventArgs e) {
            if (_internalSelection) {
                return;
            }
            _internalSelection = true;
            if (_table != null) {
                _table.SelectedItem = e.NewValue;
                // The index is read back from the table rather than computed here, so the chart
                // reports whatever index the table assigned to the item.
                SelectedIndex = _table.SelectedIndex;
            }
            _internalSelection = false;
        }

        /// <summary>
        /// Gets or sets the index of the selected row.  This is a dependency property.
        /// </summary>
		/// <value>An integer value.</value>
        public object SelectedIndex {
            get { return GetValue(SelectedIndexProperty); }
            set { SetValue(SelectedIndexProperty, value); }
        }

        static void OnSelectedIndexChanged(DependencyObject d,
                                          DependencyPropertyChangedEventArgs e) {
            HierarchyChart h = d as HierarchyChart;
            h.OnSelectedIndexChanged(e);
        }

        /// <summary>
        /// Mirrors the SelectedItem callback, in the opposite direction. The table is driven by
        /// index, and SelectedItem is then read back from it under the same guard.
        /// </summary>
        void OnSelectedIndexChanged(DependencyPropertyChangedEventArgs e) {
            if (_internalSelection) {
                return;
            }
            _internalSelection = true;
            if (_table != null) {
                // SelectedIndex is registered as object, so the new value must be a boxed int.
                // Unboxing null throws NullReferenceException, and any other boxed type, including
                // long or string, throws InvalidCastException.
                _table.SelectedIndex = (int)e.NewValue;
                SelectedItem = _table.SelectedItem;
            }
            _internalSelection = false;
        }
        
        /// <summary>
        /// Occurs when the TreeTable's selection changes. This event forwards the 
        /// standard selection events declared in the TreeTable class.
        /// </summary>
		/// <param name="sender">The object that fires the event.</param>
        /// <param name="e">A structure containing information about the selection.</param>
        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;

        /// <summary>
        /// Adds the specified item to the collection of selected items.
        /// </summary>
        /// <param name="item">The object to add to item collection.</param>
        public void AddSelectedItem(object item) {
            // The selection-editing wrappers do nothing until the template has supplied the table.
            // Items passed earlier are not buffered.
            if (_table == null)
                return;
            _table.AddSelectedItem(item);
        }

        /// <summary>
        /// Adds a collection of items to the collection of selected items.
        /// </summary>
        /// <param name="items">The items to add.</param>
        public void AddSelectedItems(IList items) {
            if (_table == null)
                return;
            _table.AddSelectedItems(items);
        }

        /// <summary>
        /// Removes an item from the collection of selected items.
        /// </summary>
        /// <param name="item">The object to remove.</param>
        public void RemoveSelectedItem(object item) {
            if (_table == null)
                return;
            _table.RemoveSelectedItem(item);
        }

        /// <summary>
        /// Removes a collection of items from the collection of selected items.
        /// </summary>
        /// <param name="items">The items to remove.</param>
        public void RemoveSelectedItems(IList items) {
            if (_table == null)
                return;
            _table.RemoveSelectedItems(items);
        }

        /// <summary>
        /// Selects the specified items.
        /// </summary>
        /// <exception cref="ArgumentException">SelectionMode is <c>Extended</c> and one of given items parameter is <c>null</c>.</exception>
        /// <param name="items">The items to select.</param>
        public void SetSelectedItems(IList items) {
            if (_table == null)
                return;
            _table.SetSelectedItems(items);
        }

        /// <summary>
        /// Copies the table's current selection into the chart's SelectedItem and SelectedIndex.
        /// The flag makes the two property callbacks return early, so the values read from the
        /// table are not written back into it. When the change came from the chart's own
        /// properties, the flag is already set and nothing is copied.
        /// </summary>
        private void UpdateSelectedItem() {
            if (_table == null)
                return;

            if (!_internalSelection) {
                _internalSelection = true;
                try {
                    SelectedItem = _table.SelectedItem;
                    SelectedIndex = _table.SelectedIndex;
                } finally {
                    _internalSelection = false;
                }
            }
        }

        /// <summary>
        /// Occurs when an item is collapsed.
        /// </summary>
		/// <param name="sender">The object that fires the event.</param>
        /// <param name="e">Contains information about the row.</param>
        public event EventHandler<RowExpandedEventArgs> RowCollapsed;

        /// <summary>
        /// Occurs when a new item is about to be added. You can use this event to specify
        /// how to create new items.
        /// </summary>
		/// <param name="sender">The object that fires the event.</param>
        /// <param name="e">(no added information).</param>
        public event EventHandler QueryNewRow;

        /// <summary>
        /// Occurs when an item is about to be collapsed. You can use this event to prevent
        /// from collapsing an item.
        /// </summary>
		/// <param name="sender">The object that fires the event.</param>
        /// <param name="e">Contains information about the row to collapse.</param>
        public event EventHandler<RowExpandingEventArgs> RowCollapsing;

        /// <summary>
        /// Occurs when an item is expanded.
        /// </summary>
		/// <param name="sender">The object that fires the event.</param>
        /// <param name="e">Constains information about the row.</param>
        public event EventHandler<RowExpandedEventArgs> RowExpanded;

        /// <summary>
        /// Occurs when an item is about to be expanded. You can use this event to prevent
        /// from expanding an item.
        /// </summary>
		/// <param name="sender">The object that fires the event.</param>
        /// <param name="e">Contains information about the row to expand.</param>
        public event EventHandler<RowExpandingEventArgs> RowExpanding;





        /// <summary>
        /// Gets or sets the brush which fills the cell inside the <see cref="TreeTable"/> that 
        /// corresponds to an item in the <see cref="ItemsSource"/> which is currently selected.
        /// </summary>	
        public Brush SelectedRowBackground {
            get { return (Brush)GetValue(SelectedRowBackgroundProperty); }
            set { SetValue(SelectedRowBackgroundProperty, value); }
        }

        /// <summary>
        /// Gets or sets the brush which fills the cell inside the <see cref="TreeTable"/> that 
        /// corresponds to an item in the <see cref="ItemsSource"/>. Unless <see cref="AlternatingRowBackground"/> is set and alternating is on,
        /// this brush should be completely opaque to cover the alternating background brush if there is one.
        /// </summary>	
        public Brush RowBackground {
            get { return (Brush)GetValue(RowBackgroundProperty); }
            set { SetValue(RowBackgroundProperty, value); }
        }

        ///<summary>
        /// Gets or sets the brush which fills the cells of alternating rows inside the <see cref="TreeTable"/>
        /// that correspond to an item in the <see cref="ItemsSource"/>.
        ///</summary>	
        public Brush AlternatingRowBackground {
            get { return (Brush)GetValue(AlternatingRowBackgroundProperty); }
            set { SetValue(AlternatingRowBackgroundProperty, value); }
        }

        /// <summary>
        /// Gets or sets the brush which draws lines separating rows in the
        /// <see cref="TreeTable"/>.
        /// </summary>   
        public Brush HorizontalTableGridLinesBrush {
            get { return (Brush)GetValue(HorizontalTableGridLinesBrushProperty); }
            set { SetValue(HorizontalTableGridLinesBrushProperty, value); }
        }

        /// <summary>
        /// Gets or sets the brush which draws vertical lines separating cells in
        /// the <see cref="TreeTable"/>.
        /// </summary>   
        public Brush VerticalTableGridLinesBrush {
            get { return (Brush)GetValue(VerticalTableGridLinesBrushProperty); }
            set { SetValue(VerticalTableGridLinesBrushProperty, value); }
        }

        /// <summary>
        /// Gets or sets the visibility option for the <see cref="TreeTable"/> cells.
        /// This property determines whether the grid lines between rows, columns, or
        /// both are visible.
        /// </summary>   
        public TreeTableGridLinesVisibility TableGridLinesVisibility {
            get { return (TreeTableGridLinesVisibility)GetValue(TableGridLinesVisibilityProperty); }
            set { SetValue(TableGridLinesVisibilityProperty, value); }
        }

        /// <summary>
        /// Gets or sets what hours a <see cref="GanttSheet"/> uses.
        /// </summary> /// <value>A value taken from the <see cref="WorkCalendar"/>.</value>
        public WorkCalendar GridCalendar {
            get { return (WorkCalendar)GetValue(GridCalendarProperty); }
            set { SetValue(GridCalendarProperty, value); }
        }

        /// <summary>
        /// Gets or sets the style of the area where the user cannot work (for instance a
        /// <see cref="GridCalendar"/> can specify when a user cannot work.
        /// </summary>
        /// <value>A <see cref="Style"/> value.</value>
        public Style NonWorkingAreaStyle {
            get { return (Style)GetValue(NonWorkingAreaStyleProperty); }
            set { SetValue(NonWorkingAreaStyleProperty, value); }
        }

        /// <summary>
        /// Gets or sets whether the <see cref="TimeGrid"/> is visible.
        /// </summary>		/// <value>true to show, false to hide. The default value is true.</value>
        public bool TimeGridVisible {
            get { return (bool)GetValue(TimeGridVisibleProperty); }
            set { SetValue(TimeGridVisibleProperty, value); }
        }

        /// <summary>
        /// Gets or sets the style used to draw the Gantt grid lines (i.e. constant time lines).
        /// </summary> /// <value>A <see cref="Style"/> value.</value>
        public Style TimeGridLineStyle {
            get { return (Style)GetValue(TimeGridLineStyleProperty); }
            set { SetValue(TimeGridLineStyleProperty, value); }
        }

        /// <summary>
        /// Gets or sets the height of the time scale and column header.
        /// </summary>
        /// <value>A <see cref="Double"/> value. Negative values are replaced by 0.</value>
        public double HeaderHeight {
            get { return (double)GetValue(HeaderHeightProperty); }
            set { SetValue(HeaderHeightProperty, value); }
        }

        /// <summary>
        /// Zero is allowed. Only strictly negative values are replaced. The DependencyObject
        /// parameter is not read.
        /// </summary>
        static double CoercePositiveValue(DependencyObject d, double value) {
            if (value < 0.0) {
                value = 0.0;
            }
            return value;
        }

        /// <summary>
        /// Negative header heights become 0 through a re-entrant set. For example, -3 is stored and
        /// then replaced by 0.
        /// </summary>
        static void OnHeaderHeightPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e) {
            double value = CoercePositiveValue(source, (double)e.NewValue);
            if (value != (double)e.NewValue) {
                HierarchyChart h = (HierarchyChart)source;
                h.HeaderHeight = value;
            }
        }

        /// <summary>
        /// Gets or sets the height of a row in the <see cref="TreeTable"/>.
        /// </summary>
        /// <value>A <see cref="Double"/> number. It must be a positive value greater or equal to 1.
        /// The default value is 24.</value>
        public double RowHeight {
            get { return (double)GetValue(RowHeightProperty); }
            set { SetValue(RowHeightProperty, value); }
        }

        /// <summary>
        /// Unlike CoercePositiveValue, 1 is the lower bound here, not 0.
        /// </summary>
        static double CoerceRowHeight(DependencyObject d, double value) {
            if (value < 1)
                value = 1;
            return value;
        }

        /// <summary>
        /// Heights below 1 are raised to 1 through a re-entrant set. For example, 0.5 becomes 1,
        /// and 0 or negatives also become 1.
        /// </summary>
        static void OnRowHeightPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e) {
            double value = CoerceRowHeight(source, (double)e.NewValue);
            if (value != (double)e.NewValue) {
                HierarchyChart h = (HierarchyChart)source;
                h.RowHeight = value;
            }
        }

        /// <summary>
        /// Gets or sets the style for the Header of a column for the <see cref="TreeTable"/>.
        /// </summary>		/// <value>A <see cref="Style"/> object.  The default value is <b>null</b>, which indicates that no style has been defined.</value>
        public Style ColumnHeaderStyle {
            get { return (Style)GetValue(ColumnHeaderStyleProperty); }
            set { SetValue(ColumnHeaderStyleProperty, value); }
        }

        #endregion

        #region Common TreeTable, GanttSheet properties

        /// <summary>
        /// Every step below except UpdateTableEvents dereferences _table without a null check. This
        /// must therefore run only after the template has supplied the table.
        /// </summary>
        private void UpdateTable() {
            UpdateTableEvents();
            UpdateColumns();
            UpdateGroup();
            UpdateParentBinding();
            UpdateSort();
            UpdateFilter();
        }

        private void UpdateTableEvents() {
            if (_table != null) {
                _table.QueryNewRow += _table_QueryNewRow;
                _table.RowCollapsed += _table_RowCollapsed;
                _table.RowCollapsing += _table_RowCollapsing;
                _table.RowExpanded += _table_RowExpanded;
                _table.RowExpanding += _table_RowExpanding;
                _table.SelectionChanged += _table_SelectionChanged;
            }
        }

        /// <summary>
        /// Gets or sets the list of rules that determines whether an item should be part of the displayed 
        /// hierarchy. A predicate is a delegate method which returns <c>false</c> if the item should be rejected.
        /// This property does not force any re-sorting nor re-grouping of displayed items.
        /// </summary>
        /// <value>The predefined set of rules.</value>
        public Predicate<object> Filter {
            // Before the template is applied, the value lives in _filter and is handed to the
            // table by UpdateFilter. After that, reads and writes go straight to the table and
            // _filter is no longer updated.
            get {
                if (_table == null) {
                    return _filter;
                } else {
                    return _table.Filter;
                }
            }
            set {
                if (_table != null) {
                    _table.Filter = value;
                } else {
                    _filter = value;
                }
            }
        }


        /// <summary>
        /// Gets or sets the binding object from which the Children property returns the children
        /// from a given parent object.
        /// </summary>
        public Binding ParentBinding {
            // This uses the same buffering rule as Filter. The field holds the binding only until
            // the template supplies the table.
            get {
                if (_table != null) {
                    return _table.ParentBinding;
                } else {
                    return _parentBinding;
                }
            }
            set {
                if (_table == null) {
                    _parentBinding = value;
                } else {
                    _table.ParentBinding = value;
                }
            }
        }

        /// <summary>
        /// Sorts the children of all the parent nodes in the hierarchy using the specified sort rule, establishing a persistent grouping based on the contents of the specified item rule.
        /// </summary>
        /// <param name="comparer">The sort rule to use.</param>
        public void SortRows(IComparer<object> comparer) {
            // Unlike most wrappers here, the SortRows overloads do not check _table. Calling them
            // before the template is applied throws NullReferenceException. The overloads without
            // an item pass a null item and a depth of -1 for the whole-hierarchy sort described
            // above.
            _table.SortRows(null, comparer, -1);
        }

        /// <summary>
        /// Sorts the children of all the parent nodes in the hierarchy using the specified rule, establishing a persistent grouping based on the contents of the specified item rule.
        /// </summary>
        /// <param name="mappingName">The property name on which the comparison will be done.</param>
        /// <param name="ascending">Whether to sort in ascending order.</param>
        public void SortRows(string mappingName, bool ascending) {
            _table.SortRows(null, mappingName, ascending, -1);
        }

        /// <summary>
        /// Sorts the children of a parent item in the hierarchy up to a specified depth using the specified comparer.
        /// </summary>
        /// <param name="item">The node from which to start the sorting.</param>
        /// <param name="comparer">The comparer to use to compare.</param>
        /// <param name="depth">The maximum depth relative to item to sort (a value of 1 will only sort direct children)</param>
        public void SortRows(object item, IComparer<object> comparer, int depth) {
            _table.SortRows(item, comparer, depth);
        }

        /// <summary>
        /// Sorts the children of a parent item in the hierarchy up to a specified depth using the specified comparer.
        /// </summary>
        /// <param name="mappingName">The property name on which the comparison will be done.</param>
        /// <param name="ascending">Whether to sort in ascending order.</param>
        /// <param name="item">The node from which to start the sorting. The node must be a parent node, otherwise the method has no effect.</param>
        /// <param name="depth">The maximum depth relative to item to sort (a value of 1 will only sort direct children)</param>
        public void SortRows(object item, string mappingName, bool ascending, int depth) {
            _table.SortRows(item, mappingName, ascending, depth);
        }

        /// <summary>
        /// Gets or sets the comparer that is used for sorting.
        /// </summary>
        public IComparer<object> Sort {
            // This uses the same buffering rule as Filter. Only the comparer is buffered here;
            // SortDescriptions are buffered separately.
            get {
                if (_table == null) {
                    return _sort;
                } else {
                    return _table.Sort;
                }
            }
            set {
                if (_table != null) {
                    _table.Sort = value;
                } else {
                    _sort = value;
                }
            }
        }

        /// <summary>
        /// Gets a collection of <b>SortDescription</b> that describes the current sort settings.
        /// </summary>
        public ObservableCollection<SortDescription> SortDescriptions {
            // Before the template is applied, a lazily created collection is returned, and the
            // same instance is returned on every call. Its items are moved into the table when the
            // template is applied. After that the table's own collection is returned, and the old
            // instance is left empty.
            get {
                if (_table == null) {
                    if (_temporarySortDescriptions == null) {
                        _temporarySortDescriptions = new ObservableCollection<SortDescription>();
                    }
                    return _temporarySortDescriptions;
                } else {
                    return _table.SortDescriptions;
                }
            }
        }

        /// <summary>
        /// Gets or sets the rule that is used to group items.
        /// </summary>
        public Parent<object> Group {
            // This uses the same buffering rule as Filter, applied by UpdateGroup.
            get {
                if (_table == null) {
                    return _group;
                } else {
                    return _table.Group;
                }
            }
            set {
                if (_table != null) {
                    _table.Group = value;
                } else {
                    _group = value;
                }
            }
        }

        /// <summary>
        /// Gets a collection of GroupDescription objects that describes how the displayed items have been grouped.
        /// </summary>
        public ObservableCollection<GroupDescription> GroupDescriptions {
            // This uses the same rule as SortDescriptions. Descriptions added before the template
            // is applied are moved into the table by UpdateGroup.
            get {
                if (_table == null) {
                    if (_temporaryGroupDescriptions == null) {
                        _temporaryGroupDescriptions = new ObservableCollection<GroupDescription>();
                    }
                    return _temporaryGroupDescriptions;
                } else {
                    return _table.GroupDescriptions;
                }
            }
        }

        /// <summary>
        /// Gets the columns in the table hierarchy.
        /// </summary>
        public ObservableCollection<TreeTableColumn> Columns {
            // This uses the same rule as SortDescriptions. Columns added before the template is
            // applied are appended to the table's columns by UpdateColumns.
            get {
                if (_table == null) {
                    if (_temporaryColumns == null) {
                        _temporaryColumns = new ObservableCollection<TreeTableColumn>();
                    }
                    return _temporaryColumns;
                } else {
                    return _table.Columns;
                }
            }
        }

        /// <summary>
        /// Gets or sets whether the cells of the first column are displayed or not.
        /// </summary>
        /// <value>A <b>Boolean</b> value.</value>
        public bool RowHeadersVisible {
            get { return (bool)GetValue(RowHeadersVisibleProperty); }
            set { SetValue(RowHeadersVisibleProperty, value); }
        }

        /// <summary>Gets or sets a positive width value for the first column.
        /// A negative value is ignored and the previous width is kept.
        /// </summary> /// <value>A <see cref="Double"/> value. The default value is 35.
        /// </value>
        public double RowHeaderWidth {
            get { return (double)GetValue(RowHeaderWidthProperty); }
            set { SetValue(RowHeaderWidthProperty, value); }
        }

        /// <summary>
        /// A negative width is rejected by restoring the previous value instead of clamping to 0.
        /// For example, 35 and then -5 gives 35 again. The restore re-enters with a non-negative
        /// value and stops there.
        /// </summary>
        static void OnRowHeaderWidthChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e) {
            if (((double)e.NewValue) < 0) {
                HierarchyChart h = (HierarchyChart)obj;
                h.RowHeaderWidth = (double)e.OldValue;
            }
        }


        /// <summary>
        /// Gets or sets whether columns can be resized by dragging border, both inside
        /// the <see cref="TreeTable"/> and the <see cref="GanttSheet"/> gantt task pane.
        /// </summary>
        /// <value>A boolean value. The default value is <c>true</c>.</value>
        public bool CanResizeColumns {
            get { return (bool)GetValue(CanResizeColumnsProperty); }
            set { SetValue(CanResizeColumnsProperty, value); }
        }

        /// <summary>
        /// Gets or sets whether columns can be reordered.
        /// </summary>
        /// <value>A boolean value. The default value is <c>true</c>.</value>
        public bool CanReorderColumns {
            get { return (bool)GetValue(CanReorderColumnsProperty); }
            set { SetValue(CanReorderColumnsProperty, value); }
        }

        /// <summary>
        /// Gets or sets the TreeTable behavior while selecting elements.
        /// </summary>
		/// <value>A value taken from the <see cref="TreeTableSelectionMode"/>
        /// enumeration. The default is <b>Extended</b>.</value>
        public TreeTableSelectionMode SelectionMode {
            get { return (TreeTableSelectionMode)GetValue(SelectionModeProperty); }
            set { SetValue(SelectionModeProperty, value); }
        }

        /// <summary>
        /// Gets or sets whether rows are resized when the user drags the cursor along the borders.
        /// </summary>
        /// <value>A boolean value. The default value is <c>true</c>.</value>
        public bool CanResizeRows {
            get { return (bool)GetValue(CanResizeRowsProperty); }
            set { SetValue(CanResizeRowsProperty, value); }
        }

        /// <summary>
        /// Gets or sets the default column width.
        /// </summary> /// <value>A positive float value. The default value is 75.</value>
        public double ColumnWidth {
            get { return (double)GetValue(ColumnWidthProperty); }
            set { SetValue(ColumnWidthProperty, value); }
        }

        /// <summary>
        /// Gets or sets whether the end user can sort the data by clicking the header cells of the
        /// <see cref="TreeTable"/>.
        /// </summary>
        /// <value>A boolean value. The default value is <c>true</c>.</value>
        public bool CanSortColumns {
            get { return (bool)GetValue(CanSortColumnsProperty); }
            set { SetValue(CanSortColumnsProperty, value); }
        }

        /// <summary>
        /// Gets the <see cref="TreeTable"/> instance hosted by this HierarchyChart.
        /// </summary>
        public TreeTable Table {
            get { return _table; }
        }

        /// <summary>
        /// Gets the <see cref="TimeScale"/> instance hosted by this HierarchyChart.
        /// </summary>
        public TimeScale TimeScale {
            get { return _timeScale; }
        }

        #endregion

        #region icollapsable

        /// <summary>
        /// Collapses all expanded rows.
        /// </summary>
        public void CollapseAll() {
            // Like the other expand, collapse, outline and scroll wrappers, this does nothing
            // until the template has supplied the table.
            if (_table != null) {
                _table.CollapseAll();
            }
        }

        /// <summary>
        /// Expands all collapsed rows.
        /// </summary>
        public void ExpandAll() {
            if (_table != null) {
                _table.ExpandAll();
            }
        }

        /// <summary>
        /// Expands all collapsed descendants of a given item.
        /// </summary>
        /// <param name="item">The item from whose children the expansion should start.</param>
        public void ExpandAll(Object item) {
            if (_table != null) {
                _table.ExpandAll(item);
            }
        }

        /// <summary>
        /// Collapses all expanded descendants of a given item.
        /// </summary>
        /// <param name="item">The item from whose children the collapsing should start.</param>
        public void CollapseAll(Object item) {
            if (_table != null) {
                _table.CollapseAll(item);
            }
        }

        /// <summary>
        /// Returns whether an item is expanded.
        /// </summary>
        /// <param name="item">The to evaluate whether it is expanded.</param>
        public bool IsItemExpanded(Object item) {
            // Returns false before the template is applied, rather than throwing.
            return _table != null && _table.IsItemExpanded(item);
        }

        /// <summary>
        /// Expands an item.
        /// </summary>
        /// <param name="item">The item to expand.</param>
        public void ExpandItem(Object item) {
            if (_table != null) {
                _table.ExpandItem(item);
            }
        }

        /// <summary>
        /// Collapses an item.
        /// </summary>
        /// <param name="item">The item to collapse.</param>
        public void CollapseItem(Object item) {
            if (_table != null) {
                _table.CollapseItem(item);
            }
        }

        /// <summary>
        /// Shows an outline level of hierarchy, viewing items, from the specified level
        /// inclusive, to a level which equals the maximum depth minus one. A level of 0
        /// is the highest.
        /// </summary>
        public void ShowOutlineLevel(int level) {
            if (_table != null) {
                _table.ShowOutlineLevel(level);
            }
        }

        #endregion

        #region Scrolling

        ///<summary>
        ///Scrolls up one row.
        ///</summary>
        public void ScrollUp() {
            if (_table != null) {
                _table.ScrollUp();
            }
        }


        ///<summary>
        ///Scrolls down one row.
        ///</summary>
        public void ScrollDown() {
            if (_table != null) {
                _table.ScrollDown();
            }
        }


        ///<summary>
        ///Scrolls up one viewport.
        ///</summary>
        public void PageUp() {
            if (_table != null) {
                _table.PageUp();
            }
        }

        /// <summary>
        /// Pans the Gantt View left. This API is intended for application programming where you need to scroll the Gantt View with a Slider object.
        /// </summary>
        public void ScrollRight() {
            // Like ScrollLeft, this does nothing until the template has supplied the sheet.
            if (_sheet != null) {
                _sheet.ScrollRight();
            }
        }

        /// <summary>
        /// Pans the Gantt View right. This API is intended for application programming where you need to scroll the Gantt View with a Slider object.
        /// </summary>
        public void ScrollLeft() {
            if (_sheet != null) {
                _sheet.ScrollLeft();
            }
        }

        ///<summary>
        ///Scrolls down one viewport.
        ///</summary>
        public void PageDown() {
            if (_table != null) {
                _table.PageDown();
            }
        }
        #endregion

        #region DRAG'n'DROP

        /// <summary>
        /// Gets or sets an enumeration of objects used to automatically generate the content of the HierarchyChart.
        /// This property can only be used when no items have been added to the inner item collection.
        /// </summary>
        /// <value>The enumeration.</value>
        public IEnumerable ItemsSource {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }
        #endregion

        #region EDITING BARS

        ///<summary>
        ///Gets or sets whether bars on the <see cref="GanttSheet"/> can be changed by the
        ///end-user with the mouse.
        ///</summary>
        ///<value>True to allow the user to change the bars, otherwise false. The default value is <c>true</c>.</value>
        public bool CanEditBars {
            get { return (bool)GetValue(CanEditBarsProperty); }
            set { SetValue(CanEditBarsProperty, value); }
        }

        /// <summary>
        /// Fired when an end-user tries to edit a bar's position in a <see cref="GanttChart"/>.
        /// You can set the BarDefinition's editable properties which will apply only to the edited
        /// bar instead of to all bars. You can cancel the edit by setting <see cref="BeforeEditBarEventArgs.Cancel"/> property.
        /// This event forwards <see cref="GanttSheet.BeforeEditBar"/> to the HierarchyChart class.
        /// </summary>
		public event EventHandler<BeforeEditBarEventArgs> BeforeEditBar;

        /// <summary>
        /// Fired when all the handlers for the <see cref="BeforeEditBar"/> have been,
        /// to tell the user precisely if he or she can edit the bar.
        /// You can set the BarDefinition's properties to customize how the user
        /// can edit the bar. This event forwards <see cref="GanttSheet.QueryGanttBarEditable"/>
        /// to the HierarchyChart class.
        /// </summary>
		public event EventHandler<QueryGanttBarEditableEventArgs> QueryGanttBarEditable;

        /// <summary>
        /// Gets the <see cref="BarDefinition"/> instances used to represent bars on the <see cref="GanttSheet"/>.
        /// </summary>
        /// <value>A <see cref="ObservableCollection&lt;BarDefinition&gt;"/> containing BarDefinition objects.</value>
        public ObservableCollection<BarDefinition> BarDefinitions {
            // Before the template is applied, definitions are collected in a temporary collection
            // and copied into the sheet by UpdateGanttSheet. A reference to that temporary
            // collection obtained earlier keeps its items but is no longer read.
            get {
                if (_sheet != null) {
                    return _sheet.BarDefinitions;
                } else {
                    if (_tmpBarDefinitions == null) {
                        _tmpBarDefinitions = new ObservableCollection<BarDefinition>();
                    }
                    return _tmpBarDefinitions;
                }
            }
        }

        /// <summary>
        /// Holds bar definitions added before the sheet exists. It is set to null once they have
        /// been moved.
        /// </summary>
        private ObservableCollection<BarDefinition> _tmpBarDefinitions;

        /// <summary>
        /// Buffered bar definitions are appended, in order, after any definitions the sheet already
        /// has. Unlike the table buffers, the temporary collection is dropped without being
        /// cleared.
        /// </summary>
        private void UpdateGanttSheet() {
            if (_tmpBarDefinitions != null) {
                foreach (BarDefinition barDefinition in _tmpBarDefinitions) {
                    _sheet.BarDefinitions.Add(barDefinition);
                }
                _tmpBarDefinitions = null;
            }
        }

        #endregion

        #region Fields

        /// <summary>
        /// Buffers ParentBinding until the template supplies the table.
        /// </summary>
        private Binding _parentBinding;

        #endregion

        #region Common Properties
        /// <summary>
        /// Values and collections set before the template is applied are held here and moved into
        /// the table by the Update methods called from OnApplyTemplate.
        /// </summary>
        private Predicate<object> _filter;
        private Parent<object> _group;
        private IComparer<object> _sort;
        private ObservableCollection<SortDescription> _temporarySortDescriptions;
        private ObservableCollection<GroupDescription> _temporaryGroupDescriptions;
        private ObservableCollection<TreeTableColumn> _temporaryColumns;
        #endregion Common Properties

        #region Property Holders

        // Property keys and ID keys
        /// <summary>
        /// Identifies the AlternatingRowBackground dependency property.
        /// </summary>
        public static readonly DependencyProperty AlternatingRowBackgroundProperty = DependencyProperty.Register("AlternatingRowBackground", typeof(Brush), typeof(HierarchyChart), null);
        /// <summary>
        /// Identifies the HorizontalTableGridLinesBrush dependency property.
        /// </summary>
        public static readonly DependencyProperty HorizontalTableGridLinesBrushProperty = DependencyProperty.Register("HorizontalTableGridLinesBrush", typeof(Brush), typeof(HierarchyChart), null);
        /// <summary>
        /// Identifies the VerticalTableGridLinesBrush dependency property.
        /// </summary>
        public static readonly DependencyProperty VerticalTableGridLinesBrushProperty = DependencyProperty.Register("VerticalTableGridLinesBrush", typeof(Brush), typeof(HierarchyChart), null);

        /// <summary>
        /// Identifies the TableGridLinesVisibility dependency property.
        /// </summary>
        public static readonly DependencyProperty TableGridLinesVisibilityProperty = 
            DependencyProperty.Register("TableGridLinesVisibility", typeof(TreeTableGridLinesVisibility), typeof(HierarchyChart), 
                new PropertyMetadata(TreeTableGridLinesVisibility.Vertical));


        /// <summary>
        /// Identifies the GridCalendar dependency property.
        /// </summary>
        public static readonly DependencyProperty GridCalendarProperty = DependencyProperty.Register("GridCalendar", typeof(WorkCalendar), typeof(HierarchyChart), new PropertyMetadata(WorkCalendar.Standard));

        /// <summary>
        /// Identifies the NonWorkingAreaStyle dependency property.
        /// </summary>
        public static readonly DependencyProperty NonWorkingAreaStyleProperty = DependencyProperty.Register("NonWorkingAreaStyle", typeof(Style), typeof(HierarchyChart), null);

        /// <summary>
        /// Identifies the TimeGridVisible dependency property.
        /// </summary>
        public static readonly DependencyProperty TimeGridVisibleProperty = DependencyProperty.Register("TimeGridVisible", typeof(bool), typeof(HierarchyChart), new PropertyMetadata(true));

        /// <summary>
        /// Identifies the TimeGridLineStyle dependency property.
        /// </summary>
        public static readonly DependencyProperty TimeGridLineStyleProperty = DependencyProperty.Register("TimeGridLineStyle", typeof(Style), typeof(HierarchyChart), null);

        /// <summary>
        /// Identifies the HeaderHeight dependency property.
        /// </summary>        
        public static readonly DependencyProperty HeaderHeightProperty =
            DependencyProperty.Register("HeaderHeight", typeof(double), typeof(HierarchyChart),
                                        new PropertyMetadata(OnHeaderHeightPropertyChanged));

        /// <summary>
        /// Identifies the rowHeight dependency property.
        /// </summary>        
        public static readonly DependencyProperty RowHeightProperty =
            DependencyProperty.Register("RowHeight", typeof(double), typeof(HierarchyChart),
                                        new PropertyMetadata(24.0, OnRowHeightPropertyChanged));

        /// <summary>
        /// Identifies the ColumnHeaderStyle dependency property.
        /// </summary>
        public static readonly DependencyProperty ColumnHeaderStyleProperty = DependencyProperty.Register("ColumnHeaderStyle", typeof(Style), typeof(HierarchyChart), null);

        /// <summary>
        /// Identifies the RowHeaderWidth dependency property.
        /// </summary>
        public static readonly DependencyProperty RowHeaderWidthProperty = DependencyProperty.Register("RowHeaderWidth", typeof(double), typeof(HierarchyChart), new PropertyMetadata(35.0, OnRowHeaderWidthChanged));

        /// <summary>
        /// Identifies the RowHeadersVisible dependency property.
        /// </summary>
        public static readonly DependencyProperty RowHeadersVisibleProperty = DependencyProperty.Register("RowHeadersVisible", typeof(bool), typeof(HierarchyChart), new PropertyMetadata(true));

        /// <summary>
        /// Identifies the CanResizeColumns dependency property.
        /// </summary>
        public static readonly DependencyProperty CanResizeColumnsProperty = DependencyProperty.Register("CanResizeColumns", typeof(bool), typeof(HierarchyChart), new PropertyMetadata(true));

        /// <summary>
        /// Identifies the CanReorderColumns dependency property.
        /// </summary>
        public static readonly DependencyProperty CanReorderColumnsProperty = DependencyProperty.Register("CanReorderColumns", typeof(bool), typeof(HierarchyChart), new PropertyMetadata(true));

        /// <summary>
        /// Identifies the SelectionMode dependency property.
        /// </summary>
        public static readonly DependencyProperty SelectionModeProperty = DependencyProperty.Register("SelectionMode", typeof(TreeTableSelectionMode), typeof(HierarchyChart), new PropertyMetadata(TreeTableSelectionMode.Extended));

        /// <summary>
        /// Identifies the CanResizeRows dependency property.
        /// </summary>
        public static readonly DependencyProperty CanResizeRowsProperty = DependencyProperty.Register("CanResizeRows", typeof(bool), typeof(HierarchyChart), new PropertyMetadata(true));

        /// <summary>
        /// Identifies the ColumnWidth dependency property.
        /// </summary>
        public static readonly DependencyProperty ColumnWidthProperty = DependencyProperty.Register("ColumnWidth", typeof(double), typeof(HierarchyChart), new PropertyMetadata(75.0));

        /// <summary>
        /// Identifies the CanSortColumns dependency property.
        /// </summary>
        public static readonly DependencyProperty CanSortColumnsProperty = DependencyProperty.Register("CanSortColumns", typeof(bool), typeof(HierarchyChart), new PropertyMetadata(true));

        // Used to get the TreeTable's properties. Since the TreeTable is defined in a Style, we can't do otherwise
        private void UpdateColumns() {

            // Buffered columns are appended after any columns the table's template defines. The
            // temporary collection is emptied before being dropped, so an earlier reference to it
            // no longer shows the moved columns.
            if (_temporaryColumns != null) {
                foreach (TreeTableColumn col in _temporaryColumns) {
                    _table.Columns.Add(col);
                }
                _temporaryColumns.Clear();
                _temporaryColumns = null;
            }
        }

        /// <summary>
        /// Buffered group descriptions are appended after any the table already has. The temporary
        /// collection is cleared so that a caller still holding it sees it empty rather than as a
        /// second copy. The Group rule is then replaced, with null if none was set earlier.
        /// </summary>
        private void UpdateGroup() {
            if (_temporaryGroupDescriptions != null) {
                foreach (GroupDescription groupDesc in _temporaryGroupDescriptions) {
                    _table.GroupDescriptions.Add(groupDesc);
                }
                _temporaryGroupDescriptions.Clear();
                _temporaryGroupDescriptions = null;
            }
            // Assigned after the descriptions have been added.
            _table.Group = _group;
        }
        /// <summary>
        /// This works the same way as UpdateGroup for sort descriptions and the Sort comparer.
        /// </summary>
        private void UpdateSort() {
            if (_temporarySortDescriptions != null) {
                foreach (SortDescription sortDesc in _temporarySortDescriptions) {
                    _table.SortDescriptions.Add(sortDesc);
                }
                _temporarySortDescriptions.Clear();
                _temporarySortDescriptions = null;
            }
            _table.Sort = _sort;
        }

        /// <summary>
        /// The table's filter is always replaced, and becomes null when no filter was set before
        /// the template was applied.
        /// </summary>
        private void UpdateFilter() {
            _table.Filter = _filter;
        }

        /// <summary>
        /// As with the filter, the table's ParentBinding is replaced even when nothing was
        /// buffered.
        /// </summary>
        private void UpdateParentBinding() {
            _table.ParentBinding = _parentBinding;
        }


        /// <summary>
        /// Identifies the CanPanTimeLine dependency property.
        /// </summary>
        public static readonly DependencyProperty CanPanTimeLineProperty =
            DependencyProperty.Register("CanPanTimeLine", typeof(bool), typeof(HierarchyChart), new PropertyMetadata(true));

        /// <summary>
        /// Identifies the CanZoomTimeScale dependency property.
        /// </summary>
        public static readonly DependencyProperty CanZoomTimeScaleProperty =
            DependencyProperty.Register("CanZoomTimeScale", typeof(bool), typeof(HierarchyChart),
            new PropertyMetadata(true));

        /// <summary>
        /// Identifies the TimeScale.TimeScaleRowBackground dependency property.
        /// </summary>
        public static readonly DependencyProperty TimeScaleRowBackgroundProperty =
            DependencyProperty.Register("TimeScaleRowBackground", typeof(Brush), typeof(HierarchyChart),
            null);

        /// <summary>
        /// Identifies the TimeScale.TimeScaleRowPolicy dependency property.
        /// </summary>
        public static readonly DependencyProperty TimeScaleRowPolicyProperty =
            DependencyProperty.Register("TimeScaleRowPolicy", typeof(TimeScaleRowPolicy), typeof(HierarchyChart),
            new PropertyMetadata(TimeScaleRowPolicy.TwoRows));

        /// <summary>
        /// Identifies the SplitterPosition dependency property.
        /// </summary>
        public static readonly DependencyProperty SplitterPositionProperty =
            DependencyProperty.Register("SplitterPosition", typeof(double), typeof(HierarchyChart),
                                        new PropertyMetadata(OnSplitterPositionChanged));

        /// <summary>
        /// Identifies the SplitterWidth dependency property.
        /// </summary>
        public static readonly DependencyProperty SplitterWidthProperty =
            DependencyProperty.Register("SplitterWidth", typeof(double), typeof(HierarchyChart),
                                        new PropertyMetadata(OnSplitterWidthChanged));

        /// <summary>
        /// Identifies the ShowSplitterPreview dependency property.
        /// </summary>
        public static readonly DependencyProperty ShowSplitterPreviewProperty =
            DependencyProperty.Register("ShowSplitterPreview", typeof(bool), typeof(HierarchyChart), null);

        /// <summary>
        /// Identifies the TimeMargin dependency property.
        /// </summary>
        public static readonly DependencyProperty TimeMarginProperty =
            DependencyProperty.Register("TimeMargin", typeof(double), typeof(HierarchyChart),
                new PropertyMetadata(50.0));

        /// <summary>
        /// Identifies the MinimumTime dependency property.
        /// </summary>
        public static readonly DependencyProperty MinimumTimeProperty =
            DependencyProperty.Register("MinimumTime", typeof(DateTime), typeof(HierarchyChart),
                new PropertyMetadata(DateTime.MinValue));

        /// <summary>
        /// Identifies the MaximumTime dependency property.
        /// </summary>
        public static readonly DependencyProperty MaximumTimeProperty =
            DependencyProperty.Register("MaximumTime", typeof(DateTime), typeof(HierarchyChart),
                new PropertyMetadata(DateTime.MaxValue));

        /// <summary>
        /// Identifies the FirstVisibleTime dependency property.
        /// </summary>
        public static readonly DependencyProperty FirstVisibleTimeProperty =
            DependencyProperty.Register("FirstVisibleTime", typeof(DateTime), typeof(HierarchyChart),
                new PropertyMetadata(DateTime.Now, OnFirstVisibleTimeChanged));

        /// <summary>
        /// Identifies the ZoomFactor dependency property.
        /// </summary>
        public static readonly DependencyProperty ZoomFactorProperty =
            DependencyProperty.Register("ZoomFactor", typeof(double), typeof(HierarchyChart),
                new PropertyMetadata(1.0, OnZoomFactorChanged));

        /// <summary>
        /// Identifies the MaxZoomFactor dependency property.
        /// </summary>
        public static readonly DependencyProperty MaxZoomFactorProperty =
            DependencyProperty.Register("MaxZoomFactor", typeof(double), typeof(HierarchyChart),
                new PropertyMetadata(500.0, OnMaxMinZoomFactorChanged));
        /// <summary>
        /// Identifies the MinZoomFactor dependency property.
        /// </summary>
        public static readonly DependencyProperty MinZoomFactorProperty =
            DependencyProperty.Register("MinZoomFactor", typeof(double), typeof(HierarchyChart), 
                new PropertyMetadata(0.005, OnMaxMinZoomFactorChanged));

        /// <summary>
        /// Identifies the SelectedItem dependency property.
        /// </summary>
        public static readonly DependencyProperty SelectedItemProperty =
            DependencyProperty.Register("SelectedItem", typeof(object), typeof(HierarchyChart),
                                        new PropertyMetadata(OnSelectedItemChanged));

        /// <summary>
        /// Identifies the SelectedIndex dependency property.
        /// </summary>
        public static readonly DependencyProperty SelectedIndexProperty =
            DependencyProperty.Register("SelectedIndex", typeof(object), typeof(HierarchyChart),
                                        new PropertyMetadata(OnSelectedIndexChanged));

        /// <summary>
        /// Identifies the SelectedRowBackground dependency property.
        /// </summary>
        public static readonly DependencyProperty SelectedRowBackgroundProperty =
            DependencyProperty.Register("SelectedRowBackground", typeof(Brush), typeof(HierarchyChart),
                                        null);

        /// <summary>
        /// Identifies the RowBackground dependency property.
        /// </summary>
        public static readonly DependencyProperty RowBackgroundProperty =
            DependencyProperty.Register("RowBackground", typeof(Brush), typeof(HierarchyChart),
                                        null);

        /// <summary>
        /// Identifies the SnapUnit dependency property.
        /// </summary>
        public static readonly DependencyProperty SnapUnitProperty =
            DependencyProperty.Register("SnapUnit", typeof(TimeUnit), typeof(HierarchyChart),
                                        new PropertyMetadata(TimeUnit.Hour));

        /// <summary>
        /// Identifies the ItemsSource dependency property.
        /// </summary>
		public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(HierarchyChart),
                                        null);

        /// <summary>
        /// Identifies the ShowSelectedRowsOnGanttSheet dependency property.
        /// </summary>
        public static readonly DependencyProperty ShowSelectedRowsOnGanttSheetProperty =
            DependencyProperty.Register("ShowSelectedRowsOnGanttSheet", typeof(bool), typeof(HierarchyChart),
                                        new PropertyMetadata(true));

        /// <summary>
        /// Identifies the CanEditBars dependency property.
        /// </summary>
        public static readonly DependencyProperty CanEditBarsProperty =
            DependencyProperty.Register("CanEditBars", typeof(bool), typeof(HierarchyChart),
                                        new PropertyMetadata(true));

        /// <summary>
        /// Identifies the ShowEditingToolTips dependency property.
        /// </summary>
        public static readonly DependencyProperty ShowEditingToolTipsProperty =
            DependencyProperty.Register("ShowEditingToolTips", typeof(bool), typeof(HierarchyChart),
                                        new PropertyMetadata(true));

        /// <summary>
        /// Identifies the EditedBarLocationIndicatorStyle dependency property.
        /// </summary>
        public static readonly DependencyProperty EditedBarLocationIndicatorStyleProperty =
            DependencyProperty.Register("EditedBarLocationIndicatorStyle", typeof(Style), typeof(HierarchyChart),
                                        null);
        #endregion Property Holders
    }
}
