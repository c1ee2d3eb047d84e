using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;

namespace ILOG.Controls.Gantt
{

    /// <summary>
    /// Convertor dedicated to display a DateTime object as a formatted
    /// string.
    /// </summary>
    public sealed class DateTimeConverter : IValueConverter
    {
        /// <summary>
        /// For internal use only.
        /// </summary>
        public DateTimeConverter()
        {
        }

        #region IValueConverter Members

        object IValueConverter.Convert(
            object value, Type targetType, object parameter, CultureInfo culture
        )
        {
            try
            {
                // A value already of the target type, or of a nullable target's
                // underlying type (a DatePicker's SelectedDate), is returned unchanged.
                if (value != null && (value.GetType() == targetType
                    || value.GetType() == Nullable.GetUnderlyingType(targetType)))
                    return value;
                
                ExtendedDateTimeFormatInfo instance = ExtendedDateTimeFormatInfo.GetInstance(culture);
                // A null parameter is passed through to the formatter as a null format string.
                return instance.Format((string)parameter, value, culture);
            }
            catch (FormatException)
            {
                return DependencyProperty.UnsetValue;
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

                // Parsing follows the binding culture, matching how dates are displayed, so text
                // typed in that culture reads back correctly.
                return DateTime.Parse((string)value, culture);
            }
            catch (FormatException)
            {
                return DependencyProperty.UnsetValue;
            }
        }
        #endregion
    }
}
