/*
 * Converts DateTime values to and from ISO 8601 basic-format strings without separators. The time
 * is given to the day, hour, minute or second, with up to three fraction digits of the last unit,
 * plus an optional Z or a ±hh[mm] offset. Formatting picks a layout from Precision and appends Z
 * or an offset on request; it never shifts the clock value itself. Parsing runs Check, then the
 * IsUTC, GetTimeZone, GetTime and GetTimeFraction helpers that each slice the input string. It
 * builds the date from the first eight characters, adds the time units with the fraction on the
 * last one, converts to UTC and reports the detected precision. Failures surface as
 * ISO8601Exception.
 */
using System;
using System.Globalization;

namespace SelraNix
{
	/// <summary>
	/// Converter of time values between native <see cref="DateTime"/>
	/// type and ISO8601 string representation.
	/// </summary>
    public abstract class ISO8601
    {
		/// <summary>
        /// Precision of time string representation.
		/// </summary>
        public enum Precision
		{
            /// <summary>
            /// Members come in groups of four, a unit followed by its tenth, hundredth and
            /// thousandth; ParseUtcTime computes the precision as the unit member plus the fraction
            /// digit count, so this order must be kept.
            /// </summary>
            Day,
            DayTenth,
            DayHundredth,
            DayThousandth,
            Hour,
            HourTenth,
            HourHundredth,
            HourThousandth,
            Minute,
            MinuteTenth,
            MinuteHundredth,
            MinuteThousandth,
            Second,
            SecondTenth,
            SecondHundredth,
            SecondThousandth
        }

		/// <summary>
		/// Converts time value to ISO8601 string with second precision.
		/// </summary>
		/// <param name="value">Time value.</param>
		/// <returns>ISO8601 string.</returns>
		/// <exception cref="ISO8601Exception">Conversion error.</exception>
		public static string FormatTime(DateTime value)
		{
			return FormatTime(value, Precision.Second);
		}

        /// <summary>
        /// Converts time value to local time ISO8601 string with second precision.
        /// </summary>
        /// <param name="value">Time value.</param>
        /// <returns>ISO8601 string.</returns>
        /// <exception cref="ISO8601Exception">Conversion error.</exception>
        public static string FormatLocalTime(DateTime value)
        {
            return FormatLocalTime(value, Precision.Second);
        }

        /// <summary>
        /// Converts time value to UTC time ISO8601 string with second precision.
        /// </summary>
        /// <param name="value">Time value.</param>
        /// <returns>ISO8601 string.</returns>
        /// <exception cref="ISO8601Exception">Conversion error.</exception>
        public static string FormatUtcTime(DateTime value)
        {
            return FormatUtcTime(value, Precision.Second);
        }

		/// <summary>
		/// Converts time value to ISO8601 string with given precision.
		/// </summary>
		/// <param name="value">Time value.</param>
		/// <param name="precision">Precision of time string.</param>
		/// <returns>ISO8601 string.</returns>
		/// <exception cref="ISO8601Exception">Conversion error.</exception>
        public static string FormatTime(DateTime value, Precision precision)
        {
            // Only the Utc and Local kinds are accepted; an Unspecified value throws.
            switch (value.Kind)
            {
                case DateTimeKind.Utc:
                    // A Utc value gets the Z suffix, while a Local value gets no zone designator
                    // at all.
                    return FormatUtcTime(value, precision);

                case DateTimeKind.Local:
                    return FormatLocalTime(value, precision);

                default:
                    throw new ISO8601Exception("Unknown DateTimeKind");
            }
        }

        /// <summary>
        /// Converts time value to UTC time ISO8601 string with given precision.
        /// </summary>
        /// <param name="value">Time value.</param>
        /// <param name="precision">Precision of time string.</param>
        /// <returns>ISO8601 string.</returns>
        /// <exception cref="ISO8601Exception">Conversion error.</exception>
        public static string FormatUtcTime(DateTime value, Precision precision)
        {
            // The caller must pass a value already in UTC: its fields are printed as they are and
            // only Z is appended.
            return FormatLocalTime(value, precision) + 'Z';
        }

        /// <summary>
        /// Converts time value to local time ISO8601 string for given timezone with given precision.
        /// </summary>
        /// <param name="value">Time value.</param>
        /// <param name="precision">Precision of time string.</param>
        /// <param name="timeZone">Timezone.</param>
        /// <returns>ISO8601 string.</returns>
        /// <exception cref="ISO8601Exception">Conversion error.</exception>
        public static string FormatLocalTime(DateTime value, Precision precision, short timeZone)
        {
            // The offset is in minutes and is split into hours and minutes after taking its
            // absolute value; for example, -330 gives sign '-' and 0530.
            char sign = '+';
            if (timeZone < 0)
            {
                sign = '-';
                timeZone = (short)-timeZone;
            }

            // The clock fields are not shifted by the offset; the offset is only appended to the
            // text.
            return String.Format(CultureInfo.InvariantCulture, "{0}{1}{2:D2}{3:D2}",
                FormatLocalTime(value, precision), sign, timeZone / 60, timeZone % 60);
        }

        /// <summary>
        /// Converts time value to local time ISO8601 string with given precision.
        /// </summary>
        /// <param name="value">Time value.</param>
        /// <param name="precision">Precision of time string.</param>
        /// <returns>ISO8601 string.</returns>
        /// <exception cref="ISO8601Exception">Conversion error.</exception>
        public static string FormatLocalTime(DateTime value, Precision precision)
        {
            // Fractions are computed from TimeOfDay and truncated, not rounded.
            switch (precision)
            {
                case Precision.Day:
                    return value.ToString("yyyyMMdd", CultureInfo.InvariantCulture);

                case Precision.DayTenth:
                    // TimeOfDay.TotalDays is below 1, so the cast removes nothing and the fraction
                    // is the part of the day elapsed; 18:00 is 0.75 of a day and prints as 7 at
                    // this precision.
                    return value.ToString("yyyyMMdd.", CultureInfo.InvariantCulture) + ((int)((value.TimeOfDay.TotalDays - (long)value.TimeOfDay.TotalDays) * 10)).ToString("D1");

                case Precision.DayHundredth:
                    return value.ToString("yyyyMMdd.", CultureInfo.InvariantCulture) + ((int)((value.TimeOfDay.TotalDays - (long)value.TimeOfDay.TotalDays) * 100)).ToString("D2");

                case Precision.DayThousandth:
                    return value.ToString("yyyyMMdd.", CultureInfo.InvariantCulture) + ((int)((value.TimeOfDay.TotalDays - (long)value.TimeOfDay.TotalDays) * 1000)).ToString("D3");

                case Precision.Hour:
                    return value.ToString("yyyyMMddHH", CultureInfo.InvariantCulture);

                case Precision.HourTenth:
                    // Subtracting the whole hours leaves the fraction of the current hour; 14:45
                    // gives 14.75, so the hundredth form ends in 75.
                    return value.ToString("yyyyMMddHH.", CultureInfo.InvariantCulture) + ((int)((value.TimeOfDay.TotalHours - (long)value.TimeOfDay.TotalHours) * 10)).ToString("D1");

                case Precision.HourHundredth:
                    return value.ToString("yyyyMMddHH.", CultureInfo.InvariantCulture) + ((int)((value.TimeOfDay.TotalHours - (long)value.TimeOfDay.TotalHours) * 100)).ToString("D2");

                case Precision.HourThousandth:
                    return value.ToString("yyyyMMddHH.", CultureInfo.InvariantCulture) + ((int)((value.TimeOfDay.TotalHours - (long)value.TimeOfDay.TotalHours) * 1000)).ToString("D3");

                case Precision.Minute:
                    return value.ToString("yyyyMMddHHmm", CultureInfo.InvariantCulture);

                case Precision.MinuteTenth:
                    // Same approach per minute: 10:20:30 is 620.5 total minutes and gives 5 at
                    // tenth precision.
                    return value.ToString("yyyyMMddHHmm.", CultureInfo.InvariantCulture) + ((int)((value.TimeOfDay.TotalMinutes - (long)value.TimeOfDay.TotalMinutes) * 10)).ToString("D1");

                case Precision.MinuteHundredth:
                    return value.ToString("yyyyMMddHHmm.", CultureInfo.InvariantCulture) + ((int)((value.TimeOfDay.TotalMinutes - (long)value.TimeOfDay.TotalMinutes) * 100)).ToString("D2");

                case Precision.MinuteThousandth:
                    return value.ToString("yyyyMMddHHmm.", CultureInfo.InvariantCulture) + ((int)((value.TimeOfDay.TotalMinutes - (long)value.TimeOfDay.TotalMinutes) * 1000)).ToString("D3");

                case Precision.Second:
                    return value.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture);

                case Precision.SecondTenth:
                    // Sub-second precisions use Millisecond directly; 987 ms gives 9, 98 and 987
                    // for tenth, hundredth and thousandth.
                    return value.ToString("yyyyMMddHHmmss.", CultureInfo.InvariantCulture) + (value.Millisecond / 100).ToString("D1");

                case Precision.SecondHundredth:
                    return value.ToString("yyyyMMddHHmmss.", CultureInfo.InvariantCulture) + (value.Millisecond / 10).ToString("D2");

                case Precision.SecondThousandth:
                    return value.ToString("yyyyMMddHHmmss.", CultureInfo.InvariantCulture) + value.Millisecond.ToString("D3");

                default:
                    // A Precision value outside the enum falls back to the plain second format.
                    return value.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture);
            }
        }

		/// <summary>
		/// Converts time string ISO8601 representation to local time value.
		/// </summary>
		/// <param name="value">Time ISO8601 representation.</param>
		/// <returns>Time value.</returns>
		/// <exception cref="ISO8601Exception">Conversion error.</exception>
        public static DateTime ParseLocalTime(string value)
        {
            Precision precision;
            return ParseLocalTime(value, out precision);
        }

        /// <summary>
        /// Converts time string ISO8601 representation to UTC time value.
        /// </summary>
        /// <param name="value">Time ISO8601 representation.</param>
        /// <returns>Time value.</returns>
        /// <exception cref="ISO8601Exception">Conversion error.</exception>
        public static DateTime ParseUtcTime(string value)
        {
            Precision precision;
            return ParseUtcTime(value, out precision);
        }

        /// <summary>
        /// Converts time string ISO8601 representation to local time value.
        /// </summary>
        /// <param name="value">Time ISO8601 representation.</param>
        /// <param name="precision">On return precision of time string.</param>
        /// <returns>Time value.</returns>
        /// <exception cref="ISO8601Exception">Conversion error.</exception>
        public static DateTime ParseLocalTime(string value, out Precision precision)
        {
            // Parses to UTC first, then converts to the machine's local zone.
            return ParseUtcTime(value, out precision).ToLocalTime();
        }

        /// <summary>
        /// Converts time string ISO8601 representation to UTC time value.
        /// </summary>
        /// <param name="value">Time ISO8601 representation.</param>
        /// <param name="precision">On return precision of time string.</param>
        /// <returns>Time value.</returns>
        /// <exception cref="ISO8601Exception">Conversion error.</exception>
        public static DateTime ParseUtcTime(string value, out Precision precision)
        {
            // Check runs first so the helpers below can rely on a non-null string of allowed
            // characters.
            Check(value);

            bool isUTC = IsUTC(value);
            // GetTimeZone returns short.MaxValue when no offset was given.
            short timeZone = GetTimeZone(value);

            // The digits before the first fraction or zone character; they must number 8, 10, 12
            // or 14, for day, hour, minute or second.
            string time = GetTime(value);

            // Makes sure the date substrings below are in range before any parsing.
            if (time.Length < 8)
                throw new ISO8601Exception(String.Format(CultureInfo.InvariantCulture,
                    "Unsupported time: {0} in {1}", time, value));

            string fraction = GetTimeFraction(value);

            // More than three fraction digits are rejected because Precision only goes down to
            // thousandths.
            if (fraction.Length > 3)
                throw new ISO8601Exception(String.Format(CultureInfo.InvariantCulture,
                    "Unsupported fraction: {0} in {1}", fraction, value));

            try
            {
                // The fraction is rebuilt with the current culture's decimal separator, so it
                // parses the same whether the input used '.' or ','.
                double fpart = Double.Parse("0" + NumberFormatInfo.CurrentInfo.NumberDecimalSeparator + fraction);
                // The date comes from the first eight characters; an invalid year, month or day
                // makes the constructor throw, and that exception is wrapped below.
                DateTime result = new DateTime(int.Parse(value.Substring(0, 4)), int.Parse(value.Substring(4, 2)), int.Parse(value.Substring(6, 2)));

                switch (time.Length)
                {
                    case 8:
                        // The fraction applies to the last unit present; for example, ten digits
                        // with fraction 5 give HourTenth and add HH + 0.5 hours, that is 30 extra
                        // minutes.
                        precision = (Precision)((int)Precision.Day + fraction.Length);
                        result = result.AddDays(fpart);
                        break;

                    case 10:
                        precision = (Precision)((int)Precision.Hour + fraction.Length);
                        result = result.AddHours(fpart + int.Parse(value.Substring(8, 2)));
                        break;

                    case 12:
                        // Hours are added whole and the fraction goes on the minutes.
                        precision = (Precision)((int)Precision.Minute + fraction.Length);
                        result = result.AddHours(int.Parse(value.Substring(8, 2)));
                        result = result.AddMinutes(fpart + int.Parse(value.Substring(10, 2)));
                        break;

                    case 14:
                        precision = (Precision)((int)Precision.Second + fraction.Length);
                        result = result.AddHours(int.Parse(value.Substring(8, 2)));
                        result = result.AddMinutes(int.Parse(value.Substring(10, 2)));
                        result = result.AddSeconds(fpart + int.Parse(value.Substring(12, 2)));
                        break;

                    // Time parts of length 9, 11, 13 or more than 14 land here.
                    default:
                        throw new ISO8601Exception(String.Format(CultureInfo.InvariantCulture,
                            "Invalid time: {0} in {1}", time, value));
                }

                // When a Z is present, any offset is not applied; otherwise a value with no offset
                // goes through ToUniversalTime, which treats the Unspecified kind as local, and a
                // given offset is subtracted, so +0130 subtracts 90 minutes.
                if (!isUTC)
                {
                    // no timezone given: value is in local time
                    if (timeZone == short.MaxValue)
                        result = result.ToUniversalTime();
                    else
                        result = result.AddMinutes(-timeZone);
                }

                // Rewraps the ticks with the Utc kind, so the result is marked UTC whichever
                // branch built it.
                return new DateTime(result.Ticks, DateTimeKind.Utc);
            }
            catch (ISO8601Exception)
            {
                // This type's own exceptions pass through unwrapped; others, such as number format
                // or range errors, are wrapped below with the original as the inner exception.
                throw;
            }
            catch (Exception e)
            {
                throw new ISO8601Exception(e.Message, e);
            }
        }

        /// <summary>
        /// Screens only the length and the character set; the position and count of the markers are
        /// checked by the other helpers.
        /// </summary>
        private static void Check(string value)
        {
            if (value == null)
                throw new ISO8601Exception("Value is NULL");

            if (value.Length > 24)
                throw new ISO8601Exception(String.Format(CultureInfo.InvariantCulture,
                        "Invalid length {0}", value));

            foreach (char c in value.ToCharArray())
            {
                if (!char.IsDigit(c) && c != ',' && c != '.' && c != 'z' && c != 'Z' && c != '+' && c != '-')
                    throw new ISO8601Exception(String.Format(CultureInfo.InvariantCulture,
                         "Invalid character '{0}' in {1}", c, value));
            }
        }

        private static short GetTimeZone(string value)
        {
            // The basic format has no date separators, so any '+' or '-' starts the zone offset; a
            // second sign makes the first and last index differ and is rejected below.
            int tz = value.LastIndexOfAny(new[] { '-', '+' });
            if (tz < 0)
                return short.MaxValue;

            if (value.IndexOfAny(new[] { '-', '+' }) != tz)
                throw new ISO8601Exception(String.Format(CultureInfo.InvariantCulture,
                        "Invalid input string: {0}", value));

            byte tzh = 0;
            byte tzm = 0;

            try
            {
                // Counts the characters after the sign: 2 means hh and 4 means hhmm; any other
                // count throws, and the catch below rethrows that as a format error.
                switch (value.Length - tz - 1)
                {
                    case 2:
                        tzh = byte.Parse(value.Substring(tz + 1, 2));
                        break;

                    case 4:
                        tzh = byte.Parse(value.Substring(tz + 1, 2));
                        tzm = byte.Parse(value.Substring(tz + 3, 2));
                        break;

                    default:
                        throw new ISO8601Exception(String.Format(CultureInfo.InvariantCulture,
                            "Invalid TimeZone length: {0}", value));
                }
            }
            catch (Exception e)
            {
                throw new ISO8601Exception(String.Format(CultureInfo.InvariantCulture,
                    "Invalid TimeZone format: {0}", value), e);
            }

            // Hours are limited to 12 and minutes to 59.
            if (tzh > 12)
                throw new ISO8601Exception(String.Format(CultureInfo.InvariantCulture,
                    "Invalid TimeZone hour value = {0} in {1}", tzh, value));

            if (tzm > 59)
                throw new ISO8601Exception(String.Format(CultureInfo.InvariantCulture,
                    "Invalid TimeZone minute value = {0} in {1}", tzm, value));

            // The offset is in minutes and is negated for '-'; -0530 gives -330.
            short offset = (short)(tzh * 60 + tzm);
            return value[tz] == '-' ? (short)-offset : offset;
        }

        private static bool IsUTC(string value)
        {
            int index = value.LastIndexOfAny(new[] { 'z', 'Z' });
            // More than one Z marker makes the first and last index differ, and the string is
            // rejected.
            if (index != value.IndexOfAny(new[] { 'z', 'Z' }))
                throw new ISO8601Exception(String.Format(CultureInfo.InvariantCulture,
                    "Invalid input string: {0}", value));

            // Returns true only when the single Z comes after the first character.
            return (index > 0);
        }

        private static string GetTime(string value)
        {
            // Cuts at the first fraction or zone character, leaving only the date-time digits.
            int index = value.IndexOfAny(new[] { '.', ',', '-', '+', 'z', 'Z' });
            if (index < 0)
                return value;

            return value.Substring(0, index);
        }

        private static string GetTimeFraction(string value)
        {
            // The fraction is what lies between the last '.' or ',' and the zone marker; for
            // example, hhmmss,25+01 yields 25.
            int tz = value.LastIndexOfAny(new[] { '-', '+', 'z', 'Z' });
            int fraction = value.LastIndexOfAny(new[] { '.', ',' });

            if (fraction < 0)
                return String.Empty;

            if (tz < 0)
                return value.Substring(fraction + 1);

            // A separator after the zone marker is not taken as a time fraction.
            if (fraction > tz)
                return String.Empty;

            return value.Substring(fraction + 1, tz - fraction - 1);
        }
    }
}
