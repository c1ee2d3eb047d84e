namespace ILOG.Controls.Gantt {
  using System;
  using System.Globalization;

  /// <summary>
  /// Extended DateTime format to handle special format.
  /// <see cref="IFormatProvider"/> and special patterns
  /// suitable for time frames.
  /// </summary>
  /// <remarks>After the standard formatting of the <see cref="DateTime"/>,
  /// the following patterns are replaced:
  /// <ul>
  /// <li> "YYY" and "YY" by the long and short half-year title and number </li>
  /// <li> "QQQ" and "QQ" by the long and short quarter title and number </li>
  /// <li> "WWW" and "WW" by the long and short week title and number </li>
  /// <li> "TTT" and "TT" by the AM/PM designator and its first letter </li>
  /// </ul>
  /// The minimum and maximum dates are rendered as a not available text.
  /// </remarks>
  public class ExtendedDateTimeFormatInfo : IFormatProvider, ICustomFormatter
  {
    #region Constructors


    /// <summary>
    /// "protected constructor"
    /// </summary>
    protected ExtendedDateTimeFormatInfo()
    {
    }

    /// <summary>
    /// Null culture means the current culture is read each time it is needed.
    /// </summary>
    internal ExtendedDateTimeFormatInfo(CultureInfo culture) {
      _delegate = culture;
    }

    #endregion

    #region Public members

    /// <summary>
    /// Returns a <c>ExtendedDateTimeFormatInfo</c> associated with  
    /// a <see cref="IFormatProvider"/> it is the provider
    /// that is currently in use.
    /// </summary>
    /// <param name="provider">Format specified</param>
    /// <returns>a formatInfo of <c>ExtendedDateTimeFormatInfo</c>.</returns>
    public static ExtendedDateTimeFormatInfo GetInstance(IFormatProvider provider) {
      if (provider != null) {
	object format = provider.GetFormat(typeof(ExtendedDateTimeFormatInfo));
	if (format != null) {
	  return (ExtendedDateTimeFormatInfo)format;
	}
	else {
	  CultureInfo culture = provider as CultureInfo;
	  if (culture != null)
	    return new ExtendedDateTimeFormatInfo(culture);
	}
      }
      return Instance;
    }
    /// <summary> Return this object for the formatter types, the culture for
    /// <see cref="CultureInfo"/>, or the culture's format object otherwise.
    /// Implementation of IFormatProvider.GetFormat.
    /// </summary>
    /// <param name="formatType">The type of format object requested
    /// </param>
    /// <returns>This object, the culture or the culture's format object.
    /// </returns>
    public virtual object GetFormat(Type formatType)
    {
      if (formatType == typeof(ICustomFormatter) ||
	  (formatType == typeof(ExtendedDateTimeFormatInfo)))
	return this;
      else if (formatType == typeof(CultureInfo)) {
	return CultureInfo;
      }
      return CultureInfo.GetFormat(formatType);
    }
    #endregion

    #region Private members

    private static readonly ExtendedDateTimeFormatInfo Instance =
	new ExtendedDateTimeFormatInfo(null);

    private CultureInfo CultureInfo
    {
      get
      {
	if (_delegate != null) {
	  return _delegate;
	} else {
	  return CultureInfo.CurrentCulture;
	}
      }
    }

    private static string HandleSpecialFormats(string text, DateTime time, CultureInfo culture)
    {
      DateTimeFormatInfo dateFormat = culture.DateTimeFormat;
      Calendar cal = culture.DateTimeFormat.Calendar;
      // Minimum and maximum dates are used as "no date" markers and are shown as not available
      // whatever the format.
      if (time == DateTime.MinValue || time == DateTime.MaxValue) {
	return ViewsResourceManager.GetString(culture, ViewsResourceManager.DateNA);
      }
      bool year = false;
      bool quarter = false;
      bool week = false;
      bool t = false;
      // The flags are taken from the already formatted text, so letters produced by standard
      // formatting, such as a month name with a capital Y, Q, W or T, also trigger replacement.
      foreach (char c in text.ToCharArray()) {
	if (c == 'Y') {
	  year = true;
	}
	else if (c == 'Q') {
	  quarter = true;
	}
	else if (c == 'W') {
	  week = true;
	}
	else if (c == 'T') {
	  t = true;
	}
      }
      if (year) {
	// n is months per half-year; with 12 months n is 6, so month 7 gives (7 + 5) / 6 = 2.
	int n = cal.GetMonthsInYear(cal.GetYear(time)) / 2;
	// The division is already integer, so the floor has no effect.
	int f = (int)Math.Floor((double)((cal.GetMonth(time) + n - 1) / n));
	// Triple patterns are replaced first; otherwise "YY" would match inside "YYY".
	text = text.Replace("YYY", ViewsResourceManager.GetString(culture,
						     ViewsResourceManager.HalfYearLongTitle) + " " + f);
	text = text.Replace("YY", ViewsResourceManager.GetString(culture,
						    ViewsResourceManager.HalfYearShortTitle) + f);
      }
      if (quarter) {
	// With 12 months n is 3, so month 5 gives (5 + 2) / 3 = quarter 2.
	int n = cal.GetMonthsInYear(cal.GetYear(time)) / 4;
	int f = (int)Math.Floor((double)((cal.GetMonth(time) + n - 1) / n));
	text =
	    text.Replace("QQQ",
	    ViewsResourceManager.GetString(culture,
				ViewsResourceManager.QuarterLongTitle) + " " + f);
	text =
	    text.Replace("QQ",
	    ViewsResourceManager.GetString(culture, ViewsResourceManager.QuarterShortTitle) + f);
      }
      if (week) {
	// Days since the culture's first day of week; the date is moved back to the start of its week,
	// clamped at tick 0.
	int n = ((int)time.DayOfWeek - (int)dateFormat.FirstDayOfWeek);
	if (n < 0) {
	  n = 7 + n;
	}
	if (n != 0) {
	  // 864000000000 ticks is one day.
	  long c = time.Ticks - (864000000000L) * n;
	  time = new DateTime(Math.Max(c, 0));
	}
	// 6.048e12 ticks is seven days; the week start is moved one week ahead, capped at the maximum
	// date.
	double c2 = time.Ticks + (6.048e12);
	DateTime d2 = (c2 <= DateTime.MaxValue.Ticks) ? new DateTime((long)c2) : DateTime.MaxValue;
	// If the following week is week 2, this week is reported as week 1 even when the calendar rule
	// would place it in the previous year.
	int w2 = (cal.GetWeekOfYear(d2, dateFormat.CalendarWeekRule, dateFormat.FirstDayOfWeek) == 2) ?
	    1 : cal.GetWeekOfYear(time, dateFormat.CalendarWeekRule, dateFormat.FirstDayOfWeek);
	text = text.Replace("WWW", ViewsResourceManager.GetString(culture,
						     ViewsResourceManager.WeekLongTitle) + " " + w2);
	text = text.Replace("WW", ViewsResourceManager.GetString(culture,
						    ViewsResourceManager.WeekShortTitle) + w2);
      }
      if (t) {
	// Designators come from the invariant culture, so they are always the invariant AM/PM text
	// regardless of the formatting culture.
	string d =
	    time.Hour >= 12 ? CultureInfo.InvariantCulture.DateTimeFormat.PMDesignator :
		 CultureInfo.InvariantCulture.
		 DateTimeFormat.AMDesignator;
	string c = d[0].ToString();
	text = text.Replace("TTT", d);
	// "TTT" is replaced before "TT" so the longer pattern is not split.
	text = text.Replace("TT", c);
      }
      return text;
    }

    #endregion

    private System.Globalization.CultureInfo _delegate;
    #region ICustomFormatter Members

    #region Format pattern methods

    /// <summary>
    /// Analyse the pattern string before the <see cref="DateTime"/> is formatted.
    /// The default processing simply returns it as is. You will most likely not need to
    /// override this method but rather the <see cref="ILOG.Controls.Gantt.ExtendedDateTimeFormatInfo.PostFormatDate"/> method.
    /// </summary>
    /// <param name="format">The pattern string to format.</param>
    /// <param name="time">The date to format</param>
    /// <param name="culture">The culture info that is being used</param>
    /// <returns>The default implementation returns the pattern as is.</returns>
    protected virtual string PreFormatDate(string format, DateTime time, CultureInfo culture)
    {
      return format;
    }

    /// <summary>
    /// Analyse the pattern string after the <see cref="DateTime"/> has been rendered  
    /// using the pattern. The default processing handles the extended formats.
    /// </summary>
    /// <param name="text">The rendered format string</param>
    /// <param name="time">The current formatted date</param>
    /// <param name="culture">The culture info that is being used</param>
    /// <returns>the <see cref="DateTime"/> string after post formatting operations.</returns>
    protected virtual string PostFormatDate(string text, DateTime time, CultureInfo culture)
    {
      return HandleSpecialFormats(text, time, culture);
    }

    /// <summary>
    /// Render an object according to the format string and the format provider
    /// that are given. Implementation of <c>ICustomFormatter.Format</c>.
    /// </summary>
    /// <param name="format">The format provided, can be a standard format pattern.</param>
    /// <param name="formatProvider">An <c>ExtendedDateTimeFormatInfo</c> or any other format 
    /// provider used in case none can be obtained from the argument.</param>
    /// <param name="arg">A <see cref="DateTime"/> to format.</param>
    /// <returns>The initial string after processing.</returns>
    public virtual string Format(string format, object arg, IFormatProvider formatProvider)
    {
      if (!(arg is DateTime)) {
	return String.Format(formatProvider, "{0}", arg);
      }
      CultureInfo culture = formatProvider as CultureInfo ??
	(formatProvider != null ? formatProvider.GetFormat(typeof(CultureInfo)) as CultureInfo
	 : null);
      if (culture == null) {
	culture = CultureInfo.CurrentCulture;
      }
      DateTime date = (DateTime)arg;
      string preFormat = PreFormatDate(format, date, culture);
      // Standard formatting uses the original provider, while post-processing uses the resolved
      // culture.
      string formatted = date.ToString(preFormat, formatProvider);
      return PostFormatDate(formatted, date, culture);
    }

    #endregion

    #endregion
  }
}
