/*
 * Models the working hours of a calendar as per-day lists of time slots and moves durations,
 * counted in ticks, across them. CalendarPeriod holds an ordered list of WorkingTime slots and the
 * single-day tick arithmetic: counting work between two instants, consuming a duration forward or
 * backward, and finding the next or previous slot boundary. WorkingDay applies that single-day
 * logic to one day of the week. Period covers a range of whole dates by handling the first day
 * with the slot logic, skipping whole days by multiplication, then finishing with the slot logic
 * again. WorkingPeriod is a read-only result holding copied slots, and WorkingTime validates and
 * stores one slot both as TimeSpans and as ticks from midnight.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace ILOG.Controls.Gantt
{
    // CalendarPeriod.
    // CalendarPeriod is the root class of a family of Period classes
    abstract class CalendarPeriod
    {
        protected WorkCalendar _calendar;
        /// <summary>
        /// Every slot loop below depends on this ordering. The forward loops stop at the first slot
        /// ending after the given time, and the backward loops stop at the first slot starting
        /// before it, so unsorted or overlapping slots would give wrong sums and boundaries.
        /// </summary>
        private IList<WorkingTime> _workingTimes;  // Must be in increasing order, non overlapping
        protected bool _isWorking;

        /// <summary>
        /// Set to true by the WorkingDay constructor when the owning calendar is a base calendar.
        /// </summary>
        private bool _standard;  // if true, CalendarPeriod is known to be a standard period like a weekened, used for optimization purposes

        /// <summary>
        /// A working period starts with two default slots, 8:00-12:00 and 13:00-17:00, which gives
        /// 8 hours of work per day. A non-working period starts with an empty list.
        /// </summary>
        public CalendarPeriod(WorkCalendar calendar, bool working)
        {
            _calendar = calendar;
            // An empty list corresponds to a complete non working day
            _workingTimes = new List<WorkingTime>(2); 
            _isWorking = working;
            if (working)
            {
                WorkingTime wt1 = new WorkingTime(TimeSpan.FromHours(8), TimeSpan.FromHours(12));
                WorkingTime wt2 = new WorkingTime(TimeSpan.FromHours(13), TimeSpan.FromHours(17));
                _workingTimes.Add(wt1);
                _workingTimes.Add(wt2);
            }
        }

        internal bool Standard
        {
            get
            {
                return _standard;
            }
            set
            {
                _standard = value;
            }
        }

        public System.Globalization.Calendar Calendar
        {
            get
            {
                // This is the System.Globalization.Calendar held by the owning WorkCalendar.
                // Period.Add uses it to advance by whole days.
                return _calendar._calendar;
            }
        }

        public bool IsWorking
        {
            get
            {
                return _isWorking;
            }
            set
            {
                _isWorking = value;
            }
        }

        // read-only is required for 1.1 persistence support
        public IList<WorkingTime> WorkingTimes
        {
            // Returns the live list rather than a copy, so changes made through it change this
            // period's slots.
            get
            {
                return _workingTimes;
            }
        }

        /// <summary>
        /// Each slot is cloned, so callers can alter the returned array without touching this
        /// period.
        /// </summary>
        public WorkingTime[] GetWorkingTimes()
        {
            WorkingTime[] times = new WorkingTime[_workingTimes.Count];
            int idx = 0;
            foreach (WorkingTime source in _workingTimes)
            {
                times[idx++] = (WorkingTime)source.Clone();
            }
            return times;
        }

        /// <summary>
        /// True only for a working period with exactly one slot running from 0 to
        /// WorkCalendar.OneDay. WorkingTime(TimeSpan.Zero, TimeSpan.Zero) builds such a slot,
        /// because its constructor turns a zero end into 24 hours.
        /// </summary>
        public bool Is24HoursWork()
        {
            if (!_isWorking)
            {
                return false;
            }
            if (_workingTimes.Count == 1)
            {
                WorkingTime time = _workingTimes[0];
                if (time._startTime == 0 && time._endTime == WorkCalendar.OneDay)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Sums the slot durations in ticks, so the default slots give 4h + 4h = 8h. A non-working
        /// period returns 0 whatever slots it holds.
        /// </summary>
        public long WorkInOneDay
        {
            get
            {
                if (!_isWorking)
                {
                    return 0L;
                }
                long sum = 0;
                int count = _workingTimes.Count;
                for (int idx = 0; idx < count; idx++)
                {
                    sum += _workingTimes[idx].Duration;
                }
                return sum;
            }
        }

        /// <summary>
        /// t1 and t2 must fall on the same date, or t2 must be exactly the midnight after t1's
        /// date; anything else, or t1 later than t2, throws ArgumentException. Returns the ticks of
        /// working time between the two instants.
        /// </summary>
        internal long WorkBetweenHours(DateTime t1, DateTime t2)
        {
            if (t1.Date != t2.Date)
            {
                if (t1.Date.AddDays(1) != t2)
                {
                    throw new ArgumentException();
                }
            }
            if (t1 > t2)
            {
                throw new ArgumentException();
            }

            if (!_isWorking || t1 == t2)
            {
                return 0L;
            }

            // d is midnight of t1, and time1 and time2 are offsets from it. time2 equals
            // WorkCalendar.OneDay when t2 is the next midnight.
            DateTime d = new DateTime(t1.Ticks - (t1.Ticks % WorkCalendar.OneDay)); // much fast since remove the time of day in one operation on ticks 
            long time1 = (t1 - d).Ticks;
            long time2 = (t2 - d).Ticks;
            long sum = 0;

            int slotCount = _workingTimes.Count;
            for (int n = 0; n < slotCount; n++)
            {
                WorkingTime slot = _workingTimes[n];
                long startTime = slot._startTime;
                long endTime = slot._endTime;

                // Slots that end at or before time1 are skipped. Example with the default slots,
                // 10:00 to 14:00: the first slot adds 12-10 = 2h and time1 becomes 12:00. The
                // second slot moves time1 up to 13:00, time2 = 14:00 lies inside it, so 1h is
                // added and the loop stops, giving 3h.
                if (time1 < endTime)
                {
                    if (time1 < startTime)
                    {
                        time1 = startTime;
                    }

                    // When time2 falls in a gap before this slot, it is clamped to the slot start.
                    // The slot then adds time2 - time1 = 0 and the loop ends.
                    if (time2 < startTime)
                    {
                        time2 = startTime;
                    }

                    if (time2 <= endTime)
                    {
                        sum += time2 - time1;
                        break;
                    }

                    sum += endTime - time1;
                    time1 = endTime;
                }
            }
            return sum;
        }

        /// <summary>
        /// Consumes duration from the working slots of time's day, starting at time, and leaves the
        /// unconsumed rest in duration. Example with the default slots, 11:00 plus 3h: the first
        /// slot gives 1h (res 12:00) and the second gives 2h from 13:00, returning 15:00 with
        /// duration 0. If duration is still left, the result is the end of the last slot used. If
        /// no slot lies after time, res keeps its initial value and the next midnight is returned.
        /// </summary>
        internal DateTime AddWorkInDay(DateTime time, ref long duration)
        {
            Debug.Assert(duration >= 0);
            if (duration == 0)
            {
                return time;
            }

            long ticks = time.Ticks;
            long baseDate = ticks - (ticks % WorkCalendar.OneDay); // much fast since remove the time of day in one operation on ticks
            // For a non-working day this returns the next midnight and leaves duration untouched.
            if (!_isWorking)
            {
                return new DateTime(baseDate + WorkCalendar.OneDay); // hum, should not happen
            }
            long d = ticks - baseDate;
            long res = WorkCalendar.OneDay;
            bool first = true;
            int sCount = _workingTimes.Count;
            for (int n = 0; n < sCount; n++)
            {
                WorkingTime slot = _workingTimes[n];
                long startTime = slot._startTime;
                // Only the first slot that can be used is started at d itself, or at the slot
                // start if d lies in the gap before it. Every later slot is consumed from its own
                // start.
                if (first)
                {
                    if (d > slot._endTime)
                    {
                        continue;
                    }
                    first = false;
                    if (d < startTime)
                    {
                        d = startTime;
                    }
                }
                else
                {
                    d = startTime;
                }
                if (duration != 0)
                {
                    long w = slot._endTime - d;
                    if (duration < w)
                    {
                        w = duration;
                    }
                    duration -= w;
                    res = d + w;
                }
                if (duration == 0)
                {
                    break;
                }
            }
            return new DateTime(baseDate + res);
        }

        /// <summary>
        /// Mirrors AddWorkInDay, going backward from time through the slots in reverse order.
        /// Example with the default slots, 15:00 minus 3h: the second slot gives 15-13 = 2h (res
        /// 13:00), then the first slot gives 1h back from 12:00, returning 11:00. If no slot lies
        /// before time, res stays 0 and midnight of the day is returned.
        /// </summary>
        internal DateTime RemoveWorkInDay(DateTime time, ref long duration)
        {
            Debug.Assert(duration >= 0);
            if (duration == 0)
            {
                return time;
            }
            if (!_isWorking)
            {
                // For a non-working day this returns midnight of time's date and leaves duration
                // untouched.
                return time.Date; // hum, should not happen
            }
            DateTime day = time.Date;
            long d = (time - day).Ticks;
            // An instant exactly at midnight is treated as the end of the previous day, so removal
            // starts from that day's last slot rather than finding no work before 0:00.
            if (d == 0)
            {
                d = WorkCalendar.OneDay;
                day = day.AddDays(-1);
            }
            long res = 0;
            bool first = true;
            for (int n = _workingTimes.Count - 1; n >= 0; n--)
            {
                WorkingTime wt = _workingTimes[n];
                if (first)
                {
                    if (d <= wt._startTime)
                    {
                        continue;
                    }
                    first = false;
                    if (d > wt._endTime)
                    {
                        d = wt._endTime;
                    }
                }
                else
                {
                    d = wt._endTime;
                }
                if (duration != 0)
                {
                    long w = d - wt._startTime;
                    if (duration < w)
                    {
                        w = duration;
                    }
                    duration -= w;
                    res = d - w;
                }
                if (duration == 0)
                {
                    break;
                }
            }
            return day.AddTicks(res);
        }

        // crossing WT BEGIN

        // id d is in a WT, this function return d
        // if d is not in a WT, this function return the beginning of the next WT
        // if d i outside the working time of the day, reurn 0:00 of next day
        // working is set to true if date <= return value.
        internal DateTime NextWorkingTimeFromWT(DateTime dateTime, out bool working)
        {
            // An instant equal to a slot's end does not count as inside that slot, because the
            // test is d < end. An empty slot list gives working = false and the next midnight.
            long ticks = dateTime.Ticks;
            long baseTime = ticks - (ticks % WorkCalendar.OneDay); // much fast since remove the time of day in one operation on ticks
            long d = ticks - baseTime;
            int cnt = _workingTimes.Count;
            for (int n = 0; n < cnt; n++)
            {
                WorkingTime slot = _workingTimes[n];
                if (d < slot._endTime)
                {
                    working = true;
                    long t2 = slot._startTime;
                    if (d < t2)
                    {
                        return new DateTime(baseTime + t2);
                    }
                    return dateTime;
                }
            }
            working = false;
            return new DateTime(baseTime + WorkCalendar.OneDay);
        }

        /// <summary>
        /// Finds the first slot ending after d. If d lies before that slot's start, d is already
        /// non-working and is returned. Otherwise the slot's end is returned. nonworking is true in
        /// both cases. If d is past every slot, d is returned unchanged.
        /// </summary>
        internal DateTime NextNonWorkingTimeFromWT(DateTime d, out bool nonworking)
        {
            DateTime day = d.Date;
            TimeSpan dts = d - day;
            foreach (WorkingTime w in _workingTimes)
            {
                if (dts < w.EndTime)
                {   
                    nonworking = true;
                    if (dts < w.StartTime)
                    {
                        return d;
                    }
                    return day + w.EndTime;
                }
            }
            if (_workingTimes[_workingTimes.Count - 1]._endTime == WorkCalendar.OneDay)
            {
                nonworking = false;
            }
            else
            {
                nonworking = true;
            }
            return d;
        }

        /// <summary>
        /// Mirrors NextWorkingTimeFromWT, going backward, and treats midnight as the end of the
        /// previous day. It scans from the last slot for one that starts before dts. Example with
        /// the default slots at 12:30: the 13:00 slot is skipped, and the 8:00 slot ends at or
        /// before 12:30, so 12:00 is returned with working = true. If no slot starts before dts,
        /// working is false and the start of that day is returned.
        /// </summary>
        internal DateTime PreviousWorkingTimeFromWT(DateTime d, out bool working)
        {
            long ticks = d.Ticks;
            long baseTime = ticks - (ticks % WorkCalendar.OneDay); // much fast since remove the time of day in one operation on ticks
            long dts = ticks - baseTime;
            if (dts == 0)
            {
                dts = WorkCalendar.OneDay;
                baseTime -= WorkCalendar.OneDay;
            }
            for (int n = _workingTimes.Count - 1; n >= 0; n--)
            {
                WorkingTime wt = _workingTimes[n];
                if (dts > wt._startTime)
                {
                    working = true;
                    if (dts >= wt._endTime)
                    {
                        return new DateTime(baseTime + wt._endTime);
                    }
                    return d;
                }
            }
            working = false;
            return new DateTime(baseTime);
        }


        // crossing WT END

        internal bool SameWorkingTimes(CalendarPeriod p)
        {
            // The slots are compared index by index, so two periods match only when they have the
            // same slots in the same order. The sorted-list rule makes this the same as comparing
            // the sets of slots.
            int cnt = _workingTimes.Count;
            if (cnt != p.WorkingTimes.Count)
            {
                return false;
            }
            for (int idx = 0; idx < cnt; idx++)
            {
                WorkingTime wt1 = _workingTimes[idx];
                WorkingTime wt2 = p._workingTimes[idx];
                if (wt1.StartTime != wt2.StartTime ||
                    wt1.EndTime != wt2.EndTime)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// MemberwiseClone shares the calendar reference and copies the flags. The slot list is
        /// then replaced by a new list of cloned slots, so editing the clone's WorkingTimes leaves
        /// this period unchanged. WorkingDay and Period inherit this behaviour.
        /// </summary>
        public virtual object Clone()
        {
            CalendarPeriod result = (CalendarPeriod)MemberwiseClone();
            result._workingTimes = new List<WorkingTime>(2);
            foreach (WorkingTime times in _workingTimes)
            {
                result._workingTimes.Add(times.Clone() as WorkingTime);
            }
            return result;
        }

        // Add is the central method for achieving the WorkUnit calculation
        internal abstract DateTime Add(DateTime time, ref long duration);
        // Remove is the central method for achieving the WorkUnit calculation
        internal abstract DateTime Remove(DateTime time, ref long duration);
        /// <summary>
        /// Each subclass counts the ticks of work between two instants in its own coverage: one day
        /// for WorkingDay, a date range for Period.
        /// </summary>
        internal abstract long WorkBetween(DateTime time, DateTime end);
    }

    /// <summary>
    /// Holds the hours for one day of the week. Add, Remove and WorkBetween delegate to the
    /// single-day helpers, so Add stops at the end of the day's slots and leaves the remainder in
    /// duration for the caller.
    /// </summary>
    sealed class WorkingDay : CalendarPeriod
    {
        // Working in the day.
        private DayOfWeek _day;

        public WorkingDay(WorkCalendar calendar, bool working, DayOfWeek day)
            : base(calendar, working)
        {
            _day = day;
            if (calendar.IsBaseCalendar)
            {
                // In a base calendar the standard days of week are standard periods 
                Standard = true;
            }
        }

        public DayOfWeek DayOfWeek
        {
            get
            {
                return _day;
            }
        }

        /// <summary>
        /// Two days are equal when their working flag, day of week and slot times all match.
        /// </summary>
        public override bool Equals(object obj)
        {
            WorkingDay other = obj as WorkingDay;
            return other != null && (other._isWorking == _isWorking && (other._day == _day && SameWorkingTimes(other)));
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        internal override long WorkBetween(DateTime time, DateTime end)
        {
            return WorkBetweenHours(time, end);
        }

        internal override DateTime Add(DateTime time, ref long duration)
        {
            return AddWorkInDay(time, ref duration);
        }

        internal override DateTime Remove(DateTime time, ref long duration)
        {
            return RemoveWorkInDay(time, ref duration);
        }
    }

    /// <summary>
    /// <see cref="WorkingPeriod"/> is an information object that represents a
    /// contiguous work slot or non work slot in a <see cref="WorkCalendar"/>.
    /// <para/>
    /// A <see cref="WorkingPeriod"/> is said to be
    /// a work one (<see cref="IsWorking"/> returns <c>true</c>) or a non work one (<see cref="IsWorking"/> returns <c>false</c>),
    /// with regards to the calendar it belongs to.
    /// </summary>
    /// <seealso cref="WorkCalendar"/>
    public class WorkingPeriod
    {
        private DateTime _startDate;
        private DateTime _endDate;
        private bool _working;
        private WorkingTime[] _times;

        // not public ctor since users don't have to create them
        internal WorkingPeriod(DateTime start, DateTime end, bool working, WorkingTime[] times)
        {
            // The array and each slot are copied, so later changes to the caller's slots do not
            // reach this object. A null array is kept as null, and GetWorkingTimes reports it as
            // an empty array.
            if (times != null)
            {
                _times = (WorkingTime[])times.Clone();
                for (int i = 0; i < _times.Length; i++)
                {
                    _times[i] = (WorkingTime)_times[i].Clone();
                }
            }
            _startDate = start;
            _endDate = end;
            _working = working;
        }

        /// <summary>
        /// <c>true</c> if <c>this</c> <see cref="WorkingPeriod"/> is a work one
        /// with regards to the calendar it belongs to,
        /// <b>false</b> if <c>this</c> <see cref="WorkingPeriod"/> is a non work one.
        /// </summary>
        /// <seealso cref="WorkCalendar"/>
        public bool IsWorking
        {
            get
            {
                return _working;
            }
        }

        /// <summary>
        /// Returns the working times of this <see cref="WorkingPeriod"/>.
        /// <para/>
        /// If no working times were given, the method returns an empty array.
        /// </summary>
        public WorkingTime[] GetWorkingTimes()
        {
            if (_times == null)
            {
                return new WorkingTime[0];
            }
            // A fresh array of cloned slots is returned on each call.
            WorkingTime[] res = (WorkingTime[])_times.Clone();
            for (int i = 0; i < _times.Length; i++)
            {
                res[i] = (WorkingTime)res[i].Clone();
            }
            return res;
        }

        /// <summary>
        /// Returns the end date of <c>this</c> <see cref="WorkingPeriod"/>.
        /// </summary>
        public DateTime EndDate
        {
            get
            {
                return _endDate;
            }
        }

        /// <summary>
        /// Returns the start date of <c>this</c> <see cref="WorkingPeriod"/>.
        /// </summary>
        public DateTime StartDate
        {
            get
            {
                return _startDate;
            }
        }
    }

    /// <summary>
    /// Covers whole dates from the start date to the end date inclusive, and every day in it has
    /// the same slots. The constructor drops the time of day, so a range from one date to the date
    /// two days later has NumberOfDays = 3.
    /// </summary>
    sealed class Period : CalendarPeriod
    {
        private DateTime _startDate;
        private DateTime _endDate;

        public Period(WorkCalendar calendar, bool working, DateTime start, DateTime end)
            : base(calendar, working)
        {
            _startDate = start.Date;
            _endDate = end.Date;
            if (_endDate < _startDate)
            {
                throw new ArgumentException("start date after end date");
            }
        }

        /// <summary>
        /// Example: 3 days × 8h of default slots gives 24h of work.
        /// </summary>
        internal long Work()
        {
            if (!_isWorking)
            {
                return 0L;
            }
            int nod = NumberOfDays;
            return nod * WorkInOneDay;
        }

        private int NumberOfDays
        {
            get
            {
                return (_endDate - _startDate).Days + 1;
            }
        }

        /// <summary>
        /// start must be on or after the start date, and end must be on or before the midnight
        /// following the end date. The count is split into the partial first day up to midnight,
        /// the whole middle days multiplied by WorkInOneDay, and the last day from its midnight.
        /// Example with the default slots, day 1 10:00 to day 3 14:00: 6h + 8h + 5h = 19h.
        /// </summary>
        internal override long WorkBetween(DateTime start, DateTime end)
        {
            if (start > end || start < _startDate || end > _endDate.AddDays(1))
            {
                throw new ArgumentException();
            }
            if (start == end || !_isWorking)
            {
                return 0L;
            }

            long result;
            DateTime date2 = end.Date;
            DateTime date1 = start.Date;
            if (date2 == date1)
            {
                result = WorkBetweenHours(start, end);
            }
            else
            {
                // WorkBetweenHours accepts the next midnight as an end, which is what lets the
                // first day be counted up to date1.AddDays(1).
                result = WorkBetweenHours(start, date1.AddDays(1));
                int nod = (date2 - date1).Days - 1;
                if (nod > 0)
                {
                    result += nod * WorkInOneDay;
                }
                result += WorkBetweenHours(date2, end);
            }
            return result;
        }

        /// <summary>
        /// time must lie between the start date and the midnight after the end date, or
        /// InvalidOperationException is thrown. A non-working period jumps to that midnight with
        /// duration unchanged, so the caller can carry the remainder on. A non-zero duration on
        /// return means this period ran out of work.
        /// </summary>
        internal override DateTime Add(DateTime time, ref long duration)
        {
            if (time < _startDate)
            {
                throw new System.InvalidOperationException();
            }
            if (time > _endDate.AddDays(1))
            {
                throw new System.InvalidOperationException();
            }

            if (duration == 0)
            {
                return time;
            }

            if (!_isWorking)
            {
                return _endDate.AddDays(1);
            }
            time = AddWorkInDay(time, ref duration);
            if (duration == 0)
            {
                return time;
            }
            // days is the number of whole dates left in the range after the date that AddWorkInDay
            // ended on. If there are none, the remainder is returned to the caller.
            int days = (_endDate - time.Date).Days;
            if (days <= 0)
            {
                return time;
            }
            long value = WorkInOneDay;
            // Example: with 20h left and 8h days, numberofDays = 2, capped at days. time then
            // moves 2 calendar days through the Globalization calendar, and duration drops by 16h.
            int numberofDays = (int)(duration / value);
            int day = Math.Min(numberofDays, days);
            if (day != 0)
            {
                time = _calendar._calendar.AddDays(time, day);
                duration -= value * day;
                days -= day;
            }
            if (duration != 0 && days != 0)
            {
                time = AddWorkInDay(time, ref duration);
            }
            return time;
        }

        /// <summary>
        /// Mirrors Add going backward. A non-working period returns its start date with duration
        /// unchanged. Whole days are stepped back with DateTime.AddDays rather than through the
        /// Globalization calendar.
        /// </summary>
        internal override DateTime Remove(DateTime time, ref long duration)
        {
            if (time > _endDate.AddDays(1))
            {
                throw new System.InvalidOperationException();
            }
            if (time < _startDate)
            {
                throw new System.InvalidOperationException();
            }
            if (duration == 0)
            {
                return time;
            }
            if (!IsWorking)
            {
                return _startDate;
            }
            time = RemoveWorkInDay(time, ref duration);
            if (duration == 0)
            {
                return time;
            }
            // days counts the whole dates between the date reached and the start date. If it is
            // zero, the remainder goes back to the caller.
            int days = (time.Date - _startDate).Days;
            if (days == 0)
            {
                return time;
            }
            long value = WorkInOneDay;
            int numberofDays = (int)(duration / value);
            int day = Math.Min(numberofDays, days);
            if (day != 0)
            {
                time = time.AddDays(-day);
                duration -= value * day;
                days -= day;
            }
            if (duration != 0 && days != 0)
            {
                time = RemoveWorkInDay(time, ref duration);
            }
            return time;
        }

        public DateTime EndDate
        {
            get
            {
                return _endDate;
            }
            set
            {
                _endDate = value;
            }
        }

        public DateTime StartDate
        {
            get
            {
                return _startDate;
            }
            set
            {
                _startDate = value;
            }
        }

        public bool Intersects(Period p)
        {
            return this.Intersects(p.StartDate, p.EndDate);
        }

        /// <summary>
        /// Only dates are compared, and both ends are inclusive. A range that ends on this period's
        /// start date therefore intersects it.
        /// </summary>
        public bool Intersects(DateTime start, DateTime end)
        {
            return start.Date <= _endDate && end.Date >= _startDate;
        }

        public override object Clone()
        {
            // The base Clone gives the copy its own slot list.
            Period res = (Period)base.Clone();
            return res;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Equal when the working flag, both dates and the slot times match.
        /// </summary>
        public override bool Equals(object obj)
        {
            Period other = obj as Period;
            return other != null && (other._isWorking == _isWorking && other._endDate.Equals(_endDate) && other._startDate.Equals(_startDate) && other.SameWorkingTimes(this));
        }
    }

    // WorkingTime
    //
    // Working time is the period of working time during the day
    // for example 8:00-12:00
    //  
    public class WorkingTime
    {
        /// <summary>
        /// These are offsets in ticks from midnight. CalendarPeriod's loops read them directly
        /// instead of going through the TimeSpan properties.
        /// </summary>
        internal long _startTime;
        internal long _endTime;
        internal long _duration;
        private TimeSpan _start;
        private TimeSpan _end;

        /// <summary>
        /// A zero end time means the end of the day, so (18h, Zero) is the slot 18:00-24:00. The
        /// start must come before the end, and neither may exceed 24 hours. _duration is computed
        /// once here and read by WorkInOneDay.
        /// </summary>
        public WorkingTime(TimeSpan startTime, TimeSpan endTime)
        {
            if (endTime == TimeSpan.Zero)
            {
                endTime = TimeSpan.FromHours(24);
            }
            if (startTime >= endTime)
            {
                throw new ArgumentException("startTime cannot be bigger or equal to  endTime");
            }
            if (startTime.TotalHours > 24)
            {
                throw new ArgumentException("startTime does not specify an hour");
            }
            if (endTime.TotalHours > 24)
            {
                throw new ArgumentException("endTime does not specify an hour");
            }
            _start = startTime;
            _end = endTime;
            _startTime = startTime.Ticks;
            _endTime = endTime.Ticks;
            _duration = _endTime - _startTime;
        }

        internal long Duration
        {
            get
            {
                return _duration;
            }
        }

        public TimeSpan StartTime
        {
            get
            {
                return _start;
            }
        }

        public TimeSpan EndTime
        {
            get
            {
                return _end;
            }
        }

        /// <summary>
        /// All fields hold values, so the copy is independent of this slot.
        /// </summary>
        public virtual object Clone()
        {
            return MemberwiseClone();
        }
    }
}
