/*
 * Represents a calendar date in which each field can be a wildcard or a special marker: any year,
 * month, day or weekday, the daylight-savings months, the last and second-last day, and an Easter
 * month whose day byte holds a signed offset. Setters and the four-field constructor pass values
 * through the Prepare methods, which either throw or fall back to the wildcard according to static
 * Check flags shared by all instances. Encode and Decode move the four fields through AxdrHelper,
 * and Decode picks the Easter constructor for an Easter marker with wildcard year and weekday.
 * Determinate values convert to DateTime, and CheckWildChard matches a concrete DateTime against
 * the pattern.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace SelraNix
{
    public struct CosemDate : IEquatable<CosemDate>
    {
        public const ushort YearAny = 0xFFFF;
        public const byte MonthDaylightSavingsEnd  = 0xFD;
        public const byte MonthDaylightSavingsBegin = 0xFE;
        public const byte MonthAny = 0xFF;
        /// <summary>
        /// Both Easter markers fall in the range PrepareMonth rejects, so only the Easter
        /// constructor can store them.
        /// </summary>
        public const byte MonthCatholicEaster = 0xE1;
        public const byte MonthOrthodoxEaster = 0xE2;
        /// <summary>
        /// The day markers occupy 0xFD..0xFF, above every real day, so the range checks treat any
        /// value from 0xFD upward as special.
        /// </summary>
        public const byte DaySecondLast = 0xFD;
        public const byte DayLast = 0xFE;
        public const byte DayAny = 0xFF;
        public const byte WeekDayAny = 0xFF;

#region Variables
        ushort _year;
        byte _month;
        byte _day;
        byte _weekDay;
#endregion

#region Prepare
        /// <summary>
        /// Accepts 1..12 and 0xFD..0xFF. Any other value, such as 0, 13 or 0xE1, throws a
        /// CosemException when CheckMonth is set and otherwise becomes MonthAny.
        /// </summary>
        static byte PrepareMonth(byte month)
        {
            if (month == 0 ||
                (month > 12 && month < 0xFD))
            {
                if (CheckMonth)
                {
                    throw new CosemException(
                        string.Format(CultureInfo.InvariantCulture, "Invalid month value {0} in CosemDate", month));
                }
                else
                {
                    return MonthAny;
                }
            }
            return month;
        }

        /// <summary>
        /// Accepts 1..31 and 0xFD..0xFF (second-last, last, any). The values 0 and 32..0xFC throw
        /// or become DayAny, according to CheckDay.
        /// </summary>
        static byte PrepareDay(byte day)
        {
            if (day == 0 ||
                (day > 31 && day < 0xFD))
            {
                if (CheckDay)
                {
                    throw new CosemException(
                        string.Format(CultureInfo.InvariantCulture, "Invalid day value {0} in CosemDate", day));
                }
                else
                {
                    return DayAny;
                }
            }
            return day;
        }

        /// <summary>
        /// Accepts 1..7, where 7 is Sunday, and 0xFF. The values 0 and 8..0xFE throw or become
        /// WeekDayAny, according to CheckWeekDay.
        /// </summary>
        static byte PrepareWeekDay(byte weekDay)
        {
            if (weekDay == 0 ||
                (weekDay > 7 && weekDay < 0xFF))
            {
                if (CheckWeekDay)
                {
                    throw new CosemException(
                        string.Format(CultureInfo.InvariantCulture, "Invalid weekDay value {0} in CosemDate", weekDay));
                }
                else
                {
                    return WeekDayAny;
                }
            }
            return weekDay;
        }
#endregion

#region Properties
        /// <summary>
        /// Year has no Prepare step, so any ushort is stored; 0xFFFF means any year.
        /// </summary>
        public ushort Year {get {return _year;} set {_year = value;}}
        public byte Month {get {return _month;} set {_month = PrepareMonth(value);}}
        public byte Day {get {return _day;} set {_day = PrepareDay(value);}}
        public byte WeekDay {get {return _weekDay;} set {_weekDay = PrepareWeekDay(value);}}
        /// <summary>
        /// Reinterprets the stored day byte as signed, which has meaning only when Month is an
        /// Easter marker; a stored 0xFD reads back as -3.
        /// </summary>
        public sbyte EasterOffset {get {return (sbyte)_day;}}
#endregion

#region Constructors
        /// <summary>
        /// Each field is normalised first, and then Check validates the whole date against the
        /// calendar if it is fully determinate.
        /// </summary>
        public CosemDate(ushort year, byte month, byte day, byte weekDay)
        {
            _year = year;
            _month = PrepareMonth(month);
            _day = PrepareDay(day);
            _weekDay = PrepareWeekDay(weekDay);
            Check();
        }

        /// <summary>
        /// DayOfWeek numbers Sunday as 0, while this type uses 1..7, so Sunday is mapped to 7.
        /// </summary>
        public CosemDate(DateTime date)
        {
            _year = (ushort)date.Year;
            _month = (byte)date.Month;
            _day = (byte)date.Day;
            _weekDay = (byte)date.DayOfWeek;
            if (_weekDay == 0) // Convert Sunday DayOfWeek
            {
                _weekDay = 7;
            }
        }

        /// <summary>
        /// Year and weekday become wildcards, and the offset is stored bit for bit in the day byte
        /// without going through PrepareDay, so -3 becomes 0xFD. A month value other than the two
        /// Easter markers throws.
        /// </summary>
        public CosemDate(byte easter, sbyte easterOffset)
        {
            if (easter != MonthOrthodoxEaster && easter != MonthCatholicEaster)
            {
                throw new CosemException(
                    string.Format(CultureInfo.InvariantCulture, "Invalid Easter value {0} in CosemDate", easter));
            }
            _year = YearAny;
            _month = easter;
            _day = (byte)easterOffset;
            _weekDay = WeekDayAny;
        }
#endregion

#region Text
        public override string ToString()
        {
            return ToString(DateTimeCulture.Default);
        }

        /// <summary>
        /// Fills culture.DateFormat with placeholders {0} year, {1} month, {2} day and {3} weekday.
        /// Markers are replaced by the culture's words, and numbers are zero-padded.
        /// </summary>
        public string ToString(DateTimeCulture culture)
        {
            string strMonth;
            string strYear;
            string strDay;
            string strWeekDay;

            switch (Month)
            {
                case MonthDaylightSavingsBegin: strMonth = culture.MonthDaylightSavingsBegin; break;
                case MonthDaylightSavingsEnd: strMonth = culture.MonthDaylightSavingsEnd; break;
                case MonthAny: strMonth = culture.MonthAny; break;
                // Easter dates return early with only the marker text and a signed offset. For
                // example, offset 2 gives the marker followed by +2, and offset 0 gives the marker
                // alone.
                case MonthCatholicEaster:
                    if ((sbyte)_day < 0)
                    {
                        return string.Format("{0} {1}", culture.MonthCatholicEaster, (sbyte)_day);
                    }
                    if ((sbyte)_day > 0)
                    {
                        return string.Format("{0} +{1}", culture.MonthCatholicEaster, _day);
                    }
                    return culture.MonthCatholicEaster;
                case MonthOrthodoxEaster:
                    if ((sbyte)_day < 0)
                    {
                        return string.Format("{0} {1}", culture.MonthOrthodoxEaster, (sbyte)_day);
                    }
                    if ((sbyte)_day > 0)
                    {
                        return string.Format("{0} +{1}", culture.MonthOrthodoxEaster, _day);
                    }
                    return culture.MonthOrthodoxEaster;
                default: strMonth = Month.ToString("D2"); break;
            }

            // Real years are padded to four digits, so 987 prints as 0987.
            strYear = Year == YearAny ? culture.YearAny : Year.ToString("D4");
            switch (Day)
            {
                case DayLast: strDay = culture.DayLast; break;
                case DaySecondLast: strDay = culture.DaySecondLast; break;
                case DayAny: strDay = culture.DayAny; break;
                default: strDay = Day.ToString("D2"); break;
            }
            strWeekDay = WeekDay == WeekDayAny ? culture.WeekDayAny : WeekDay.ToString();

            return string.Format(CultureInfo.InvariantCulture, culture.DateFormat, strYear, strMonth, strDay, strWeekDay);
        }
#endregion

#region Equality & HashCode
        /// <summary>
        /// XORs the four field hashes, so values that are equal under the field-by-field Equals
        /// always hash equal.
        /// </summary>
        public override int GetHashCode()
        {
            return _year.GetHashCode() ^ _month.GetHashCode() ^ _day.GetHashCode() ^ _weekDay.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (obj is CosemDate)
            {
                var cosem = (CosemDate)obj;
                return Equals(cosem);
            }
            return false;
        }

        public bool Equals(CosemDate other)
        {
            return Year == other.Year &&
                Month == other.Month &&
                Day == other.Day &&
                WeekDay == other.WeekDay;
        }
#endregion

#region AXDR
        /// <summary>
        /// Check runs before any byte is written, so an impossible determinate date throws without
        /// appending a partial encoding to buf.
        /// </summary>
        public void Encode(List<byte> buf)
        {
            Check();
            AxdrHelper.EncodeUInt16(Year, buf);
            AxdrHelper.EncodeUInt8(Month, buf);
            AxdrHelper.EncodeUInt8(Day, buf);
            AxdrHelper.EncodeUInt8(WeekDay, buf);
        }

        public void Encode(Stream stream)
        {
            Check();
            AxdrHelper.EncodeUInt16(Year, stream);
            AxdrHelper.EncodeUInt8(Month, stream);
            AxdrHelper.EncodeUInt8(Day, stream);
            AxdrHelper.EncodeUInt8(WeekDay, stream);
        }

        public byte[] Encode()
        {
            var res = new List<byte>();
            Encode(res);
            return res.ToArray();
        }
        /// <summary>
        /// Reads year, month, day and weekday in the order Encode writes them. An Easter month with
        /// wildcard year and weekday goes to the Easter constructor, and day is reinterpreted as a
        /// signed offset. Any other Easter combination goes to the general constructor, where
        /// PrepareMonth treats the marker as invalid and throws or turns it into MonthAny.
        /// </summary>
        public static CosemDate Decode(ref List<byte>.Enumerator en)
        {
            var year = AxdrHelper.DecodeUInt16(ref en);
            var month = AxdrHelper.DecodeUInt8(ref en);
            var day = AxdrHelper.DecodeUInt8(ref en);
            var weekDay = AxdrHelper.DecodeUInt8(ref en);
            if (month == CosemDate.MonthCatholicEaster ||
                month == CosemDate.MonthOrthodoxEaster)
            {
                if (year == CosemDate.YearAny &&
                    weekDay == CosemDate.WeekDayAny)
                {
                    return new CosemDate(month, (sbyte)day);
                }
            }
            return new CosemDate(year, month, day, weekDay);

        }
        /// <summary>
        /// Uses the same field order and Easter handling as the enumerator overload, but reads from
        /// stream.
        /// </summary>
        public static CosemDate Decode(Stream stream)
        {
            var year = AxdrHelper.DecodeUInt16(stream);
            var month = AxdrHelper.DecodeUInt8(stream);
            var day = AxdrHelper.DecodeUInt8(stream);
            var weekDay = AxdrHelper.DecodeUInt8(stream);
            if (month == CosemDate.MonthCatholicEaster ||
                month == CosemDate.MonthOrthodoxEaster)
            {
                if (year == CosemDate.YearAny &&
                    weekDay == CosemDate.WeekDayAny)
                {
                    return new CosemDate(month, (sbyte)day);
                }
            }
            return new CosemDate(year, month, day, weekDay);
        }

        /// <summary>
        /// Copies the bytes into a list so the enumerator overload can be reused; bytes after the
        /// date are not read.
        /// </summary>
        public static CosemDate Decode(IEnumerable<byte> buf)
        {
            var lst = new List<byte>(buf);
            var en = lst.GetEnumerator();
            return Decode(ref en);
        }
#endregion

#region DateTime converting
        public bool IsDeterminate()
        {
            return IsDeterminate(DateTimeConvertOptions.None);
        }

        /// <summary>
        /// True when the year is concrete, the month is 1..12 and the day is 1..31. The weekday is
        /// not considered, so day 31 in a 30-day month still counts as determinate.
        /// </summary>
        public bool IsDeterminate(DateTimeConvertOptions options)
        {
            return
                Year != YearAny &&
                Month > 0 && Month <= 12 &&
                Day > 0 && Day <= 31;
        }

        /// <summary>
        /// Only determinate dates are checked. The DateTime constructor rejects impossible days,
        /// such as 30 in month 2, with an ArgumentException, which is rewrapped as a
        /// CosemException. A concrete weekday must match the computed one after 7 is mapped to
        /// DayOfWeek's Sunday value 0, unless CheckWeekDay is off.
        /// </summary>
        void Check()
        {
            if (!IsDeterminate())
            {
                return;
            }
            try
            {
                var dt = new DateTime(Year, Month, Day);
                if (WeekDay != WeekDayAny)
                {
                    var cosdow = WeekDay;
                    if (cosdow == 7)
                    {
                        cosdow = 0;
                    }
                    if (cosdow != (int)dt.DayOfWeek && CheckWeekDay)
                    {
                        throw new CosemException("Invalid day of week");
                    }
                }
            }
            catch (ArgumentException e)
            {
                throw new CosemException("Invalid date", e);
            }
        }

        public bool TryToDateTime(out DateTime dateTime)
        {
            return TryToDateTime(DateTimeConvertOptions.None, out dateTime);
        }

        /// <summary>
        /// The conditions are evaluated left to right, so the year is confirmed to be in 1..9999
        /// before DateTime.DaysInMonth is called, which throws outside that range. The result is
        /// local midnight; on failure dateTime is DateTime.MinValue.
        /// </summary>
        public bool TryToDateTime(DateTimeConvertOptions options, out DateTime dateTime)
        {
            if (!IsDeterminate(options) ||
                Year < 1 || Year > 9999 ||
                Day > DateTime.DaysInMonth(Year, Month))
            {
                dateTime = DateTime.MinValue;
                return false;
            }
            dateTime = new DateTime(
                (int)Year, (int)Month, (int)Day,
                0, 0, 0, DateTimeKind.Local);
            return true;
        }

        public DateTime ToDateTime()
        {
            return ToDateTime(DateTimeConvertOptions.None);
        }

        /// <summary>
        /// Throwing variant of TryToDateTime; the exception message embeds ToString of this value.
        /// </summary>
        public DateTime ToDateTime(DateTimeConvertOptions options)
        {
            DateTime res;
            if (!TryToDateTime(options, out res))
            {
                throw new CosemException(
                    string.Format(CultureInfo.InvariantCulture, "Invalid value {0} to convert to DateTime", this));
            }
            return res;
        }
#endregion

#region Wildcards
        /// <summary>
        /// Matches a concrete DateTime field by field and returns false at the first mismatch.
        /// </summary>
        public bool CheckWildChard(DateTime value)
        {
            if (_year != YearAny && _year != value.Year)
            {
                return false;
            }

            if (_weekDay != WeekDayAny)
            {
                // DayOfWeek gives Sunday as 0, which is mapped to 7 to compare with the stored
                // 1..7 weekday.
                if (_weekDay != (value.DayOfWeek == DayOfWeek.Sunday ? 7 : (int)value.DayOfWeek))
                {
                    return false;
                }
            }

            // The daylight-savings months come from the local time zone for the tested year. If
            // the zone has no shift, or no start or end, both stay -1 and the DST month markers
            // never match.
            DaylightTime daylightTime = TimeZone.CurrentTimeZone.GetDaylightChanges(value.Year);
            int dstEnd = -1;
            int dstBegin = -1;
            if (daylightTime.Delta.Ticks != 0)
            {
                if (daylightTime.Start.Ticks != 0)
                {
                    if (daylightTime.End.Ticks != 0)
                    {
                        dstEnd = daylightTime.End.Month;
                        dstBegin = daylightTime.Start.Month;
                    }
                }
            }

            // A month mismatch is forgiven only when the stored value is a DST marker whose
            // computed month equals value's month.
            if (_month != MonthAny && _month != value.Month)
            {
                if (_month != MonthDaylightSavingsEnd || dstEnd != value.Month)
                {
                    if (_month != MonthDaylightSavingsBegin || dstBegin != value.Month)
                    {
                        return false;
                    }
                }
            }

            // Last day together with a concrete weekday means that weekday within the final seven
            // days of the month. In a 30-day month, value.Day must be 24 to 30; the weekday itself
            // was already checked above.
            if (_day == DayLast && _weekDay != WeekDayAny)
            {
                return value.Day > DateTime.DaysInMonth(value.Year, value.Month) - 7;
            }
            // With a wildcard year, a concrete day 1..31 and a concrete weekday, the day marks the
            // start of a seven-day window, so day 8 accepts 8 through 14. DayAny (0xFF) skips this
            // branch because it exceeds 31.
            if (_year == YearAny && _day <= 31 && _weekDay != WeekDayAny)
            {
                return value.Day >= _day && value.Day < _day + 7;
            }


            // Otherwise the day must match exactly, or DayLast must match the month's last day, or
            // DaySecondLast the day before it, for example 29 in a 30-day month.
            if (_day != DayAny && _day != value.Day)
            {
                if (_day != DayLast || DateTime.DaysInMonth(value.Year, value.Month) != value.Day)
                {
                    if (_day != DaySecondLast || DateTime.DaysInMonth(value.Year, value.Month) - 1 != value.Day)
                    {
                        return false;
                    }
                }
            }
            return true;
        }
#endregion

#region Other methods
        /// <summary>
        /// Reports, without constructing a value or throwing, whether five bytes would decode under
        /// the same range rules the Prepare methods apply.
        /// </summary>
        public static bool IsCompatible(List<byte> octetString)
        {
            if (octetString.Count != 5)
            {
                return false;
            }
            var en = octetString.GetEnumerator();
            var year = AxdrHelper.DecodeUInt16(ref en);
            var month = AxdrHelper.DecodeUInt8(ref en);
            var day = AxdrHelper.DecodeUInt8(ref en);
            var weekDay = AxdrHelper.DecodeUInt8(ref en);

            // Easter dates need a wildcard year and weekday; their day byte is a signed offset and
            // is not range-checked.
            if (month == CosemDate.MonthCatholicEaster ||
                month == CosemDate.MonthOrthodoxEaster)
            {
                if (year != CosemDate.YearAny)
                {
                    return false;
                }
                if (weekDay != CosemDate.WeekDayAny)
                {
                    return false;
                }
            }
            else
            {

                if (month == 0 ||
                    (month > 12 && month < 0xFD))
                {
                    return false;
                }

                if (day == 0 ||
                    (day > 31 && day < 0xFD))
                {
                    return false;
                }

                if (weekDay == 0 ||
                    (weekDay > 7 && weekDay < 0xFF))
                {
                    return false;
                }

                // The calendar and weekday check runs only when year, month, day and weekday are
                // all concrete. An ArgumentException from DateTime means an impossible day and
                // yields false.
                if (year != YearAny && month <= 12 && day <= 31 && weekDay <= 7)
                {
                    try
                    {
                        var dt = new DateTime(year, month, day);
                        var cosdow = weekDay;
                        if (cosdow == 7)
                        {
                            cosdow = 0;
                        }
                        if (cosdow != (int)dt.DayOfWeek && CheckWeekDay)
                        {
                            return false;
                        }
                    }
                    catch (ArgumentException)
                    {
                        return false;
                    }
                }
            }
            return true;
        }
#endregion

#region Cosem settings
        /// <summary>
        /// These process-wide switches are read by every instance. When true, the Prepare methods
        /// throw on out-of-range values; when false, they substitute the matching wildcard.
        /// CheckWeekDay also governs the weekday comparison in Check and IsCompatible.
        /// </summary>
        public static bool CheckMonth = true;
        public static bool CheckDay = true;
        public static bool CheckWeekDay = true;
        public static bool EncodeAsOctetString = false;
#endregion
    }
}
