/*
 * Snaps times to unit boundaries and steps between them for the time grid. GetPreviousTime trims a
 * time down to a boundary counted from one fixed reference date, and GetNextTime trims and then
 * adds one step of units, so callers walk a timeline by calling it repeatedly. Calendar units go
 * through the current culture's calendar, while TimeUnit.None uses a raw duration. Results that
 * would leave the DateTime range become MinValue or MaxValue instead of throwing.
 */
namespace ILOG.Controls.Gantt {
	using System;
	using System.Globalization;
	using System.Windows;

	internal static class TimeUtil {
		public static DateTime Min(DateTime t1, DateTime t2) => (t1 <= t2 ? t1 : t2);
		public static DateTime Max(DateTime t1, DateTime t2) => (t1 >= t2 ? t1 : t2);
		public static TimeSpan Min(TimeSpan t1, TimeSpan t2) => (t1.Ticks <= t2.Ticks ? t1 : t2);
		public static TimeSpan Max(TimeSpan t1, TimeSpan t2) => (t1.Ticks >= t2.Ticks ? t1 : t2);

		internal static TimeUnit GetTimeUnit(TimeSpan duration) => GetTimeUnit(duration.Ticks);

		/// <summary>
		/// Picks the largest unit whose GetTicksPerUnit value does not exceed ticks, so both tables
		/// must stay in step. Anything below the Second value, including zero or negative spans,
		/// gives Millisecond. For example, TimeSpan.FromMinutes(90) reaches the Hour value but not
		/// HalfDay, so it gives Hour.
		/// </summary>
		internal static TimeUnit GetTimeUnit(long ticks) {
			if (ticks >= 31536000000000000L)
				return TimeUnit.Century;
			if (ticks >= 3153600000000000L)
				return TimeUnit.Decade;
			if (ticks >= 315360000000000L)
				return TimeUnit.Year;
			if (ticks >= 157680000000000L)
				return TimeUnit.HalfYear;
			if (ticks >= 78840000000000L)
				return TimeUnit.Quarter;
			if (ticks >= 26784000000000L)
				return TimeUnit.Month;
			if (ticks >= 6048000000000L)
				return TimeUnit.Week;
			if (ticks >= 864000000000L)
				return TimeUnit.Day;
			if (ticks >= 432000000000L)
				return TimeUnit.HalfDay;
			if (ticks >= 36000000000L)
				return TimeUnit.Hour;
			if (ticks >= 600000000L)
				return TimeUnit.Minute;
			if (ticks >= 10000000L)
				return TimeUnit.Second;
			return TimeUnit.Millisecond;
		}

		/// <summary>
		/// Each unit has a fixed tick length that does not follow the real length of a given month
		/// or year. TimeUnit.None, or any other value, throws.
		/// </summary>
		internal static long GetTicksPerUnit(TimeUnit unit) {
			switch (unit) {
				case TimeUnit.Century:
					return 31536000000000000L;
				case TimeUnit.Decade:
					return 3153600000000000L;
				case TimeUnit.Year:
					return 315360000000000L;
				case TimeUnit.HalfYear:
					return 157680000000000L;
				case TimeUnit.Quarter:
					return 78840000000000L;
				case TimeUnit.Month:
					return 26784000000000L;
				case TimeUnit.Week:
					return 6048000000000L;
				case TimeUnit.Day:
					return 864000000000L;
				case TimeUnit.HalfDay:
					return 432000000000L;
				case TimeUnit.Hour:
					return 36000000000L;
				case TimeUnit.Minute:
					return 600000000L;
				case TimeUnit.Second:
					return 10000000L;
				case TimeUnit.Millisecond:
					return 10000L;
				default:
					throw new NotImplementedException("Cannot compute the number of ticks for this unit !" + unit);
			}
		}

		internal static double GetTimeUnits(DateTime reference, DateTime time, TimeUnit unit) {
			long ticks = time.Ticks - reference.Ticks;
			var timeUnitDuration = GetTicksPerUnit(unit);
			// Multiplying by 1.0 forces floating division, so partial units survive. The result is
			// negative when time precedes reference.
			return 1.0 * ticks / timeUnitDuration;
		}

		/// <summary>
		/// Floors the difference to a multiple of duration, rounding toward negative infinity. With
		/// duration 10, a difference of 25 gives 20. A difference of -25 gives -20 from integer
		/// division, but the remainder is non-zero, so it becomes -30.
		/// </summary>
		internal static DateTime TrimTimeUnit(DateTime reference, DateTime time, long duration) {
			if (duration <= 0) {
				throw new ArgumentOutOfRangeException("duration", "TrimTimeUnit : duration must be greater than zero !");
			}
			long diff = time.Ticks - reference.Ticks;
			long trimmedDiff = (diff / duration) * duration;
			if (diff < 0 && (diff % duration) != 0) {
				trimmedDiff -= duration;
			}
			// The sum is taken in double so the range check cannot overflow a long; out-of-range
			// results are clamped.
			double result = reference.Ticks + trimmedDiff;
			if (trimmedDiff > 0 && result >= DateTime.MaxValue.Ticks) {
				return DateTime.MaxValue;
			}
			if (trimmedDiff < 0 && result < 0) {
				return DateTime.MinValue;
			}
			return new DateTime(reference.Ticks + trimmedDiff);
		}

		/// <summary>
		/// Zero or negative steps make the product non-positive, so the call throws
		/// ArgumentOutOfRangeException.
		/// </summary>
		internal static DateTime TrimTimeUnit(DateTime reference, DateTime time, TimeSpan unitDuration, int steps) => TrimTimeUnit(reference, time, unitDuration.Ticks * steps);

		/// <summary>
		/// Moves the reference back to the first month of its unit, then counts whole units using
		/// absolute indexes of year times unitsPerYear plus the unit within the year. For a
		/// Quarter, a 12-month year gives monthsPerUnit 3. A time in the eighth month of the
		/// reference's year is unit 2, so the result is the reference plus 6 months when steps is
		/// 1.
		/// </summary>
		private static DateTime TrimMonths(Calendar calendar, DateTime reference, DateTime time, int steps, int unitsPerYear) {
			int year = calendar.GetYear(time);
			int monthsPerUnit = calendar.GetMonthsInYear(year) / unitsPerYear;
			int refMonth = calendar.GetMonth(reference) - 1;
			int offset = refMonth / monthsPerUnit;
			reference = calendar.AddMonths(reference.Date, (offset * monthsPerUnit) - refMonth);
			int unitNum = year * unitsPerYear + (calendar.GetMonth(time) - 1) / monthsPerUnit;
			int refUnitNum = calendar.GetYear(reference) * unitsPerYear + (calendar.GetMonth(reference) - 1) / monthsPerUnit;
			int units = unitNum - refUnitNum;
			// Rounds negative unit counts down, as in the tick-based overload.
			int trimmedUnits = (units / steps) * steps;
			if (units < 0 && ((units % steps) != 0)) {
				trimmedUnits -= steps;
			}
			return calendar.AddMonths(reference, trimmedUnits * monthsPerUnit);
		}

		/// <summary>
		/// Returns the closest value preceeding <code>time</code> which is equals to an integer number of time units after reference time.
		/// <para>Dates do not converge to reference date, actually they depend on the specified unit :
		/// time will be trimmed at the beginning of a minute, hour, day, ... However calculation are not made
		/// using UTC absolute time but local time.</para></summary>
		/// <param name="dateFormat">The date format providing the calendar and the first day of week.</param>
		/// <param name="reference">The origin of times.</param>
		/// <param name="time">The time to trim.</param>
		/// <param name="unit">The unit to use to compute time.</param>
		/// <param name="steps">The number of unit that we have to get before to get near to time.</param>
		/// <returns>A trimmed date, or <see cref="DateTime.MinValue"/> if the trimmed value falls beyond the limits of time.</returns>
		internal static DateTime TrimTimeUnit(DateTimeFormatInfo dateFormat, DateTime reference, DateTime time, TimeUnit unit, int steps) {
			Calendar calendar = dateFormat.Calendar;
			DateTime result;
			// Calculation relies on exception for computation
			// as trim result falls beyond limit of DateTime.
			try {
				switch (unit) {
					case TimeUnit.Century: {
							// Century, Decade and Year ignore the reference and align to multiples
							// of the year span. Decade with steps 2 turns year 1234 into 1220. A
							// result of year 0 makes ToDateTime throw, which the catch turns into
							// MinValue.
							int unitsPerCentury = 100 * steps;
							int centUnitNum = calendar.GetYear(time) / unitsPerCentury;
							int century = centUnitNum * unitsPerCentury;
							result = calendar.ToDateTime(century, 1, 1, 0, 0, 0, 0);
							break;
						}
					case TimeUnit.Decade: {
							int unitsPerDecade = 10 * steps;
							int decadeUnitNum = calendar.GetYear(time) / unitsPerDecade;
							int decade = decadeUnitNum * unitsPerDecade;
							result = calendar.ToDateTime(decade, 1, 1, 0, 0, 0, 0);
							break;
						}
					case TimeUnit.Year: {
							int yearUnitNum = calendar.GetYear(time) / steps;
							int year = yearUnitNum * steps;
							result = calendar.ToDateTime(year, 1, 1, 0, 0, 0, 0);
							break;
						}
					case TimeUnit.HalfYear:
						result = TrimMonths(calendar, reference, time, steps, 2);
						break;
					case TimeUnit.Quarter:
						result = TrimMonths(calendar, reference, time, steps, 4);
						break;
					case TimeUnit.Month:
						// Passing the months in the year as unitsPerYear makes each unit one
						// month.
						result = TrimMonths(calendar, reference, time, steps, calendar.GetMonthsInYear(calendar.GetYear(time)));
						break;
					case TimeUnit.Week: {
							// Shifts the reference to the culture's first day of week. The day
							// difference can be anywhere from -6 to 6, so the aligned reference
							// may move later. Monday first with a Saturday reference gives -5
							// days.
							DayOfWeek firstWeekDay = dateFormat.FirstDayOfWeek;
							DayOfWeek referenceWeekDay = calendar.GetDayOfWeek(reference);
							int days = ((int)firstWeekDay) - ((int)referenceWeekDay);
							reference = calendar.AddDays(reference.Date, days);
							result = TrimTimeUnit(reference, time, TimeUtil.GetTicksPerUnit(TimeUnit.Week) * steps);
						}
						break;
					default:
						// Day and smaller units trim by fixed tick lengths from the reference's
						// midnight. TimeUnit.None would throw NotImplementedException here, which
						// the catch below does not handle.
						result = TrimTimeUnit(reference.Date, time, TimeUtil.GetTicksPerUnit(unit) * steps);
						break;
				}
			}
			catch (ArgumentOutOfRangeException) {
				// An out-of-range trim in either direction becomes MinValue, as the summary
				// states.
				result = DateTime.MinValue;
			}
			return result;
		}

		public static DateTime AddTimeUnit(DateTime time, TimeUnit unit, int count) => AddTimeUnit(CultureInfo.CurrentCulture.DateTimeFormat.Calendar, time, unit, count);

		private static DateTime AddTimeUnit(DateTime time, TimeSpan unitDuration, int count) {
			try {
				return time.AddTicks(unitDuration.Ticks * count);
			}
			catch (ArgumentOutOfRangeException) {
				// Clamps by the sign of count.
				return count < 0 ? DateTime.MinValue : DateTime.MaxValue;
			}
		}

		private static DateTime AddTimeUnit(Calendar calendar, DateTime time, TimeUnit unit, int count) {
			DateTime result;
			// Calculation rely on exception handling for computing as
			// operations results fall beyond DateTime limits.
			try {
				switch (unit) {
					case TimeUnit.Century:
						result = calendar.AddYears(time, 100 * count);
						break;
					case TimeUnit.Decade:
						result = calendar.AddYears(time, 10 * count);
						break;
					case TimeUnit.Year:
						result = calendar.AddYears(time, count);
						break;
					case TimeUnit.HalfYear:
						result = calendar.AddMonths(time, 6 * count);
						break;
					case TimeUnit.Quarter:
						result = calendar.AddMonths(time, 3 * count);
						break;
					case TimeUnit.Month:
						result = calendar.AddMonths(time, count);
						break;
					case TimeUnit.Week:
						result = calendar.AddWeeks(time, count);
						break;
					case TimeUnit.Day:
						result = calendar.AddDays(time, count);
						break;
					case TimeUnit.HalfDay:
						result = calendar.AddHours(time, 12 * count);
						break;
					case TimeUnit.Hour:
						result = calendar.AddHours(time, count);
						break;
					case TimeUnit.Minute:
						result = calendar.AddMinutes(time, count);
						break;
					case TimeUnit.Second:
						result = calendar.AddSeconds(time, count);
						break;
					case TimeUnit.Millisecond:
						result = calendar.AddMilliseconds(time, count);
						break;
					// TimeUnit.None and any other unknown unit give MaxValue.
					default:
						result = DateTime.MaxValue;
						break;
				}
			}
			catch (ArgumentException) {
				result = count < 0 ? DateTime.MinValue : DateTime.MaxValue;
			}
			return result;
		}

		public static DateTime GetPreviousTime(DateTime time, TimeUnit unit, TimeSpan unitDuration, int steps) {
			if (unit == TimeUnit.None) {
				// With TimeUnit.None, a zero UnitDuration makes the trim throw, and nothing here
				// catches it.
				time = TrimTimeUnit(_referenceDate, time, unitDuration, steps);
			}
			else {
				time = TrimTimeUnit(CultureInfo.CurrentCulture.DateTimeFormat, _referenceDate, time, unit, steps);
			}
			return time;
		}

		/// <summary>
		/// A time already on a boundary still moves one full step ahead, because the trim returns
		/// it unchanged before units are added.
		/// </summary>
		public static DateTime GetNextTime(DateTime time, TimeUnit unit, TimeSpan unitDuration, int steps) {
			if (unit == TimeUnit.None) {
				DateTime timeBegin = TrimTimeUnit(_referenceDate, time, unitDuration, steps);
				time = AddTimeUnit(timeBegin, unitDuration, steps);
			}
			else {
				DateTime timeBegin = TrimTimeUnit(CultureInfo.CurrentCulture.DateTimeFormat, _referenceDate, time, unit, steps);
				time = AddTimeUnit(timeBegin, unit, steps);
			}
			return time;
		}
		/// <summary>
		/// Both routes share this origin, so boundaries line up whatever time is passed in.
		/// </summary>
		private static readonly DateTime _referenceDate = new DateTime(2000, 1, 1);
	}
}
