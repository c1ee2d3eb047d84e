namespace ILOG.Controls.Gantt {
  using System;
  using System.Globalization;
  using System.Text;

  /// <summary>
  /// Extended format of a <see cref="TimeSpan"/>. The "#" option
  /// removes the following format item when it is not significant.
  /// </summary>
  /// <remarks>
  /// You can use the following format items for time spans:
  /// <ul>
  /// <li> "d" stands for days </li>
  /// <li> "h" stands for hours </li>
  /// <li> "m" stands for minutes </li>
  /// <li> "s" stands for seconds </li>
  /// <li> "l" stands for milliseconds </li>
  /// </ul>
  /// Repeating a lower-case item pads the value with zeros.
  /// The upper-case items ("D", "H", "M", "S", "L") are replaced by the unit name:
  /// doubled, the short name; tripled, the long name (plural when the value is greater than 1);
  /// single, a separator.
  /// <p>
  /// Prefixing a format item with "#" removes it when its value is not significant.
  /// </p>
  /// <p>
  /// A single-character format is expanded to one of the predefined
  /// formats "d", "D", "t", "T", "m", "f", "F", "g" or "G". An empty format is
  /// handled as "G".
  /// </p>
  /// </remarks>
  public class ExtendedTimeSpanFormatInfo : IFormatProvider, ICustomFormatter
  {
    #region Public members
  
    /// <summary>
    /// Constructs a <see cref="ExtendedTimeSpanFormatInfo"/> based on the culture given
    /// as argument.
    /// </summary>
    private ExtendedTimeSpanFormatInfo(CultureInfo culture)
    {
      _delegate = culture;
    }

    /// <summary>
    /// Returns a <c>ExtendedTimeSpanFormatInfo</c> based on the provider
    /// that is currently in use.
    /// </summary>
    /// <param name="provider">The format provider</param>
    /// <returns>a formatInfo of <c>ExtendedTimeSpanFormatInfo</c>.</returns>
    public static ExtendedTimeSpanFormatInfo GetInstance(IFormatProvider provider) {
      // Order of lookup: a formatter the provider already exposes, then a new one wrapping a
      // CultureInfo, then the shared instance that follows the current culture.
      if (provider != null) {
	object format = provider.GetFormat(typeof(ExtendedTimeSpanFormatInfo));
	if (format != null) {
	  return (ExtendedTimeSpanFormatInfo)format;
	}
	else {
	  if (provider is CultureInfo) {
	    return new ExtendedTimeSpanFormatInfo(provider as CultureInfo);
	  }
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
      if ((formatType == typeof(ICustomFormatter)) || (formatType == typeof(ExtendedTimeSpanFormatInfo)))
	return this;
      else if (formatType == typeof(CultureInfo)) {
	return CultureInfo;
      }
      else
	return CultureInfo.GetFormat(formatType);
    }
    #endregion
    #region Private members
    /// <summary>
    /// Characters treated as format items; anything else except '#' is copied to the output as a
    /// literal.
    /// </summary>
    private const string TOKENS = "dhmslDHMSL";

    /// <summary>
    /// Null culture makes this shared instance read CultureInfo.CurrentCulture on every use.
    /// </summary>
    private static readonly ExtendedTimeSpanFormatInfo Instance = new ExtendedTimeSpanFormatInfo(null);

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

    private static readonly string[] DAYS = new string[] {
      ViewsResourceManager.ShortDays, ViewsResourceManager.Day, ViewsResourceManager.Days
    };
    private static readonly string[] HOURS = new string[] {
      ViewsResourceManager.ShortHours, ViewsResourceManager.Hour, ViewsResourceManager.Hours
    };
    private static readonly string[] MINUTES = new string[] {
      ViewsResourceManager.ShortMinutes, ViewsResourceManager.Minute, ViewsResourceManager.Minutes
    };
    private static readonly string[] SECONDS = new string[] {
      ViewsResourceManager.ShortSeconds, ViewsResourceManager.Second, ViewsResourceManager.Seconds
    };
    private static readonly string[] MILLISECONDS = new string[] {
      ViewsResourceManager.ShortMilliseconds,
      ViewsResourceManager.Millisecond, ViewsResourceManager.Milliseconds
    };
    private CultureInfo _delegate;

    #region inherited formatProvider methods

    /// <summary>
    /// Predefined single-letter formats; any other letter is returned unchanged and processed as a
    /// custom pattern of one character.
    /// </summary>
    private static string ExpandPredefinedFormat(char format, ExtendedTimeSpanFormatInfo formatProvider)
    {
      switch (format) {
      case 'd':
	return "d DD";
      case 'D':
	return "d DDD";
      case 't':
	return "hh:mm";
      case 'T':
	return "hh:mm:ss";
      case 'm':
	return "d DDD hhHHmmMMssSS";
      case 'f':
	return "dd:hh:mm:ss";
      case 'F':
	return "d DDD hh HHH mm MMM ss SSS";
      case 'g':
	return "#d#D#DD#D#h#HH#m#MM";
      case 'G':
	return "#d#D#DDD#D#h#HH#m#MM#s";
      default:
	return format.ToString();
      }
    }

    /// <summary>
    /// Count is the run length of the token; 2 to 4 give zero padding, and for upper-case tokens 2
    /// selects the short name and 3 the singular long name.
    /// </summary>
    private static string FormatTimeSpanToken(CultureInfo culture, TimeSpan duration, char token,
                                              int count, bool removeNonSignificant)
    {
      string zeroFormat = "";

      switch (count) {
      case 2:
	zeroFormat = "00";
	break;
      case 3:
	zeroFormat = "000";
	break;
      case 4:
	zeroFormat = "0000";
	break;
      }
      // Runs longer than 3 use the long name, so the index into the name arrays stays in range.
      if (count > 3)
	count = 3;
      switch (token) {
      case 'd':
	if (!removeNonSignificant || duration.Days != 0)
	  return duration.Days.ToString(zeroFormat);
	else
	  return null;
      case 'h':
	// Zero hours are still shown when days are present and a smaller unit is non-zero, so "1 day 0
	// h 5 min" does not lose its middle field.
	if (!removeNonSignificant || (duration.Hours != 0) || ((duration.Days != 0) &&
		 ((duration.Minutes != 0) || (duration.Seconds != 0) || (duration.Milliseconds != 0))))
	  return duration.Hours.ToString(zeroFormat);
	else
	  return null;
      case 'D':
	if (removeNonSignificant && (duration.Days == 0))
	  return null;
	else {
	  // Turning count 3 into 4 selects the plural name, for example 2 days gives DAYS[2].
	  if ((duration.Days > 1) && (count == 3))
	    count++;
	  // A single upper-case letter is a separator rather than a unit name.
	  if (count != 1)
	    return ViewsResourceManager.GetString(culture, DAYS[count - 2]);
	  else
	    return " ";
	}
      case 'H':
	if (removeNonSignificant && (duration.Hours == 0)) {
	  // Mirrors the 'h' rule so a unit name disappears exactly when its number does.
	  if ((duration.Days == 0) || ((duration.Minutes == 0) && (duration.Seconds == 0) && (duration.Milliseconds == 0)))
	    return null;
	}
	if ((duration.Hours > 1) && (count == 3))
	  count++;
	if (count != 1)
	  return ViewsResourceManager.GetString(culture, HOURS[count - 2]);
	else
	  return ":";
      case 'm':
	if (!removeNonSignificant || (duration.Minutes != 0) ||
		 ((((duration.Days != 0) || (duration.Hours != 0))) && ((duration.Seconds != 0) ||
					       (duration.Milliseconds != 0))))
	  return duration.Minutes.ToString(zeroFormat);
	else
	  return null;
      case 'M':
	if (removeNonSignificant && (duration.Minutes == 0)) {
	  // Zero minutes are kept only between a non-zero larger unit and a non-zero smaller unit.
	  if ((duration.Days == 0 && duration.Hours == 0) || ((duration.Seconds == 0) && (duration.Milliseconds == 0)))
	    return null;
	}
	if ((duration.Minutes > 1) && (count == 3))
	  count++;
	if (count != 1)
	  return ViewsResourceManager.GetString(culture, MINUTES[count - 2]);
	else
	  return ":";
      case 's':
	if (!removeNonSignificant || duration.Seconds != 0 ||
		 (((duration.Milliseconds != 0) && ((duration.Days != 0) || (duration.Hours != 0) ||
						   (duration.Minutes != 0)))))
	  return duration.Seconds.ToString(zeroFormat);
	else
	  return null;
      case 'S':
	if (removeNonSignificant && (duration.Seconds == 0)) {
	  // Same rule as 'M' one level down: zero seconds are kept only between non-zero parts.
	  if ((duration.Milliseconds == 0) || ((duration.Days == 0) && (duration.Hours == 0) && (duration.Minutes == 0)))
	    return null;
	}
	if ((duration.Seconds > 1) && (count == 3))
	  count++;
	if (count != 1)
	  return ViewsResourceManager.GetString(culture, SECONDS[count - 2]);
	else
	  return ":";
      case 'l':
	if (!removeNonSignificant || duration.Milliseconds != 0)
	  return duration.Milliseconds.ToString(zeroFormat);
	else
	  return null;
      case 'L':
	if (removeNonSignificant && (duration.Milliseconds == 0))
	  return null;
	if ((duration.Milliseconds > 1) && (count == 3))
	  count++;
	if (count != 1)
	  return ViewsResourceManager.GetString(culture, MILLISECONDS[count - 2]);
	else
	  return "";
      }
      // Unknown tokens cannot occur, since only characters in TOKENS reach this method.
      return null;
    }

    /// <summary>
    /// Scans the pattern, grouping repeated token characters into runs; a '#' applies only to the
    /// token run that follows it.
    /// </summary>
    private static string HandleSpecialFormats(string format, TimeSpan duration, CultureInfo culture)
    {
      int IndexFormat = 0;
      StringBuilder formattedString = new StringBuilder(64);
      bool removeNonSignificant = false;
      int count = 0;
      char current = '\0';

      while (IndexFormat < format.Length) {
	char next = format[IndexFormat++];
	// A run ends at the first different character; it is rendered before that character is
	// handled.
	if (count != 0) {
	  if (current == next) {
	    count++;
	    continue;
	  }
	  else {
	    string token = FormatTimeSpanToken(culture, duration, current, count, removeNonSignificant);
	    if (token != null)
	      formattedString.Append(token);
	    // The '#' flag is consumed by one run so it never leaks to later items.
	    removeNonSignificant = false;
	    count = 0;
	  }
	}

	if (TOKENS.IndexOf(next) != -1) {
	  current = next;
	  count = 1;
	}
	else {
	  if (next == '#')
	    removeNonSignificant = true;
	  else
	    formattedString.Append(next);
	}
      }
      // Flushes a run that reaches the end of the pattern.
      if (count != 0) {
	string token = FormatTimeSpanToken(culture, duration, current, count, removeNonSignificant);
	if (token != null)
	  formattedString.Append(token);
      }

      // Everything may be suppressed by '#', for example "G" with a zero duration, so "0" is
      // returned instead of an empty string.
      if (formattedString.Length == 0) {
	return "0";
      }
      return formattedString.ToString();
    }

    #endregion

    #endregion

    #region ICustomFormatter Members

    /// <summary>
    /// Render an object according to the format string and the format provider
    /// that are given. Implementation of <c>ICustomFormatter.Format</c>.
    /// </summary>
    /// <param name="format">The format provided, can be a standard format pattern.</param>
    /// <param name="arg">A <see cref="TimeSpan"/> to format.</param>
    /// <param name="formatProvider">An <c>ExtendedTimeSpanFormatInfo</c> of any other format provider
    /// used in case none can be obtained from the argument.</param>
    /// <returns>The initial string after processing.</returns>
    public virtual string Format(string format, object arg, IFormatProvider formatProvider)
    {
      // Non-TimeSpan values fall back to ordinary formatting.
      if (!(arg is TimeSpan)) {
	return String.Format(formatProvider, "{0}", arg);
      }
      if (format == null || format.Length == 0) {
	format = "G";
      }
      if (format.Length == 1) {
	// Single characters are always expanded, so a one-letter custom pattern cannot be used
	// directly.
	format = ExpandPredefinedFormat(format[0], null);
      }
      // Culture comes from the provider passed in, not the culture held by this object, falling
      // back to the current culture.
      CultureInfo culture = formatProvider as CultureInfo ??
	(formatProvider != null ? formatProvider.GetFormat(typeof(CultureInfo)) as CultureInfo
	 : null);
      if (culture == null) {
	culture = CultureInfo.CurrentCulture;
      }
      return HandleSpecialFormats(format, (TimeSpan)arg, culture);
    }

    #endregion
  }
}
