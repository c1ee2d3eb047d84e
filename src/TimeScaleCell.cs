/*
 * Shows one cell of a time scale. The control formats its date into Text, switches visual state as
 * the mouse enters and leaves, and on a double click zooms the owning time scale to the cell's
 * interval. Text is rebuilt whenever DateTime or Format changes, and again when the template is
 * applied. A grid-line visibility set before the template exists is stored and applied in
 * OnApplyTemplate. Double clicks are found by timing consecutive left-button presses.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace ILOG.Controls.Gantt
{
    [TemplateVisualState(GroupName = CommonStateGroup, Name = StateNormal)]
    [TemplateVisualState(GroupName = CommonStateGroup, Name = StateMouseOver)]
    public class TimeScaleCell : Control
    {
        #region Constants

        private const string CommonStateGroup = "CommonStates";
        
        private const string StateNormal = "Normal";
        
        private const string StateMouseOver = "MouseOver";

        #endregion

        #region Members

        private DateTime _date;
	
        /// <summary>
        /// Ticks of the previous left-button press, compared with the next press in
        /// ComputeClickCount.
        /// </summary>
        private long _lastMouseDown;
	
        private int _clickCount;
	
        private FrameworkElement _gridLine;
	
        private string _format = "%d";

        /// <summary>
        /// Kept so a grid line hidden before OnApplyTemplate stays hidden once the template part is
        /// found.
        /// </summary>
        private bool _showGridLine = true;

        #endregion

        public TimeScaleCell()
        {
            DefaultStyleKey = typeof(TimeScaleCell);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            _gridLine = GetTemplateChild("GridLineElement") as FrameworkElement;

            if (!_showGridLine && _gridLine != null)
                _gridLine.Visibility = Visibility.Collapsed;
    
            UpdateText();
        }

        /// <summary>
        /// Replaces Style only when none is set or the current one is the previous shared style, so
        /// a style set directly on this cell survives. A null new style changes nothing.
        /// </summary>
        internal void EnsureCellStyle(Style oldValue, Style newValue)
        {
            if (newValue != null)
            {
                if (Style == null || Style == oldValue)
                {
                    Style = newValue;
                }
            }
        }

        private int GetClickCount()
        {
            return _clickCount;
        }

        private void ComputeClickCount()
        {
            long now = DateTime.Now.Ticks;
            // Ticks are 100 ns each, so presses 150 ms apart (1,500,000 ticks) give a count of 2,
            // while presses 300 ms apart give 1.
            if (now - _lastMouseDown < 2310000 /* = 231 ms */)
                _clickCount = 2;
            else
                _clickCount = 1;
            // Every press resets the timestamp, so a third quick press also counts as a double
            // click.
            _lastMouseDown = now;
        }

        internal TimeScaleRow OwningTimeScaleRow
        {
            get;
            set;
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);

            if (!e.Handled)
            {
                ComputeClickCount();
                // The zoom needs a double click, the full owner chain set, and zooming enabled on
                // the time scale.
                if (GetClickCount() == 2 && OwningTimeScaleRow != null && OwningTimeScaleRow.OwningTimeScale != null && OwningTimeScaleRow.OwningTimeScale.CanZoomOnDoubleClick)
                {
                    // The new interval starts at the cell's date and ends Steps units of the row's
                    // TimeUnit later.
                    OwningTimeScaleRow.OwningTimeScale.SetTimeInterval(this.DateTime,
                            TimeUtil.AddTimeUnit(this.DateTime, OwningTimeScaleRow.TimeUnit, OwningTimeScaleRow.Steps), true);
                }
            }
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);

	          VisualStateManager.GoToState(this, StateNormal, true);
        }

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);

            VisualStateManager.GoToState(this, StateMouseOver, true);
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public static readonly DependencyProperty TextProperty =
                DependencyProperty.Register("Text", typeof(string), typeof(TimeScaleCell), null);

        internal DateTime DateTime
        {
            get { return _date; }
            set
            {
                // Skips reformatting when the date is unchanged.
                if (_date != value)
                {
                    _date = value;
                    
                    UpdateText();
                }
            }
        }

        private void UpdateText()
        {
            // Writes the dependency property directly, so it also works before a template is
            // applied. With the default format, the text comes from the "%d" pattern.
            Text = ExtendedDateTimeFormatInfo.GetInstance(null).Format(Format, DateTime, null);
        }

        internal string Format
        {
            get { return _format; }
            set
            {
                if (_format != value)
                {
                    _format = value;
                  	UpdateText();
                }
            }
        }

        internal void SetGridLineVisibility(Boolean visible)
        {
            // Stored first so the choice still applies if the grid-line part has not been loaded
            // yet.
            _showGridLine = visible;

            if (_gridLine != null)
            {
                if (visible)
                    _gridLine.Visibility = Visibility.Visible;
                else
                    _gridLine.Visibility = Visibility.Collapsed;
            }
        }
    }
}
