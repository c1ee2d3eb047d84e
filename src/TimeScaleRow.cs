/*
 * Timeline header row that fills its CellsPresenter with one TimeScaleCell per time step, or per
 * group of steps when a label needs more room, across the visible width. Changes to the time unit,
 * duration, steps, format, size, timeline or font only mark the cells dirty and invalidate
 * arrange; ArrangeOverride then rebuilds them in one pass, reusing existing children before
 * creating new ones. Times and positions come from OwningTimeScale, which must be set before any
 * cells are laid out. Unit changes also raise DisplayedCellUnitChanged.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ILOG.Controls.Gantt.Primitives;

namespace ILOG.Controls.Gantt
{
	//
	// Summary:
	//     A TimeScaleRow represents a row in a TimeScale.
	[TemplatePart(Name = "RootElement", Type = typeof(Panel))]
	public class TimeScaleRow : Control
	{
		//
		// Summary:
		//     Identifies the TimeUnit dependency property.
		public static readonly DependencyProperty TimeUnitProperty = DependencyProperty.Register("TimeUnit", typeof(TimeUnit), typeof(TimeScaleRow), new PropertyMetadata(TimeUnit.Day, OnTimeUnitChanged));

		//
		// Summary:
		//     Identifies the UnitDuration dependency property.
		public static readonly DependencyProperty UnitDurationProperty = DependencyProperty.Register("UnitDuration", typeof(TimeSpan), typeof(TimeScaleRow), new PropertyMetadata(TimeSpan.FromDays(1.0), OnUnitDurationChanged));

		//
		// Summary:
		//     Identifies the Steps dependency property.
		public static readonly DependencyProperty StepsProperty = DependencyProperty.Register("Steps", typeof(int), typeof(TimeScaleRow), new PropertyMetadata(1, OnStepsChanged));

		//
		// Summary:
		//     Identifies the CellAlignment dependency property.
		public static readonly DependencyProperty CellAlignmentProperty = DependencyProperty.Register("CellAlignment", typeof(HorizontalAlignment), typeof(TimeScaleRow), null);

		//
		// Summary:
		//     Identifies the Format dependency property.
		public static readonly DependencyProperty FormatProperty = DependencyProperty.Register("Format", typeof(string), typeof(TimeScaleRow), new PropertyMetadata("%d", OnFormatChanged));

		//
		// Summary:
		//     Identifies the CellStyle dependency property.
		public static readonly DependencyProperty CellStyleProperty = DependencyProperty.Register("CellStyle", typeof(Style), typeof(TimeScaleRow), new PropertyMetadata(OnCellStyleChanged));

		/// <summary>
		/// Dirty flag read in ArrangeOverride; it starts true so the first arrange builds the
		/// cells.
		/// </summary>
		private bool _needCellsUpdate = true;

		private FrameworkElement _gridLine;

		/// <summary>
		/// Kept so a visibility chosen before the template is applied is honored when
		/// OnApplyTemplate finds the grid element.
		/// </summary>
		private bool _showGridLine = true;

		/// <summary>
		/// Font values from the last cell rebuild; cell widths come from measured text, so a font
		/// change must trigger a new layout.
		/// </summary>
		private double _lastFontSize;

		private FontFamily _latestFontFamily;

		private FontWeight _latestFontWeight;

		private FontStretch _lastFontStretch;

		internal TimeScaleCellsPresenter _cellsPresenter;

		private EventHandler _displayedCellUnitChanged;

		public TimeScaleRow()
		{
			base.DefaultStyleKey = typeof(TimeScaleRow);
			base.SizeChanged += OnRowSizeChanged;
		}

		private void OnRowSizeChanged(object sender, SizeChangedEventArgs e)
		{
			((TimeScaleRow)sender).InvalidateCellsLayout();
		}

		private Panel RootElement
		{
			get;
			set;
		}

		//
		// Summary:
		//     Identifies the Gantt time unit of the TimeScaleRow.
		public TimeUnit TimeUnit
		{
			get
			{
				return (TimeUnit)GetValue(TimeUnitProperty);
			}
			set
			{
				SetValue(TimeUnitProperty, value);
			}
		}

		private static void OnTimeUnitChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			((TimeScaleRow)o).OnDisplayedUnitChanged();
		}

		/// <summary>
		/// Shared by the unit, duration and steps callbacks: the cells are rebuilt and
		/// DisplayedCellUnitChanged listeners are told.
		/// </summary>
		private void OnDisplayedUnitChanged()
		{
			InvalidateCellsLayout();
			if (this._displayedCellUnitChanged != null)
			{
				this._displayedCellUnitChanged(this, EventArgs.Empty);
			}
		}

		//
		// Summary:
		//     Identifies the duration of the Gantt time unit of the TimeScaleRow: used only
		//     if the time unit is Other.
		public TimeSpan UnitDuration
		{
			get
			{
				return (TimeSpan)GetValue(UnitDurationProperty);
			}
			set
			{
				SetValue(UnitDurationProperty, value);
			}
		}

		private static void OnUnitDurationChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			((TimeScaleRow)o).OnDisplayedUnitChanged();
		}

		//
		// Summary:
		//     Identifies the number of units of Steps * TimeUnit in a cell.
		public int Steps
		{
			get
			{
				return (int)GetValue(StepsProperty);
			}
			set
			{
				SetValue(StepsProperty, value);
			}
		}

		private static void OnStepsChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			((TimeScaleRow)o).OnDisplayedUnitChanged();
		}

		//
		// Summary:
		//     Identifies the text horizontal alignment in cells
		public HorizontalAlignment CellAlignment
		{
			get
			{
				return (HorizontalAlignment)GetValue(CellAlignmentProperty);
			}
			set
			{
				SetValue(CellAlignmentProperty, value);
			}
		}

		//
		// Summary:
		//     Identifies the format used to build the displayed cell text
		public string Format
		{
			get
			{
				return (string)GetValue(FormatProperty);
			}
			set
			{
				SetValue(FormatProperty, value);
			}
		}

		private static void OnFormatChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			((TimeScaleRow)o).InvalidateCellsLayout();
		}

		/// <summary>
		/// Only marks the cells dirty and asks for arrange, so several property changes lead to a
		/// single rebuild.
		/// </summary>
		private void InvalidateCellsLayout()
		{
			_needCellsUpdate = true;
			base.InvalidateArrange();
		}

		//
		// Summary:
		//     When overridden in a derived class, is invoked whenever application code or
		//     internal processes (such as a rebuilding layout pass) call System.Windows.Controls.Control.ApplyTemplate().
		//     In simplest terms, this means the method is called just before a UI element
		//     displays in an application. For more information, see Remarks.
		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();
			RootElement = (GetTemplateChild("RootElement") as Panel);
			_cellsPresenter = (TimeScaleCellsPresenter)GetTemplateChild("CellsPresenter");
			// The cells presenter must exist in the template, and gets a back reference to this
			// row.
			_cellsPresenter.OwningTimeScaleRow = this;
			_gridLine = (FrameworkElement)GetTemplateChild("GridElement");
			if (!_showGridLine && _gridLine != null)
			{
				_gridLine.Visibility = Visibility.Collapsed;
			}
			EnsureBackground();
		}

		protected override Size MeasureOverride(Size availableSize)
		{
			// With unbounded height the row asks for the font size plus 4, so 12 px text gives a
			// 16 px row; the returned height is always the requested height.
			if (double.IsPositiveInfinity(availableSize.Height))
			{
				availableSize.Height = base.FontSize + 4.0;
			}
			Size result = base.MeasureOverride(availableSize);
			return new Size(result.Width, availableSize.Height);
		}

		protected override Size ArrangeOverride(Size finalSize)
		{
			// A font change forces a rebuild even when nothing else changed; a null stored family
			// also counts as changed, which covers the first arrange.
			_needCellsUpdate = (_needCellsUpdate || HasControlLayoutPropertiesChanged());
			UpdateCellsLayout(finalSize);
			return base.ArrangeOverride(finalSize);
		}

		private void StoreControlLayoutProperties()
		{
			_lastFontSize = base.FontSize;
			_lastFontStretch = base.FontStretch;
			_latestFontFamily = base.FontFamily;
			_latestFontWeight = base.FontWeight;
		}

		private bool HasControlLayoutPropertiesChanged()
		{
			return _lastFontSize != base.FontSize || _latestFontFamily == null || !_latestFontFamily.Equals(base.FontFamily) || _latestFontWeight != base.FontWeight || _lastFontStretch != base.FontStretch;
		}

		/// <summary>
		/// Lays cells left to right, starting at the time TimeUtil.GetPreviousTime gives for
		/// FirstVisibleTime, so the first cell can begin left of the visible area. Each cell is
		/// measured, then ends at the next step, or further when its text is wider than one step.
		/// The loop stops at the right edge.
		/// </summary>
		private void UpdateCellsLayout(Size size)
		{
			if (_cellsPresenter != null && OwningTimeScale != null && _needCellsUpdate)
			{
				_needCellsUpdate = false;
				StoreControlLayoutProperties();
				bool isFirstCell = true;
				int cellCount = _cellsPresenter.Children.Count;
				TimeUnit timeUnit = TimeUnit;
				TimeSpan timeSpan = UnitDuration;
				int steps = Steps;
				DateTime dateTime = TimeUtil.GetPreviousTime(OwningTimeScale.FirstVisibleTime, timeUnit, timeSpan, steps);
				int reusedCount = 0;
				double cellStart = GetLocation(dateTime);
				while (cellStart < size.Width)
				{
					TimeScaleCell timeScaleCell;
					bool isNewCell = false;
					// Existing children are reused in order, and their width is reset to NaN so
					// Measure reports the text's natural width rather than the old cell width.
					if (reusedCount < cellCount)
					{
						timeScaleCell = _cellsPresenter.Children[reusedCount] as TimeScaleCell;
						timeScaleCell.InvalidateMeasure();
						timeScaleCell.InvalidateArrange();
						timeScaleCell.Width = double.NaN;
						reusedCount++;
					}
					else
					{
						timeScaleCell = CreateCell();
						isNewCell = true;
					}
					timeScaleCell.Format = Format;
					timeScaleCell.DateTime = dateTime;
					VisualStateManager.GoToState(timeScaleCell, "Normal", false);
					timeScaleCell.HorizontalAlignment = CellAlignment;
					if (isNewCell)
					{
						_cellsPresenter.Children.Add(timeScaleCell);
					}
					timeScaleCell.Measure(new Size(double.PositiveInfinity, size.Height));
					double width = timeScaleCell.DesiredSize.Width;
					double position = cellStart + width;
					DateTime time = OwningTimeScale.GetTime(position);
					DateTime nextTime = TimeUtil.GetNextTime(dateTime, timeUnit, timeSpan, steps);
					// The end time is at least the next step; when the measured text reaches past
					// it, GetNextTime is applied to the time at the text's right edge, so one cell
					// spans several steps instead of overlapping the next label.
					if (time < nextTime)
					{
						time = nextTime;
					}
					else if (time > nextTime)
					{
						time = TimeUtil.GetNextTime(time, timeUnit, timeSpan, steps);
					}
					double cellEnd = GetLocation(time);
					// The last cell is clipped at the row's right edge.
					cellEnd = Math.Min(cellEnd, size.Width);
					// A first cell that starts left of 0 is cut off, so its grid line is hidden;
					// its width counts only the visible part, from 0.
					if (isFirstCell && cellStart < 0.0)
					{
						timeScaleCell.SetGridLineVisibility(false);
					}
					else
					{
						timeScaleCell.SetGridLineVisibility(true);
					}
					timeScaleCell.Width = Math.Max(0.0, cellEnd - Math.Max(0.0, cellStart));
					cellStart = cellEnd;
					dateTime = time;
					isFirstCell = false;
				}
				// Each removal happens at the same index, so the leftover cells after the last one
				// used are all removed.
				for (int i = reusedCount; i < cellCount; i++)
				{
					_cellsPresenter.Children.RemoveAt(reusedCount);
				}
			}
		}

		private TimeScaleCell CreateCell()
		{
			TimeScaleCell timeScaleCell = new TimeScaleCell();
			timeScaleCell.OwningTimeScaleRow = this;
			// A new cell has no previous style, so null is passed as the old style.
			timeScaleCell.EnsureCellStyle(null, CellStyle);
			return timeScaleCell;
		}

		internal TimeScale OwningTimeScale
		{
			get;
			set;
		}

		private double GetLocation(DateTime time)
		{
			return OwningTimeScale.GetLocation(time);
		}

		private DateTime GetTime(double position)
		{
			return OwningTimeScale.GetTime(position);
		}

		internal void OnTimeLineChanged()
		{
			InvalidateCellsLayout();
		}

		internal void SetGridLineVisibility(bool visible)
		{
			_showGridLine = visible;
			if (_gridLine != null)
			{
				if (visible)
				{
					_gridLine.Visibility = Visibility.Visible;
				}
				else
				{
					_gridLine.Visibility = Visibility.Collapsed;
				}
			}
		}

		internal event EventHandler DisplayedCellUnitChanged
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				_displayedCellUnitChanged = (EventHandler)Delegate.Combine(_displayedCellUnitChanged, value);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				_displayedCellUnitChanged = (EventHandler)Delegate.Remove(_displayedCellUnitChanged, value);
			}
		}

		internal bool AutoGenerated
		{
			get;
			set;
		}

		/// <summary>
		/// The new style is applied only when the row has no style or still has the previous one,
		/// so a style set directly on the row is kept.
		/// </summary>
		internal void EnsureRowStyle(Style oldValue, Style newValue)
		{
			if (newValue != null && (base.Style == null || base.Style == oldValue))
			{
				base.Style = newValue;
			}
		}

		//
		// Summary:
		//     Gets or sets the style that is used when rendering the cells of the row.
		public Style CellStyle
		{
			get
			{
				return (Style)GetValue(CellStyleProperty);
			}
			set
			{
				SetValue(CellStyleProperty, value);
			}
		}

		/// <summary>
		/// Passes both old and new style to each existing cell, so each cell can tell whether its
		/// style came from the row; cells made later get the style in CreateCell.
		/// </summary>
		private static void OnCellStyleChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
		{
			TimeScaleRow timeScaleRow = obj as TimeScaleRow;
			if (timeScaleRow._cellsPresenter != null)
			{
				foreach (TimeScaleCell child in timeScaleRow._cellsPresenter.Children)
				{
					child.EnsureCellStyle((Style)e.OldValue, (Style)e.NewValue);
				}
			}
		}

		/// <summary>
		/// The row's own Background wins; the time scale's RowBackground is used only when none is
		/// set.
		/// </summary>
		internal void EnsureBackground()
		{
			Brush background = base.Background;
			if (background == null && OwningTimeScale != null)
			{
				background = OwningTimeScale.RowBackground;
			}
			if (RootElement != null)
			{
				RootElement.Background = background;
			}
		}
	}
}
