/*
 * Checks the extended format helpers under the invariant culture: ExtendedDateTimeFormatInfo for
 * quarter, half-year and week titles, ExtendedTimeSpanFormatInfo for duration unit names, and the
 * parse and error paths of DateTimeTypeConverter.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using Xunit;

namespace ILOG.Controls.Gantt.Tests
{
    public class FormatInfoTests
    {
        private static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;

        [Fact]
        public void DateTitlesComeFromTheResources()
        {
            ExtendedDateTimeFormatInfo info = ExtendedDateTimeFormatInfo.GetInstance(Invariant);
            DateTime may = new DateTime(2026, 5, 12);

            // The number of letters picks the title length: QQQ gives the long "Quarter 2", QQ the
            // short "Q2", and YYY and YY do the same for half years.
            Assert.Equal("Quarter 2 2026", info.Format("QQQ yyyy", may, Invariant));
            Assert.Equal("Q2", info.Format("QQ", may, Invariant));
            Assert.Equal("Half 1", info.Format("YYY", may, Invariant));
            // Two months after May is July, in the second half year.
            Assert.Equal("H2", info.Format("YY", may.AddMonths(2), Invariant));
            Assert.Equal("Week 20", info.Format("WWW", may, Invariant));
            // DateTime.MinValue is formatted as "N/A" instead of a title.
            Assert.Equal("N/A", info.Format("QQ", DateTime.MinValue, Invariant));
        }

        [Fact]
        public void TimeSpanUnitsUseLongSingularPluralAndShortNames()
        {
            ExtendedTimeSpanFormatInfo info = ExtendedTimeSpanFormatInfo.GetInstance(Invariant);

            // DDD gives the long unit name, singular for one and plural otherwise; HH and MM give
            // short names.
            Assert.Equal("1 day", info.Format("d DDD", TimeSpan.FromDays(1), Invariant));
            Assert.Equal("3 days", info.Format("d DDD", TimeSpan.FromDays(3), Invariant));
            Assert.Equal("2h30min", info.Format("hHHmMM", new TimeSpan(2, 30, 0), Invariant));
            Assert.Equal("1 hour", info.Format("h HHH", TimeSpan.FromHours(1), Invariant));
            // For five hours the expected "5h" shows the zero day part is left out of the result.
            Assert.Equal("5h", info.Format("#d#DDhHH", TimeSpan.FromHours(5), Invariant));
        }

        [Fact]
        public void DateTimeTypeConverterParsesAndRejects()
        {
            TypeConverter converter = new DateTimeTypeConverter();

            // Surrounding spaces are accepted, and the invariant culture reads the date as
            // month/day/year.
            Assert.Equal(new DateTime(2026, 12, 14, 8, 30, 0), converter.ConvertFrom(null, Invariant, " 12/14/2026 08:30 "));
            FormatException e = Assert.Throws<FormatException>(() => converter.ConvertFrom(null, Invariant, "not a date"));
            Assert.Equal("cannot parse date time value", e.Message);
        }
    }
}
