/*
 * Tests WorkCalendar: adding work durations that skip lunch, nights and weekends, finding the next
 * and previous working time, signed work between two times, derived calendars that override their
 * base on single days, calendars that work only in explicit periods, copying, and the errors for
 * an invalid base or edits to Standard.
 */
using System;
using Xunit;

namespace ILOG.Controls.Gantt.Tests
{
    public class WorkCalendarTests
    {
        // 2026-12-14 is a Monday; WorkCalendar.Standard works 8-12 and 13-17, Monday to Friday.
        private static readonly DateTime Monday = new DateTime(2026, 12, 14);
        /// <summary>
        /// Three days before Monday, so the weekend lies between the two fields.
        /// </summary>
        private static readonly DateTime Friday = new DateTime(2026, 12, 11);

        [Fact]
        public void AddCarriesWorkAcrossANightAndAWeekend()
        {
            WorkCalendar cal = WorkCalendar.Standard;
            // From Monday 8:00, nine work hours use Monday's eight (8-12 and 13-17) and one more
            // on Tuesday, ending at 9:00.
            Assert.Equal(Monday.AddDays(1).AddHours(9), cal.Add(Monday.AddHours(8), TimeSpan.FromHours(9)));
            // From Friday 15:00, two hours run to 17:00, the weekend is skipped and two more end
            // Monday at 10:00.
            Assert.Equal(Monday.AddHours(10), cal.Add(Friday.AddHours(15), TimeSpan.FromHours(4)));
        }

        [Fact]
        public void NextWorkingTimeAfterTheLastSlotIsTheNextWorkingMorning()
        {
            WorkCalendar cal = WorkCalendar.Standard;
            // 17:00 ends the day, so the next working time is the following morning; at 12:00 it
            // is the 13:00 afternoon start, and after Friday it is Monday morning.
            Assert.Equal(Monday.AddDays(1).AddHours(8), cal.NextWorkingTime(Monday.AddHours(17)));
            Assert.Equal(Monday.AddHours(13), cal.NextWorkingTime(Monday.AddHours(12)));
            Assert.Equal(Monday.AddHours(8), cal.NextWorkingTime(Friday.AddHours(17)));
        }

        [Fact]
        public void WorkBetweenCountsOnlyWorkingTimeAndIsSigned()
        {
            WorkCalendar cal = WorkCalendar.Standard;
            // Monday 8:00 to Tuesday 12:00 counts eight hours plus four.
            Assert.Equal(TimeSpan.FromHours(12), cal.WorkBetween(Monday.AddHours(8), Monday.AddDays(1).AddHours(12)));
            // The end lies before the start, so the work is negative: Friday 14-17 gives three
            // hours and Monday 8-10 two, five in all.
            Assert.Equal(TimeSpan.FromHours(-5), cal.WorkBetween(Monday.AddHours(10), Friday.AddHours(14)));
        }

        [Fact]
        public void DerivedCalendarOverridesItsBaseOnAChangedDay()
        {
            WorkCalendar cal = new WorkCalendar("Team", WorkCalendar.Standard);
            // Only that one Monday is changed; the following Monday and Standard itself keep their
            // working hours.
            cal.SetNonWorking(Monday, Monday);

            Assert.False(cal.IsWorkingDay(Monday));
            Assert.True(cal.IsWorkingDay(Monday.AddDays(7)));
            Assert.True(cal.IsModifiedPeriod(Monday));
            Assert.False(cal.IsModifiedPeriod(Monday.AddDays(7)));
            Assert.True(WorkCalendar.Standard.IsWorkingDay(Monday));
            // At 9:00 on the non-working Monday the next working time moves to Tuesday 8:00.
            Assert.Equal(Monday.AddDays(1).AddHours(8), cal.NextWorkingTime(Monday.AddHours(9)));
        }

        [Fact]
        public void WithoutWorkingWeekdaysPreviousWorkingTimeReachesAnEarlierPeriod()
        {
            // With a null base and all weekdays non-working, only the two Mondays given to
            // SetWorkingTimes can hold work, and the expected 17:00 shows their hours end then.
            WorkCalendar cal = new WorkCalendar("Periods only", null);
            for (int i = 0; i < 7; ++i)
                cal.SetNonWorking((DayOfWeek)i);
            cal.SetWorkingTimes(Monday, Monday, null);
            cal.SetWorkingTimes(Monday.AddDays(7), Monday.AddDays(7), null);

            // From the Thursday, the previous working time is the end of the first Monday's
            // period.
            Assert.Equal(Monday.AddHours(17), cal.PreviousWorkingTime(Monday.AddDays(3)));
            // At 7:00 the second Monday's work has not started, so the search goes back to the
            // first Monday's end.
            Assert.Equal(Monday.AddHours(17), cal.PreviousWorkingTime(Monday.AddDays(7).AddHours(7)));
        }

        [Fact]
        public void ABaseCalendarCopiesADerivedOneOverTheDefaultWeek()
        {
            WorkCalendar derived = new WorkCalendar("Team", WorkCalendar.Standard);
            derived.SetNonWorking(Monday, Monday);
            WorkCalendar copy = new WorkCalendar("Copy", null);
            // The copy keeps the derived calendar's non-working Monday and its base's hours, so
            // work resumes Tuesday at 8:00.
            copy.CopyFrom(derived);

            Assert.False(copy.IsWorkingDay(Monday));
            Assert.Equal(Monday.AddDays(1).AddHours(8), copy.NextWorkingTime(Monday.AddHours(9)));
        }

        [Fact]
        public void InvalidBaseAndChangesToAPredefinedCalendarThrow()
        {
            WorkCalendar derived = new WorkCalendar("Derived", WorkCalendar.Standard);
            // A calendar that already has a base cannot serve as one, and the predefined Standard
            // calendar rejects changes.
            Assert.Throws<ArgumentException>(() => new WorkCalendar("Other", derived));
            Assert.Throws<InvalidOperationException>(() => WorkCalendar.Standard.SetNonWorking(DayOfWeek.Monday));
        }
    }
}
