/*
 * Converts between TimeSpan values and text that counts working time, where a day is a given
 * number of minutes rather than 24 hours. Without a converter parameter, Convert writes the span
 * as a count of days through PrettyTimeSpan, and ConvertBack reads a number with a localized unit
 * suffix through ParsePrettyTimeSpan; both use the public default lengths for a day, a week and a
 * month. With a parameter, Convert formats through ExtendedTimeSpanFormatInfo and ConvertBack uses
 * TimeSpan.Parse. A FormatException in either direction gives DependencyProperty.UnsetValue.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace ILOG.Controls.Gantt
{
    /// <summary>
    /// Convertor used to show the time span in a prettier way.
    /// </summary>
    public sealed class TimeSpanConverter : IValueConverter
    {
        /// <summary>
        /// 480 minutes makes an eight-hour working day, a 2400-minute week is five such days, and a
        /// month is 20 days, so one month comes to 9600 minutes, or 160 hours.
        /// </summary>
        public static readonly double DefaultMinutesPerDay = 480;
        public static readonly double DefaultMinutesPerWeek = 2400;
        public static readonly double DefaultDaysPerMonth = 20;
        
        public TimeSpanConverter()
        {
        }

        #region IValueConverter Members

        object IValueConverter.Convert(
            object value, Type targetType, object parameter, CultureInfo culture
        )
        {
            try
            {
                if (value != null && value.GetType() == targetType)
                    return value;

                ExtendedTimeSpanFormatInfo instance = ExtendedTimeSpanFormatInfo.GetInstance(culture);
                if (parameter != null)
                    return instance.Format((string)parameter, value, culture);

                // The unchecked cast expects a TimeSpan. A null value throws
                // NullReferenceException and a value of another type throws InvalidCastException,
                // and only FormatException is caught here.
                return PrettyTimeSpan(
                    (TimeSpan)value, culture,
                    TimeSpanConverter.DefaultMinutesPerDay,
                    TimeSpanConverter.DefaultMinutesPerWeek,
                    TimeSpanConverter.DefaultDaysPerMonth
                );
            }
            catch (FormatException)
            {
                return System.Windows.DependencyProperty.UnsetValue;
            }
        }

        object IValueConverter.ConvertBack(
            object value, Type targetType, object parameter, CultureInfo culture
        )
        {
            try
            {
                if (value != null && value.GetType() == targetType)
                    return value;

                // With a parameter the text is read in TimeSpan's standard format, not with unit
                // suffixes.
                return (parameter != null) ?
                    TimeSpan.Parse((string)value) :
                    ParsePrettyTimeSpan((string)value, culture,
                        TimeSpanConverter.DefaultMinutesPerDay,
                        TimeSpanConverter.DefaultMinutesPerWeek,
                        TimeSpanConverter.DefaultDaysPerMonth
                    );
            }
            catch (FormatException)
            {
                return System.Windows.DependencyProperty.UnsetValue;
            }
        }

        static double GetDoubleFromString(string s, string suffix, CultureInfo info)
        {
            // Only the suffix is cut off. A space left between the number and the unit is
            // accepted, because double.Parse with a format provider allows leading and trailing
            // white space, so "2 " parses as 2.
            s = s.Substring(0, s.Length - suffix.Length);
            return double.Parse(s, info);
        }

        /// <summary>
        /// Parses the pretty time span.
        /// </summary>
        /// <param name="s">The s.</param>
        /// <param name="info">The info.</param>
        /// <param name="minutesperday">The minutesperday.</param>
        /// <param name="minutesperweek">The minutesperweek.</param>
        /// <param name="dayspermonth">The dayspermonth.</param>
        public static TimeSpan ParsePrettyTimeSpan(
            string s, CultureInfo info, double minutesperday, double minutesperweek, double dayspermonth
        )
        {
            // Suffixes are tried in a fixed order and the first one that ends the text, ignoring
            // case, wins, so the order matters when one suffix is also the tail of another. With
            // the defaults, 2 followed by the days suffix gives 2 × 480 = 960 minutes, or 16
            // hours.
            string suffix = ViewsResourceManager.GetString(info, ViewsResourceManager.Hour);
            if (s.EndsWith(suffix, StringComparison.OrdinalIgnoreCase))
            {
                double hours = GetDoubleFromString(s, suffix, info);
                return TimeSpan.FromHours(hours);
            }
            suffix = ViewsResourceManager.GetString(info, ViewsResourceManager.Hours);
            if (s.EndsWith(suffix, StringComparison.OrdinalIgnoreCase))
            {
                double hours = GetDoubleFromString(s, suffix, info);
                return TimeSpan.FromHours(hours);
            }
            suffix = ViewsResourceManager.GetString(info, ViewsResourceManager.Day);
            if (s.EndsWith(suffix, StringComparison.OrdinalIgnoreCase))
            {
                double days = GetDoubleFromString(s, suffix, info);
                // Days, weeks and months use the working-time lengths passed in, not calendar
                // lengths, while hours convert directly.
                return TimeSpan.FromMinutes(days * minutesperday);
            }
            suffix = ViewsResourceManager.GetString(info, ViewsResourceManager.Days);
            if (s.EndsWith(suffix, StringComparison.OrdinalIgnoreCase))
            {
                double days = GetDoubleFromString(s, suffix, info);
                return TimeSpan.FromMinutes(days * minutesperday);
            }
            suffix = ViewsResourceManager.GetString(info, ViewsResourceManager.Week);
            if (s.EndsWith(suffix, StringComparison.OrdinalIgnoreCase))
            {
                double weeks = GetDoubleFromString(s, suffix, info);
                return TimeSpan.FromMinutes(weeks * minutesperweek);
            }
            suffix = ViewsResourceManager.GetString(info, ViewsResourceManager.Weeks);
            if (s.EndsWith(suffix, StringComparison.OrdinalIgnoreCase))
            {
                double weeks = GetDoubleFromString(s, suffix, info);
                return TimeSpan.FromMinutes(weeks * minutesperweek);
            }
            suffix = ViewsResourceManager.GetString(info, ViewsResourceManager.Month);
            if (s.EndsWith(suffix, StringComparison.OrdinalIgnoreCase))
            {
                double months = GetDoubleFromString(s, suffix, info);
                // Months are counted in working days: with the defaults, 1.5 months is 1.5 × 20 ×
                // 480 = 14400 minutes, or 240 hours.
                return TimeSpan.FromMinutes(months * dayspermonth * minutesperday);
            }
            suffix = ViewsResourceManager.GetString(info, ViewsResourceManager.Months);
            if (s.EndsWith(suffix, StringComparison.OrdinalIgnoreCase))
            {
                double months = GetDoubleFromString(s, suffix, info);
                return TimeSpan.FromMinutes(months * dayspermonth * minutesperday);
            }
            suffix = ViewsResourceManager.GetString(info, ViewsResourceManager.ShortHours);
            if (s.EndsWith(suffix, StringComparison.OrdinalIgnoreCase))
            {
                double hours = GetDoubleFromString(s, suffix, info);
                return TimeSpan.FromHours(hours);
            }
            suffix = ViewsResourceManager.GetString(info, ViewsResourceManager.ShortDays);
            if (s.EndsWith(suffix, StringComparison.OrdinalIgnoreCase))
            {
                double days = GetDoubleFromString(s, suffix, info);
                return TimeSpan.FromMinutes(days * minutesperday);
            }
            suffix = ViewsResourceManager.GetString(info, ViewsResourceManager.ShortWeeks);
            if (s.EndsWith(suffix, StringComparison.OrdinalIgnoreCase))
            {
                double weeks = GetDoubleFromString(s, suffix, info);
                return TimeSpan.FromMinutes(weeks * minutesperweek);
            }
            // Text with no known suffix is read as a plain number of days, so 3 gives 1440
            // minutes. Text that is not a number throws FormatException.
            return TimeSpan.FromMinutes(double.Parse(s, info) * minutesperday);
        }

        /// <summary>
        /// Formats the time span as a number of working days.
        /// </summary>
        /// <param name="ts">The ts.</param>
        /// <param name="info">The info.</param>
        public static string PrettyTimeSpan(
            TimeSpan ts, CultureInfo info,
            double minutesPerDay, double minutesPerWeek, double daysPerMonth
        )
        {
            // A null culture falls back to the current culture, both for the unit names and for
            // the number format.
            if (info == null)
                info = CultureInfo.CurrentCulture;

            string singularInfo = ViewsResourceManager.GetString(info, ViewsResourceManager.Day);
            string pluralInfo = ViewsResourceManager.GetString(info, ViewsResourceManager.Days);

            double minutes = ts.TotalMinutes;
            // Zero gets the plural unit directly, without formatting the number.
            if (minutes == 0)
                return "0 " + pluralInfo;

            // With the defaults, 720 minutes gives 1.5, and 100 minutes gives 0.2083…, written as
            // 0.21 because "0.##" keeps at most two decimals and drops trailing zeros. The
            // singular unit is used only when the unrounded quotient is exactly 1, as with 480
            // minutes.
            double value = minutes / minutesPerDay;
            return value.ToString("0.##", info) + " " + (value == 1 ? singularInfo : pluralInfo);
        }
        #endregion
    }
}
