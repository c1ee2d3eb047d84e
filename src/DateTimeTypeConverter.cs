// --------------------------------------------------------------------------------------------------------------------
// TypeConverters.cs
// ILOG.Controls.Gantt
// --------------------------------------------------------------------------------------------------------------------

using System;
using System.ComponentModel;
using System.Globalization;

namespace ILOG.Controls.Gantt
{
    ///<summary>
    /// Type converter to manage DateTime.
    ///</summary>
    public class DateTimeTypeConverter : TypeConverter
    {
        public DateTimeTypeConverter()
        {
        }

        /// <summary>
        /// Only strings are accepted as a source; ConvertFrom passes every other type to the base
        /// converter.
        /// </summary>
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return (sourceType == typeof(string));
        }

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            return (destinationType == typeof(string));
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value is string)
            {
                // Surrounding whitespace is removed before parsing, so " 1/2/2020 " and "1/2/2020"
                // parse the same way.
                string text = ((string)value).Trim();
                try
                {
                    if (culture == null)
                    {
                        // A null culture falls back to the invariant culture, which is the same
                        // fallback ConvertTo uses, so text that ConvertTo writes without a culture
                        // parses back here.
                        culture = CultureInfo.InvariantCulture;
                    }
                    // For a CultureInfo, GetFormat with this type returns its DateTimeFormatInfo;
                    // the parse on the culture itself below runs only if that lookup yields null.
                    DateTimeFormatInfo dateTimeInfo = (DateTimeFormatInfo)culture.GetFormat(typeof(DateTimeFormatInfo));
                    if (dateTimeInfo != null)
                    {
                        return DateTime.Parse(text, dateTimeInfo);
                    }
                    return DateTime.Parse(text, culture);
                }
                catch (FormatException)
                {
                    // The parse error is replaced with a fixed message, and neither the failing
                    // text nor the original exception is carried along.
                    throw new FormatException("cannot parse date time value");
                }
            }
            else
            {
                return base.ConvertFrom(context, culture, value);
            }
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if ((destinationType == typeof(string)) && (value is DateTime))
            {
                DateTime time = (DateTime)value;
                if (culture == null)
                {
                    culture = CultureInfo.InvariantCulture;
                }
                // ToString with a format provider writes the culture's general date and long time
                // pattern, which Parse with the same culture reads back.
                return time.ToString(culture);
            }
            // Values that are not a DateTime, and targets other than string, go to the base
            // converter.
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
