using System;
using System.Collections.Generic;
using System.Globalization;
using System.ComponentModel;

namespace ILOG.Controls.Gantt
{
	/// <summary>
	/// 	<para>
	/// A <see cref="WorkCalendar"/> contains information about working and non-working
	/// times. Special working/non-working times are stored for each day of the
	/// week, and special periods with working/non-working times are stored for a
	/// period of time.
	/// </para>
	/// 	<para>
	/// A calendar can be linked to a base calendar, which will serve as the source for
	/// all the information. If a day or period of time in the modified calendar is not
	/// modified, the information is taken from the base calendar.
	/// </para>
	/// 	<para>
	/// A <see cref="WorkCalendar"/> can have three states:
	/// 	<list type="bullet">
	/// <item>the calendar is one of the predefined calendars: it is shared and read-only.
	/// <see cref="WorkCalendar.IsPredefinedCalendar"/> property returns true.</item>
	/// <item>the calendar has no base calendar. In this state the <see cref="WorkCalendar.IsBaseCalendar"/>
	/// property returns true. Other calendars can depend on it, and each change to the calendar
	/// will be reflected in the dependent calendars.</item>
	/// <item>the calendar depends on a base calendar: days and periods that are not
	/// modified are taken from the base calendar.
	/// </item>
	/// </list>
	/// </para>
	/// </summary>
	public class WorkCalendar
	{
		private string _name;
		private List<Period> _periods;
		internal Calendar _calendar;
		private WorkingDay[] _workingDays;
		private WorkCalendar _baseCalendar;
		private List<WeakReference> _subCalendars;
		private bool _disableevents;

		public WorkCalendar(string name)
			: this(name, WorkCalendar.Standard)
		{
		}

		public WorkCalendar()
			: this("Default", WorkCalendar.Standard)
		{
		}

		/// <summary>
		/// Contructs a WorkCalendar.
		/// </summary>
		/// <param name="name">Name of the calendar</param>
		/// <param name="baseCalendar">Base calendar of this calender, must be a basecalendar. Can be null if this is a base calendar.</param>
		public WorkCalendar(string name, WorkCalendar baseCalendar)
		{
			// Only base calendars may be bases, so an inheritance chain is never more than one
			// level deep. GetWorkingDay relies on this when it reads the base's array directly.
			if (baseCalendar != null && !baseCalendar.IsBaseCalendar)
				throw new ArgumentException("specified base calendar is not a base calendar");
			this._name = name;
			this._periods = new List<Period>(2);
 			this._calendar = CultureInfo.CurrentCulture.Calendar;
			this._workingDays = new WorkingDay[7];
			this._baseCalendar = baseCalendar;
			if (this._baseCalendar != null)
				this._baseCalendar.AddSubcalendar(this);
			// A base calendar fills all seven weekdays. A derived one leaves them null so that
			// each day is read through to the base.
			if (IsBaseCalendar)
			{
				for (int i = 0; i < 7; ++i)
				{
					DayOfWeek dayOfWeek = (DayOfWeek)(i);
					this._workingDays[i] = WorkCalendar.CreateDefaultWorkingDay(this, dayOfWeek);
					this._workingDays[i].Standard = true;
				}
			}
			else
				InheritBasePeriods();
		}

		/// <summary>
		/// Returns true if this is one of <see cref="Standard"/>, <see cref="TwentyFourHours"/> or <see cref="NightShift"/> calendar.
		/// Those calendars are read-only.
		/// </summary>
		public bool IsPredefinedCalendar
		{
			// Reference equality with the three shared static instances. While those statics are
			// still being built, the fields are null, so they are writable during set-up.
			get { return this == WorkCalendar.Standard ||
				this == WorkCalendar.TwentyFourHours||
				this == WorkCalendar.NightShift; }
		}

		/// <summary>
		/// Set this calendar to be equal to <paramref name="cal"/>. The calendar name stay unchanged.
		/// </summary>
		/// <param name="cal"></param>
		public void CopyFrom(WorkCalendar cal)
		{
			this.AssertNotReadOnly();
			for (int i = 0; i < 7; ++i)
			{
				WorkingDay wd = cal._workingDays[i];
				this._workingDays[i] = wd != null ? (WorkingDay)wd.Clone() : null;
				// A base calendar needs all seven days, so a day that cal inherits takes the
				// default pattern, as when a calendar stops having a base.
				if (this._workingDays[i] == null && this._baseCalendar == null)
				{
					this._workingDays[i] = WorkCalendar.CreateDefaultWorkingDay(this, (DayOfWeek)i);
					this._workingDays[i].Standard = true;
				}
			}
			this.Periods.Clear();
			foreach (Period period in cal.Periods)
				this.Periods.Add(period.Clone() as Period);
			// Copied Standard periods belong to cal's base. They are rebuilt against this
			// calendar's base when the two differ.
			if (cal.BaseCalendar != this.BaseCalendar)
				this.InheritBasePeriods();
			this.OnChanged(EventArgs.Empty);
		}
		/// <summary>
		/// Clone this calendar.
		/// The clone is read-write even if the original calendar is read-only.
		/// </summary>
		/// <returns></returns>
		public object Clone()
		{
			WorkCalendar clone = new WorkCalendar(this.CalendarName, this.BaseCalendar);
			clone._periods = new List<Period>(this.Periods.Count);
			foreach (Period p in this.Periods)
				clone.Periods.Add(p.Clone() as Period);
			// The array is copied and then each day is deep-cloned, so changes to the clone's days
			// never reach this calendar.
			clone._workingDays = (WorkingDay[])this._workingDays.Clone();
			for (int i = 0; i < 7; ++i)
			{
				if (this._workingDays[i] != null)
					clone._workingDays[i] = (WorkingDay)this._workingDays[i].Clone();
			}
			return clone;
		}

		private event EventHandler _changed;

		/// <summary>
		/// This event is raised when the calendar is changed. It is not raised for read-only (shared) calendar.
		/// </summary>
		public event EventHandler Changed
		{
			add
			{
				if (!IsPredefinedCalendar)
					_changed += value;
			}
			remove
			{
				if (!IsPredefinedCalendar)
					_changed -= value;
			}
		}
		/// <summary>
		/// Called when the calendar has been changed.
		/// </summary>
		/// <param name="e"></param>
		public virtual void OnChanged(EventArgs e)
		{
			if (!_disableevents)
			{
				if (this._subCalendars != null)
				{
					// A snapshot is taken because dead references are removed from _subCalendars
					// while it is being walked.
					WeakReference[] subs = new WeakReference[this._subCalendars.Count];
					this._subCalendars.CopyTo(subs);
					foreach (WeakReference w in subs)
					{
						WorkCalendar cal = (WorkCalendar)w.Target;
						if (cal != null)
							cal.OnBaseCalendarChanged();
						else
							this._subCalendars.Remove(w);
					}
				}

				if (this._changed != null)
					_changed(this, e);
			}
		}
		/// <summary>
		/// Event raised when the calendar name has changed.
		/// </summary>
		private event EventHandler _nameChanged;
		public event EventHandler CalendarNameChanged
		{
			add
			{
				if (!IsPredefinedCalendar)
					this._nameChanged += value;
			}
			remove
			{
				if (!IsPredefinedCalendar)
					this._nameChanged -= value;
			}
		}
		/// <summary>
		/// Name of the calendar
		/// Return empty string if the calendar name is not set.
		/// </summary>
		[System.ComponentModel.DefaultValue("Default")]
		public string CalendarName
		{
			get { return this._name == null ? String.Empty : this._name; }
			set
			{
				this.AssertNotReadOnly();
				if (this._name != value)
				{
					this._name = value;
					OnCalendarNameChanged(this, EventArgs.Empty);
				}
			}
		}
		/// <summary>
		/// Called when the calendar name has changed.
		/// </summary>
		/// <param name="e"></param>
		public virtual void OnCalendarNameChanged(Object sender, EventArgs e)
		{
			if (this._nameChanged != null)
				this._nameChanged(this, e);
		}
		/// <summary>
		/// Returns the calendar name.
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			return IsBaseCalendar ? CalendarName : CalendarName + " based on " + BaseCalendar.CalendarName;
		}
		/// <summary>
		/// Returns true if this calendar is a base calendar - i.e. it has no base calendar.
		/// </summary>
		public bool IsBaseCalendar
		{
			get { return this._baseCalendar == null; }
		}
		/// <summary>
		/// Base calendar of this calendar.
		/// It shall be a base calendar.
		/// This calendar is registered in the subcalendar list of optional base calendar.
		/// </summary>
		[TypeConverter("ILOG.Views.Gantt.Windows.Forms.Design.BaseCalendarReferenceConverter, ILOG.Gantt.Design, Version=4.0.0.0, Culture=neutral, PublicKeyToken=7906592bc7cc7340"
)]
		public WorkCalendar BaseCalendar
		{
			get { return this._baseCalendar; }
			set
			{
				this.AssertNotReadOnly();
				if (value != null && value == this)
					throw new ArgumentException("The base calendar cannot be this calendar");
				if (value != null && !value.IsBaseCalendar)
					throw new ArgumentException("The calendar is not a base calendar");
				if (value != this.BaseCalendar)
				{
					// Turning a base calendar into a derived one first moves every dependent onto
					// Standard, because a derived calendar cannot remain a base for others.
					if (this.IsBaseCalendar)
					{
						if (this._subCalendars != null)
						{
							WeakReference[] subs = this._subCalendars.ToArray();
							this._subCalendars.Clear();
							foreach (WeakReference w in subs)
							{
								WorkCalendar cal = (WorkCalendar)w.Target;
								if (cal != null)
									cal.BaseCalendar = Standard;
							}
						}
						// Days equal to the new base's days, or still at the default pattern,
						// become null so they inherit. The rest are kept as local overrides.
						for (int i = 0; i < 7; ++i)
						{
							WorkingDay dwd = this._workingDays[i];
							if (dwd.Equals(value._workingDays[i]))
								this._workingDays[i] = null;
							else
								if (this.IsStandard((DayOfWeek)i))
									this._workingDays[i] = null;
								else
									this._workingDays[i].Standard = false;
						}
						// This calendar's periods become local overrides of the new base.
						foreach (Period p in this._periods)
							p.Standard = false;
						this._baseCalendar = value;
						this._baseCalendar.AddSubcalendar(this);
						this.InheritBasePeriods();
					}
					else
					{
						this._baseCalendar.RemoveSubcalendar(this);
						if (value == null)
						{
							// Becoming a base again requires all seven days, so inherited (null)
							// days are filled with the default Mon-Fri pattern. Periods inherited
							// from the old base are dropped.
							for (int i = 0; i < 7; ++i)
							{
								WorkingDay wd = this._workingDays[i];
								if (wd == null)
									this._workingDays[i] = WorkCalendar.CreateDefaultWorkingDay(this, (DayOfWeek)(i));
								this._workingDays[i].Standard = true;
							}
							Period[] pds = new Period[this._periods.Count];
							this._periods.CopyTo(pds);
							foreach (Period p in pds)
							{
								if (p.Standard)
									this._periods.Remove(p);
							}
							this._baseCalendar = null;
						}
						else
						{
							this._baseCalendar = value;
							this._baseCalendar.AddSubcalendar(this);
							this.InheritBasePeriods();
						}
					}
					this.OnChanged(EventArgs.Empty);
				}
			}
		}
		private Boolean ShouldSerializeBaseCalendar()
		{
			return this.BaseCalendar != WorkCalendar.Standard;
		}
		private void ResetBaseCalendar()
		{
			this.BaseCalendar = WorkCalendar.Standard;
		}

		private void RemoveSubcalendar(WorkCalendar cal)
		{
			if (!IsPredefinedCalendar)
			{
				if (this._subCalendars != null)
				{
					foreach (WeakReference w in this._subCalendars)
					{
						if (w.Target == cal)
						{
							this._subCalendars.Remove(w);
							break;
						}
					}
				}
			}
		}

		private void AddSubcalendar(WorkCalendar cal)
		{
			// Predefined calendars never change, so they keep no dependents to notify.
			if (!IsPredefinedCalendar)
			{
				if (this._subCalendars == null)
					this._subCalendars = new List<WeakReference>();
				this._subCalendars.Add(new WeakReference(cal));
			}
		}
		private IList<Period> Periods
		{
			get { return _periods; }
		}
		/// <summary>
		/// Retrieves an array of <see cref="WorkingPeriod"/> defining the working
		/// and non-working periods of this calendar. Internally-defined periods, that
		/// are defaulting to the base calendar, are not reported.
		/// </summary>
		/// <returns></returns>
		public WorkingPeriod[] GetPeriods()
		{
			List<WorkingPeriod> result = new List<WorkingPeriod>();
			foreach (Period wp in _periods)
			{
				if (!wp.Standard)
					result.Add(new WorkingPeriod(wp.StartDate, wp.EndDate, wp.IsWorking, wp.GetWorkingTimes()));
			}
			return result.ToArray();
		}
		//////////////////////////////////////////////////////////////////////
		//// Standard, 24-hours and night shift calendars

		internal static readonly long OneDay = TimeSpan.FromDays(1).Ticks;

		/// <summary>
		/// The classic calendar, Monday to Friday from 8am to noon and 1pm to 5pm.
		/// The day off is saturday and sunday.
		/// </summary>
		public static readonly WorkCalendar Standard = CreateStandard();

		/// <summary>
		/// The calendar with all days working 24 hours.
		/// </summary>
		public static readonly WorkCalendar TwentyFourHours = Create24Hours();

		/// <summary>
		/// A calendar for a 7-day activity with night shifts: Monday to Saturday
		/// from 11pm to 3am and 4am to 8am, Sunday off.
		/// </summary>
		public static readonly WorkCalendar NightShift = CreateNightShift();

		internal static WorkingDay CreateDefaultWorkingDay(WorkCalendar cal, DayOfWeek d)
		{
			// Saturday and Sunday are non-working, and other days get WorkingDay's default working
			// times.
			return new WorkingDay(cal, d != DayOfWeek.Saturday && d != DayOfWeek.Sunday, d);
		}

		private static WorkCalendar CreateStandard()
		{
			WorkCalendar cal = new WorkCalendar("Standard", null);
			return cal;
		}

		private static WorkCalendar Create24Hours()
		{
			WorkCalendar cal = new WorkCalendar("24 Hours", null);
			WorkingTime[] wts = new WorkingTime[] {
													  new WorkingTime(TimeSpan.Zero, TimeSpan.FromHours(24))
												  };
			for (int i = 0; i < 7; ++i)
				cal.SetWorkingTimes((DayOfWeek)(i), wts);
			return cal;
		}

		private static WorkCalendar CreateNightShift()
		{
			WorkCalendar cal = new WorkCalendar("Night Shift", null);
			cal.SetNonWorking(DayOfWeek.Sunday);
			WorkingTime[] wts;
			// Shifts start at 23:00 and continue past midnight into the next day, so Monday has
			// only the evening part and Saturday only the morning part.
			wts = new WorkingTime[] { new WorkingTime(TimeSpan.FromHours(23), TimeSpan.FromHours(24)) };
			cal.SetWorkingTimes(DayOfWeek.Monday, wts);
			wts = new WorkingTime[] {new WorkingTime(TimeSpan.Zero, TimeSpan.FromHours(3)),
										new WorkingTime(TimeSpan.FromHours(4), TimeSpan.FromHours(8)),
										new WorkingTime(TimeSpan.FromHours(23), TimeSpan.FromHours(24))
									};
			cal.SetWorkingTimes(DayOfWeek.Tuesday, wts);
			cal.SetWorkingTimes(DayOfWeek.Wednesday, wts);
			cal.SetWorkingTimes(DayOfWeek.Thursday, wts);
			cal.SetWorkingTimes(DayOfWeek.Friday, wts);
			wts = new WorkingTime[] {new WorkingTime(TimeSpan.Zero, TimeSpan.FromHours(3)),
										new WorkingTime(TimeSpan.FromHours(4), TimeSpan.FromHours(8))
									};
			cal.SetWorkingTimes(DayOfWeek.Saturday, wts);
			return cal;
		}

		/// <summary>
		/// Work between two dates. The result is positive if t2 &gt; t1 and negative if t2 &lt; t1
		/// </summary>
		/// <param name="t1"></param>
		/// <param name="t2"></param>
		/// <returns></returns>
		public TimeSpan WorkBetween(DateTime t1, DateTime t2)
		{
			bool swap = false;
			if (t2 < t1)
			{
				DateTime tmp = t1;
				t1 = t2;
				t2 = tmp;
				swap = true;
			}
			if (t1 == t2)
				return TimeSpan.Zero;
			if (t1.Date == t2.Date)
			{
				CalendarPeriod cp = GetCalendarPeriod(t1.Date);
				if (!cp.IsWorking)
					return TimeSpan.Zero;
				long ms = cp.WorkBetweenHours(t1, t2);
				return TimeSpan.FromTicks(swap ? -ms : ms);
			}
            // Crossing midnight: both ends are first moved onto working time, so leading and
            // trailing non-working stretches add nothing. If they meet or cross, as when both fall
            // in the same weekend, the result is zero.
            long d = 0;
            t1 = NextWorkingTime(t1);
            t2 = PreviousWorkingTime(t2);
            if (t1 >= t2)
                return TimeSpan.Zero;
            // This walks the periods in date order. Days outside any period are counted from the
            // weekly pattern, and days inside a period are counted from that period. A period's
            // EndDate is its last whole day, so it ends at EndDate plus one day at midnight.
            while (true)
            {
                Period cp = NextPeriod(t1);
                if (cp == null)
                {
                    d += StandardWorkBetween(t1, t2);
                    break;
                }
                if (t2.Date < cp.StartDate)
                {
                    d += StandardWorkBetween(t1, t2);
                    break;
                }
                if (t1 < cp.StartDate)
                {
                    d += StandardWorkBetween(t1, cp.StartDate);
                    t1 = cp.StartDate;
                }
                // Once the period covers the date of t2, t2 is clamped to the end of the period
                // and the loop stops.
                if (t2.Date <= cp.EndDate)
                {
                    d += (t2 <= cp.EndDate.AddDays(1)) ?
                        cp.WorkBetween(t1, t2) :
                        cp.WorkBetween(t1, cp.EndDate.AddDays(1));
                    break;
                }
                d += cp.WorkBetween(t1, cp.EndDate.AddDays(1));
                t1 = cp.EndDate.AddDays(1);
            }
			return TimeSpan.FromTicks(swap ? -d : d);
		}

		private long StandardWorkBetween(DateTime t1, DateTime t2)
		{
			if (t1 > t2)
				throw new ArgumentException();
			if (t1 == t2)
				return 0;

			long ms;
			WorkingDay wd = GetWorkingDay(t1);
			DateTime date1 = t1.Date;
			DateTime date2 = t2.Date;
			DateTime next = date1.AddDays(1);
			// When t2 is exactly the next midnight, the span still belongs to t1's day and is
			// measured with a single WorkingDay.
			if (t1.Date == t2.Date || t2 == next)
			{
				ms = wd.WorkBetween(t1, t2);
			}
			else
			{
				ms = wd.WorkBetween(t1, next);
				DateTime d = next;
				int remain = (t2.Date - d.Date).Days;
				// Whole weeks are counted in bulk from WorkInOneWeek, so long spans cost no more
				// than seven day-by-day steps. For example, 20 remaining days give 2 weeks at once
				// and then 6 single days.
				int weeks = remain / 7;
				ms += weeks * WorkInOneWeek;
				d = d.AddDays(weeks * 7);
				for (; d < date2; d = next)
				{
					next = d.AddDays(1);
					wd = GetWorkingDay(d);
					ms += wd.WorkBetween(d, next);
				}
				// The last partial day runs from midnight of date2 up to t2.
				if (t2 > d)
				{
					wd = GetWorkingDay(d);
					ms += wd.WorkBetween(d, t2);
				}
			}
			return ms;
		}

		private long WorkInOneWeek
		{
			get
			{
				long ms = 0;
				for (int i = 0; i < 7; ++i)
					ms += GetWorkingDay((DayOfWeek)i).WorkInOneDay;
				return ms;
			}
		}

		private Period NextPeriod(DateTime t)
		{
			// Periods are sorted, so the first one whose end is on or after the date is the next
			// one.
			if (this._periods.Count == 0)
				return null;
			DateTime d = t.Date;
			foreach (Period p in _periods)
			{
				if (d <= p.EndDate)
					return p;
			}
			return null;
		}
		private Period PreviousPeriod(DateTime t)
		{
			int nbPeriods = this._periods.Count;
			if (nbPeriods == 0)
				return null;
			DateTime d = t.Date;
			for (int i = nbPeriods - 1; i >= 0; --i)
			{
				Period p;
				p = this._periods[i];
				// The scan goes from the last period back and returns the first one that starts
				// before the date.
				if (d > p.StartDate)
					return p;
			}
			return null;
		}
		/// <summary>
		/// Substract working time to a date. If time is not a working time it is first reset to its enclosing bounds.
		/// This algorithm is symmetrical to <see cref="Add"/>.
		/// </summary>
		/// <param name="time"></param>
		/// <param name="work"></param>
		/// <returns>a date in the past or <see cref="DateTime.MinValue"/> if no time can be substracted.</returns>
		public DateTime Remove(DateTime time, TimeSpan work)
		{
			try
			{
				long ms = work.Ticks;
				while (ms > 0)
				{
					time = PreviousWorkingTime(time);
					if (!HasPreviousWorkingTime(time))
						return time;
					Period wp = GetPeriodBackWard(time);
					if (wp != null)
						time = wp.Remove(time, ref ms);
					else
					{
						wp = PreviousPeriod(time);
						long jump = ms;
						if (wp != null)
						{
							// Outside periods, only the standard work between the end of the
							// previous period and time may be removed in bulk, so the next pass of
							// the loop picks up that period.
							long n = StandardWorkBetween(wp.EndDate.AddDays(1), time);
							jump = Math.Min(ms, n);
						}
						ms -= jump;
						long week = WorkInOneWeek;
						// Whole weeks are skipped in one step. When the jump is an exact multiple
						// of a week, one week is kept back so the day loop lands on the end of a
						// working time instead of just past it. For example, with 40h per week, a
						// jump of 80h skips 1 week and walks the last 40h day by day.
						if (week > 0 && jump >= week)
						{
							long weeks = jump / week;
							if (jump % week == 0)
								--weeks;
							time = time.AddDays(-7 * weeks);
                            jump -= weeks * week;
						}
						// MinValue is the sentinel for going below the range. Stopping on it keeps
						// the loop from spinning once PreviousWorkingTime has given up.
						while (jump != 0 && time != DateTime.MinValue)
						{
							time = PreviousWorkingTime(time);
							WorkingDay wd = GetWorkingDayBackward(time);
							time = wd.Remove(time, ref jump);
						}
					}
				}
				return time;
			}
			catch (ArgumentOutOfRangeException)
			{
				return DateTime.MinValue;
			}
		}

		/// <summary>
		/// Add working time to a date. If time is not a working time it is first reset to its enclosing bounds.
		/// This algorithm is symmetrical to <see cref="Remove"/>.
		/// </summary>
		/// <param name="time"></param>
		/// <param name="work"></param>
		/// <returns>a date in the future or <see cref="DateTime.MaxValue"/> if no time can be added.</returns>
		public DateTime Add(DateTime time, TimeSpan work)
		{
			try
			{
				long ms = work.Ticks;
				while (ms > 0)
				{
					time = NextWorkingTime(time);
					if (!HasNextWorkingTime(time))
						return time;
					Period wp = GetPeriod(time);
					if (wp != null)
						time = wp.Add(time, ref ms);
					else
					{
						wp = NextPeriod(time);
						long jump = ms;
						if (wp != null)
						{
							// This is limited to the standard work before the next period starts,
							// so the period is entered and handled by its own Add on the next
							// pass.
							long n = StandardWorkBetween(time, wp.StartDate);
							jump = Math.Min(ms, n);
						}
						ms -= jump;
						long week = WorkInOneWeek;
						if (week > 0 && jump >= week)
						{
							long weeks = jump / week;
							if (jump % week == 0)
								--weeks;
							time = time.AddDays(7 * weeks);
                            jump -= weeks * week;
                        }
                        while (jump != 0)
                        {
                            time = NextWorkingTime(time);
                            WorkingDay wd = GetWorkingDay(time);
                            time = wd.Add(time, ref jump);
                        }

                    }
				}
				return time;
			}
			catch (ArgumentOutOfRangeException)
			{
				return DateTime.MaxValue;
			}
		}
		/// <summary>
		/// Find the previous working time.
		/// If the date is a working time return the date.
		/// other wise return a working time in the past:
		/// in the past because the date is a non working time and working work times start from 0:0:0:0.
		/// </summary>
		/// <param name="time"></param>
		/// <returns>a working time in the past, <paramref name="time"/> if there is no previous work time or <see cref="DateTime.MinValue"/> if the date range is exceeded.</returns>
		public DateTime PreviousWorkingTime(DateTime time)
		{
			try
			{
				if (!HasPreviousWorkingTime(time))
					return time;
				while (true)
				{
					Period wp = GetPeriodBackWard(time);
					if (wp != null)
					{
						if (wp.IsWorking)
						{
							bool found;
							time = wp.PreviousWorkingTimeFromWT(time, out found);
							if (found)
								return time;
						}
						else
						{
							time = wp.StartDate;
						}
					}
					else
					{
						WorkingDay wd = GetWorkingDayBackward(time);
						if (wd.IsWorking)
						{
							bool found;
							time = wd.PreviousWorkingTimeFromWT(time, out found);
							if (found)
								return time;
						}
						else
						{
							// On a non-working day, time first steps back to midnight at the start
							// of its own day. From exactly midnight it steps to the previous day,
							// which GetWorkingDayBackward then treats as the day ending at that
							// midnight.
							if (time == time.Date)
								time = time.AddDays(-1);
							else
								time = time.Date;
						}
					}
				}
			}
			catch (ArgumentOutOfRangeException)
			{
			}
			return DateTime.MinValue;
		}

		/// <summary>
		/// Find the next working time.
		/// If the date is a working time return the date.
		/// other wise return a working time in the future:
		/// in the future because the date is a non working time and working work times end at 23:59:59:9999999.
		/// </summary>
		/// <param name="time"></param>
		/// <returns>a working time in the future, <paramref name="time"/> if there is no next work time or <see cref="DateTime.MaxValue"/> if the date range is exceeded.</returns>
		public DateTime NextWorkingTime(DateTime time)
		{
			try
			{
				if (!HasNextWorkingTime(time))
					return time;
				// With no periods, only the weekly pattern decides. HasNextWorkingTime has already
				// shown that some weekday is working, so this loop ends within a week.
				if (this._periods.Count == 0)
				{
					// this is the case of calendar which only have the default working day
					while (true)
					{
						WorkingDay wd = GetWorkingDay(time.DayOfWeek);
						if (wd.IsWorking)
						{
							bool found;
							time = wd.NextWorkingTimeFromWT(time, out found);
							if (found)
								return time;
						}
						else
							time = time.Date.AddDays(1);
					}
				}

				while (true)
				{
					Period wp = GetPeriod(time);
					if (wp != null)
					{
						if (wp.IsWorking)
						{
							bool found;
							time = wp.NextWorkingTimeFromWT(time, out found);
							if (found)
								return time;
						}
						else
							time = wp.EndDate.AddDays(1); // non working period
					}
					else
					{
						WorkingDay wd = GetWorkingDay(time.DayOfWeek);
						if (wd.IsWorking)
						{
							bool found;
							time = wd.NextWorkingTimeFromWT(time, out found);
							if (found)
								return time;
						}
						else
							time = time.Date.AddDays(1);
					}
				}
			}
			catch (ArgumentOutOfRangeException)
			{
			}
			return DateTime.MaxValue;
		}

		/// <summary>
		/// Tests if <see cref="NextWorkingTime"/> does not return time.
		/// </summary>
		/// <param name="time"></param>
		/// <returns></returns>
		public bool HasNextWorkingTime(DateTime time)
		{
			try
			{
				// If any weekday works, working time always exists in both directions. The period
				// scan below matters only for a calendar whose weekly pattern has no working day
				// at all.
				for (int i = 0; i < 7; ++i)
				{
					if (GetWorkingDay((DayOfWeek)i).IsWorking)
						return true;
				}
				// Scanning runs from the last period backward. The first period that covers or
				// follows the date and is working decides the result.
				for (int i = this._periods.Count - 1; i >= 0; --i)
				{
					Period wp = this._periods[i];
					DateTime d = time.Date;
					if (d > wp.EndDate)
						continue;
					if (wp.IsWorking)
					{
						if (d < wp.EndDate)
							return true;
						long ms = (time - d).Ticks;
						int count = wp.WorkingTimes.Count;
						for (int j = count - 1; j >= 0; --j)
						{
							WorkingTime wt = wp.WorkingTimes[j];
							if (ms < wt.EndTime.Ticks)
								return true;
						}
						return false;
					}
				}
			}
			catch (ArgumentOutOfRangeException)
			{
			}
			return false;
		}
		/// <summary>
		/// Tests if <see cref="PreviousWorkingTime"/> does not return time.
		/// </summary>
		/// <param name="time"></param>
		/// <returns></returns>
		public bool HasPreviousWorkingTime(DateTime time)
		{
			try
			{
				for (int i = 0; i < 7; ++i)
				{
					if (GetWorkingDay((DayOfWeek)i).IsWorking)
						return true;
				}
				for (int i = this._periods.Count - 1; i >= 0; --i)
				{
					Period wp = this._periods[i];
					DateTime d = time.Date;
					// In the backward scan, a period starting after the date lies in the future,
					// and one starting on it with no slot before the time leaves the earlier
					// periods to decide.
					if (d < wp.StartDate)
						continue;
					if (wp.IsWorking)
					{
						if (d > wp.StartDate)
							return true;
						long ms = (time - d).Ticks;
						int count = wp.WorkingTimes.Count;
						for (int j = count - 1; j >= 0; --j)
						{
							WorkingTime wt = wp.WorkingTimes[j];
							if (ms >= wt.StartTime.Ticks)
								return true;
						}
						continue;
					}
				}
			}
			catch (ArgumentOutOfRangeException)
			{
			}
			return false;
		}
		/// <summary>
		/// Tests if <see cref="NextNonWorkingTime"/> does not return time.
		/// </summary>
		/// <param name="time"></param>
		/// <returns></returns>
		public bool HasNextNonWorkingTime(DateTime time)
		{
			try
			{
				for (int i = 0; i < 7; ++i)
				{
					if (!GetWorkingDay((DayOfWeek)i).Is24HoursWork())
						return true;
				}
				int nbperiods = this._periods.Count;
				for (int i = 0; i < nbperiods; ++i)
				{
					Period wp = this._periods[i];
					DateTime d = time.Date;
					if (d > wp.EndDate)
						continue;
					if (!wp.IsWorking)
						return true;
					// A period that is 24 hours a day has no gap inside it, so the search goes on
					// from the day after its end.
					if (wp.Is24HoursWork())
						time = wp.EndDate.AddDays(1);
					else
					{
						if (d < wp.EndDate)
							return true;
						long ms = (time - d).Ticks;
						int count = wp.WorkingTimes.Count;
						for (int j = 0; j < count; ++j)
						{
							WorkingTime wt = wp.WorkingTimes[j];
							if (ms < wt.StartTime.Ticks)
								return true;
							if (ms <= wt.EndTime.Ticks)
							{
								if (i == nbperiods - 1)
									return true;
								// A working time that ends before 24:00 leaves a gap before
								// midnight, and that gap is non-working time.
								if (wt.EndTime.Ticks != WorkCalendar.OneDay)
									return true;
							}
						}
						return false;
					}
				}
			}
			catch (ArgumentOutOfRangeException)
			{
			}
			return false;
		}
		/// <summary>
		/// Find the next non working time.
		/// If there is no such time return <paramref name="time"/>.
		/// </summary>
		/// <param name="time"></param>
		/// <returns><paramref name="time"/> if no non working time available else a date in the future.</returns>
		public DateTime NextNonWorkingTime(DateTime time)
		{
			try
			{
				if (!HasNextNonWorkingTime(time))
					return time;
				bool found = false;
				while (!found)
				{
					Period wp = GetPeriod(time);
					if (wp != null)
					{
						if (wp.IsWorking)
						{
							time = wp.NextNonWorkingTimeFromWT(time, out found);
							if (found)
								break;
						}
						else
						{
							found = true;
							break;
						}
					}
					else
					{
						// This uses the culture calendar's day of week, like GetCalendarPeriod,
						// while other lookups use DateTime.DayOfWeek.
						WorkingDay wd = GetWorkingDay(_calendar.GetDayOfWeek(time));
						if (wd.IsWorking)
						{
							time = wd.NextNonWorkingTimeFromWT(time, out found);
							if (found)
								break;
						}
						else
						{
							found = true;
							break;
						}
					}
				}
				return time;
			}
			catch (ArgumentOutOfRangeException)
			{
				return DateTime.MaxValue;
			}
		}
		/// <summary>
		/// Reset calendar to standard working days between <paramref name="start"/> and <paramref name="end"/>
		/// </summary>
		/// <param name="start"></param>
		/// <param name="end"></param>
		public void ResetToDefault(DateTime start, DateTime end)
		{
			AssertNotReadOnly();
			start = start.Date;
			end = end.Date;
			if (end < start)
				throw new ArgumentException("start after end");

			if (Periods.Count == 0)
				return;
			Period[] periodsArray = new Period[Periods.Count];
			Periods.CopyTo(periodsArray, 0);
			foreach (Period p in periodsArray)
			{
				// Periods that overlap the range are cut. The parts before and after the range
				// keep their own settings, and the parts inside are dropped so the weekly pattern
				// shows through.
				if (p.Intersects(start, end))
				{
					int index = this.Periods.IndexOf(p);
					this.Periods.Remove(p);
					if (p.StartDate < start)
					{
						Period before = (Period)p.Clone();
						before.EndDate = start.AddDays(-1);
						// The post-increment places the "after" piece right behind the "before"
						// piece, so the list stays in date order.
						this.Periods.Insert(index++, before);
					}
					if (p.EndDate > end)
					{
						Period after = (Period)p.Clone();
						after.StartDate = end.AddDays(1);
						this.Periods.Insert(index, after);
					}
				}
			}
			// For a derived calendar, the base calendar's exceptions inside the range come back as
			// Standard (inherited) periods, clipped to the range and inserted by start date.
			if (this._baseCalendar != null)
			{
				foreach (Period p in this._baseCalendar.Periods)
				{
					if (p.Intersects(start, end))
					{
						Period wp = (Period)p.Clone();
						wp.Standard = true;
						wp.StartDate = TimeUtil.Max(p.StartDate, start);
						wp.EndDate = TimeUtil.Min(p.EndDate, end);
						int index;
						index = this.Periods.Count;
						int i = 0;
						foreach (Period p2 in this.Periods)
						{
							if (wp.StartDate < p2.StartDate)
							{
								index = i;
								break;
							}
							++i;
						}
						this.Periods.Insert(index, wp);
					}
				}
			}
			this.OnChanged(EventArgs.Empty);
		}
		/// <summary>
		/// Set working times between two dates.
		/// The working times pattern is set.
		/// </summary>
        /// <param name="from">can be anywhere during the day.</param>
        /// <param name="to">can be anywhere during the day.</param>
        /// <param name="times"></param>
        /// <remarks>
        /// This function rounds both dates to the midnight starting their day.
        /// </remarks>
		public void SetWorkingTimes(DateTime from, DateTime to, WorkingTime[] times)
		{
			this.AssertNotReadOnly();
			from = from.Date;
			to = to.Date;
			Period wp = new Period(this, true, from, to);
			if (times != null && times.Length != 0)
			{
				CheckWorkingTimes(times);
				wp.WorkingTimes.Clear();
				for (int i = 0; i < times.Length; ++i)
					wp.WorkingTimes.Add(times[i].Clone() as WorkingTime);
			}
			if (this.Periods.Count == 0)
			{
				this.Periods.Add(wp);
			}
			else
			{
				Period[] periodsArray = new Period[Periods.Count];
				Periods.CopyTo(periodsArray, 0);
				IList<Period> newPeriods = new List<Period>();

				foreach (Period p in periodsArray)
				{
					if (p.IsWorking)
					{
                        // Working periods that overlap or touch on the next day are merged when
                        // they have the same working times and are not inherited. Otherwise they
                        // are cut around the new period, and the new period wins where they
                        // overlap.
                        if (wp.Intersects(p) || p.EndDate.AddDays(1) == wp.StartDate || wp.EndDate.AddDays(1) == p.StartDate)
						{
							if (!p.Standard && wp.SameWorkingTimes(p))
							{
								wp.StartDate = TimeUtil.Min(p.StartDate, wp.StartDate);
								wp.EndDate = TimeUtil.Max(p.EndDate, wp.EndDate);
							}
							else
							{
								if (p.StartDate < wp.StartDate)
								{
									Period before = (Period)p.Clone();
									before.EndDate = wp.StartDate.AddDays(-1);
									newPeriods.Add(before);
								}
								if (p.EndDate > wp.EndDate)
								{
									Period after = (Period)p.Clone();
									after.StartDate = wp.EndDate.AddDays(1);
									newPeriods.Add(after);
								}
							}
						}
						else
						{
							newPeriods.Add(p);
						}
					}
					else
					{
						// Non-working periods are only cut, never merged, so the new working
						// period replaces them over its dates.
						if (p.Intersects(wp))
						{
							if (p.StartDate < wp.StartDate)
							{
								Period before = (Period)p.Clone();
								before.EndDate = wp.StartDate.AddDays(-1);
								newPeriods.Add(before);
							}
							if (p.EndDate > wp.EndDate)
							{
								Period after = (Period)p.Clone();
								after.StartDate = wp.EndDate.AddDays(1);
								newPeriods.Add(after);
							}
						}
						else
						{
							newPeriods.Add(p);
						}
					}
				}
				// sort new periods
				int index = 0;
				bool inserted = false;
				foreach (Period p in newPeriods)
				{
					if (wp.EndDate < p.EndDate)
					{
						newPeriods.Insert(index, wp);
						inserted = true;
						break;
					}
					++index;
				}
				if (!inserted)
					newPeriods.Add(wp);
				this.Periods.Clear();
				foreach (Period p in newPeriods)
					this.Periods.Add(p);
			}
			this.OnChanged(EventArgs.Empty);
		}

		/// <summary>
		/// Set non working times.
		/// </summary>
        ///     <seealso cref="SetWorkingTimes(System.DateTime,System.DateTime,WorkingTime[])"/>
		public void SetNonWorking(DateTime from, DateTime to)
		{
			this.AssertNotReadOnly();
			from = from.Date;
			to = to.Date;
			Period wp = new Period(this, false, from, to);
			if (this.Periods.Count == 0)
			{
				this.Periods.Add(wp);
			}
			else
			{
				Period[] periodsArray = new Period[Periods.Count];
				Periods.CopyTo(periodsArray, 0);
				IList<Period> newPeriods = new List<Period>();

				foreach (Period p in periodsArray)
				{
					if (!p.IsWorking)
					{
						// This mirrors SetWorkingTimes: neighbouring non-working periods that are
						// not inherited merge into one, because non-working periods have no
						// working times to compare.
						if (wp.Intersects(p) || p.EndDate.AddDays(1) == wp.StartDate || wp.EndDate.AddDays(1) == p.StartDate)
						{
							if (!p.Standard)
							{
								wp.StartDate = TimeUtil.Min(p.StartDate, wp.StartDate);
								wp.EndDate = TimeUtil.Max(p.EndDate, wp.EndDate);
							}
							else
							{
								if (p.StartDate < wp.StartDate)
								{
									Period before = (Period)p.Clone();
									before.EndDate = wp.StartDate.AddDays(-1);
									newPeriods.Add(before);
								}
								if (p.EndDate > wp.EndDate)
								{
									Period after = (Period)p.Clone();
									after.StartDate = wp.EndDate.AddDays(1);
									newPeriods.Add(after);
								}
							}
						}
						else
						{
							newPeriods.Add(p);
						}
					}
					else
					{
						if (p.Intersects(wp))
						{
							if (p.StartDate < wp.StartDate)
							{
								Period before = (Period)p.Clone();
								before.EndDate = wp.StartDate.AddDays(-1);
								newPeriods.Add(before);
							}
							if (p.EndDate > wp.EndDate)
							{
								Period after = (Period)p.Clone();
								after.StartDate = wp.EndDate.AddDays(1);
								newPeriods.Add(after);
							}
						}
						else
						{
							newPeriods.Add(p);
						}
					}
				}
				// sort new periods
				{
					int index = 0;
					bool inserted = false;
					foreach (Period p in newPeriods)
					{
						if (wp.EndDate < p.EndDate)
						{
							newPeriods.Insert(index, wp);
							inserted = true;
							break;
						}
						++index;
					}
					if (!inserted)
						newPeriods.Add(wp);
					this.Periods.Clear();
					foreach (Period p in newPeriods)
						this.Periods.Add(p);
				}
			}
			this.OnChanged(EventArgs.Empty);
		}

		/// <summary>
		/// Set a day of week to be a non-working day.
		/// This will modify the working times pattern.
		/// </summary>
        ///     <seealso cref="SetWorkingTimes(System.DayOfWeek,WorkingTime[])"/>
		public void SetNonWorking(DayOfWeek dayOfWeek)
		{
			this.AssertNotReadOnly();
			this._workingDays[(int)dayOfWeek] = new WorkingDay(this, false, dayOfWeek);
			this.OnChanged(EventArgs.Empty);
		}
		/// <summary>
		/// Returns the default working time pattern is a day of week is a working day.
		/// </summary>
		/// <param name="dayOfWeek"></param>
		/// <returns></returns>
		public bool IsWorkingDay(DayOfWeek dayOfWeek)
		{
			return GetWorkingDay(dayOfWeek).IsWorking;
		}
		/// <summary>
		/// This method returns the working time pattern if date is after midnight.
		/// </summary>
		/// <param name="date">specific working/non working day or period</param>
		/// <returns></returns>
		public bool IsWorkingDay(DateTime date)
		{
			return GetCalendarPeriod(date.Date).IsWorking;
		}
		/// <summary>
		/// Tests if the calendar has been modifed from its base calendar.
		/// This function is equivalent to testing if all working periods and working days
		/// are the same as the ones of its base calendar.
		/// </summary>
		/// <returns></returns>
		public bool IsModifiedFromBaseCalendar()
		{
			if (IsBaseCalendar)
				return false;

			for (int i = 0; i < 7; ++i)
			{
				if ((this._workingDays[i] != null) &&
					!_workingDays[i].Equals(this._baseCalendar._workingDays[i]))
					return true;
			}
			IList<Period> periodsArray = this.Periods;
			int nbPeriods = periodsArray.Count;
			for (int i = 0; i < nbPeriods; ++i)
			{
				if (!periodsArray[i].Standard)
					return true;
			}
			return false;
		}

		/// <summary>
		/// This method tests if date belongs to period which has been modified from its base calendar.
		/// </summary>
		/// <param name="date"></param>
		/// <returns></returns>
		public bool IsModifiedPeriod(DateTime date)
		{
			if (!IsBaseCalendar)
			{
				CalendarPeriod wp = GetCalendarPeriod(date.Date);
				// In a derived calendar, a date counts as modified only when it lies in its own
				// non-inherited Period.
				return wp is Period && !wp.Standard;
			}
			else
			{
				CalendarPeriod wp = GetCalendarPeriod(date.Date);
				return wp is Period;
			}
		}

		/// <summary>
		/// Tells whether a day of week still has is default working time pattern (8:00 - 12:00 13:00 - 17:00) from the base calendar.
		/// </summary>
		/// <param name="date"></param>
		/// <returns></returns>
		public bool IsDefaultWorkingDay(DateTime date)
		{
			if (!IsBaseCalendar)
			{
				return GetCalendarPeriod(date.Date).Standard;
			}
			else
			{
				CalendarPeriod wp = GetCalendarPeriod(date.Date);
				WorkingDay wd = wp as WorkingDay;
				if (wd != null)
					return IsStandard(wd.DayOfWeek);
				return HasStandardWorkingTimes(wp);
			}
		}
		private bool IsStandard(DayOfWeek dayOfWeek)
		{
			if (dayOfWeek == DayOfWeek.Saturday || dayOfWeek == DayOfWeek.Sunday)
				return !GetWorkingDay(dayOfWeek).IsWorking;
			else
			{
				WorkingDay wd = GetWorkingDay(dayOfWeek);
				return wd.IsWorking && HasStandardWorkingTimes(wd);
			}
		}
		public bool IsDefaultWorkingDay(DayOfWeek dayOfWeek)
		{
			if (!IsBaseCalendar)
			{
				return GetWorkingDay(dayOfWeek).Standard;
			}
			else
			{
				return IsStandard(dayOfWeek);
			}
		}

		/// <summary>
		/// Get working times starting after specified <paramref name="date"/>.
		/// </summary>
		/// <returns>returns default working day working time pattern (8:00-12:00 13:00-17:00) if date is a working day and all day long non working time pattern is date is a non working day</returns>
		public WorkingTime[] GetWorkingTimes(DateTime date)
		{
			CalendarPeriod wp = GetCalendarPeriod(date.Date);
			return wp.GetWorkingTimes();
		}

		/// <summary>
		/// Get working times for a day of week.
		/// </summary>
		public WorkingTime[] GetWorkingTimes(DayOfWeek dayOfWeek)
		{
			WorkingDay wd = GetWorkingDay(dayOfWeek);
			return wd.GetWorkingTimes();
		}

		/// <summary>
		/// Check that working times are well formed.
		/// </summary>
		/// <param name="times"></param>
		private static void CheckWorkingTimes(WorkingTime[] times)
		{
			if (times == null || times.Length == 0)
				throw new ArgumentException("working times should not be empty");
			// Working times must be in ascending order with a real gap between them. A start equal
			// to the previous end is rejected, so 8-12 followed by 12-17 throws.
			for (int i = 1; i < times.Length; ++i)
			{
				if (times[i].StartTime <= times[i - 1].EndTime)
					throw new ArgumentException("working times are badly specified");
			}
		}

		/// <summary>
		/// Set the working pattern for a day of week.
		/// </summary>
		/// <param name="dayOfWeek"></param>
		/// <param name="times"></param>
		public void SetWorkingTimes(DayOfWeek dayOfWeek, WorkingTime[] times)
		{
			this.AssertNotReadOnly();
			WorkingDay wd = new WorkingDay(this, true, dayOfWeek);
			if (times != null && times.Length != 0)
			{
				CheckWorkingTimes(times);
				wd.WorkingTimes.Clear();
				for (int i = 0; i < times.Length; ++i)
					wd.WorkingTimes.Add(times[i].Clone() as WorkingTime);
			}
			this._workingDays[(int)dayOfWeek] = wd;
			this.OnChanged(EventArgs.Empty);
		}
		internal static bool HasStandardWorkingTimes(CalendarPeriod wd)
		{
			if (wd.WorkingTimes.Count == 2)
			{
				WorkingTime wt = wd.WorkingTimes[0];
				// This compares TotalHours exactly, so only whole-hour bounds of 8-12 and 13-17
				// match.
				if (wt.StartTime.TotalHours == 8 &&
					wt.EndTime.TotalHours == 12)
				{
					wt = wd.WorkingTimes[1];
					if (wt.StartTime.TotalHours == 13 && wt.EndTime.TotalHours == 17)
						return true;
				}
			}
			return false;
		}
		/// <summary>
		/// Find out if the calendar period valid for this date has the default working time pattern.
		/// </summary>
		/// <param name="date"></param>
		/// <returns></returns>
		public bool HasStandardWorkingTimes(DateTime date)
		{
			return HasStandardWorkingTimes(GetCalendarPeriod(date.Date));
		}

		/// <summary>
		/// Find out if the calendar valid for this day of week has the default working time pattern.
		/// </summary>
		/// <param name="dayOfWeek"></param>
		/// <returns></returns>
		public bool HasStandardWorkingTimes(DayOfWeek dayOfWeek)
		{
			return HasStandardWorkingTimes(GetWorkingDay(dayOfWeek));
		}

		/// <summary>
		/// Rest day of week to its default pattern.
		/// The default pattern for Monday .. Friday is 8:00-12:00 13:00-17:00 and the default pattern for Saturday
		/// is non-working working.
		/// </summary>
		/// <param name="dow"></param>
		public void ResetToDefault(DayOfWeek dow)
		{
			this.AssertNotReadOnly();
			if (!IsDefaultWorkingDay(dow))
			{
				if (this.IsBaseCalendar)
				{
					this._workingDays[(int)dow] = WorkCalendar.CreateDefaultWorkingDay(this, dow);
					this._workingDays[(int)dow].Standard = true;
				}
				else
				{
					// Null in a derived calendar means this weekday is taken from the base
					// calendar again.
					this._workingDays[(int)dow] = null;
				}
				this.OnChanged(EventArgs.Empty);
			}
		}

		public bool IsDefaultDayOfWeek(DayOfWeek dayOfWeek)
		{
			if (this.IsBaseCalendar)
				return this._workingDays[(int)dayOfWeek].Standard;
			else
				return this._workingDays[(int)dayOfWeek] == null;
		}

		private void OnBaseCalendarChanged()
		{
			InheritBasePeriods();
			OnChanged(EventArgs.Empty);
		}

		private void InheritBasePeriods()
		{
			try
			{
				// Events are muted while periods are rebuilt, because the SetNonWorking and
				// SetWorkingTimes calls below would each raise Changed. The finally block turns
				// events back on even if rebuilding throws.
				this._disableevents = true;
				Period[] weekDays = new Period[Periods.Count];
				Periods.CopyTo(weekDays, 0);
				Periods.Clear();
				// The base calendar's exceptions are copied first as Standard periods. This
				// calendar's own periods are then applied over them, so local exceptions win where
				// they overlap. Without a base, inherited periods are just dropped.
				if (_baseCalendar != null)
				{
					foreach (Period p in _baseCalendar.Periods)
					{
						Period wp = (Period)p.Clone();
						wp.Standard = true;
						Periods.Add(wp);
					}
				}
				foreach (Period p in weekDays)
				{
					if (!p.Standard)
					{
						if (!p.IsWorking)
							SetNonWorking(p.StartDate, p.EndDate);
						else
						{
							WorkingTime[] wts = new WorkingTime[p.WorkingTimes.Count];
							p.WorkingTimes.CopyTo(wts, 0);
							SetWorkingTimes(p.StartDate, p.EndDate, wts);
						}
					}
				}
			}
			finally
			{
				this._disableevents = false;
			}
		}

		/// <summary>
		/// Throws exception if the calendar <see cref="IsPredefinedCalendar"/>.
		/// </summary>
		private void AssertNotReadOnly()
		{
			if (this.IsPredefinedCalendar)
				throw new InvalidOperationException("Changing this calendar is not allowed");
		}

		/// <summary>
		/// Get the default working day for the day of week of a given time.
		/// </summary>
		/// <param name="time"></param>
		/// <returns></returns>
		private WorkingDay GetWorkingDay(DateTime time)
		{
			return GetWorkingDay(time.DayOfWeek);
		}

		/// <summary>
		/// Get the default working day ending at a given time: the previous day if time is midnight.
		/// </summary>
		/// <param name="time"></param>
		/// <returns></returns>
		private WorkingDay GetWorkingDayBackward(DateTime time)
		{
			if (time == time.Date)
			{
				// At exactly midnight, the time closes the previous day. Sunday (0) wraps back to
				// Saturday (6).
				int index = (int)(time.DayOfWeek) - 1;
				if (index == -1)
					index = 6;
				return GetWorkingDay((DayOfWeek)(index));
			}
			else
			{
				return GetWorkingDay(time.DayOfWeek);
			}
		}

		/// <summary>
		/// Get the default working day for a given day of week (sunday == 0)
		/// </summary>
		/// <param name="dow"></param>
		/// <returns></returns>
		private WorkingDay GetWorkingDay(DayOfWeek dow)
		{
			// Null slots exist only in derived calendars, and then the base calendar always has
			// all seven days filled, since it must be a base calendar.
			WorkingDay wd = this._workingDays[(int)dow];
			if (wd == null)
				return _baseCalendar._workingDays[(int)dow];
			else
				return wd;
		}

		/// <summary>
		/// Return working period enclosing time.
		/// </summary>
		/// <param name="time">any date</param>
		/// <returns>null if no working period enclose this time</returns>
		private Period GetPeriod(DateTime time)
		{
			int nbWp = _periods.Count;
			if (nbWp == 0)
				return null;
			DateTime d = time.Date;
			for (int i = 0; i < nbWp; ++i)
			{
				Period wp = _periods[i];
				// Periods are sorted by date, so the scan stops at the first one that starts after
				// the date.
				if (d < wp.StartDate)
					break;
				if (d <= wp.EndDate)
					return wp;
			}
			return null;
		}
		private Period GetPeriodBackWard(DateTime time)
		{
			int nbWp = _periods.Count;
			if (nbWp == 0)
				return null;
			for (int i = 0; i < nbWp; ++i)
			{
				Period wp = _periods[i];
				// This lookup treats a period as running up to its EndDate plus one day at
				// midnight, and not including its own start instant. A backward search from a
				// period's start therefore falls to the earlier days.
				if (time <= wp.StartDate)
					break;
				if (time <= wp.EndDate.AddDays(1))
					return wp;
			}
			return null;
		}
		/// <summary>
		/// This method returns the working time pattern valid for a given date.
		/// </summary>
		/// <param name="time"></param>
		/// <returns></returns>
		internal CalendarPeriod GetCalendarPeriod(DateTime time)
		{
			CalendarPeriod result = GetPeriod(time);
			if (result != null)
				return result;
			return GetWorkingDay(this._calendar.GetDayOfWeek(time));
		}
		private static bool SameWorkingDays(WorkingDay[] wds, WorkingDay[] wds2)
		{
			for (int i = 0; i < 7; ++i)
			{
				if (wds[i] != null || wds2[i] != null)
				{
					if (wds[i] != null && wds2[i] == null)
						return false;
					if (wds[i] == null && wds2[i] != null)
						return false;
					if (!wds[i].Equals(wds2[i]))
						return false;
				}
			}
			return true;
		}
		private static bool SamePeriods(IList<Period> wps, IList<Period> wps2)
		{
			if (wps.Count != wps2.Count)
				return false;
			for (int i = 0; i < wps.Count; ++i)
			{
				if (!wps[i].Equals(wps2[i]))
					return false;
			}
			return true;
		}
		
		/// <summary>
		/// Returns true it obj equals this.
		/// </summary>
		/// <param name="obj"></param>
		/// <returns></returns>
		public bool Equals(WorkCalendar obj)
		{
			if (obj == this)
				return true;
			if (obj == null)
				return false;
			return obj._baseCalendar == _baseCalendar &&
				obj._name == _name &&
				SameWorkingDays(obj._workingDays, _workingDays) &&
                SamePeriods(obj._periods, _periods);
		}
	}
}
