/*
 * Tests TimeUtil calendar arithmetic: adding units with month-end clamping and saturation at the
 * DateTime limits, flooring a time to unit or tick-step boundaries counted from a reference,
 * finding week bounds from the current culture's first weekday, and picking a unit for a span. The
 * week test changes the thread cultures and restores them in a finally block.
 */
using System;
using System.Globalization;
using Xunit;

namespace ILOG.Controls.Gantt.Tests
{
    public class TimeUtilTests
    {
        [Fact]
        public void AddTimeUnitFollowsCalendarLengthsAndSaturates()
        {
            DateTime jan31 = new DateTime(2026, 1, 31);
            // The end of January plus one month clamps to the last day of February, while a half
            // year from the same day lands on the end of July.
            Assert.Equal(new DateTime(2026, 2, 28), TimeUtil.AddTimeUnit(jan31, TimeUnit.Month, 1));
            Assert.Equal(new DateTime(2026, 7, 31), TimeUtil.AddTimeUnit(jan31, TimeUnit.HalfYear, 1));
            // Stepping past DateTime.MaxValue or before MinValue saturates at the limit instead of
            // throwing.
            Assert.Equal(DateTime.MaxValue, TimeUtil.AddTimeUnit(DateTime.MaxValue.AddDays(-1), TimeUnit.Week, 1));
            Assert.Equal(DateTime.MinValue, TimeUtil.AddTimeUnit(DateTime.MinValue.AddDays(1), TimeUnit.Day, -2));
        }

        [Fact]
        public void TrimTimeUnitFloorsToUnitBoundaries()
        {
            DateTimeFormatInfo format = CultureInfo.InvariantCulture.DateTimeFormat;
            DateTime reference = new DateTime(2000, 1, 1);
            DateTime time = new DateTime(2001, 8, 15, 10, 45, 0);

            // With step 2 from a reference at the start of a year, quarters pair into half years,
            // so a mid-August time floors to the start of July.
            Assert.Equal(new DateTime(2001, 7, 1), TimeUtil.TrimTimeUnit(format, reference, time, TimeUnit.Quarter, 2));
            Assert.Equal(new DateTime(2001, 8, 15, 10, 0, 0), TimeUtil.TrimTimeUnit(format, reference, time, TimeUnit.Hour, 1));
            // Floors to the decade start even when that lies before the reference.
            Assert.Equal(new DateTime(1980, 1, 1), TimeUtil.TrimTimeUnit(format, reference, new DateTime(1987, 6, 1), TimeUnit.Decade, 1));
            // The tick overload floors in ten-minute steps counted from the reference, so five
            // minutes before it floors to ten minutes before it.
            Assert.Equal(new DateTime(1999, 12, 31, 23, 50, 0), TimeUtil.TrimTimeUnit(reference, reference.AddMinutes(-5), TimeSpan.FromMinutes(10).Ticks));
            // A step of zero ticks is rejected.
            Assert.Throws<ArgumentOutOfRangeException>(() => TimeUtil.TrimTimeUnit(reference, time, 0));
        }

        [Fact]
        public void GridWeeksStartOnTheRegionalFirstWeekday()
        {
            CultureInfo culture = CultureInfo.CurrentCulture;
            CultureInfo uiCulture = CultureInfo.CurrentUICulture;
            // Clone gives a writable copy, since the invariant culture itself is read-only.
            CultureInfo regional = (CultureInfo)CultureInfo.InvariantCulture.Clone();
            regional.DateTimeFormat.FirstDayOfWeek = DayOfWeek.Monday;
            try
            {
                CultureInfo.CurrentCulture = regional;
                CultureInfo.CurrentUICulture = CultureInfo.InvariantCulture;
                DateTime wednesday = new DateTime(2026, 12, 16);
                // From a Wednesday with Monday as first weekday, the previous boundary is two days
                // back and the next is the following Monday.
                Assert.Equal(new DateTime(2026, 12, 14), TimeUtil.GetPreviousTime(wednesday, TimeUnit.Week, TimeSpan.Zero, 1));
                Assert.Equal(new DateTime(2026, 12, 21), TimeUtil.GetNextTime(wednesday, TimeUnit.Week, TimeSpan.Zero, 1));
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
                CultureInfo.CurrentUICulture = uiCulture;
            }
        }

        [Fact]
        public void GetTimeUnitPicksTheLargestFittingUnit()
        {
            // Two and a half hours fits Hour, and forty days fits Month.
            Assert.Equal(TimeUnit.Hour, TimeUtil.GetTimeUnit(TimeSpan.FromHours(2.5)));
            Assert.Equal(TimeUnit.Month, TimeUtil.GetTimeUnit(TimeSpan.FromDays(40)));
            // Thirty-six hours measured in days gives a fractional 1.5.
            Assert.Equal(1.5, TimeUtil.GetTimeUnits(new DateTime(2026, 1, 1), new DateTime(2026, 1, 2, 12, 0, 0), TimeUnit.Day));
        }
    }
}
