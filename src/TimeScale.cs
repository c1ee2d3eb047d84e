using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Globalization;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Markup;
using ILOG.Controls.Gantt.Primitives;
using System.Windows.Input;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace ILOG.Controls.Gantt
{
    /// <summary>
    /// The control template must supply a TimeScaleRowsPresenter under this name; OnApplyTemplate
    /// casts to it and assigns to it without a null check.
    /// </summary>
    [TemplatePart(Name = TimeScale_RowsPresenterElementName, Type = typeof(TimeScaleRowsPresenter))]
    public class TimeScale : Control
    {
        public TimeScale()
        {
            // The row collection is given this control as its owner, and it exists before any
            // template is applied, so rows can be generated or added in XAML early.
            _rows = new TimeScaleRowCollection(this);
            DefaultStyleKey = typeof(TimeScale);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            OnRowPolicyChanged();

            // The direct cast means a part of another type throws here, and a missing part leaves
            // _presenter null, so the next line fails.
            _presenter = (TimeScaleRowsPresenter)GetTemplateChild(TimeScale_RowsPresenterElementName);
            _presenter.TimeScale = this;
            // Rows go into the presenter in collection order; with two auto rows, Rows[0] is the
            // top row and Rows[1] the bottom row.
            foreach (TimeScaleRow row in Rows)
            {
                _presenter.Children.Add(row);
            }
        }

        #region RowBackground DependencyProperty

        public Brush RowBackground
        {
            get { return (Brush)GetValue(RowBackgroundProperty); }
            set { SetValue(RowBackgroundProperty, value); }
        }
        public static readonly DependencyProperty RowBackgroundProperty =
            DependencyProperty.Register("RowBackground", typeof(Brush), typeof(TimeScale), new PropertyMetadata(new PropertyChangedCallback(OnRowBackgroundChanged)));

        private static void OnRowBackgroundChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            ((TimeScale)obj).OnRowBackgroundChanged();
        }

        /// <summary>
        /// Each row reads RowBackground through EnsureBackground, so a change only needs to ask
        /// every row to refresh itself.
        /// </summary>
        private void OnRowBackgroundChanged()
        {
            // push new Background value
            foreach (TimeScaleRow row in Rows)
            {
                row.EnsureBackground();
            }
        }

        #endregion RowBackground DependencyProperty

        #region RowStyle DependencyProperty

        public Style RowStyle
        {
            get { return (Style)GetValue(RowStyleProperty); }
            set { SetValue(RowStyleProperty, value); }
        }
        public static readonly DependencyProperty RowStyleProperty =
            DependencyProperty.Register("RowStyle", typeof(Style), typeof(TimeScale), new PropertyMetadata(new PropertyChangedCallback(OnRowStyleChanged)));

        /// <summary>
        /// Assigning a null style leaves the rows untouched, so clearing RowStyle does not strip
        /// the old style from existing rows.
        /// </summary>
        private static void OnRowStyleChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            TimeScale ts = obj as TimeScale;
            Style rowStyle = e.NewValue as Style;
            if (rowStyle != null)
            {
                Style oldRowStyle = e.OldValue as Style;
                foreach (TimeScaleRow row in ts.Rows)
                {
                    // The old style is passed along so the row can tell a style it got from this
                    // property apart from one set on the row directly.
                    row.EnsureRowStyle(oldRowStyle, rowStyle);
                }
            }
        }

        #endregion RowStyle DependencyProperty


        #region RowPolicy DependencyProperty

        /// <summary>
        /// Defines the number of TimeScaleRow objects in the time scale.
        /// </summary>
        public TimeScaleRowPolicy RowPolicy
        {
            get { return (TimeScaleRowPolicy)GetValue(RowPolicyProperty); }
            set { SetValue(RowPolicyProperty, value); }
        }
        public static readonly DependencyProperty RowPolicyProperty =
            DependencyProperty.Register("RowPolicy", typeof(TimeScaleRowPolicy), typeof(TimeScale),
                                        new PropertyMetadata(TimeScaleRowPolicy.TwoRows, new PropertyChangedCallback(OnTimeScaleRowPolicyChanged)));

        private static void OnTimeScaleRowPolicyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            ((TimeScale)obj).OnTimeScaleRowPolicyChanged();
        }

        /// <summary>
        /// Rebuilds the rows, re-lays out the presenter if a template has been applied, and marks
        /// the row units stale so the next arrange picks formats for the new row count.
        /// </summary>
        private void OnTimeScaleRowPolicyChanged()
        {
            OnRowPolicyChanged();
            // Before OnApplyTemplate runs there is no presenter, and the rows are handed to it
            // later.
            if (_presenter != null)
            {
                _presenter.InvalidateArrange();
            }
            InvalidateRowUnits();
        }

        private void OnRowPolicyChanged()
        {
            // remove auto-generated rows

            List<TimeScaleRow> markedForRemoval = new List<TimeScaleRow>();
            foreach (TimeScaleRow r in Rows)
            {
                if (r.AutoGenerated)
                {
                    markedForRemoval.Add(r);
                }
            }
            // Removal happens in a second pass because removing from an ObservableCollection while
            // enumerating it throws.
            foreach (TimeScaleRow r in markedForRemoval)
            {
                Rows.Remove(r);
            }

            // Manual, or any value not listed in the switch, leaves the count at zero, so only
            // user rows remain.
            int nbOfRows = 0;
            switch (RowPolicy)
            {
                case TimeScaleRowPolicy.Manual:
                    break;
                case TimeScaleRowPolicy.TwoRows:
                    nbOfRows = 2;
                    break;
                case TimeScaleRowPolicy.OneRow:
                    nbOfRows = 1;
                    break;
            }

            for (int i = 0; i < nbOfRows; ++i)
            {
                TimeScaleRow newRow = new TimeScaleRow();
                newRow.AutoGenerated = true;
                // Passing null as the old style makes the new row take the current RowStyle as if
                // it had just been assigned.
                newRow.EnsureRowStyle(null, RowStyle);
                newRow.EnsureBackground();
                Rows.Add(newRow);
            }
        }

        #endregion RowPolicy DependencyProperty

        #region CanPan DependencyProperty

        public bool CanPan
        {
            get { return (bool)GetValue(CanPanProperty); }
            set { SetValue(CanPanProperty, value); }
        }
        public static readonly DependencyProperty CanPanProperty =
            DependencyProperty.Register("CanPan", typeof(bool), typeof(TimeScale), new PropertyMetadata(true));

        #endregion CanPan DependencyProperty

        #region CanZoomOnDoubleClick DependencyProperty

        public bool CanZoomOnDoubleClick
        {
            get { return (bool)GetValue(CanZoomOnDoubleClickProperty); }
            set { SetValue(CanZoomOnDoubleClickProperty, value); }
        }
        public static readonly DependencyProperty CanZoomOnDoubleClickProperty =
            DependencyProperty.Register("CanZoomOnDoubleClick", typeof(bool), typeof(TimeScale), new PropertyMetadata(true));

        #endregion CanZoomOnDoubleClick DependencyProperty

        #region Panning managemet

        /// <summary>
        /// Ends a pan: frees the mouse and restores the cursor. It runs only when CanPan is true
        /// and nothing earlier has handled the event.
        /// </summary>
        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            if (!e.Handled && CanPan)
            {
                e.Handled = true;
                ReleaseMouseCapture();
                this.Cursor = Cursors.Arrow;
                _panning = false;
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (_panning)
            {
                // The drag is measured from the press point, not from the previous move. Example:
                // a press at x=200 and a move to x=250 gives deltaX = -50, so the view starts 50
                // units earlier than at the press.
                double deltaX = _posDown - e.GetPosition(this).X;
                // Basing the new time on _timeDown instead of the current FirstVisibleTime keeps
                // rounding from building up over many move events.
                FirstVisibleTime = GetTime(_timeDown, deltaX);
            }
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            if (CanPan && !e.Handled)
            {
                e.Handled = true;
                Focus();
                // Capture keeps move and button-up events coming to this control while the pointer
                // is dragged outside it.
                CaptureMouse();
                // A repeated press while already panning keeps the first anchor point and time.
                if (!_panning)
                {
                    this.Cursor = Cursors.Hand;
                    _panning = true;
                    _posDown = e.GetPosition(this).X;
                    // The anchor time pairs with _posDown; OnMouseMove offsets from both.
                    _timeDown = FirstVisibleTime;
                }
            }
        }

        #endregion Panning management

        #region TimeLine methods

        #region FirstVisibleTime DependencyProperty

        [TypeConverter(typeof(DateTimeTypeConverter))]
        public DateTime FirstVisibleTime
        {
            get { return (DateTime)GetValue(FirstVisibleTimeProperty); }
            set { SetValue(FirstVisibleTimeProperty, value); }
        }
        /// <summary>
        /// The default is read once, when the property is registered, so every instance defaults to
        /// midnight of the day the type was first loaded, not the day it was created.
        /// </summary>
        public static readonly DependencyProperty FirstVisibleTimeProperty =
            DependencyProperty.Register("FirstVisibleTime", typeof(DateTime), typeof(TimeScale), new PropertyMetadata(DateTime.Now.Date, new PropertyChangedCallback(OnFirstVisibleTimeChanged)));

        /// <summary>
        /// Moving the start time changes no unit widths, so unlike a zoom change it does not
        /// invalidate the row units; it only notifies rows and listeners.
        /// </summary>
        private static void OnFirstVisibleTimeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TimeScale ts = (TimeScale)d;
            ts.OnTimeLineChanged();
        }
        /// <summary>
        /// The time at the right edge of the arranged area: TimeRectangle.Right minus its X gives
        /// the width in units, and that is added to FirstVisibleTime.
        /// </summary>
        private DateTime LastVisibleTime
        {
            get
            {
                double x = TimeRectangle.Right;
                return GetTime(x);
            }
        }

        #endregion FirstVisibleTime DependencyProperty

        #region SetTimeInterval (immediately / animated)

        /// <summary>
        /// Set the time interval immediately
        /// </summary>
        /// <param name="startTime">the start time</param>
        /// <param name="endTime">the interval end time</param>
        /// <param name="width">the width to fit on</param>
        internal void SetTimeInterval(DateTime startTime, DateTime endTime, double width)
        {
            // Measured at the current zoom. An empty interval (start equals end) gives zero and
            // would divide by zero below, so it is ignored.
            double length = GetUnits(startTime, endTime);
            if (length == 0)
            {
                return;
            }
            // Rescales so the interval fills the width. Example: at zoom 1, a 10-hour interval is
            // 10 units; for a width of 500 the new zoom is 1 × 500 / 10 = 50, and 10 hours × 50 =
            // 500 units.
            double zoomFactor = ZoomFactor * width / length;
            bool zoomFactorChanged = false;
            if (zoomFactor < MinZoomFactor)
            {
                zoomFactor = MinZoomFactor;
                zoomFactorChanged = true;
            }
            else if (zoomFactor > MaxZoomFactor)
            {
                zoomFactor = MaxZoomFactor;
                zoomFactorChanged = true;
            }
            // When the zoom had to be clamped the interval no longer fills the width exactly, so
            // the view is re-centred on the interval's midpoint instead of being kept at its
            // start. Without a change of start time this is skipped.
            if (zoomFactorChanged && FirstVisibleTime != startTime)
            {
                // Midpoint of the requested interval, found by halving its tick count.
                DateTime validatedTime = startTime + TimeSpan.FromTicks((endTime - startTime).Ticks / 2);
                // GetTime reads the current zoom, so the half width is scaled to the clamped zoom.
                // The real change is left to the branches below, so that each raises its callback.
                startTime = GetTime(validatedTime, -width / 2 * ZoomFactor / zoomFactor);
            }
            // Only the properties that differ are set, so an unchanged start time or zoom raises
            // no callback. When both change, zoom is set first so the start is applied at the new
            // scale.
            if (zoomFactor == ZoomFactor)
            {
                FirstVisibleTime = startTime;
            }
            else if (FirstVisibleTime == startTime)
            {
                ZoomFactor = zoomFactor;
            }
            else
            {
                ZoomFactor = zoomFactor;
                FirstVisibleTime = startTime;
            }
        }

        /// <summary>
        /// Position of a time relative to the first visible time, in units; times before it give
        /// negative values.
        /// </summary>
        internal double GetLocation(DateTime t)
        {
            return GetUnits(FirstVisibleTime, t);
        }

        internal double GetUnits(DateTime startTime, DateTime endTime)
        {
            // Example: 2 hours at ZoomFactor 10 is 2 × 10 = 20 units, since _unitDurationTicks is
            // one hour.
            long ticks = endTime.Ticks - startTime.Ticks;
            return ticks * ZoomFactor / _unitDurationTicks;
        }

        /// <summary>
        /// Converts a position in this control's coordinates into a time by removing the
        /// TimeRectangle origin first.
        /// </summary>
        internal DateTime GetTime(double x)
        {
            x -= TimeRectangle.X;
            return GetTime(FirstVisibleTime, x);
        }

        internal DateTime GetTime(DateTime reference, double units)
        {
            // The inverse of GetUnits. Example: at zoom 10, 50 units are one hour / 10 × 50 = 5
            // hours of ticks.
            double ticks = _unitDurationTicks / ZoomFactor * units;
            // final DateTime will be computed with Ticks, and Ticks are int64
            // but because of rounding, the highest value before crossing the
            // (+-64bits) boundary must be "floored".
            long dur = (long)Math.Floor(ticks);
            // Going backwards, a result at or below tick zero is clamped to DateTime.MinValue
            // instead of letting AddTicks throw.
            if (dur < 0)
            {
                if (reference.Ticks + dur > 0)
                {
                    reference = reference.AddTicks(dur);
                }
                else
                {
                    reference = DateTime.MinValue;
                }
            }
            else
            {
                long newTicks = reference.Ticks + dur;
                // Going forwards, a result at or past the last valid tick is clamped to
                // DateTime.MaxValue for the same reason.
                if (newTicks < DateTime.MaxValue.Ticks)
                {
                    reference = reference.AddTicks(dur);
                }
                else
                {
                    reference = DateTime.MaxValue;
                }
            }

            return reference;
        }

        /// <summary>
        /// The arranged area, set in ArrangeOverride; its width is the visible span in units used
        /// by LastVisibleTime, ZoomIn and ZoomOut.
        /// </summary>
        private Rect TimeRectangle { get; set; }

        /// <summary>Animator</summary>
        private TimeZoomAnimationHelper _animator;

        /// <summary>
        /// Animated zoom setter
        /// </summary>
        /// <param name="startTime">the start time</param>
        /// <param name="endTime">the interval end time</param>
        /// <param name="animate">set true to animate the transition</param>
        public void SetTimeInterval(DateTime startTime, DateTime endTime, bool animate)
        {
            // The immediate path fits the interval to the current arranged width.
            if (!animate)
            {
                SetTimeInterval(startTime, endTime, TimeRectangle.Width);
                return;
            }
            if (_animator == null)
            {
                // Created lazily on the first animated request and reused afterwards, so later
                // requests go to the same helper.
                _animator = new TimeZoomAnimationHelper(SetTimeInterval);
            }
            // The helper is given the currently visible interval as the starting point and the
            // requested one as the target.
            _animator.SetTimeInterval(FirstVisibleTime, LastVisibleTime, startTime, endTime);
        }

        #endregion SetTimeInterval

        #region ArrangeOverride

        protected override Size ArrangeOverride(Size finalSize)
        {
            // Row units also go stale when a font property changed since they were last computed,
            // because label widths depend on them.
            _rowUnitsValid = _rowUnitsValid && !HasControlLayoutPropertiesChanged();

            // The arranged area always starts at the control's origin, so GetTime(double)
            // subtracts zero here.
            TimeRectangle = new Rect(0, 0, finalSize.Width, finalSize.Height);

            // update information in the rows
            OnAdjustRows();
            
            // Rows get their format, unit and steps before the base arrange lays out the presenter
            // and its cells.
            return base.ArrangeOverride(finalSize);
        }

        /// <summary>Stores the control layout properties used to measure the rows.</summary>
        private void StoreControlLayoutProperties()
        {
            // Snapshot compared by HasControlLayoutPropertiesChanged; it is taken only when rows
            // are actually re-measured.
            _lastFontSize = FontSize;
            _lastFontStretch = FontStretch;
            _latestFontFamily = FontFamily;
            _latestFontWeight = FontWeight;
        }

        private double _lastFontSize;
        private FontFamily _latestFontFamily;
        private FontWeight _latestFontWeight;
        private FontStretch _lastFontStretch;

        private bool HasControlLayoutPropertiesChanged()
        {
            // Before the first snapshot the stored family is null, which counts as a change.
            return _lastFontSize != FontSize
                   | _latestFontFamily == null || !_latestFontFamily.Equals(FontFamily)
                   | _latestFontWeight != FontWeight
                   | _lastFontStretch != FontStretch;
        }

        #endregion ArrangeOverride

        #region ZoomFactor DependencyProperty

        public double ZoomFactor
        {
            get { return (double)GetValue(ZoomFactorProperty); }
            set { SetValue(ZoomFactorProperty, value); }
        }
        /// <summary>
        /// The default 1.0 lies inside the default range of 0.005 to 500.
        /// </summary>
        public static readonly DependencyProperty ZoomFactorProperty =
            DependencyProperty.Register("ZoomFactor", typeof(double), typeof(TimeScale), new PropertyMetadata(1.0, new PropertyChangedCallback(OnZoomFactorPropertyChanged)));

        /// <summary>
        /// The metadata has no coerce callback, so clamping happens here after the value is stored.
        /// </summary>
        private static void OnZoomFactorPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TimeScale ts = (TimeScale)d;
            double coercedValue = CoerceZoomFactor(d, (double)e.NewValue);
            // An out-of-range value is replaced by setting the property again; that nested call
            // sees an in-range value and runs OnZoomFactorChanged once. Example: with
            // MaxZoomFactor 500, setting 800 stores 800, then 500, and notifies only for 500.
            if (coercedValue != (double)e.NewValue)
            {
                ts.ZoomFactor = coercedValue;
            }
            else
            {
                ts.OnZoomFactorChanged();
            }
        }

        private static double CoerceZoomFactor(DependencyObject d, double value)
        {
            TimeScale ts = d as TimeScale;
            // Min is applied before max, so if MinZoomFactor exceeds MaxZoomFactor the result is
            // MaxZoomFactor.
            if (value < ts.MinZoomFactor)
            {
                value = ts.MinZoomFactor;
            }
            if (value > ts.MaxZoomFactor)
            {
                value = ts.MaxZoomFactor;
            }
            return value;
        }

        /// <summary>
        /// A zoom change alters every cell width, so the row units are invalidated as well as the
        /// timeline refreshed.
        /// </summary>
        private void OnZoomFactorChanged()
        {
            InvalidateRowUnits();
            OnTimeLineChanged();
        }

        #endregion ZoomFactor DependencyProperty

        #region MinZoomFactor DependencyProperty

        public double MinZoomFactor
        {
            get { return (double)GetValue(MinZoomFactorProperty); }
            set { SetValue(MinZoomFactorProperty, value); }
        }
        /// <summary>
        /// Changing either bound re-coerces the current ZoomFactor via OnMaxMinZoomFactorChanged.
        /// </summary>
        public static readonly DependencyProperty MinZoomFactorProperty =
            DependencyProperty.Register("MinZoomFactor", typeof(double), typeof(TimeScale), new PropertyMetadata(0.005, new PropertyChangedCallback(OnMaxMinZoomFactorChanged)));

        #endregion MinZoomFactor DependencyProperty

        #region MaxZoomFactor DependencyProperty

        public double MaxZoomFactor
        {
            get { return (double)GetValue(MaxZoomFactorProperty); }
            set { SetValue(MaxZoomFactorProperty, value); }
        }
        public static readonly DependencyProperty MaxZoomFactorProperty =
            DependencyProperty.Register("MaxZoomFactor", typeof(double), typeof(TimeScale), new PropertyMetadata(500.0, new PropertyChangedCallback(OnMaxMinZoomFactorChanged)));

        #endregion MaxZoomFactor DependencyProperty

        #region TimeLineChanged Event

        public event EventHandler TimeLineChanged;

        /// <summary>
        /// Rows are refreshed before outside listeners are told, so handlers see rows already
        /// updated.
        /// </summary>
        private void OnTimeLineChanged()
        {
            foreach (var r in Rows)
            {
                r.OnTimeLineChanged();
            }
            if (TimeLineChanged != null)
            {
                TimeLineChanged(this, EventArgs.Empty);
            }
        }
        

        #endregion TimeLineChanged Event

        #endregion TimeLine methods

        #region Row Units

        /// <summary>
        /// Static and set once in the static constructor, so every TimeScale shares the same unit
        /// length.
        /// </summary>
        private static long _unitDurationTicks;

        /// <summary>
        /// False means the rows' formats must be recomputed at the next arrange; OnAdjustRows sets
        /// it back to true.
        /// </summary>
        private bool _rowUnitsValid;

        private void InvalidateRowUnits()
        {
            _rowUnitsValid = false;
            // Recomputation is deferred to ArrangeOverride instead of being done here, so several
            // changes in a row cost one re-measure.
            InvalidateArrange();
        }

        /// <summary>
        /// Culture-specific format fragments loaded by InitializeRowSteps and combined into the
        /// step tables; static and shared by all instances.
        /// </summary>
        private static string hourNotation,
            hourMinuteNotation,
            hourMinuteSecondNotation,
            shortDayMonthNotation,
            mediumDayMonthNotation,
            longDayMonthNotation,
            fullDayMonthNotation;

        /// <summary>
        /// One candidate for a row. Format and HorizontalAlignment go to each cell, Unit times
        /// Steps sets how much time a cell spans, MeasureTimes are the dates rendered to find the
        /// widest label, and UpperSteps lists the top-row candidates to try with this bottom step,
        /// in order.
        /// </summary>
        private class RowStep
        {
            /// <summary>
            /// Left null by the constructors that take no substeps; only the two-row table, whose
            /// entries all supply substeps, reads it.
            /// </summary>
            public RowStep[] UpperSteps;
            public string Format;
            public TimeUnit Unit;
            public int Steps;
            public HorizontalAlignment HorizontalAlignment;
            public DateTime[] MeasureTimes;

            public RowStep(string format, TimeUnit unit, int steps, HorizontalAlignment align, DateTime[] measureTimes)
            {
                Format = format;
                Unit = unit;
                Steps = steps;
                HorizontalAlignment = align;
                MeasureTimes = measureTimes;
            }
            /// <summary>
            /// Defaults to left alignment and a single fixed sample time.
            /// </summary>
            public RowStep(string format, TimeUnit unit, int steps) : this(format, unit, steps, HorizontalAlignment.Left) { }
            public RowStep(string format, TimeUnit unit, int steps, HorizontalAlignment align)
                : this(format, unit, steps, align, new DateTime[] { new DateTime(2008, 12, 20, 23, 59, 59) })
            { }
            public RowStep(string format, TimeUnit unit, int steps, HorizontalAlignment align, RowStep[] substeps) : this(format, unit, steps, align, new DateTime[] { new DateTime(2008, 12, 20, 23, 59, 59) }, substeps) { }
            public RowStep(string format, TimeUnit unit, int steps, HorizontalAlignment align, DateTime[] measureTimes, RowStep[] substeps)
            {
                HorizontalAlignment = align;
                Format = format;
                Unit = unit;
                Steps = steps;
                UpperSteps = substeps;
                MeasureTimes = measureTimes;
            }
        }

        /// <summary>
        /// One date per month, so the widest month name is measured for month formats.
        /// </summary>
        private static readonly DateTime[] _twelveMonths = new DateTime[] {
                new DateTime(2008, 1, 1),
                new DateTime(2008, 2, 1),
                new DateTime(2008, 3, 1),
                new DateTime(2008, 4, 1),
                new DateTime(2008, 5, 1),
                new DateTime(2008, 6, 1),
                new DateTime(2008, 7, 1),
                new DateTime(2008, 8, 1),
                new DateTime(2008, 9, 1),
                new DateTime(2008, 10, 1),
                new DateTime(2008, 11, 1),
                new DateTime(2008, 12, 1)
        };
        /// <summary>
        /// Seven consecutive dates, so every weekday name is measured for day formats such as "ddd
        /// dd".
        /// </summary>
        private static readonly DateTime[] _sevenDays = new DateTime[] {
                new DateTime(2007, 1, 24),
                new DateTime(2007, 1, 25),
                new DateTime(2007, 1, 26),
                new DateTime(2007, 1, 27),
                new DateTime(2007, 1, 28),
                new DateTime(2007, 1, 29),
                new DateTime(2007, 1, 30)
        };

        /// <summary>
        /// Dates spread over every month and many days, so formats that show both day and month are
        /// measured at their widest combination.
        /// </summary>
        private static readonly DateTime[] _fulldaymonthMeasureDates = new DateTime[]
            {
                new DateTime(2007, 1, 24),
                new DateTime(2007, 1, 25),
                new DateTime(2007, 1, 26),
                new DateTime(2007, 1, 27),
                new DateTime(2007, 1, 28),
                new DateTime(2007, 1, 29),
                new DateTime(2007, 1, 30),
                new DateTime(2007, 2, 20),
                new DateTime(2007, 2, 21),
                new DateTime(2007, 2, 22),
                new DateTime(2007, 2, 23),
                new DateTime(2007, 2, 24),
                new DateTime(2007, 2, 25),
                new DateTime(2007, 2, 26),
                new DateTime(2007, 3, 27),
                new DateTime(2007, 3, 25),
                new DateTime(2007, 3, 26),
                new DateTime(2007, 3, 27),
                new DateTime(2007, 3, 28),
                new DateTime(2007, 3, 29),
                new DateTime(2007, 3, 30),
                new DateTime(2007, 4, 24),
                new DateTime(2007, 4, 25),
                new DateTime(2007, 4, 26),
                new DateTime(2007, 4, 27),
                new DateTime(2007, 4, 28),
                new DateTime(2007, 4, 29),
                new DateTime(2007, 4, 30),
                new DateTime(2007, 5, 24),
                new DateTime(2007, 5, 25),
                new DateTime(2007, 5, 26),
                new DateTime(2007, 5, 27),
                new DateTime(2007, 5, 28),
                new DateTime(2007, 5, 29),
                new DateTime(2007, 5, 30),
                new DateTime(2007, 6, 24),
                new DateTime(2007, 6, 25),
                new DateTime(2007, 6, 26),
                new DateTime(2007, 6, 27),
                new DateTime(2007, 6, 28),
                new DateTime(2007, 6, 29),
                new DateTime(2007, 6, 30),
                new DateTime(2007, 7, 24),
                new DateTime(2007, 7, 25),
                new DateTime(2007, 7, 26),
                new DateTime(2007, 7, 27),
                new DateTime(2007, 7, 28),
                new DateTime(2007, 7, 29),
                new DateTime(2007, 7, 30),
                new DateTime(2007, 8, 24),
                new DateTime(2007, 8, 25),
                new DateTime(2007, 8, 26),
                new DateTime(2007, 8, 27),
                new DateTime(2007, 8, 28),
                new DateTime(2007, 8, 29),
                new DateTime(2007, 8, 30),
                new DateTime(2007, 9, 24),
                new DateTime(2007, 9, 25),
                new DateTime(2007, 9, 26),
                new DateTime(2007, 9, 27),
                new DateTime(2007, 9, 28),
                new DateTime(2007, 9, 29),
                new DateTime(2007, 9, 30),
                new DateTime(2007, 10, 24),
                new DateTime(2007, 10, 25),
                new DateTime(2007, 10, 26),
                new DateTime(2007, 10, 27),
                new DateTime(2007, 10, 28),
                new DateTime(2007, 10, 29),
                new DateTime(2007, 10, 30),
                new DateTime(2007, 11, 24),
                new DateTime(2007, 11, 25),
                new DateTime(2007, 11, 26),
                new DateTime(2007, 11, 27),
                new DateTime(2007, 11, 28),
                new DateTime(2007, 11, 29),
                new DateTime(2007, 11, 30),
                new DateTime(2007, 12, 24),
                new DateTime(2007, 12, 25),
                new DateTime(2007, 12, 26),
                new DateTime(2007, 12, 27),
                new DateTime(2007, 12, 28),
                new DateTime(2007, 12, 29),
                new DateTime(2007, 12, 30)
            };

        /// <summary>
        /// Candidates for OneRow mode, ordered from finest to coarsest span; the first one that
        /// fits is used.
        /// </summary>
        private static RowStep[] _singleRowSteps;
        /// <summary>
        /// Candidates for the bottom row in TwoRows mode, finest to coarsest, each with its own
        /// list of top-row candidates.
        /// </summary>
        private static RowStep[] _twoRowsZoomLevels;

        /// <summary>
        /// Culture the tables were last built for; null forces a build on first use.
        /// </summary>
        private static CultureInfo _latestCulture = null;

        private static void InitializeRowSteps()
        {
            CultureInfo culture = System.Globalization.CultureInfo.CurrentCulture;
            // CultureInfo has no == overload, so this is a reference check: the tables are rebuilt
            // whenever CurrentCulture returns a different instance.
            if (_latestCulture == culture)
            {
                return;
            }
            _latestCulture = culture;
            // Each fragment comes from the resource manager for the current culture, so labels
            // follow the thread's culture at the time of the next rebuild.
            hourNotation = ViewsResourceManager.GetString(culture, ViewsResourceManager.HourNotationFormat);
            hourMinuteNotation = ViewsResourceManager.GetString(culture, ViewsResourceManager.HourMinuteNotationFormat);
            hourMinuteSecondNotation = ViewsResourceManager.GetString(culture, ViewsResourceManager.HourMinuteSecondNotationFormat);
            shortDayMonthNotation = ViewsResourceManager.GetString(culture, ViewsResourceManager.ShortDayMonthNotationFormat);
            mediumDayMonthNotation = ViewsResourceManager.GetString(culture, ViewsResourceManager.MediumDayMonthNotationFormat);
            longDayMonthNotation = ViewsResourceManager.GetString(culture, ViewsResourceManager.LongDayMonthNotationFormat);
            fullDayMonthNotation = ViewsResourceManager.GetString(culture, ViewsResourceManager.FullDayMonthNotationFormat);

            // Top-row candidate lists for each bottom step. Within a list the entries go from
            // longest to shortest label, so the most detailed one that fits is chosen.
            RowStep[] minuteSubSteps = new RowStep[] { 
                new RowStep(fullDayMonthNotation + " yyyy, " + hourMinuteNotation, TimeUnit.Minute, 1, HorizontalAlignment.Left, _fulldaymonthMeasureDates)
            };
            RowStep[] hourSubSteps = new RowStep[] {                   
                  new RowStep(fullDayMonthNotation + " yyyy, " + hourNotation, TimeUnit.Hour, 1, HorizontalAlignment.Left, _fulldaymonthMeasureDates),
                  new RowStep(mediumDayMonthNotation + " yyyy, " + hourNotation, TimeUnit.Hour, 1, HorizontalAlignment.Left, _fulldaymonthMeasureDates),
                  new RowStep(shortDayMonthNotation + ", yyyy, " + hourNotation, TimeUnit.Hour, 1, HorizontalAlignment.Left, _fulldaymonthMeasureDates)
            };
            RowStep[] dayOfMonthSubSteps = new RowStep[] {
                  new RowStep(fullDayMonthNotation + ", yyyy", TimeUnit.Day, 1, HorizontalAlignment.Left, _fulldaymonthMeasureDates),
                  new RowStep(longDayMonthNotation + ", yyyy", TimeUnit.Day, 1, HorizontalAlignment.Left, _fulldaymonthMeasureDates),
                  new RowStep(mediumDayMonthNotation + ", yyyy", TimeUnit.Day, 1, HorizontalAlignment.Left, _fulldaymonthMeasureDates),
                  new RowStep(shortDayMonthNotation + ", yyyy", TimeUnit.Day, 1, HorizontalAlignment.Left, _fulldaymonthMeasureDates),
                  new RowStep(shortDayMonthNotation + ", yy", TimeUnit.Day, 1, HorizontalAlignment.Left, _fulldaymonthMeasureDates)
            };
            RowStep[] daySubSteps = new RowStep[] {
                  new RowStep(fullDayMonthNotation + ", yyyy", TimeUnit.Day, 1, HorizontalAlignment.Left, _fulldaymonthMeasureDates),
                  new RowStep(longDayMonthNotation + ", yyyy", TimeUnit.Day, 1, HorizontalAlignment.Left, _fulldaymonthMeasureDates),
                  new RowStep(mediumDayMonthNotation + ", yyyy", TimeUnit.Day, 1, HorizontalAlignment.Left, _fulldaymonthMeasureDates),
                  new RowStep(shortDayMonthNotation + ", yyyy", TimeUnit.Day, 1, HorizontalAlignment.Left, _fulldaymonthMeasureDates),
                  new RowStep(shortDayMonthNotation + ", yy", TimeUnit.Day, 1, HorizontalAlignment.Left, _fulldaymonthMeasureDates)
            };
            RowStep[] monthOfYearSubSteps = new RowStep[] {
                  new RowStep("MMMM yyyy", TimeUnit.Month, 1, HorizontalAlignment.Left, _twelveMonths),
                  new RowStep("MMMM yy", TimeUnit.Month, 1, HorizontalAlignment.Left, _twelveMonths)
            };
            RowStep[] monthSubSteps = new RowStep[] {
                  new RowStep("MMMM yyyy", TimeUnit.Month, 1, HorizontalAlignment.Left, _twelveMonths),
                  new RowStep("MMMM yy", TimeUnit.Month, 1, HorizontalAlignment.Left, _twelveMonths)
            };
            // Steps without explicit measure times fall back to the single fixed sample time from
            // the RowStep constructor.
            RowStep[] yearSubSteps = new RowStep[] {
                  new RowStep("QQQ, yyyy", TimeUnit.Quarter, 1),
                  new RowStep("YYY, yyyy", TimeUnit.HalfYear, 1)
            };
            RowStep[] yearSubSubSteps = new RowStep[] {
                  new RowStep("yyyy", TimeUnit.Year, 1),
            };
            RowStep[] halfYearSubSteps = new RowStep[] {
                  new RowStep("yyyy", TimeUnit.Year, 1),
            };
            RowStep[] yearsSubSteps = new RowStep[] {
                  new RowStep("yyyy", TimeUnit.Year, 5),
            };
            RowStep[] yearFiveSubSteps = new RowStep[] {
                  new RowStep("yyyy", TimeUnit.Year, 25),
            };
            RowStep[] decadeSubSteps = new RowStep[] {
                  new RowStep("yyyy", TimeUnit.Decade, 5),
            };
            RowStep[] centurySubSteps = new RowStep[] {
                  new RowStep("yyyy", TimeUnit.Century, 1),
            };
            RowStep[] tenCenturiesSubSteps = new RowStep[] {
                  new RowStep("yyyy", TimeUnit.Century, 10),

            };
            RowStep[] centuryFiveSubSteps = new RowStep[] {
                  new RowStep("yyyy", TimeUnit.Century, 10),
            };

            // Ordered so each entry spans at least as much time as the one before it. The search
            // stops at the first fit, so it yields the smallest span whose labels still fit.
            _twoRowsZoomLevels = new RowStep[]{
                new RowStep("ss", TimeUnit.Second, 1, HorizontalAlignment.Right, minuteSubSteps),
                new RowStep("ss", TimeUnit.Second, 5, HorizontalAlignment.Right, minuteSubSteps),
                new RowStep("ss", TimeUnit.Second, 15, HorizontalAlignment.Right, minuteSubSteps),
                new RowStep("mm", TimeUnit.Minute, 1, HorizontalAlignment.Right, hourSubSteps),
                new RowStep("mm", TimeUnit.Minute, 5, HorizontalAlignment.Right, hourSubSteps),
                new RowStep("mm", TimeUnit.Minute, 15, HorizontalAlignment.Right, hourSubSteps),
                new RowStep(hourNotation, TimeUnit.Hour, 1, HorizontalAlignment.Right, dayOfMonthSubSteps),
                new RowStep(hourNotation, TimeUnit.Hour, 4, HorizontalAlignment.Right, dayOfMonthSubSteps),
                new RowStep("TTT", TimeUnit.HalfDay, 1, HorizontalAlignment.Right, daySubSteps),
                new RowStep("ddd dd", TimeUnit.Day, 1, HorizontalAlignment.Right, _sevenDays, monthOfYearSubSteps),
                new RowStep("dd", TimeUnit.Day, 1, HorizontalAlignment.Right, _sevenDays, monthOfYearSubSteps),
                new RowStep("WW", TimeUnit.Week, 1, HorizontalAlignment.Right, monthSubSteps),
                new RowStep("MMMM", TimeUnit.Month, 1, HorizontalAlignment.Right, _twelveMonths, yearSubSteps),
                new RowStep("MMM", TimeUnit.Month, 1, HorizontalAlignment.Right, _twelveMonths, yearSubSteps),
                new RowStep("MM", TimeUnit.Month, 1, HorizontalAlignment.Right, yearSubSteps),
                new RowStep("QQQ", TimeUnit.Quarter, 1, HorizontalAlignment.Right, yearSubSubSteps),
                new RowStep("YY", TimeUnit.HalfYear, 1, HorizontalAlignment.Right, halfYearSubSteps),
                new RowStep("yy", TimeUnit.Year, 1, HorizontalAlignment.Right, yearsSubSteps),
                new RowStep("yy", TimeUnit.Year, 5, HorizontalAlignment.Right, yearFiveSubSteps),
                new RowStep("yy", TimeUnit.Decade, 1, HorizontalAlignment.Right, decadeSubSteps),
                new RowStep("yy", TimeUnit.Decade, 5, HorizontalAlignment.Right, centurySubSteps),
                new RowStep("yyyy", TimeUnit.Century, 2, HorizontalAlignment.Right, tenCenturiesSubSteps),
                new RowStep("yyyy", TimeUnit.Century, 5, HorizontalAlignment.Right, centuryFiveSubSteps)
            };
            // Every entry carries its full context in one label, since no second row shows the
            // larger unit.
            _singleRowSteps = new RowStep[] {
                new RowStep(shortDayMonthNotation + " \\'yy, " + hourMinuteSecondNotation, TimeUnit.Second, 1),
                new RowStep(shortDayMonthNotation + " \\'yy, " + hourMinuteSecondNotation, TimeUnit.Second, 5),
                new RowStep(shortDayMonthNotation + " \\'yy, " + hourMinuteSecondNotation, TimeUnit.Second, 15),
                new RowStep(shortDayMonthNotation + " \\'yy, " + hourMinuteSecondNotation, TimeUnit.Second, 30),
                new RowStep(shortDayMonthNotation + " \\'yy, " + hourMinuteNotation, TimeUnit.Minute, 1),
                new RowStep(shortDayMonthNotation + " \\'yy, " + hourMinuteNotation, TimeUnit.Minute, 5),
                new RowStep(shortDayMonthNotation + " \\'yy, " + hourMinuteNotation, TimeUnit.Minute, 15),
                new RowStep(shortDayMonthNotation + " \\'yy, " + hourMinuteNotation, TimeUnit.Minute, 30),
                new RowStep(shortDayMonthNotation + " \\'yy, " + hourNotation, TimeUnit.Hour, 1),
                new RowStep(shortDayMonthNotation + " \\'yy, " + hourNotation, TimeUnit.Hour, 1),
                new RowStep(shortDayMonthNotation + " \\'yy, " + hourNotation, TimeUnit.Hour, 2),
                new RowStep(shortDayMonthNotation + " \\'yy, " + hourNotation, TimeUnit.Hour, 4),
                new RowStep(longDayMonthNotation + " TTT, \\'yy", TimeUnit.HalfDay, 1),
                new RowStep(mediumDayMonthNotation + " TTT, \\'yy", TimeUnit.HalfDay, 1),
                new RowStep(shortDayMonthNotation + " TTT, \\'yy", TimeUnit.HalfDay, 1),
                new RowStep(longDayMonthNotation + ", \\'yy", TimeUnit.Day, 1),
                new RowStep(mediumDayMonthNotation + ", \\'yy", TimeUnit.Day, 1),
                new RowStep(shortDayMonthNotation + ", \\'yy", TimeUnit.Day, 1),
                new RowStep("MMMM yyyy WWW", TimeUnit.Week, 1),
                new RowStep("MMM \\'yy WW", TimeUnit.Week, 1),
                new RowStep("MMMM yyyy", TimeUnit.Month, 1),
                new RowStep("MMM yyyy", TimeUnit.Month, 1),
                new RowStep("QQQ, yyyy", TimeUnit.Quarter, 1),
                new RowStep("YYY, yyyy", TimeUnit.HalfYear, 1),
                new RowStep("yyyy", TimeUnit.Year, 1),
                new RowStep("yyyy", TimeUnit.Year, 2),
                new RowStep("yy", TimeUnit.Decade, 1),
                new RowStep("yyyy", TimeUnit.Century, 1),
                new RowStep("yyyy", TimeUnit.Century, 10),
            };
        }


        #endregion Row Units

        #region Rows

        /// <summary>
        /// Raised after the rows received new formats, units and steps.
        /// </summary>
        public event EventHandler AdjustRows;

        private void OnAdjustRows()
        {
            // Skips work when nothing relevant changed since the last adjustment; ArrangeOverride
            // runs often.
            if (_rowUnitsValid)
            {
                return;
            }
            // Manual mode changes no rows here, but the flag is still set and AdjustRows still
            // raised.
            if (RowPolicy == TimeScaleRowPolicy.TwoRows)
            {
                AdjustTwoRows();
            }
            else if (RowPolicy == TimeScaleRowPolicy.OneRow)
            {
                AdjustOneRow();
            }
            _rowUnitsValid = true;
            if (AdjustRows != null)
            {
                AdjustRows(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Picks the format for a single auto row by trying _singleRowSteps in order against the
        /// current zoom.
        /// </summary>
        private void AdjustOneRow()
        {
            if (Rows.Count < 1)
            {
                return;
            }

            // Called here, not at startup, so the tables reflect the culture current at layout
            // time.
            InitializeRowSteps();

            TimeScaleRow bottomRow = Rows[0];
            // The row's cells presenter exists only after the row's own template is applied; until
            // then nothing can be measured.
            if (bottomRow == null || bottomRow._cellsPresenter == null)
            {
                return;
            }

            StoreControlLayoutProperties();

            // A throwaway cell is placed inside the row's presenter so it is measured there, then
            // removed at the end.
            TimeScaleCell tempCell = new TimeScaleCell();
            bottomRow._cellsPresenter.Children.Add(tempCell);

            // Width is unbounded so the label's natural width comes out; height is twice the font
            // size, never less than 1.
            Size infinity = new Size(Double.PositiveInfinity, Math.Max(FontSize * 2.0, 1.0));

            RowStep defaultVals = null;

            double cellSize;
            foreach (RowStep rowStepAndAlign in _singleRowSteps)
            {
                // Example: at zoom 50 one hour is 50 units, so a one-hour step has 50 units, less
                // the 6-unit margin, leaving 44 for the widest label.
                cellSize = GetSizeOf(rowStepAndAlign.Unit) * rowStepAndAlign.Steps;
                if (RowStepFitsInCell(tempCell, rowStepAndAlign, infinity, cellSize - AutoGeneratedCellMargin))
                {
                    defaultVals = rowStepAndAlign;
                    break;
                }
            }

            // If even the coarsest candidate is too wide, it is used anyway.
            if (defaultVals == null)
            {
                defaultVals = _singleRowSteps[_singleRowSteps.Length - 1];
            }

            bottomRow.Format = defaultVals.Format;
            bottomRow.TimeUnit = defaultVals.Unit;
            bottomRow.Steps = defaultVals.Steps;
            bottomRow.CellAlignment = defaultVals.HorizontalAlignment;

            (tempCell.Parent as TimeScaleCellsPresenter).Children.Remove(tempCell);
        }

        /// <summary>
        /// Picks the bottom row's step first, then the top row's, measuring each in the row it will
        /// appear in.
        /// </summary>
        private void AdjustTwoRows()
        {
            if (Rows.Count < 2)
            {
                return;
            }
            InitializeRowSteps();

            // update information in the rows
            // find the place where time scale rows switch

            TimeScaleRow topRow = Rows[0];
            TimeScaleRow bottomRow = Rows[1];

            // Both rows need their cells presenters, which exist only after their templates are
            // applied.
            if (topRow == null || bottomRow == null || topRow._cellsPresenter == null || bottomRow._cellsPresenter == null)
            {
                return;
            }

            StoreControlLayoutProperties();

            TimeScaleCell tempCell = new TimeScaleCell();
            bottomRow._cellsPresenter.Children.Add(tempCell);

            Size infinity = new Size(Double.PositiveInfinity, Math.Max(FontSize * 2.0, 1.0));

            RowStep currentStep = null;
            RowStep superiorStep = null;
            double cellSize;
            foreach (RowStep rowStepAndAlign in _twoRowsZoomLevels)
            {
                // Cell width in units for this candidate: width of one unit at FirstVisibleTime
                // times the step count.
                cellSize = GetSizeOf(rowStepAndAlign.Unit) * rowStepAndAlign.Steps;
                if (RowStepFitsInCell(tempCell, rowStepAndAlign, infinity, cellSize - AutoGeneratedCellMargin))
                {
                    currentStep = rowStepAndAlign;
                    // The temporary cell moves to the top row so top candidates are measured
                    // there.
                    bottomRow._cellsPresenter.Children.Remove(tempCell);
                    topRow._cellsPresenter.Children.Add(tempCell);
                    // Now I must return the optimal upper step
                    foreach (RowStep upperRowAndAlignStep in currentStep.UpperSteps)
                    {
                        cellSize = GetSizeOf(upperRowAndAlignStep.Unit) * upperRowAndAlignStep.Steps;
                        if (RowStepFitsInCell(tempCell, upperRowAndAlignStep, infinity, cellSize - AutoGeneratedCellMargin))
                        {
                            superiorStep = upperRowAndAlignStep;
                            break;
                        }
                    }
                    // A bottom step is accepted only if one of its top candidates fits too;
                    // otherwise the search goes on with a coarser bottom step.
                    if (superiorStep != null)
                    {
                        break;
                    }
                    // This cell is not good. OK, restore state
                    currentStep = null;
                    // Putting the cell back keeps later bottom candidates measured in the bottom
                    // row.
                    topRow._cellsPresenter.Children.Remove(tempCell);
                    bottomRow._cellsPresenter.Children.Add(tempCell);
                }
            }
            // No pair fitted: the coarsest bottom step and its last, shortest top step are used.
            if (currentStep == null)
            {
                // default value if no satisfying solution...
                currentStep = _twoRowsZoomLevels[_twoRowsZoomLevels.Length - 1];
                superiorStep = currentStep.UpperSteps[currentStep.UpperSteps.Length - 1];
            }

            // The bottom row takes the finer unit and the top row the coarser grouping chosen with
            // it.
            bottomRow.Format = currentStep.Format;
            bottomRow.TimeUnit = currentStep.Unit;
            bottomRow.Steps = currentStep.Steps;
            bottomRow.CellAlignment = currentStep.HorizontalAlignment;

            topRow.Format = superiorStep.Format;
            topRow.TimeUnit = superiorStep.Unit;
            topRow.Steps = superiorStep.Steps;
            topRow.CellAlignment = superiorStep.HorizontalAlignment;

            (tempCell.Parent as TimeScaleCellsPresenter).Children.Remove(tempCell);
        }

        /// <summary>
        /// Returns true only if every sample date's label is no wider than the available width; a
        /// step with no sample dates always fits.
        /// </summary>
        private static bool RowStepFitsInCell(TimeScaleCell cell, RowStep rowStep, Size infinity, double availableCellwidth)
        {
            cell.Format = rowStep.Format;
            cell.HorizontalAlignment = rowStep.HorizontalAlignment;

            foreach (DateTime date in rowStep.MeasureTimes)
            {
                cell.DateTime = date;
                // Width NaN lets the cell size to its content, so DesiredSize reports the label's
                // natural width.
                cell.Width = double.NaN;
                // Forces a fresh measure, since Measure with the same constraint might otherwise
                // reuse the previous result after only the text changed.
                cell.InvalidateMeasure();
                cell.Measure(infinity);
                if (cell.DesiredSize.Width > availableCellwidth)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Width of one unit starting at FirstVisibleTime, so for units of varying length, such as
        /// months, the result depends on where the view starts. At zoom 1 a day is 24 units.
        /// </summary>
        private double GetSizeOf(TimeUnit timeUnit)
        {
            return GetUnits(FirstVisibleTime, TimeUtil.AddTimeUnit(FirstVisibleTime, timeUnit, 1));
        }

        private static void OnMaxMinZoomFactorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // By modifying the zoomFactor we have to validate the values
            TimeScale ts = (TimeScale)d;
            // Keeps ZoomFactor inside the new bounds; setting an equal value raises no change
            // callback.
            ts.ZoomFactor = CoerceZoomFactor(d, ts.ZoomFactor);
        }

        #region ZoomIn / ZoomOut

        /// <summary>
        /// Zoom in
        /// </summary>
        /// <param name="animate">animate</param>
        public void ZoomIn(bool animate)
        {
            // Takes the middle third of the visible span; fitting it to the full width triples the
            // zoom. Example: for a 900-unit width, the interval runs from 300 to 600 units.
            DateTime firstTime = GetTime(FirstVisibleTime, TimeRectangle.Width/3);
            DateTime lastTime = GetTime(FirstVisibleTime, 2 * TimeRectangle.Width/3);
            SetTimeInterval(firstTime, lastTime, animate);
        }

        /// <summary>
        /// Zoom out
        /// </summary>
        /// <param name="animate">animate</param>
        public void ZoomOut(bool animate)
        {
            // Spans one view width before and two after the start, three widths in total, so the
            // zoom drops to a third and the old view ends up in the middle third.
            DateTime firstTime = GetTime(FirstVisibleTime, -TimeRectangle.Width);
            DateTime lastTime = GetTime(FirstVisibleTime, 2 * TimeRectangle.Width);
            SetTimeInterval(firstTime, lastTime, animate);
        }
        #endregion ZoomInZoomOut

        #region Rows Property

        /// <summary>
        /// Exposes the TimeScaleRowCollection created in the constructor; there is no setter, so
        /// the instance never changes.
        /// </summary>
        public ObservableCollection<TimeScaleRow> Rows
        {
            get { return _rows; }
        }

        #endregion Rows Property

        #endregion Rows

        static TimeScale()
        {
            // One unit equals one hour at ZoomFactor 1; GetUnits and GetTime scale from this.
            _unitDurationTicks = TimeSpan.FromHours(1).Ticks;
        }

        #region members
        /// <summary>
        /// Set by OnApplyTemplate; null until a template is applied.
        /// </summary>
        internal TimeScaleRowsPresenter _presenter;
        private TimeScaleRowCollection _rows;
        private const string TimeScale_RowsPresenterElementName = "TimeScaleRowsPresenterElement";
        private bool _panning;
        /// <summary>
        /// X position of the press that started a pan, in this control's coordinates.
        /// </summary>
        private double _posDown;
        /// <summary>
        /// FirstVisibleTime at the press; pan offsets are applied to it.
        /// </summary>
        private DateTime _timeDown;
        /// <summary>
        /// Units subtracted from each candidate cell's width before comparing it with the label
        /// width, so labels keep some space between them.
        /// </summary>
        private const double AutoGeneratedCellMargin = 6.0;
        #endregion members
    }
}
