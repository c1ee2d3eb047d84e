/*
 * Looks up localized strings and objects by key in the "ILOG.Controls.Gantt.Resources" resources
 * of this assembly through one lazily created instance. Results go into a per-culture cache shared
 * by the object and string lookups, so each found key is fetched from the ResourceManager once per
 * culture. The public key fields name the entries callers ask for, and the static GetString
 * overloads add a default culture and optional String.Format arguments.
 */
using System;
using System.Resources;
using System.Collections.Generic;
using System.Collections;
using System.ComponentModel;

namespace ILOG.Controls.Gantt {

  [EditorBrowsable(EditorBrowsableState.Never)]
  class ViewsResourceManager {
    /// <summary>
    /// Created on first use by GetInstance.
    /// </summary>
    private static ViewsResourceManager _instance;

    private ResourceManager _resources;
    /// <summary>
    /// Maps a culture to a dictionary from name to value; it also serves as the lock for every
    /// cache read and write.
    /// </summary>
    private Dictionary<System.Globalization.CultureInfo, System.Collections.IDictionary> _cultureCache = new Dictionary<System.Globalization.CultureInfo, System.Collections.IDictionary>();

    public static readonly string WeekShortTitle = "weekShortTitle";
    public static readonly string WeekLongTitle = "weekLongTitle";
    public static readonly string QuarterShortTitle = "quarterShortTitle";
    public static readonly string QuarterLongTitle = "quarterLongTitle";
    public static readonly string HalfYearShortTitle = "halfYearShortTitle";
    public static readonly string HalfYearLongTitle = "halfYearLongTitle";

    public static readonly string Millisecond = "millisecond";
    public static readonly string Milliseconds = "milliseconds";
    public static readonly string Second = "second";
    public static readonly string Seconds = "seconds";
    public static readonly string Minute = "minute";
    public static readonly string Minutes = "minutes";
    public static readonly string Hour = "hour";
    public static readonly string Hours = "hours";
    public static readonly string Day = "day";
    public static readonly string Days = "days";
    public static readonly string Week = "week";
    public static readonly string Weeks = "weeks";
    public static readonly string Month = "month";
    public static readonly string Months = "months";
    public static readonly string Quarter = "quarter";
    public static readonly string Quarters = "quarters";
    public static readonly string HalfYear = "halfYear";
    public static readonly string HalfYears = "halfYears";
    public static readonly string ShortMilliseconds = "shortMilliseconds";
    public static readonly string ShortSeconds = "shortSeconds";
    public static readonly string ShortMinutes = "shortMinutes";
    public static readonly string ShortHours = "shortHours";
    public static readonly string ShortDays = "shortDays";
    public static readonly string ShortWeeks = "shortWeeks";
    public static readonly string ShortElapsedDays = "shortElapsedDays";
    public static readonly string ShortElapsedPercent = "shortElapsedPercent";
    public static readonly string DateNA = "notADate";
    public static readonly string ShortHourNotationFormat = "TimeScale.shortHourNotationFormat";
    public static readonly string HourNotationFormat = "TimeScale.hourNotationFormat";
    public static readonly string HourMinuteNotationFormat = "TimeScale.hourMinuteNotationFormat";
    public static readonly string HourMinuteSecondNotationFormat = "TimeScale.hourMinuteSecondNotationFormat";
    public static readonly string ShortDayMonthNotationFormat = "TimeScale.shortDayMonthNotationFormat";
    public static readonly string MediumDayMonthNotationFormat = "TimeScale.mediumDayMonthNotationFormat";
    public static readonly string LongDayMonthNotationFormat = "TimeScale.longDayMonthNotationFormat";
    public static readonly string FullDayMonthNotationFormat = "TimeScale.fullDayMonthNotationFormat";

    private ViewsResourceManager() {
      _resources = new ResourceManager("ILOG.Controls.Gantt.Resources", typeof(ViewsResourceManager).Assembly);
    }

    /// <summary>
    /// Checks the field once outside the lock and again inside it, so only the first caller to take
    /// the lock builds the instance, and later calls skip locking.
    /// </summary>
    private static ViewsResourceManager GetInstance() {
      if (_instance == null) {
        lock (typeof(ViewsResourceManager)) {
          if (_instance == null) {
            _instance = new ViewsResourceManager();
          }
        }
      }
      return _instance;
    }

    private object GetObjectInCache(string name, System.Globalization.CultureInfo culture) {
      // A null culture means the current UI culture, which is also the key the result is cached
      // under.
      if (null == culture) {
        culture = System.Globalization.CultureInfo.CurrentUICulture;
      }
      // The cache is shared by every thread, so it is read and filled under a lock.
      lock (_cultureCache) {
        IDictionary cultureEntry = _cultureCache.ContainsKey(culture) ? _cultureCache[culture] : null;
        if (cultureEntry == null) {
          cultureEntry = new Dictionary<String, Object>();
          _cultureCache[culture] = cultureEntry;
        }
        object value = cultureEntry.Contains(name) ? cultureEntry[name] : null;
        // Only non-null results are stored, so a name the resources lack is asked of the
        // ResourceManager again on every call.
        if (value == null) {
          value = _resources.GetObject(name, culture);
          if (null != value) {
            cultureEntry[name] = value;
          }
        }
        return value;
      }
    }

    private string GetStringInCache(string name, System.Globalization.CultureInfo culture) {
      if (null == culture) {
        culture = System.Globalization.CultureInfo.CurrentUICulture;
      }
      lock (_cultureCache) {
        IDictionary cultureEntry = _cultureCache.ContainsKey(culture) ? _cultureCache[culture] : null;
        if (cultureEntry == null) {
          cultureEntry = new Dictionary<String, Object>();
          _cultureCache[culture] = cultureEntry;
        }
        object value = cultureEntry.Contains(name) ? cultureEntry[name] : null;
        if (value == null) {
          value = _resources.GetString(name, culture);
          if (null != value) {
            cultureEntry[name] = value;
          }
        }
        return (String)value;
      }
    }

    #region Public methods

    /// <summary>
    /// Passes a null culture, which the cache lookup turns into the current UI culture.
    /// </summary>
    public static string GetString(string name) {
      return GetString(null, name);
    }

    public static string GetString(System.Globalization.CultureInfo culture, string name) {
      // Every call goes through the single instance, so all callers share one cache.
      ViewsResourceManager rm = GetInstance();
      if (rm == null) {
        return null;
      }
      return rm.GetStringInCache(name, culture);
    }

    public static string GetString(string name, object[] args) {
      return GetString(null, name, args);
    }

    /// <summary>
    /// Returns the raw resource text when it is missing or when no arguments are given, so braces
    /// in it are left alone. Otherwise it formats the text with the current culture: a text "{0}
    /// days" with args {3} gives "3 days".
    /// </summary>
    public static string GetString(System.Globalization.CultureInfo culture, string name, object[] args) {
      string format = GetString(culture, name);
      if (format == null) {
        return format;
      }
      if (args == null) {
        return format;
      }
      if (args.Length == 0) {
        return format;
      }
      return String.Format(format, args);
    }
    #endregion Public methods
  }
}
