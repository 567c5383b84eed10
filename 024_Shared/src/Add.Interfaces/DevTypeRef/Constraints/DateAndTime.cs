/*
 * Holds a date and time for the constraint items. A field holding 0xff (0xffff for the year) marks
 * that field as unspecified, and the text forms print it as Any. Kind says whether the fields are
 * absolute, an amount before or after now, wildcards, or one of two Easter kinds with a signed
 * Offset, while CheckDate and CheckTime say which half carries meaning. Values are built from
 * DateTime, TimeSpan, separate fields or a digit string and turned back into text by ToString,
 * ToDateString and ToTimeString. ToAbsolute resolves relative kinds against the local clock, and
 * CompareTo orders values field by field, which is how ConstraintItemDateTime tests its bounds.
 */
using System;
using System.Globalization;

namespace Add.DevTypeRef.ConstraintParser
{
  /// <summary>
  /// DLMS types date and time, Date, Time
  /// </summary>
  [Serializable]
  public struct DateAndTime:IComparable<DateAndTime>
  {
    public enum DTKind { 
      Absolute,
      BeforeNow,
      AfterNow,
      Wildcards,
      CatholicEaster,
      OrthodoxEaster
    };


    /// <summary>
    /// Tells whether the date fields are meaningful. ConstraintItemWildcardDateTime uses this and
    /// CheckTime to choose which fields to test, and ToAbsolute keeps both flags.
    /// </summary>
    public bool CheckDate;

    public bool CheckTime;

    public DTKind Kind;

    public UInt16 Year;

    public byte Month;

    public byte Day;

    public byte WeekDay;

    public byte Hour;

    public byte Minute;

    public byte Second;

    /// <summary>
    /// Signed offset that only the Easter kinds print; it is also the last key in CompareTo.
    /// </summary>
    public SByte Offset;

    /// <summary>
    /// True only when every date and time field holds its all-ones marker; Kind, Offset and the
    /// flags are not looked at.
    /// </summary>
    public bool IsUndefined
    {
      get
      {
        return
          Year == 0xffff &&
          Month == 0xff &&
          Day == 0xff &&
          WeekDay == 0xff &&
          Hour == 0xff &&
          Minute == 0xff &&
          Second == 0xff;
      }
    }

    public DateAndTime(System.DateTime dt, DTKind kind)
    {
      CheckDate = true;
      CheckTime = true;
      Kind = kind;
      Year = (UInt16)dt.Year;
      Month = (byte)dt.Month;
      Day = (byte)dt.Day;
      // DayOfWeek counts Sunday as 0 through Saturday as 6.
      WeekDay = (byte)dt.DayOfWeek;
      Hour = (byte)dt.Hour;
      Minute = (byte)dt.Minute;
      Second = (byte)dt.Second;
      Offset = 0;
    }

    public DateAndTime(System.DateTime dt, DTKind kind, bool checkDate, bool checkTime)
    {
      CheckDate = checkDate;
      CheckTime = checkTime;
      Kind = kind;
      Year = (UInt16)dt.Year;
      Month = (byte)dt.Month;
      Day = (byte)dt.Day;
      WeekDay = (byte)dt.DayOfWeek;
      Hour = (byte)dt.Hour;
      Minute = (byte)dt.Minute;
      Second = (byte)dt.Second;
      Offset = 0;
    }

    /// <summary>
    /// Maps a duration onto the fields, with days going into Day: one day, 2 h and 3 min gives Day
    /// 1, Hour 2 and Minute 3. The unchecked byte cast wraps day counts above 255 modulo 256.
    /// </summary>
    public DateAndTime(System.TimeSpan ts, DTKind kind)
    {
      CheckDate = false;
      CheckTime = true;
      Kind = kind;
      Year = 0;
      Month = 0;
      Day = (byte)ts.Days;
      WeekDay = 0xff;
      Hour = (byte)ts.Hours;
      Minute = (byte)ts.Minutes;
      Second = (byte)ts.Seconds;
      Offset = 0;
    }

    /// <summary>
    /// Only Offset is set; the date and time fields are zero and WeekDay is unspecified.
    /// </summary>
    public DateAndTime(SByte offset, DTKind kind)
    {
      CheckDate = true;
      CheckTime = true;
      Kind = kind;
      Year = 0x0;
      Month = 0;
      Day = 0;
      WeekDay = 0xff;
      Hour = 0;
      Minute = 0;
      Second = 0;
      Offset = offset;
    }

    /// <summary>
    /// The week day is not given, so it is set to the 0xff unspecified marker.
    /// </summary>
    public DateAndTime(UInt16 year, byte month, byte day, byte hour, byte minute, byte second, DTKind kind)
    {
      CheckDate = true;
      CheckTime = true;
      Kind = kind;
      Year = year;
      Month = month;
      Day = day;
      WeekDay = 0xff;
      Hour = hour;
      Minute = minute;
      Second = second;
      Offset = 0;
    }

    public DateAndTime(UInt16 year, byte month, byte day, byte weekDay, byte hour, byte minute, byte second, DTKind kind)
    {
      CheckDate = true;
      CheckTime = true;
      Kind = kind;
      Year = year;
      Month = month;
      Day = day;
      WeekDay = weekDay;
      Hour = hour;
      Minute = minute;
      Second = second;
      Offset = 0;
    }

    /// <summary>
    /// Date-only value: CheckTime is false and the time fields are zero.
    /// </summary>
    public DateAndTime(UInt16 year, byte month, byte day, DTKind kind)
    {
      CheckDate = true;
      CheckTime = false;
      Kind = kind;
      Year = year;
      Month = month;
      Day = day;
      WeekDay = 0xff;
      Hour = 0;
      Minute = 0;
      Second = 0;
      Offset = 0;
    }


    public DateAndTime(UInt16 year, byte month, byte day, byte weekDay, DTKind kind)
    {
      CheckDate = true;
      CheckTime = false;
      Kind = kind;
      Year = year;
      Month = month;
      Day = day;
      WeekDay = weekDay;
      Hour = 0;
      Minute = 0;
      Second = 0;
      Offset = 0;
    }

    /// <summary>
    /// Time-only value: CheckDate is false and the date fields are zero.
    /// </summary>
    public DateAndTime(byte hour, byte minute, byte second, DTKind kind)
    {
      CheckDate = false;
      CheckTime = true;
      Kind = kind;
      Year = 0;
      Month = 0;
      Day = 0;
      WeekDay = 0xff;
      Hour = hour;
      Minute = minute;
      Second = second;
      Offset = 0;
    }

    /// <summary>
    /// Parses an optional leading + (AfterNow) or - (BeforeNow), followed by 14 digits
    /// yyyyMMddHHmmss, 8 digits yyyyMMdd or 6 digits HHmmss. Any other length leaves every field
    /// zero and both flags false, and an empty string throws at s[0]. For example, -00000100000000
    /// is BeforeNow with Day 1, which ToAbsolute resolves to one day before now.
    /// </summary>
    public DateAndTime(string s)
    {
      CheckDate = false;
      CheckTime = false;
      int idx = 0;
      switch (s[0])
      {
        case '+': idx++; Kind = DTKind.AfterNow; break;
        case '-': idx++; Kind = DTKind.BeforeNow; break;
        default: Kind = DTKind.Absolute; break;
      }

      Year = 0;
      Month = 0;
      Day = 0;
      WeekDay = 0xff;
      Hour = 0;
      Minute = 0;
      Second = 0;
      Offset = 0;


      if (s.Length - idx == 14)
      {
        CheckDate = true;
        CheckTime = true;
        Year = UInt16.Parse(s.Substring(idx, 4));
        Month = byte.Parse(s.Substring(idx + 4, 2));
        Day = byte.Parse(s.Substring(idx + 6, 2));
        Hour = byte.Parse(s.Substring(idx + 8, 2));
        Minute = byte.Parse(s.Substring(idx + 10, 2));
        Second = byte.Parse(s.Substring(idx + 12, 2));
      }
      if (s.Length - idx == 8)
      {
        CheckDate = true;
        Year = UInt16.Parse(s.Substring(idx, 4));
        Month = byte.Parse(s.Substring(idx + 4, 2));
        Day = byte.Parse(s.Substring(idx + 6, 2));
      }
      if (s.Length - idx == 6)
      {
        CheckTime = true;
        Hour = byte.Parse(s.Substring(idx, 2));
        Minute = byte.Parse(s.Substring(idx + 2, 2));
        Second = byte.Parse(s.Substring(idx + 4, 2));
      }
    }

    /// <summary>
    /// Always prints all six fields as 14 digits, prefixed with the sign of a relative kind, so the
    /// string constructor reads the result back with both flags set whatever they were. Easter
    /// kinds print their name, a signed Offset when nonzero and the time as HHmmss, e.g.
    /// CatholicEaster +3 101500.
    /// </summary>
    public override string ToString()
    {
      string s = string.Format("{0:D4}{1:D2}{2:D2}{3:D2}{4:D2}{5:D2}",
        Year, Month, Day,
        Hour, Minute, Second);
      switch (Kind)
      {
        case DTKind.AfterNow: return "+" + s;
        case DTKind.BeforeNow: return "-" + s;
        case DTKind.CatholicEaster:
          if (Offset < 0) return string.Format("CatholicEaster {0} {1:D2}{2:D2}{3:D2}", Offset, Hour, Minute, Second);
          else if (Offset > 0) return string.Format("CatholicEaster +{0} {1:D2}{2:D2}{3:D2}", Offset, Hour, Minute, Second);
          return string.Format("CatholicEaster {0:D2}{1:D2}{2:D2}", Hour, Minute, Second);

        case DTKind.OrthodoxEaster:
          if (Offset < 0) return string.Format("OrthodoxEaster {0} {1:D2}{2:D2}{3:D2}", Offset, Hour, Minute, Second);
          else if (Offset > 0) return string.Format("OrthodoxEaster +{0} {1:D2}{2:D2}{3:D2}", Offset, Hour, Minute, Second);
          return string.Format("OrthodoxEaster {0:D2}{1:D2}{2:D2}", Hour, Minute, Second);

        default: // Absolute
          return s;
      }
    }

    /// <summary>
    /// Replaces numeric markers in a constraint text with words. First 65535 and 255 become Any.
    /// Then, between the first D and any second D, 253 and 254 become DaySecondLast and DayLast.
    /// Any 253 and 254 left elsewhere become DLSTBegin and DLSTEnd, and 225 and 226 become the
    /// Easter names. The day group is handled first so its values are not named as DLST markers;
    /// for example, Y(65535)M(255)D(254) becomes Y(Any)M(Any)D(DayLast).
    /// </summary>
    public static string WildcardsConstraintToLongString(string constraint)
    {
      string s = constraint;
      if (s.Contains("65535")) s = s.Replace("65535", "Any");
      if (s.Contains("255")) s = s.Replace("255", "Any");
      string[] a = s.Split('D');
      if (a.Length > 1)
      {
        string d = a[1];
        if (d.Contains("253")) d = d.Replace("253", "DaySecondLast");
        if (d.Contains("254")) d = d.Replace("254", "DayLast");
        s = a[0] + "D" + d;
      }
      if (s.Contains("253")) s = s.Replace("253", "DLSTBegin");
      if (s.Contains("254")) s = s.Replace("254", "DLSTEnd");
      if (s.Contains("225")) s = s.Replace("225", "CatholicEaster");
      if (s.Contains("226")) s = s.Replace("226", "OrthodoxEaster");
      return s;
    }

    public string ToLongString()
    {
      return ToDateString() + " " + ToTimeString();
    }

    /// <summary>
    /// Shows markers by name: a 0xffff year and 0xff fields read as Any, and 0xfe and 0xfd read as
    /// DLSTBegin and DLSTEnd for the month or DayLast and DaySecondLast for the day. For example,
    /// year 0xffff, month 0xff, day 0xfe and week day 0xff give
    /// YearAny.MonthAny.DayLast(WeekDayAny). Easter kinds show only their name and a nonzero
    /// Offset.
    /// </summary>
    public string ToDateString()
    {
      string year = (Year == 0xffff) ? "YearAny" : Year.ToString("D4");
      string month;
      switch (Month)
      {
        case 0xfe: month = "DLSTBegin"; break;
        case 0xfd: month = "DLSTEnd"; break;
        case 0xff: month = "MonthAny"; break;
        default: month = Month.ToString("D2"); break;
      }
      string day;
      switch (Day)
      {
        case 0xfe: day = "DayLast"; break;
        case 0xfd: day = "DaySecondLast"; break;
        case 0xff: day = "DayAny"; break;
        default: day = Day.ToString("D2"); break;
      }
      string weekday = (WeekDay == 0xff) ? "WeekDayAny" : WeekDay.ToString(CultureInfo.InvariantCulture);

      string s = String.Format(CultureInfo.CurrentCulture, "{0}.{1}.{2}({3})",
        year, month, day, weekday);
      switch (Kind)
      {
        case DTKind.AfterNow: return "+" + s;
        case DTKind.BeforeNow: return "-" + s;


        case DTKind.CatholicEaster:
          if (Offset < 0) return string.Format("CatholicEaster {0}", Offset);
          else if (Offset > 0) return string.Format("CatholicEaster +{0}",Offset);
          return "CatholicEaster";

        case DTKind.OrthodoxEaster:
          if (Offset < 0) return string.Format("OrthodoxEaster {0}",Offset);
          else if (Offset > 0) return string.Format("OrthodoxEaster +{0}",Offset);
          return "OrthodoxEaster";

        default: // Absolute
          return s;
      }
    }

    /// <summary>
    /// Has no Easter handling, so ToLongString of an Easter value shows the name and offset from
    /// the date part followed by the clock time, e.g. CatholicEaster +3 10:15:00.
    /// </summary>
    public string ToTimeString()
    {
      string hour = (Hour == 0xff) ? "hourAny" : Hour.ToString("D2");
      string min = (Minute == 0xff) ? "minAny" : Minute.ToString("D2");
      string sec = (Second == 0xff) ? "secAny" : Second.ToString("D2");
      string s = String.Format(CultureInfo.CurrentCulture, "{0}:{1}:{2}", hour, min, sec);
      if (Kind == DTKind.AfterNow) s = "+" + s;
      if (Kind == DTKind.BeforeNow) s = "-" + s;
      return s;
    }

    /// <summary>
    /// Перевод в абсолютное значение
    /// </summary>
    public DateAndTime ToAbsolute()
    {
      DateAndTime dat;
      // Relative kinds treat the fields as an amount to subtract from or add to the local
      // DateTime.Now, largest unit first. Because AddMonths clamps to the last day of the month,
      // the order of the steps affects the result. BeforeNow with Day 1 and Hour 2 gives the
      // current time minus 26 hours; any other kind keeps its fields and is only relabeled
      // Absolute.
      switch (Kind)
      {
        case DTKind.BeforeNow:
          {
            DateTime dt = DateTime.Now;
            dt = dt.AddYears(-Year);
            dt = dt.AddMonths(-Month);
            dt = dt.AddDays(-Day);
            dt = dt.AddHours(-Hour);
            dt = dt.AddMinutes(-Minute);
            dt = dt.AddSeconds(-Second);
            dat = new DateAndTime(dt, DTKind.Absolute);
            break;
          }
        case DTKind.AfterNow:
          {
            DateTime dt = DateTime.Now;
            dt = dt.AddYears(Year);
            dt = dt.AddMonths(Month);
            dt = dt.AddDays(Day);
            dt = dt.AddHours(Hour);
            dt = dt.AddMinutes(Minute);
            dt = dt.AddSeconds(Second);
            dat = new DateAndTime(dt, DTKind.Absolute);
            break;
          }
        default:
          {
            dat = this;
            dat.Kind = DTKind.Absolute;
            break;
          }
      }
      // The DateTime constructor sets both flags to true, so the original flags are copied back
      // here.
      dat.CheckDate = CheckDate;
      dat.CheckTime = CheckTime;
      return dat;
    }

    /// <summary>
    /// Orders by Year, Month, Day, Hour, Minute, Second and then Offset, ignoring Kind, WeekDay and
    /// the flags. Relative values therefore compare by their raw amounts, and 0xff markers sort
    /// above every real value of their field.
    /// </summary>
    public int CompareTo(DateAndTime other)
    {
      int result;

      result = Year.CompareTo(other.Year);
      if (result != 0) return result;

      result = Month.CompareTo(other.Month);
      if (result != 0) return result;

      result = Day.CompareTo(other.Day);
      if (result != 0) return result;
      
      result = Hour.CompareTo(other.Hour);
      if (result != 0) return result;
      
      result = Minute.CompareTo(other.Minute);
      if (result != 0) return result;

      result = Second.CompareTo(other.Second);
      if (result != 0) return result;

      result = Offset.CompareTo(other.Offset);
      return result;
    }
  }
}
