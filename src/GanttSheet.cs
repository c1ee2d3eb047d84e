using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

using ILOG.Controls.Gantt.Primitives;

namespace ILOG.Controls.Gantt
{
	/// <summary>
	/// Base class of the sheets of a chart: the time area beside the table, whose rows follow
	/// the rows of its <see cref="RowController"/> and on which bars are drawn and edited.
	/// </summary>
	[TemplatePart(Name = RowsPresenterPart, Type = typeof(GanttSheetRowsPresenter))]
	[TemplatePart(Name = RowBackgroundPresenterPart, Type = typeof(GanttSheetRowBackgroundPresenter))]
	[TemplatePart(Name = TimeGridPart, Type = typeof(TimeGrid))]
	[TemplatePart(Name = InteractionLayerPart, Type = typeof(Canvas))]
	public abstract class GanttSheet : Control
	{
		#region Constructor and template

		private const string RowsPresenterPart = "RowsPresenterElement";
		private const string RowBackgroundPresenterPart = "RowBackgroundPresenterElement";
		private const string TimeGridPart = "TimeGridElement";
		private const string InteractionLayerPart = "InteractionLayerElement";

		/// <summary>
		/// Ticks of one layout unit at ZoomFactor 1, the same scale as the TimeScale and the TimeGrid.
		/// </summary>
		private static readonly double UnitTicks = TimeSpan.FromHours(1).Ticks;

		protected GanttSheet()
		{
			_barDefinitions = new BarDefinitionCollection(this);
		}

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();
			if (_rowsPresenter != null)
			{
				_rowsPresenter.RemoveAllRows();
			}
			_displayedRows.Clear();
			_firstDisplayedRowIndex = 0;
			_lastDisplayedRowIndex = -1;
			_rowsPresenter = GetTemplateChild(RowsPresenterPart) as GanttSheetRowsPresenter;
			_rowBackgroundPresenter = GetTemplateChild(RowBackgroundPresenterPart) as GanttSheetRowBackgroundPresenter;
			_timeGrid = GetTemplateChild(TimeGridPart) as TimeGrid;
			_interactionLayer = GetTemplateChild(InteractionLayerPart) as Canvas;
			_barGhost = null;
			SyncTimeGrid();
			if (_rowsPresenter != null)
			{
				_rowsPresenter.OwningGanttSheet = this;
				_rowsPresenter.RowBackgroundPresenter = _rowBackgroundPresenter;
			}
			if (_rowBackgroundPresenter != null)
			{
				_rowBackgroundPresenter.OwningGanttSheet = this;
			}
		}

		#endregion

		#region Rows

		/// <summary>
		/// One entry for each row of the row controller.
		/// </summary>
		internal SheetRowCollection _rows;

		/// <summary>
		/// The rows on screen, in row order, from FirstDisplayedRowIndex to LastDisplayedRowIndex.
		/// </summary>
		internal List<GanttSheetRow> _displayedRows = new List<GanttSheetRow>();

		/// <summary>
		/// The layer above the rows where the ghost, the custom cursor and the indicators are drawn.
		/// </summary>
		internal Canvas _interactionLayer;

		/// <summary>
		/// Gets or sets the table that gives the rows, their heights, the scrolling and the selection.
		/// </summary>
		internal IRowController RowController
		{
			get { return _rowController; }
			set
			{
				if (_rowController != null)
				{
					_rowController.RowControllerChanged -= OnRowControllerChanged;
				}
				_rowController = value;
				if (_rowController != null)
				{
					_rowController.RowControllerChanged += OnRowControllerChanged;
				}
				ResetRows();
			}
		}

		internal IEnumerable<GanttSheetRow> DisplayedRows
		{
			get { return _displayedRows; }
		}

		internal int FirstDisplayedRowIndex
		{
			get { return _firstDisplayedRowIndex; }
		}

		internal int LastDisplayedRowIndex
		{
			get { return _lastDisplayedRowIndex; }
		}

		internal int RowCount
		{
			get { return _rowController != null ? _rowController.RowCount : 0; }
		}

		internal int GetRowIndex(object item)
		{
			return _rowController != null ? _rowController.IndexOfRow(item) : -1;
		}

		internal double GetRowHeight(int rowIndex)
		{
			return _rowController.GetRowHeight(rowIndex);
		}

		/// <summary>
		/// Returns the displayed row of that index, null when it is not on screen.
		/// </summary>
		internal GanttSheetRow GetDisplayedRow(int rowIndex)
		{
			if (rowIndex < _firstDisplayedRowIndex || rowIndex > _lastDisplayedRowIndex)
			{
				return null;
			}
			return _displayedRows[rowIndex - _firstDisplayedRowIndex];
		}

		/// <summary>
		/// The top of the row in the content, as if no row was scrolled out.
		/// </summary>
		internal double PositionFromRowIndex(int rowIndex)
		{
			double y = 0;
			for (int i = 0; i < rowIndex; i++)
			{
				y += _rowController.GetRowHeight(i);
			}
			return y;
		}

		/// <summary>
		/// Gets the height of the rows scrolled out above the first displayed row.
		/// </summary>
		internal double VerticalOffset
		{
			get { return _rowController != null ? PositionFromRowIndex(_firstDisplayedRowIndex) : 0; }
		}

		/// <summary>
		/// The top of the row in the sheet.
		/// </summary>
		internal double GetRowPosition(int rowIndex)
		{
			return PositionFromRowIndex(rowIndex) - VerticalOffset;
		}

		/// <summary>
		/// The index of the row at y in the sheet, above the sheet too for the rows scrolled out,
		/// -1 when no row is there.
		/// </summary>
		internal int RowFromPosition(double y)
		{
			if (_rowController == null)
			{
				return -1;
			}
			double top = 0;
			if (y < 0)
			{
				for (int i = _firstDisplayedRowIndex - 1; i >= 0; i--)
				{
					top -= _rowController.GetRowHeight(i);
					if (y >= top)
					{
						return i;
					}
				}
				return -1;
			}
			for (int i = _firstDisplayedRowIndex; i < _rowController.RowCount; i++)
			{
				top += _rowController.GetRowHeight(i);
				if (y < top)
				{
					return i;
				}
			}
			return -1;
		}

		/// <summary>
		/// Scrolls the row controller so that the whole row is on screen.
		/// </summary>
		internal void EnsureRowVisible(int rowIndex)
		{
			if (_rowController == null || rowIndex < 0 || rowIndex >= _rowController.RowCount)
			{
				return;
			}
			if (rowIndex < _rowController.FirstVisibleRow)
			{
				_rowController.FirstVisibleRow = rowIndex;
				return;
			}
			double height = TimeRectangle.Height;
			int first = _rowController.FirstVisibleRow;
			double bottom = PositionFromRowIndex(rowIndex + 1) - PositionFromRowIndex(first);
			while (bottom > height && first < rowIndex)
			{
				bottom -= _rowController.GetRowHeight(first);
				first++;
			}
			if (first != _rowController.FirstVisibleRow)
			{
				_rowController.FirstVisibleRow = first;
			}
		}

		/// <summary>
		/// Brings the displayed rows in step with the first visible row of the row controller and
		/// the height of the rows presenter, reusing the rows already created.
		/// </summary>
		internal virtual void UpdateDisplayedRowsAndScroll()
		{
			if (_rowsPresenter == null)
			{
				return;
			}
			int count = RowCount;
			int first = count == 0 ? 0 : Math.Max(0, Math.Min(_rowController.FirstVisibleRow, count - 1));
			int last = ElementUtil.GetLastFittingRow(first, count, TimeRectangle.Height, _rowController.GetRowHeight);
			if (!_rowsInvalid && first == _firstDisplayedRowIndex && last == _lastDisplayedRowIndex)
			{
				return;
			}
			_displayedRows = ElementUtil.UpdateDisplayedRows(_displayedRows, r => r.Index, first, last, _rowsInvalid,
				() =>
				{
					GanttSheetRow row = CreateDisplayedRow();
					row.OwningGanttSheet = this;
					_rowsPresenter.AddRow(row);
					row.ApplyTemplate();
					return row;
				},
				PrepareDisplayedRow,
				row =>
				{
					row.CleanUpRow();
					_rowsPresenter.RemoveRow(row);
				});
			_firstDisplayedRowIndex = first;
			_lastDisplayedRowIndex = last;
			_rowsInvalid = false;
			_rowsPresenter.InvalidateArrange();
			if (_rowBackgroundPresenter != null)
			{
				_rowBackgroundPresenter.InvalidateArrange();
			}
		}

		/// <summary>
		/// Creates a row of the kind this sheet shows.
		/// </summary>
		internal abstract GanttSheetRow CreateDisplayedRow();

		/// <summary>
		/// Shows the item of row index in the row: its data, height, background and selection.
		/// </summary>
		internal virtual void PrepareDisplayedRow(int index, GanttSheetRow row)
		{
			row.OwningGanttSheet = this;
			row.Index = index;
			row.DataContext = _rowController.GetValueAt(index);
			row.SetNewRowHeight(_rowController.GetRowHeight(index));
			row.RowBackgroundUI.IsSelected = ShowSelectedRowsOnGanttSheet && _rowController.IsSelected(index);
			row.EnsureBackground();
		}

		private void OnRowControllerChanged(object sender, RowControllerChangeEventArgs e)
		{
			switch (e.Action)
			{
				case RowControllerAction.Add:
					for (int i = 0; i < e.RowCount; i++)
					{
						_rows.Insert(e.Row + i, new SheetRow());
					}
					_rowsInvalid = true;
					break;
				case RowControllerAction.Delete:
					for (int i = 0; i < e.RowCount; i++)
					{
						_rows.RemoveAt(e.Row);
					}
					_rowsInvalid = true;
					break;
				case RowControllerAction.Resize:
					_rowsInvalid = true;
					break;
				case RowControllerAction.SelectionChanged:
				case RowControllerAction.CurrentRow:
					UpdateSelectedRows();
					return;
				case RowControllerAction.Reset:
					ResetRows();
					return;
			}
			UpdateDisplayedRowsAndScroll();
			InvalidateRows();
		}

		private void ResetRows()
		{
			if (_rows != null)
			{
				_rows.Clear();
				for (int i = 0; i < RowCount; i++)
				{
					_rows.Add(new SheetRow());
				}
			}
			_rowsInvalid = true;
			UpdateDisplayedRowsAndScroll();
			InvalidateRows();
		}

		private void InvalidateRows()
		{
			if (_rowsPresenter != null)
			{
				_rowsPresenter.InvalidateMeasure();
				_rowsPresenter.InvalidateArrange();
			}
		}

		private void UpdateSelectedRows()
		{
			foreach (GanttSheetRow row in _displayedRows)
			{
				row.RowBackgroundUI.IsSelected = ShowSelectedRowsOnGanttSheet && _rowController.IsSelected(row.Index);
			}
		}

		#endregion

		#region Time line

		[TypeConverter(typeof(DateTimeTypeConverter))]
		public DateTime FirstVisibleTime
		{
			get { return (DateTime)GetValue(FirstVisibleTimeProperty); }
			set { SetValue(FirstVisibleTimeProperty, value); }
		}

		public static readonly DependencyProperty FirstVisibleTimeProperty =
				DependencyProperty.Register("FirstVisibleTime", typeof(DateTime), typeof(GanttSheet),
						new PropertyMetadata(DateTime.Now.Date, OnTimeLinePropertyChanged));

		/// <summary>
		/// Gets or sets the number of layout units that one hour takes.
		/// </summary>
		public double ZoomFactor
		{
			get { return (double)GetValue(ZoomFactorProperty); }
			set { SetValue(ZoomFactorProperty, value); }
		}

		public static readonly DependencyProperty ZoomFactorProperty =
				DependencyProperty.Register("ZoomFactor", typeof(double), typeof(GanttSheet),
						new PropertyMetadata(1.0, OnTimeLinePropertyChanged));

		private static void OnTimeLinePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((GanttSheet)d).RaiseTimeLineChanged();
		}

		/// <summary>
		/// Occurs when the sheet is scrolled or zoomed.
		/// </summary>
		public event EventHandler TimeLineChanged;

		/// <summary>
		/// The rows are told and laid out first, so that the sheet hook sees the bars at their new
		/// places, then the event is raised.
		/// </summary>
		private void RaiseTimeLineChanged()
		{
			foreach (GanttSheetRow row in _displayedRows)
			{
				row.OnTimeLineChanged();
			}
			UpdateLayout();
			OnTimeLineChanged();
			SyncTimeGrid();
			EventHandler handler = TimeLineChanged;
			if (handler != null)
			{
				handler(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// The grid behind the rows shows the time line of the sheet.
		/// </summary>
		private void SyncTimeGrid()
		{
			if (_timeGrid != null)
			{
				_timeGrid.FirstVisibleTime = FirstVisibleTime;
				_timeGrid.ZoomFactor = ZoomFactor;
			}
		}

		/// <summary>
		/// Called when the time line moves; the base moves the bar ghost with it.
		/// </summary>
		internal virtual void OnTimeLineChanged()
		{
			PlaceBarGhost();
		}

		/// <summary>
		/// Gets the time under the right edge of the time area.
		/// </summary>
		internal DateTime LastVisibleTime
		{
			get { return GetTime(TimeRectangle.Right); }
		}

		/// <summary>
		/// Gets or sets the time area, set by the rows presenter when it is arranged.
		/// </summary>
		internal Rect TimeRectangle { get; set; }

		/// <summary>
		/// Gets the grid drawn behind the rows, null when the template has none.
		/// </summary>
		internal TimeGrid TimeGrid
		{
			get { return _timeGrid; }
		}

		internal DateTime GetTime(double x)
		{
			return GetTime(FirstVisibleTime, x - TimeRectangle.X);
		}

		/// <summary>
		/// The time units after reference, clamped to the DateTime range.
		/// </summary>
		private DateTime GetTime(DateTime reference, double units)
		{
			double ticks = reference.Ticks + UnitTicks / ZoomFactor * units;
			if (ticks <= DateTime.MinValue.Ticks)
			{
				return DateTime.MinValue;
			}
			return ticks >= DateTime.MaxValue.Ticks ? DateTime.MaxValue : new DateTime((long)ticks);
		}

		internal double GetLocation(DateTime time)
		{
			return TimeRectangle.X + (time.Ticks - FirstVisibleTime.Ticks) * ZoomFactor / UnitTicks;
		}

		/// <summary>
		/// Like GetLocation, but kept within TimeMargin outside the time area, so that a bar far out
		/// of view is not drawn at a huge size.
		/// </summary>
		internal double GetClippedLocation(DateTime time)
		{
			double x = GetLocation(time);
			return Math.Max(TimeRectangle.Left - TimeMargin, Math.Min(TimeRectangle.Right + TimeMargin, x));
		}

		/// <summary>
		/// Scrolls the time line so that time is visible.
		/// </summary>
		internal void EnsureVisible(DateTime time)
		{
			if (time < FirstVisibleTime)
			{
				FirstVisibleTime = ClampFirstVisibleTime(time);
			}
			else if (time > LastVisibleTime)
			{
				FirstVisibleTime = ClampFirstVisibleTime(GetTime(FirstVisibleTime, GetLocation(time) - TimeRectangle.Right));
			}
		}

		/// <summary>
		/// Keeps the visible interval within MinimumTime and MaximumTime.
		/// </summary>
		private DateTime ClampFirstVisibleTime(DateTime time)
		{
			double span = UnitTicks / ZoomFactor * TimeRectangle.Width;
			if (time.Ticks + span > MaximumTime.Ticks)
			{
				time = new DateTime((long)Math.Max(0, MaximumTime.Ticks - span));
			}
			return time < MinimumTime ? MinimumTime : time;
		}

		public void ScrollLeft()
		{
			FirstVisibleTime = ClampFirstVisibleTime(GetTime(FirstVisibleTime, -TimeRectangle.Width / 10));
		}

		public void ScrollRight()
		{
			FirstVisibleTime = ClampFirstVisibleTime(GetTime(FirstVisibleTime, TimeRectangle.Width / 10));
		}

		/// <summary>
		/// Zooms on the middle third of the visible time.
		/// </summary>
		public void ZoomIn(bool animate)
		{
			SetTimeInterval(GetTime(FirstVisibleTime, TimeRectangle.Width / 3), GetTime(FirstVisibleTime, 2 * TimeRectangle.Width / 3), animate);
		}

		/// <summary>
		/// Shows three times the visible time, centred on it.
		/// </summary>
		public void ZoomOut(bool animate)
		{
			SetTimeInterval(GetTime(FirstVisibleTime, -TimeRectangle.Width), GetTime(FirstVisibleTime, 2 * TimeRectangle.Width), animate);
		}

		private void SetTimeInterval(DateTime startTime, DateTime endTime, bool animate)
		{
			if (animate)
			{
				if (_animator == null)
				{
					_animator = new TimeZoomAnimationHelper(SetTimeInterval);
				}
				_animator.SetTimeInterval(FirstVisibleTime, LastVisibleTime, startTime, endTime);
				return;
			}
			if (endTime <= startTime || TimeRectangle.Width <= 0)
			{
				return;
			}
			// The chart may clamp the zoom: the middle of the interval stays in the middle.
			DateTime middle = startTime + TimeSpan.FromTicks((endTime - startTime).Ticks / 2);
			ZoomFactor = TimeRectangle.Width * UnitTicks / (endTime.Ticks - startTime.Ticks);
			FirstVisibleTime = ClampFirstVisibleTime(GetTime(middle, -TimeRectangle.Width / 2));
		}

		#endregion

		#region Time line properties

		public static readonly DependencyProperty MinimumTimeProperty =
				DependencyProperty.Register("MinimumTime", typeof(DateTime), typeof(GanttSheet), new PropertyMetadata(DateTime.MinValue));

		/// <summary>
		/// Gets or sets the earliest time that scrolling the sheet shows.
		/// </summary>
		[TypeConverter(typeof(DateTimeTypeConverter))]
		public DateTime MinimumTime
		{
			get { return (DateTime)GetValue(MinimumTimeProperty); }
			set { SetValue(MinimumTimeProperty, value); }
		}

		public static readonly DependencyProperty MaximumTimeProperty =
				DependencyProperty.Register("MaximumTime", typeof(DateTime), typeof(GanttSheet), new PropertyMetadata(DateTime.MaxValue));

		/// <summary>
		/// Gets or sets the latest time that scrolling the sheet shows.
		/// </summary>
		[TypeConverter(typeof(DateTimeTypeConverter))]
		public DateTime MaximumTime
		{
			get { return (DateTime)GetValue(MaximumTimeProperty); }
			set { SetValue(MaximumTimeProperty, value); }
		}

		public static readonly DependencyProperty TimeMarginProperty =
				DependencyProperty.Register("TimeMargin", typeof(double), typeof(GanttSheet), new PropertyMetadata(50.0));

		/// <summary>
		/// Gets or sets how far outside the time area a bar is drawn.
		/// </summary>
		public double TimeMargin
		{
			get { return (double)GetValue(TimeMarginProperty); }
			set { SetValue(TimeMarginProperty, value); }
		}

		public static readonly DependencyProperty CanPanTimeLineProperty =
				DependencyProperty.Register("CanPanTimeLine", typeof(bool), typeof(GanttSheet), new PropertyMetadata(true));

		/// <summary>
		/// Gets or sets whether dragging over the sheet pans the time line.
		/// </summary>
		public bool CanPanTimeLine
		{
			get { return (bool)GetValue(CanPanTimeLineProperty); }
			set { SetValue(CanPanTimeLineProperty, value); }
		}

		public static readonly DependencyProperty CanZoomTimeScaleProperty =
				DependencyProperty.Register("CanZoomTimeScale", typeof(bool), typeof(GanttSheet), new PropertyMetadata(true));

		/// <summary>
		/// Gets or sets whether the mouse wheel zooms the time line.
		/// </summary>
		public bool CanZoomTimeScale
		{
			get { return (bool)GetValue(CanZoomTimeScaleProperty); }
			set { SetValue(CanZoomTimeScaleProperty, value); }
		}

		#endregion

		#region Panning and zooming with the mouse

		protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
		{
			base.OnMouseLeftButtonDown(e);
			if (!e.Handled && CanPanTimeLine && CaptureMouse())
			{
				e.Handled = true;
				_panning = true;
				_panStartX = e.GetPosition(this).X;
				_panStartTime = FirstVisibleTime;
				Cursor = Cursors.Hand;
			}
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			PlaceCustomCursor();
			if (_panning)
			{
				FirstVisibleTime = ClampFirstVisibleTime(GetTime(_panStartTime, _panStartX - e.GetPosition(this).X));
			}
		}

		protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
		{
			base.OnMouseLeftButtonUp(e);
			if (_panning)
			{
				_panning = false;
				ReleaseMouseCapture();
				Cursor = null;
				e.Handled = true;
			}
		}

		protected override void OnMouseWheel(MouseWheelEventArgs e)
		{
			base.OnMouseWheel(e);
			if (!e.Handled && CanZoomTimeScale)
			{
				e.Handled = true;
				if (e.Delta > 0)
				{
					ZoomIn(true);
				}
				else
				{
					ZoomOut(true);
				}
			}
		}

		#endregion

		#region Bar definitions

		/// <summary>
		/// Gets the definitions of the bars drawn for each row item.
		/// </summary>
		public ObservableCollection<BarDefinition> BarDefinitions
		{
			get { return _barDefinitions; }
		}

		internal virtual void OnBarDefinitionInserted(int index, BarDefinition barDefinition)
		{
			foreach (GanttSheetRow row in _displayedRows)
			{
				row.OnBarDefinitionInserted(index, barDefinition);
			}
		}

		internal virtual void OnBarDefinitionRemoved(int index, BarDefinition barDefinition)
		{
			foreach (GanttSheetRow row in _displayedRows)
			{
				row.OnBarDefinitionRemoved(index, barDefinition);
			}
		}

		internal virtual void OnBarDefinitionCollectionCleared()
		{
			foreach (GanttSheetRow row in _displayedRows)
			{
				row.OnBarDefinitionCollectionCleared();
			}
		}

		internal void OnBarDefinitionTemplateChanged(BarDefinition barDefinition)
		{
			foreach (GanttSheetRow row in _displayedRows)
			{
				row.OnBarDefinitionTemplateChanged(barDefinition);
			}
		}

		internal virtual void OnBarDefinitionLayoutChanged(BarDefinition barDefinition)
		{
			foreach (GanttSheetRow row in _displayedRows)
			{
				row.OnBarDefinitionLayoutChanged(barDefinition);
			}
		}

		internal virtual void OnBarDefinitionConditionsChanged(BarDefinition barDefinition)
		{
			foreach (GanttSheetRow row in _displayedRows)
			{
				row.OnBarDefinitionConditionsChanged(barDefinition);
			}
		}

		internal virtual void OnBarDefinitionStartFinishBindingChanged(BarDefinition barDefinition)
		{
			foreach (GanttSheetRow row in _displayedRows)
			{
				row.OnBarDefinitionStartFinishBindingChanged(barDefinition);
			}
		}

		/// <summary>
		/// Whether a definition lets links connect changes only the links, which TaskSheet draws.
		/// </summary>
		internal virtual void OnBarDefinitionCanConnectConstraintsChanged(BarDefinition barDefinition)
		{
		}

		public static readonly DependencyProperty GanttBarStyleProperty =
				DependencyProperty.Register("GanttBarStyle", typeof(Style), typeof(GanttSheet), new PropertyMetadata(OnGanttBarStyleChanged));

		/// <summary>
		/// Gets or sets the style of the bars that have none of their own.
		/// </summary>
		public Style GanttBarStyle
		{
			get { return (Style)GetValue(GanttBarStyleProperty); }
			set { SetValue(GanttBarStyleProperty, value); }
		}

		private static void OnGanttBarStyleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			foreach (GanttSheetRow row in ((GanttSheet)d)._displayedRows)
			{
				row.OnGanttBarStylePropertyChanged(e.OldValue as Style, e.NewValue as Style);
			}
		}

		#endregion

		#region Appearance

		public static readonly DependencyProperty RowBackgroundProperty =
				DependencyProperty.Register("RowBackground", typeof(Brush), typeof(GanttSheet), new PropertyMetadata(OnRowBackgroundChanged));

		public Brush RowBackground
		{
			get { return (Brush)GetValue(RowBackgroundProperty); }
			set { SetValue(RowBackgroundProperty, value); }
		}

		public static readonly DependencyProperty AlternatingRowBackgroundProperty =
				DependencyProperty.Register("AlternatingRowBackground", typeof(Brush), typeof(GanttSheet), new PropertyMetadata(OnRowBackgroundChanged));

		public Brush AlternatingRowBackground
		{
			get { return (Brush)GetValue(AlternatingRowBackgroundProperty); }
			set { SetValue(AlternatingRowBackgroundProperty, value); }
		}

		private static void OnRowBackgroundChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			foreach (GanttSheetRow row in ((GanttSheet)d)._displayedRows)
			{
				row.EnsureBackground();
			}
		}

		public static readonly DependencyProperty SelectedRowBackgroundProperty =
				DependencyProperty.Register("SelectedRowBackground", typeof(Brush), typeof(GanttSheet), new PropertyMetadata(OnSelectedRowBackgroundChanged));

		public Brush SelectedRowBackground
		{
			get { return (Brush)GetValue(SelectedRowBackgroundProperty); }
			set { SetValue(SelectedRowBackgroundProperty, value); }
		}

		private static void OnSelectedRowBackgroundChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			foreach (GanttSheetRow row in ((GanttSheet)d)._displayedRows)
			{
				row.RowBackgroundUI.SelectedBackground = e.NewValue as Brush;
			}
		}

		public static readonly DependencyProperty ShowSelectedRowsOnGanttSheetProperty =
				DependencyProperty.Register("ShowSelectedRowsOnGanttSheet", typeof(bool), typeof(GanttSheet), new PropertyMetadata(true, OnShowSelectedRowsChanged));

		/// <summary>
		/// Gets or sets whether the rows selected in the table are highlighted on the sheet.
		/// </summary>
		public bool ShowSelectedRowsOnGanttSheet
		{
			get { return (bool)GetValue(ShowSelectedRowsOnGanttSheetProperty); }
			set { SetValue(ShowSelectedRowsOnGanttSheetProperty, value); }
		}

		private static void OnShowSelectedRowsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			GanttSheet sheet = (GanttSheet)d;
			if (sheet._rowController != null)
			{
				sheet.UpdateSelectedRows();
			}
		}

		#endregion

		#region Editing

		public static readonly DependencyProperty CanEditBarsProperty =
				DependencyProperty.Register("CanEditBars", typeof(bool), typeof(GanttSheet), new PropertyMetadata(true));

		public bool CanEditBars
		{
			get { return (bool)GetValue(CanEditBarsProperty); }
			set { SetValue(CanEditBarsProperty, value); }
		}

		public static readonly DependencyProperty ShowEditingToolTipsProperty =
				DependencyProperty.Register("ShowEditingToolTips", typeof(bool), typeof(GanttSheet), new PropertyMetadata(true));

		public bool ShowEditingToolTips
		{
			get { return (bool)GetValue(ShowEditingToolTipsProperty); }
			set { SetValue(ShowEditingToolTipsProperty, value); }
		}

		public static readonly DependencyProperty SnapUnitProperty =
				DependencyProperty.Register("SnapUnit", typeof(TimeUnit), typeof(GanttSheet), new PropertyMetadata(TimeUnit.Hour));

		/// <summary>
		/// Gets or sets the unit to whose nearest boundary an edited bar is snapped; None does not snap.
		/// </summary>
		public TimeUnit SnapUnit
		{
			get { return (TimeUnit)GetValue(SnapUnitProperty); }
			set { SetValue(SnapUnitProperty, value); }
		}

		public static readonly DependencyProperty EditedBarLocationIndicatorStyleProperty =
				DependencyProperty.Register("EditedBarLocationIndicatorStyle", typeof(Style), typeof(GanttSheet), null);

		/// <summary>
		/// Gets or sets the style of the rectangle that shows where an edited bar goes.
		/// </summary>
		public Style EditedBarLocationIndicatorStyle
		{
			get { return (Style)GetValue(EditedBarLocationIndicatorStyleProperty); }
			set { SetValue(EditedBarLocationIndicatorStyleProperty, value); }
		}

		public event EventHandler<SnapTimeEventArgs> SnapTimeOnEditingBar;

		public event EventHandler<BeforeEditBarEventArgs> BeforeEditBar;

		public event EventHandler<QueryGanttBarEditableEventArgs> QueryGanttBarEditable;

		/// <summary>
		/// Gets the distance the mouse must move before a press becomes a drag.
		/// </summary>
		internal static Size DragSize
		{
			get { return new Size(SystemParameters.MinimumHorizontalDragDistance, SystemParameters.MinimumVerticalDragDistance); }
		}

		/// <summary>
		/// True when all the bits of flag are set.
		/// </summary>
		internal bool GetFlag(ushort flag)
		{
			return (_flags & flag) == flag;
		}

		internal void SetFlag(ushort flag, bool value)
		{
			_flags = (ushort)(value ? _flags | flag : _flags & ~flag);
		}

		/// <summary>
		/// Asks the QueryGanttBarEditable handlers whether the bar of item may be edited.
		/// </summary>
		internal bool IsGanttBarEditable(object item)
		{
			QueryGanttBarEditableEventArgs e = new QueryGanttBarEditableEventArgs();
			e.Item = item;
			e.CanEditItem = true;
			EventHandler<QueryGanttBarEditableEventArgs> handler = QueryGanttBarEditable;
			if (handler != null)
			{
				handler(this, e);
			}
			return e.CanEditItem;
		}

		/// <summary>
		/// Snaps time to the nearest SnapUnit boundary, then lets the SnapTimeOnEditingBar handlers
		/// change it.
		/// </summary>
		internal DateTime SnapTime(DateTime time, object item, BarDefinition barDefinition, BarInteractionMode mode)
		{
			SnapTimeEventArgs e = new SnapTimeEventArgs();
			if (SnapUnit != TimeUnit.None)
			{
				DateTime previous = TimeUtil.GetPreviousTime(time, SnapUnit, TimeSpan.Zero, 1);
				DateTime next = TimeUtil.GetNextTime(time, SnapUnit, TimeSpan.Zero, 1);
				time = time - previous <= next - time ? previous : next;
			}
			e.DateTime = time;
			e.Item = item;
			e.BarDefinition = barDefinition;
			e.Mode = mode;
			EventHandler<SnapTimeEventArgs> handler = SnapTimeOnEditingBar;
			if (handler != null)
			{
				handler(this, e);
			}
			return e.DateTime;
		}

		internal void OnBeforeEditBar(BeforeEditBarEventArgs e)
		{
			EventHandler<BeforeEditBarEventArgs> handler = BeforeEditBar;
			if (handler != null)
			{
				handler(this, e);
			}
		}

		/// <summary>
		/// Shows cursor at the mouse over the sheet in place of the mouse pointer; null shows the
		/// pointer again.
		/// </summary>
		internal void SetCustomCursor(FrameworkElement cursor)
		{
			if (_customCursor != cursor)
			{
				if (_customCursor != null && _customCursor.Parent == _interactionLayer)
				{
					_interactionLayer.Children.Remove(_customCursor);
				}
				_customCursor = cursor;
				if (cursor != null && _interactionLayer != null)
				{
					Panel parent = cursor.Parent as Panel;
					if (parent != null)
					{
						parent.Children.Remove(cursor);
					}
					cursor.IsHitTestVisible = false;
					_interactionLayer.Children.Add(cursor);
				}
				if (!_panning)
				{
					Cursor = cursor != null && _interactionLayer != null ? Cursors.None : null;
				}
			}
			PlaceCustomCursor();
		}

		private void PlaceCustomCursor()
		{
			if (_customCursor != null && _customCursor.Parent == _interactionLayer)
			{
				Point p = Mouse.GetPosition(_interactionLayer);
				Canvas.SetLeft(_customCursor, p.X);
				Canvas.SetTop(_customCursor, p.Y);
			}
		}

		internal abstract void HandleBarMouseEnter(GanttBar bar, MouseEventArgs e);

		internal abstract void HandleBarMouseLeave(GanttBar bar, MouseEventArgs e);

		internal abstract void HandleBarMouseMove(GanttBar bar, MouseEventArgs e);

		internal abstract void HandleBarMouseLeftButtonDown(GanttBar bar, MouseButtonEventArgs e);

		#endregion

		#region Bar ghost

		/// <summary>
		/// Puts the ghost over bar, with its height and top.
		/// </summary>
		internal void InitBarGhost(GanttBar bar)
		{
			if (_interactionLayer == null)
			{
				return;
			}
			if (_barGhost == null)
			{
				_barGhost = new Rectangle();
				_barGhost.IsHitTestVisible = false;
				_barGhost.Visibility = Visibility.Collapsed;
				_interactionLayer.Children.Add(_barGhost);
			}
			_barGhost.Style = EditedBarLocationIndicatorStyle;
			_barGhost.Height = bar.ActualHeight;
			Canvas.SetTop(_barGhost, bar.TranslatePoint(new Point(), _interactionLayer).Y);
		}

		internal void ShowBarGhost()
		{
			if (_barGhost != null)
			{
				_barGhost.Visibility = Visibility.Visible;
			}
		}

		internal void HideBarGhost()
		{
			if (_barGhost != null)
			{
				_barGhost.Visibility = Visibility.Collapsed;
			}
		}

		internal void SetBarGhostTimeInterval(BarDefinition barDefinition, DateTime start, DateTime finish)
		{
			_ghostBarDefinition = barDefinition;
			_ghostStart = start;
			_ghostFinish = finish;
			PlaceBarGhost();
		}

		/// <summary>
		/// Returns the interval last given to SetBarGhostTimeInterval.
		/// </summary>
		internal void GetGhostTimeInterval(out DateTime start, out DateTime finish)
		{
			start = _ghostStart;
			finish = _ghostFinish;
		}

		internal void SetBarGhostTop(double y)
		{
			if (_barGhost != null)
			{
				Canvas.SetTop(_barGhost, y);
			}
		}

		internal Size GetBarGhostSize
		{
			get { return _barGhost != null ? new Size(_barGhost.Width, _barGhost.Height) : new Size(); }
		}

		private void PlaceBarGhost()
		{
			if (_barGhost == null || _ghostBarDefinition == null)
			{
				return;
			}
			double left = GetLocation(_ghostStart) + _ghostBarDefinition.BarLeftOffset;
			double right = GetLocation(_ghostFinish) - _ghostBarDefinition.BarRightOffset;
			Canvas.SetLeft(_barGhost, left);
			_barGhost.Width = Math.Max(2, right - left);
		}

		#endregion

		#region Editing tooltip

		internal void ShowEditingToolTip(GanttBar bar, MouseEventArgs e)
		{
			_editingToolTip = bar.BarDefinition.GetEditingToolTip();
			_editingToolTip.OpenAt(ToScreen(e.GetPosition(this)));
		}

		/// <summary>
		/// Shows the edited times, showing the tooltip again after a hide while the sheet and the
		/// definition allow it.
		/// </summary>
		internal void UpdateEditingToolTip(object item, BarDefinition barDefinition, DateTime start, DateTime finish)
		{
			if (_editingToolTip == null && ShowEditingToolTips && barDefinition.ShowEditingToolTip)
			{
				_editingToolTip = barDefinition.GetEditingToolTip();
			}
			if (_editingToolTip != null)
			{
				_editingToolTip.SetEditingData(item, start, finish);
				_editingToolTip.OpenAt(ToScreen(Mouse.GetPosition(this)));
			}
		}

		/// <summary>
		/// A point of the sheet on the screen, in the device-independent units that a popup reads.
		/// </summary>
		private Point ToScreen(Point point)
		{
			return PresentationSource.FromVisual(this).CompositionTarget.TransformFromDevice.Transform(PointToScreen(point));
		}

		/// <summary>
		/// Hides the editing tooltip shown, if any.
		/// </summary>
		internal void HideEditingToolTip(BarDefinition barDefinition)
		{
			if (_editingToolTip != null)
			{
				_editingToolTip.Hide();
				_editingToolTip = null;
			}
		}

		#endregion

		#region InteractiveObject

		/// <summary>
		/// Holds the start and finish of the edited item through the bindings of its bar
		/// definition, and writes the edit back through them.
		/// </summary>
		internal class InteractiveObject : FrameworkElement
		{
			public static readonly DependencyProperty StartProperty =
					DependencyProperty.Register("Start", typeof(DateTime), typeof(InteractiveObject),
							new FrameworkPropertyMetadata(DateTime.MinValue, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

			public static readonly DependencyProperty FinishProperty =
					DependencyProperty.Register("Finish", typeof(DateTime), typeof(InteractiveObject),
							new FrameworkPropertyMetadata(DateTime.MinValue, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

			public DateTime Start
			{
				get { return (DateTime)GetValue(StartProperty); }
			}

			public DateTime Finish
			{
				get { return (DateTime)GetValue(FinishProperty); }
			}

			/// <summary>
			/// Binds Start and Finish to item through the definition's bindings.
			/// </summary>
			public void EstablishBinding(BarDefinition barDefinition, object item)
			{
				DataContext = item;
				Bind(StartProperty, barDefinition.StartBinding, item);
				Bind(FinishProperty, barDefinition.FinishBinding, item);
			}

			/// <summary>
			/// A read-only end is bound one way, through a copy of the path, converter, its parameter
			/// and culture.
			/// </summary>
			private void Bind(DependencyProperty property, Binding binding, object item)
			{
				if (binding != null && PropertyUtil.IsBindingReadOnly(binding, item))
				{
					binding = new Binding(binding.Path.Path) { Mode = BindingMode.OneWay, Converter = binding.Converter, ConverterParameter = binding.ConverterParameter, ConverterCulture = binding.ConverterCulture };
				}
				SetBinding(property, binding);
			}

			/// <summary>
			/// Moves the bar to newStart; with ChangeStartAndFinish the finish moves too, keeping
			/// the duration, else the item derives its finish from its start.
			/// </summary>
			public void MoveBar(DateTime newStart, BarDefinition barDefinition)
			{
				DateTime newFinish = newStart + (Finish - Start);
				bool later = newStart > Start;
				if (barDefinition.BarMovingMode == BarMovingMode.ChangeStartAndFinish && later)
				{
					SetCurrentValue(FinishProperty, newFinish);
				}
				SetCurrentValue(StartProperty, newStart);
				if (barDefinition.BarMovingMode == BarMovingMode.ChangeStartAndFinish && !later)
				{
					SetCurrentValue(FinishProperty, newFinish);
				}
			}

			public void ResizeBar(DateTime newFinish, BarDefinition barDefinition)
			{
				SetCurrentValue(FinishProperty, newFinish);
			}
		}

		#endregion

		#region Member data

		private IRowController _rowController;
		private GanttSheetRowsPresenter _rowsPresenter;
		private GanttSheetRowBackgroundPresenter _rowBackgroundPresenter;
		private TimeGrid _timeGrid;
		private int _firstDisplayedRowIndex;
		private int _lastDisplayedRowIndex = -1;
		private bool _rowsInvalid = true;
		private readonly BarDefinitionCollection _barDefinitions;
		private TimeZoomAnimationHelper _animator;
		private bool _panning;
		private double _panStartX;
		private DateTime _panStartTime;
		private ushort _flags;
		private FrameworkElement _customCursor;
		private Rectangle _barGhost;
		private BarDefinition _ghostBarDefinition;
		private DateTime _ghostStart;
		private DateTime _ghostFinish;
		private EditingToolTip _editingToolTip;

		#endregion
	}

	/// <summary>
	/// The entry of one row of the row controller in a sheet.
	/// </summary>
	internal class SheetRow
	{
	}

	/// <summary>
	/// The rows of a sheet, one for each row of its row controller.
	/// </summary>
	internal class SheetRowCollection : Collection<SheetRow>
	{
		public SheetRowCollection(GanttSheet sheet)
		{
			Sheet = sheet;
		}

		/// <summary>
		/// Gets the sheet whose rows these are.
		/// </summary>
		protected GanttSheet Sheet { get; private set; }
	}
}
