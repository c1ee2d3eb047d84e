// --------------------------------------------------------------------------------------------------------------------
// TimeZoomAnimationHelper.cs
// ILOG.Controls.Gantt.Primitives
// --------------------------------------------------------------------------------------------------------------------
using System;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media.Animation;

namespace ILOG.Controls.Gantt.Primitives
{
    /// <summary>
    /// Derives from Control so that its TimeAnimationStep dependency property can be the target of
    /// a Storyboard; each animated value is turned into an interpolated time interval and passed to
    /// the zoom function.
    /// </summary>
    public class TimeZoomAnimationHelper : Control
    {
        #region DataMembers
        /// <summary>
        /// Upper end of the animated value, which runs from 0 to this number, so the step divided
        /// by steps is the fraction of the way to the target.
        /// </summary>
        private const double steps = 1000;
        private ZoomFunction _zoomFunction;
        private Storyboard _animation;
        private DoubleAnimation _doubleAnimation;
        /// <summary>
        /// The interval at the start of the animation and the target interval; SetTimeInterval sets
        /// them together and each animation step reads them.
        /// </summary>
        private DateTime _start, _end;
        private DateTime _toStart, _toEnd;
        #endregion DataMembers

        #region ZoomFunction
        internal delegate void ZoomFunction(DateTime start, DateTime end, bool animate);

        #endregion ZoomFunction

        #region TimeAnimationStep
        public double TimeAnimationStep
        {
            get { return (double)GetValue(TimeAnimationStepProperty); }
            set { SetValue(TimeAnimationStepProperty, value); }
        }

        public static readonly DependencyProperty TimeAnimationStepProperty =
            DependencyProperty.Register("TimeAnimationStep", typeof(double), typeof(TimeZoomAnimationHelper), new PropertyMetadata(OnAnimationChanged));

        private static void OnAnimationChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            ((TimeZoomAnimationHelper)source).OnAnimationChanged();
        }

        private void OnAnimationChanged()
        {
            DateTime start, end;
            // At the final value the target is used exactly, so truncated ticks in the
            // interpolation cannot leave the end short of the target.
            if (TimeAnimationStep == steps)
            {
                start = _toStart;
                end = _toEnd;
            }
            else
            {
                // Linear interpolation: with start 10:00, target 12:00 and step 250, the result is
                // 10:00 plus 250 × 2 h / 1000 = 10:30. The cast to long drops any partial tick.
                start = _start + TimeSpan.FromTicks((long)(TimeAnimationStep * (_toStart - _start).Ticks / steps));
                end = _end + TimeSpan.FromTicks((long)(TimeAnimationStep * (_toEnd - _end).Ticks / steps));
            }
            // Every step calls the zoom function with animate set to false.
            _zoomFunction(start, end, false);
        }
        #endregion TimeAnimationStep

        internal TimeZoomAnimationHelper(ZoomFunction zoom)
        {
            _zoomFunction = zoom;
        }

        internal void SetTimeInterval(DateTime startTime, DateTime endTime, DateTime toStart, DateTime toEnd)
        {
            // When the interval does not change, no animation starts and the zoom function is not
            // called.
            if (startTime == toStart && endTime == toEnd)
            {
                return;
            }

            // The storyboard is built once, on first use: it lasts 200 ms and animates this
            // element's TimeAnimationStep.
            if (_animation == null)
            {
                _animation = new Storyboard();
                _animation.Duration = new Duration(TimeSpan.FromMilliseconds(200));

                _doubleAnimation = new DoubleAnimation();
                _doubleAnimation.Duration = new Duration(TimeSpan.FromMilliseconds(200));

                Storyboard.SetTargetProperty(_doubleAnimation, new PropertyPath("TimeAnimationStep"));
                _animation.Children.Add(_doubleAnimation);
                Storyboard.SetTarget(_doubleAnimation, this);
            }

            _start = startTime;
            _end = endTime;
            _toStart = toStart;
            _toEnd = toEnd;
            // Each call overwrites the endpoints and starts again from 0, so a call made during a
            // running animation restarts it from the new startTime and endTime.
            _doubleAnimation.From = 0;
            _doubleAnimation.To = steps;
            _animation.Begin();
        }
    }
}
