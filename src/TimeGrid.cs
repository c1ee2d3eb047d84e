namespace ILOG.Controls.Gantt {
	using System;
	using System.Collections.Generic;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Shapes;

	using ILOG.Controls.Gantt;

	/// <summary>
	/// TimeGrid is a control displaying a grid representing time where the grid lines displayed depend on the
	/// unit used to represent time. Every usual units are supported, from centuries down to milliseconds.
	/// <para>The class has properties that allow you to setup <see cref="TimeGrid.UnitDuration"/> of the grid
	/// and <see cref="TimeGrid.FirstVisibleTime"/> so that you can scroll along the timeline, around a specified time.
	/// Minimum time interval which is reprensentable on the axis is one milliseconds.</para>
	/// <para>You may also set the steps count by unit to trim hours by eighth of an hour.
	/// Another useful property is <see cref="TimeGrid.Calendar"/> which allows you to know if time matches working or non working cycle.
	/// Non working areas are drawn using <see cref="TimeGrid.NonWorkingAreaStyle"/>.</para>
	/// </summary>
	public class TimeGrid : Control {
		/// <summary>
		/// Shared scale for all grids: at ZoomFactor 1 an hour spans one layout unit. TimeUnit and
		/// UnitDuration do not change this scale; they only choose where lines fall.
		/// </summary>
		private static long _unitDurationTicks = TimeSpan.FromHours(1).Ticks;
		private bool _gridNeedsUpdate;
		private Panel _presenter;
		private List<Line> _verticalLines = new List<Line>();
		private List<Rectangle> _nonWorkingRectangles = new List<Rectangle>();

		/// <summary>Constructs a new TimeGrid.
		/// </summary>
		public TimeGrid() {
			// A resize changes how much time is visible, so the grid has to be rebuilt.
			SizeChanged += OnSizeChanged;
			DefaultStyleKey = typeof(TimeGrid);
		}

		#region Plumbing

		/// <inheritdoc/>
		/// <seealso cref="Control.OnApplyTemplate"/>
		public override void OnApplyTemplate() {
			base.OnApplyTemplate();
			// Without a Panel named PresenterElement nothing is drawn, and the pending rebuild
			// stays flagged.
			_presenter = GetTemplateChild("PresenterElement") as Panel;
		}

		/// <inheritdoc/>
		/// <seealso cref="Control.ArrangeOverride"/>
		protected override Size ArrangeOverride(Size finalSize) {
			// Rebuilding here rather than in each property callback merges several changes into
			// one pass.
			UpdateGridElements(finalSize);
			return base.ArrangeOverride(finalSize);
		}
		#endregion

		#region NonWorkingAreaStyleProperty
		/// <summary>Property to use to access style used for areas representing non working time.
		/// </summary>
		public static readonly DependencyProperty NonWorkingAreaStyleProperty =
				DependencyProperty.Register("NonWorkingAreaStyle",
																		typeof(Style),
																		typeof(TimeGrid),
																		new PropertyMetadata(OnNonWorkingAreaStyleChanged));

		/// <summary>Gets or sets the style to use to draw areas in the grid that represent non working
		/// areas on the defined <see cref="Calendar"/>.
		/// </summary>
		public Style NonWorkingAreaStyle {
			get { return (Style)GetValue(NonWorkingAreaStyleProperty); }
			set { SetValue(NonWorkingAreaStyleProperty, value); }
		}
		private static void OnNonWorkingAreaStyleChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e) {
			TimeGrid grid = (TimeGrid)obj;
			foreach (Rectangle rect in grid._nonWorkingRectangles) {
				EnsureNonWorkingStyle(rect, (Style)e.OldValue, (Style)e.NewValue);
			}
		}
		/// <summary>
		/// Replaces only a style the element lacks or got from the grid, so a style set directly on
		/// one element survives. A null new style leaves elements unchanged.
		/// </summary>
		private static void EnsureNonWorkingStyle(Rectangle rect, Style oldValue, Style newValue) {
			if (newValue != null) {
				if (rect.Style == null || rect.Style == oldValue) {
					rect.Style = newValue;
				}
			}
		}
		#endregion

		#region GridLineStyleProperty
		/// <summary>Property to use to access style used for grid lines.
		/// </summary>
		public static readonly DependencyProperty GridLineStyleProperty =
				DependencyProperty.Register("GridLineStyle",
																		typeof(Style),
																		typeof(TimeGrid),
																		new PropertyMetadata(OnGridLineStyleChanged));

		/// <summary>Gets or sets the style used for grid lines.
		/// </summary>
		public Style GridLineStyle {
			get { return (Style)GetValue(GridLineStyleProperty); }
			set { SetValue(GridLineStyleProperty, value); }
		}
		private static void OnGridLineStyleChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e) {
			TimeGrid grid = (TimeGrid)obj;
			foreach (Line line in grid._verticalLines) {
				EnsureLineStyle(line, (Style)e.OldValue, (Style)e.NewValue);
			}
		}
		private static void EnsureLineStyle(Line line, Style oldValue, Style newValue) {
			if (newValue != null) {
				if (line.Style == null || line.Style == oldValue) {
					line.Style = newValue;
				}
			}
		}
		#endregion

		#region CalendarProperty
		/// <summary>Property to use to access the work calendar used.
		/// </summary>
		public static readonly DependencyProperty CalendarProperty =
				DependencyProperty.Register("Calendar",
																		typeof(WorkCalendar),
																		typeof(TimeGrid),
																		new PropertyMetadata(WorkCalendar.Standard, OnCalendarChanged));

		/// <summary>Gets or sets the work calendar to display.
		/// </summary>
		public WorkCalendar Calendar {
			get { return (WorkCalendar)GetValue(CalendarProperty); }
			set { SetValue(CalendarProperty, value); }
		}
		private static void OnCalendarChanged(DependencyObject o, DependencyPropertyChangedEventArgs e) {
			((TimeGrid)o).OnCalendarPropertyChanged(e.OldValue as WorkCalendar, e.NewValue as WorkCalendar);
		}
		/// <summary>
		/// Predefined calendars are never subscribed. A replaced calendar is unsubscribed so that
		/// its later changes stop redrawing this grid and its event no longer references it.
		/// </summary>
		private void OnCalendarPropertyChanged(WorkCalendar oldValue, WorkCalendar newValue) {
			if (oldValue != null && !oldValue.IsPredefinedCalendar) {
				oldValue.Changed -= OnCalendarChanged;
			}
			if (newValue != null && !newValue.IsPredefinedCalendar) {
				newValue.Changed += OnCalendarChanged;
			}
			InvalidateGridLayout();
		}

		private void OnCalendarChanged(object sender, EventArgs e) {
			InvalidateGridLayout();
		}

		private void OnSizeChanged(object sender, SizeChangedEventArgs e) {
			InvalidateGridLayout();
		}
		#endregion

		#region Zoom Properties
		/// <summary>Property to access zoom factor.
		/// </summary>
		public static readonly DependencyProperty ZoomFactorProperty =
				DependencyProperty.Register("ZoomFactor",
																		typeof(double),
																		typeof(TimeGrid),
																		new PropertyMetadata(1.0, OnTimeLineChanged));

		/// <summary>Gets or sets the zoom factor. Value defaults to one.
		/// </summary>
		public double ZoomFactor {
			get { return (double)GetValue(ZoomFactorProperty); }
			set { SetValue(ZoomFactorProperty, value); }
		}
		#endregion

		#region FirstVisibleTimeProperty
		/// <summary>Property used to access origin of time line.
		/// </summary>
		public static readonly DependencyProperty FirstVisibleTimeProperty =
				DependencyProperty.Register("FirstVisibleTime",
																		typeof(DateTime),
																		typeof(TimeGrid),
																		new PropertyMetadata(DateTime.Now.Date, OnTimeLineChanged));

		/// <summary>The first visible time in the Grid.
		/// </summary>
		public DateTime FirstVisibleTime {
			get { return (DateTime)GetValue(FirstVisibleTimeProperty); }
			set { SetValue(FirstVisibleTimeProperty, value); }
		}
		private static void OnTimeLineChanged(DependencyObject o, DependencyPropertyChangedEventArgs e) {
			((TimeGrid)o).InvalidateGridLayout();
		}
		#endregion

		#region TimeUnitProperty
		/// <summary>Property used to access the time unit used.
		/// </summary>
		public static readonly DependencyProperty TimeUnitProperty =
				DependencyProperty.Register("TimeUnit",
																		typeof(TimeUnit),
																		typeof(TimeGrid),
																		new PropertyMetadata(TimeUnit.Day, OnTimeUnitChanged));

		/// <summary>Gets or sets time unit being used. If <see cref="ILOG.Controls.Gantt.TimeUnit.None"/> is specified
		/// <see cref="UnitDuration"/> must be used.
		/// <para>To specify duration you may use : <see cref="TimeUnit.Century"/>, <see cref="TimeUnit.Decade"/>, <see cref="TimeUnit.Year"/>, <see cref="TimeUnit.HalfYear"/>, <see cref="TimeUnit.Quarter"/>, <see cref="TimeUnit.Month"/>, <see cref="TimeUnit.Week"/>, <see cref="TimeUnit.Day"/>, <see cref="TimeUnit.HalfDay"/>, <see cref="TimeUnit.Hour"/>, <see cref="TimeUnit.Minute"/>, <see cref="TimeUnit.Second"/>, <see cref="TimeUnit.Millisecond"/>
		/// in the last case, you should leave default value for the <see cref="UnitDuration"/> property.</para>
		/// <para>Value defaults to <b>TimeUnit.Day</b>.</para>
		/// </summary>
		public TimeUnit TimeUnit {
			get { return (TimeUnit)GetValue(TimeUnitProperty); }
			set { SetValue(TimeUnitProperty, value); }
		}
		private static void OnTimeUnitChanged(DependencyObject o, DependencyPropertyChangedEventArgs e) {
			TimeGrid grid = (TimeGrid)o;
			// Switching to None with no UnitDuration yet waits for it, whose change triggers a
			// redraw only while the unit is None.
			if (grid.TimeUnit != TimeUnit.None || grid.UnitDuration != TimeSpan.Zero) {
				grid.InvalidateGridLayout();
			}
		}
		#endregion

		#region UnitDuration Properties
		/// <summary>Property used to access <see cref="UnitDuration"/>.
		/// </summary>
		public static readonly DependencyProperty UnitDurationProperty =
				DependencyProperty.Register("UnitDuration",
																		typeof(TimeSpan),
																		typeof(TimeGrid),
																		new PropertyMetadata(OnUnitDurationChanged));

		/// <summary>Gets or sets the duration corresponding to time. If
		/// the <see cref="TimeUnit"/> is different from <see cref="ILOG.Controls.Gantt.TimeUnit.None"/>,
		/// this property is ignored, actually used duration is <see cref="TimeUtil.GetTicksPerUnit(TimeUnit)"/> and timeline takes <see cref="Steps"/>
		/// into account. If the <see cref="TimeUnit"/> is <see cref="ILOG.Controls.Gantt.TimeUnit.None"/>, this property must be specified.
		/// </summary>
		public TimeSpan UnitDuration {
			get { return (TimeSpan)GetValue(UnitDurationProperty); }
			set { SetValue(UnitDurationProperty, value); }
		}
		private static void OnUnitDurationChanged(DependencyObject o, DependencyPropertyChangedEventArgs e) {
			TimeGrid grid = (TimeGrid)o;
			if (grid.TimeUnit == TimeUnit.None) {
				grid.InvalidateGridLayout();
			}
		}
		#endregion

		#region StepsProperty
		/// <summary>Property used to access steps value.
		/// </summary>
		public static readonly DependencyProperty StepsProperty =
				DependencyProperty.Register("Steps",
																		typeof(int),
																		typeof(TimeGrid),
																		new PropertyMetadata(1, OnStepsChanged));

		/// <summary>Gets or sets the steps count for each unit. Value defaults to one.
		/// </summary>
		public int Steps {
			get { return (int)GetValue(StepsProperty); }
			set { SetValue(StepsProperty, value); }
		}
		private static void OnStepsChanged(DependencyObject o, DependencyPropertyChangedEventArgs e) {
			((TimeGrid)o).InvalidateGridLayout();
		}
		#endregion

		private void InvalidateGridLayout() {
			_gridNeedsUpdate = true;
			InvalidateArrange();
		}

		/// <summary>
		/// Inverse of GetUnits, floored to whole ticks and clamped to the DateTime range instead of
		/// overflowing.
		/// </summary>
		private DateTime GetTime(DateTime reference, double units) {
			double ticks = (_unitDurationTicks / ZoomFactor) * units;
			long lticks = (long)Math.Floor(ticks);
			if (lticks < 0) {
				if (reference.Ticks + lticks > 0) {
					reference = reference.AddTicks(lticks);
				}
				else {
					reference = DateTime.MinValue;
				}
			}
			else {
				if (reference.Ticks + lticks < DateTime.MaxValue.Ticks) {
					reference = reference.AddTicks(lticks);
				}
				else {
					reference = DateTime.MaxValue;
				}
			}
			return reference;
		}

		private double GetSizeOf(TimeSpan span) => GetUnits(FirstVisibleTime, FirstVisibleTime + span);

		private double GetLocation(DateTime t) => GetUnits(FirstVisibleTime, t);

		/// <summary>
		/// For example, ZoomFactor 2 and a 90-minute span give 3.0.
		/// </summary>
		private double GetUnits(DateTime startTime, DateTime endTime) {
			long diff = endTime.Ticks - startTime.Ticks;
			return (diff * ZoomFactor) / _unitDurationTicks;
		}

		#region MinStripSizeProperty
		/// <summary>Property to access <see cref="TimeGrid.MinStripSize"/>.
		/// </summary>
		public static readonly DependencyProperty MinStripSizeProperty =
				DependencyProperty.Register("MinStripSize",
																		typeof(double),
																		typeof(TimeGrid),
																		new PropertyMetadata(20.0, OnMinStripSizeChanged));

		/// <summary>Gets or sets the minimum size for a non working area to be drawn. It is also used
		/// to skip ahead in time when days become too small, so that the display doesn't become
		/// totally illegible. Value defaults to 20.
		/// </summary>
		public double MinStripSize {
			get { return (double)GetValue(MinStripSizeProperty); }
			set { SetValue(MinStripSizeProperty, value); }
		}
		private static void OnMinStripSizeChanged(DependencyObject o, DependencyPropertyChangedEventArgs e) {
			((TimeGrid)o).InvalidateGridLayout();
		}
		#endregion

		private void UpdateGridElements(Size size) {
			if (_gridNeedsUpdate && _presenter != null) {
				UpdateLineGrid(size);
				UpdateCalendarGrid(size);
				_gridNeedsUpdate = false;
			}
		}

		private void UpdateLineGrid(Size size) {
			int lineCount = _verticalLines.Count;
			TimeUnit unit = TimeUnit;
			TimeSpan duration = UnitDuration;
			int steps = Steps;
			// Produces a little too much lines (for year/month for instance.
			DateTime time = TimeUtil.GetPreviousTime(FirstVisibleTime, unit, duration, steps);
			int index = 0;
			double loc = GetLocation(time);
			while (loc < size.Width) {
				// Get line for this position
				Line line;
				if (loc >= 0) {
					bool newLine;
					// index counts only reused lines. Once they run out, every later line is new.
					if (index < lineCount) {
						line = _verticalLines[index];
						// Update layout for recycled elements
						line.InvalidateMeasure();
						line.InvalidateArrange();
						++index;
						newLine = false;
					}
					else {
						line = new Line();
						newLine = true;
					}
					EnsureLineStyle(line, null, GridLineStyle);

					line.X1 = SubPixelRendering(loc);
					line.X2 = line.X1;
					line.Y1 = 0;
					line.Y2 = size.Height;
					if (newLine) { // Add it after setuping it !
						_verticalLines.Add(line);
						_presenter.Children.Add(line);
					}
				}
				DateTime next = TimeUtil.GetNextTime(time, unit, duration, steps);
				double nextLoc = GetLocation(next);
				// Clamping ends the loop once the next boundary lies past the right edge.
				if (nextLoc > size.Width) {
					nextLoc = size.Width;
				}
				loc = nextLoc;
				time = next;
			}
			// Remove line which are in excess
			for (int i = index; i < lineCount; ++i) {
				// Always removes at index, because each removal shifts the remaining lines down.
				Line line = _verticalLines[index];
				_verticalLines.RemoveAt(index);
				_presenter.Children.Remove(line);
			}
		}
		private static double SubPixelRendering(double a) {
			// The perfect line is a dotted line so that it matches exactly the dotted display ruler!
			return Math.Round(a) + 0.5;
		}
		private void UpdateCalendarGrid(Size size) {
			// Look for working periods
			WorkCalendar calendar = Calendar;
			List<Rectangle> nonWorkingRectangles = new List<Rectangle>();
			if (calendar != null) {
				double minStripSize = MinStripSize;
				// At ZoomFactor 1 and MinStripSize 20, a day is 24 units, stripDays = 19/24 ≈ 0.79
				// and no jumping happens. At ZoomFactor 0.1, a day is 2.4 units and stripDays ≈
				// 7.9.
				double daySize = GetSizeOf(TimeSpan.FromDays(1));
				double stripDays = (minStripSize - 1) / daySize;
				double stripSize = GetSizeOf(TimeSpan.FromDays(stripDays));
				try {
					DateTime sDate;
					// Starting at the previous working time catches a non-working period already
					// in progress at the left edge.
					if (calendar.HasPreviousWorkingTime(FirstVisibleTime)) {
						sDate = calendar.PreviousWorkingTime(FirstVisibleTime);
					}
					else {
						sDate = FirstVisibleTime;
					}
					DateTime dateMax;
					DateTime dateLimit = GetTime(FirstVisibleTime, size.Width);
					// Extending to the next working time closes a non-working period that runs
					// past the right edge.
					dateMax = calendar.HasNextWorkingTime(dateLimit) ? calendar.NextWorkingTime(dateLimit) : dateLimit;
					// Look at what is the closest non working time before and then iterate over
					// the set of intervals.
					if (calendar.HasNextNonWorkingTime(sDate)) {
						DateTime date1 = calendar.NextNonWorkingTime(sDate);
						while (date1 < dateMax) {
							DateTime date2;
							if (!calendar.HasNextWorkingTime(date1)) {
								date2 = dateMax;
							}
							else {
								date2 = calendar.NextWorkingTime(date1);
							}
							if (date2 > dateMax) {
								date2 = dateMax;
							}
							// Define location for the non working area.
							double x1 = GetLocation(date1);
							// Width is tested before cropping, so a wide area that is mostly
							// off-screen still draws its visible slice.
							double x2 = GetLocation(date2);

							// Draw the area only if it is big enough to be displayed.
							if (x2 - x1 >= minStripSize) {
								// Crop coordinates within grid limits
								x1 = Math.Max(0, x1);
								x1 = Math.Min(size.Width, x1);
								x2 = Math.Max(0, x2);
								x2 = Math.Min(size.Width, x2);
								if (x1 < x2) {
									Rectangle rect = new Rectangle();
									// Reuses rectangles from the previous pass in order. New ones
									// go to index 0 of the presenter so they sit behind the grid
									// lines.
									if (_nonWorkingRectangles.Count != 0) {
										rect = _nonWorkingRectangles[0];
										_nonWorkingRectangles.RemoveAt(0);
									}
									else {
										rect = new Rectangle();
										rect.IsHitTestVisible = false;
										_presenter.Children.Insert(0, rect);
									}
									EnsureNonWorkingStyle(rect, null, NonWorkingAreaStyle);

									nonWorkingRectangles.Add(rect);

									// Update visible layout of the overlay.
									rect.Width = x2 - x1;
									rect.Height = size.Height;
									// The left edge is kept only in Tag, where TimeGridPresenter
									// reads it when it arranges.
									rect.Tag = x1;
								}
							}
							// When days are too small to be displayed, jump ahead in time
							// by the number of days matching the minimum strip size.
							if (stripDays >= 1 && stripSize < minStripSize) {
								// stripSize works out to about minStripSize - 1, so this jump
								// happens whenever stripDays is at least 1.
								date2 = calendar.PreviousWorkingTime(date2.AddDays(stripDays));
							}
							if (!calendar.HasNextNonWorkingTime(date2)) {
								break;
							}
							else {
								date1 = calendar.NextNonWorkingTime(date2);
							}
						}
					}
				}
				catch (Exception e) {
					// Any other exception ends the pass. Rectangles placed so far stay, and the
					// rest are removed below.
					if (Error.IsCriticalException(e)) {
						throw;
					}
				}
			}
			// Clear remaining rectangles
			foreach (Rectangle rect in _nonWorkingRectangles) {
				_presenter.Children.Remove(rect);
			}
			_nonWorkingRectangles = nonWorkingRectangles;
			// A reused rectangle may move without changing size, so the presenter places them again.
			_presenter.InvalidateArrange();
		}
	}
}
