/*
 * Represents a time of day in which hour, minute, second and hundredths can each hold the wildcard
 * 0xFF. Setters and the four-field constructor pass values through the Prepare methods, which
 * throw or fall back to the wildcard according to static Check flags, and ConsiderHundredths
 * forces hundredths to zero when it is off. Decode assigns through those same setters, so decoded
 * bytes are treated like assigned ones. Determinate values convert to TimeSpan, with options that
 * let seconds or hundredths count as zero. CheckWildChard matches the time part of a DateTime
 * against the pattern.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace SelraNix
{
    public struct CosemTime : IEquatable<CosemTime>
    {
        public const byte HourAny = 0xFF;
        public const byte MinuteAny = 0xFF;
        public const byte SecondAny = 0xFF;
        public const byte HundredthsAny = 0xFF;

#region Variables
        byte _hour;
        byte _minute;
        byte _second;
        byte _hundredths;
#endregion

#region Prepare
        /// <summary>
        /// Accepts 0..23 and 0xFF. The values 24..0xFE throw when CheckHour is set and otherwise
        /// become HourAny.
        /// </summary>
        static byte PrepareHour(byte hour)
        {
            if (hour > 23 && hour < 0xFF)
            {
                if (CheckHour)
                {
                    throw new CosemException(
                        string.Format(CultureInfo.InvariantCulture, "Invalid hour value {0} in CosemTime", hour));
                }
                else
                {
                    return HourAny;
                }
            }
            return hour;
        }

        /// <summary>
        /// Accepts 0..59 and 0xFF. The values 60..0xFE throw or become MinuteAny, according to
        /// CheckMinute.
        /// </summary>
        static byte PrepareMinute(byte minute)
        {
            if (minute > 59 && minute < 0xFF)
            {
                if (CheckMinute)
                {
                    throw new CosemException(
                        string.Format(CultureInfo.InvariantCulture, "Invalid minute value {0} in CosemTime", minute));
                }
                else
                {
                    return MinuteAny;
                }
            }
            return minute;
        }

        /// <summary>
        /// Same range rule as minutes, governed by CheckSecond.
        /// </summary>
        static byte PrepareSecond(byte second)
        {
            if (second > 59 && second < 0xFF)
            {
                if (CheckSecond)
                {
                    throw new CosemException(
                        string.Format(CultureInfo.InvariantCulture, "Invalid second value {0} in CosemTime", second));
                }
                else
                {
                    return SecondAny;
                }
            }
            return second;
        }

        /// <summary>
        /// When ConsiderHundredths is off, every input, including the wildcard, is stored as 0.
        /// Otherwise 0..99 and 0xFF are kept, and 100..0xFE throw or become HundredthsAny.
        /// </summary>
        static byte PrepareHundredths(byte hundredths)
        {
            if (!ConsiderHundredths)
            {
                return 0;
            }

            if (hundredths > 99 && hundredths < 0xFF)
            {
                if (CheckHundredths)
                {
                    throw new CosemException(
                        string.Format(CultureInfo.InvariantCulture, "Invalid hundredths value {0} in CosemTime", hundredths));
                }
                else
                {
                    return HundredthsAny;
                }
            }
            return hundredths;
        }
#endregion

#region Properties
        public byte Hour {get {return _hour;} set {_hour = PrepareHour(value);}}
        public byte Minute {get {return _minute;} set {_minute = PrepareMinute(value);}}
        public byte Second {get {return _second;} set {_second = PrepareSecond(value);}}
        public byte Hundredths {get {return _hundredths;} set {_hundredths = PrepareHundredths(value);}}
#endregion

#region Constructors
        /// <summary>
        /// Each field is normalised independently, and no cross-field check follows.
        /// </summary>
        public CosemTime(byte hour, byte minute, byte second, byte hundredths)
        {
            _hour = PrepareHour(hour);
            _minute = PrepareMinute(minute);
            _second = PrepareSecond(second);
            _hundredths = PrepareHundredths(hundredths);
        }

        /// <summary>
        /// Copies the TimeSpan's Hours, Minutes and Seconds components without range checks.
        /// Milliseconds are truncated to hundredths, so 987 ms becomes 98.
        /// </summary>
        public CosemTime(TimeSpan time)
        {
            _hour = (byte)time.Hours;
            _minute = (byte)time.Minutes;
            _second = (byte)time.Seconds;
            _hundredths = ConsiderHundredths ? (byte)(time.Milliseconds / 10) : (byte)0;
        }
#endregion

#region Text
        public override string ToString()
        {
            return ToString(DateTimeCulture.Default);
        }

        /// <summary>
        /// Fills culture.TimeFormat with {0} hour, {1} minute, {2} second and {3} milliseconds.
        /// Hundredths are multiplied by ten and padded to three digits, so 5 prints as 050.
        /// </summary>
        public string ToString(DateTimeCulture culture)
        {
            string strHour = Hour == HourAny ? culture.HourAny : Hour.ToString("D2");
            string strMinute = Minute == MinuteAny ? culture.MinuteAny : Minute.ToString("D2");
            string strSecond = Second == SecondAny ? culture.SecondAny : Second.ToString("D2");
            string strHundredths = Hundredths == HundredthsAny ? culture.HundredthsAny : (Hundredths * 10).ToString("D3");
            return string.Format(CultureInfo.InvariantCulture, culture.TimeFormat, strHour, strMinute, strSecond, strHundredths);
        }
#endregion

#region Equality & HashCode
        /// <summary>
        /// XORs the four field hashes, so values that are equal under Equals always hash equal.
        /// </summary>
        public override int GetHashCode()
        {
            return _hour.GetHashCode() ^ _minute.GetHashCode() ^ _second.GetHashCode() ^ _hundredths.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (obj is CosemTime)
            {
                var cosem = (CosemTime)obj;
                return Equals(cosem);
            }
            return false;
        }

        public bool Equals(CosemTime other)
        {
            return Hour == other.Hour &&
                Minute == other.Minute &&
                Second == other.Second &&
                Hundredths == other.Hundredths;
        }
#endregion

#region AXDR
        /// <summary>
        /// Writes hour, minute, second and hundredths in that order. There is no validation beyond
        /// what the setters already applied.
        /// </summary>
        public void Encode(List<byte> buf)
        {
            AxdrHelper.EncodeUInt8(Hour, buf);
            AxdrHelper.EncodeUInt8(Minute, buf);
            AxdrHelper.EncodeUInt8(Second, buf);
            AxdrHelper.EncodeUInt8(Hundredths, buf);
        }

        public void Encode(Stream stream)
        {
            AxdrHelper.EncodeUInt8(Hour, stream);
            AxdrHelper.EncodeUInt8(Minute, stream);
            AxdrHelper.EncodeUInt8(Second, stream);
            AxdrHelper.EncodeUInt8(Hundredths, stream);
        }

        public byte[] Encode()
        {
            var res = new List<byte>();
            Encode(res);
            return res.ToArray();
        }

        /// <summary>
        /// Reads the four bytes in Encode's order and assigns them through the property setters. An
        /// out-of-range byte, such as hour 30, throws or becomes a wildcard according to the Check
        /// flags, and hundredths become 0 when ConsiderHundredths is off.
        /// </summary>
        public static CosemTime Decode(ref List<byte>.Enumerator en)
        {
            var value = new CosemTime();

            var hour = AxdrHelper.DecodeUInt8(ref en);
            var minute = AxdrHelper.DecodeUInt8(ref en);
            var second = AxdrHelper.DecodeUInt8(ref en);
            var hundredths = AxdrHelper.DecodeUInt8(ref en);

            value.Hour = hour;
            value.Minute = minute;
            value.Second = second;
            value.Hundredths = hundredths;

            return value;
        }

        public static CosemTime Decode(Stream stream)
        {
            var value = new CosemTime();

            var hour = AxdrHelper.DecodeUInt8(stream);
            var minute = AxdrHelper.DecodeUInt8(stream);
            var second = AxdrHelper.DecodeUInt8(stream);
            var hundredths = AxdrHelper.DecodeUInt8(stream);

            value.Hour = hour;
            value.Minute = minute;
            value.Second = second;
            value.Hundredths = hundredths;

            return value;
        }

        /// <summary>
        /// Copies the bytes into a list so the enumerator overload can be reused.
        /// </summary>
        public static CosemTime Decode(IEnumerable<byte> buf)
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
        /// The hour must be below 24 and the minute below 60. Seconds or hundredths may hold any
        /// value, including the wildcard, when their Ignore or IgnoreIfAny flag is set.
        /// </summary>
        public bool IsDeterminate(DateTimeConvertOptions options)
        {
            return
                Hour < 24 &&
                Minute < 60 &&
                (Second < 60 || (options & DateTimeConvertOptions.IgnoreSeconds) != 0 || (options & DateTimeConvertOptions.IgnoreSecondsIfAny) != 0) &&
                (Hundredths < 100 || (options & DateTimeConvertOptions.IgnoreHundredths) != 0 || (options & DateTimeConvertOptions.IgnoreHundredthsIfAny) != 0);
        }

        public bool TryToTimeSpan(out TimeSpan timeSpan)
        {
            return TryToTimeSpan(DateTimeConvertOptions.None, out timeSpan);
        }
        /// <summary>
        /// Ignore flags zero a field unconditionally, while IfAny flags zero it only when it holds
        /// the wildcard. For example, 12:30 with wildcard seconds and IgnoreSecondsIfAny yields
        /// 12:30:00. Hundredths are multiplied by ten to give milliseconds, so 25 gives 250 ms. On
        /// failure, timeSpan is zero.
        /// </summary>
        public bool TryToTimeSpan(DateTimeConvertOptions options, out TimeSpan timeSpan)
        {
            if (!IsDeterminate(options))
            {
                timeSpan = new TimeSpan(0, 0, 0);
                return false;
            }
            byte second = Second;
            if ((options & DateTimeConvertOptions.IgnoreSeconds) != 0 ||
                ((options & DateTimeConvertOptions.IgnoreSecondsIfAny) != 0 && second == SecondAny))
            {
                second = 0;
            }
            byte hundredths = Hundredths;
            if ((options & DateTimeConvertOptions.IgnoreHundredths) != 0 ||
                ((options & DateTimeConvertOptions.IgnoreHundredthsIfAny) != 0 && hundredths == HundredthsAny))
            {
                hundredths = 0;
            }
            timeSpan = new TimeSpan(0, Hour, Minute, second, hundredths * 10);
            return true;
        }

        public TimeSpan ToTimeSpan()
        {
            return ToTimeSpan(DateTimeConvertOptions.None);
        }

        /// <summary>
        /// Throwing variant of TryToTimeSpan; the exception message embeds ToString of this value.
        /// </summary>
        public TimeSpan ToTimeSpan(DateTimeConvertOptions options)
        {
            TimeSpan res;
            if (!TryToTimeSpan(options, out res))
            {
                throw new CosemException(
                    string.Format(CultureInfo.InvariantCulture, "Invalid value {0} to convert to TimeSpan", this));
            }
            return res;
        }
#endregion

#region Wildcards
        /// <summary>
        /// Each concrete field must equal the matching part of value, and wildcard fields match
        /// anything. Hundredths are compared with value.Millisecond / 10 only while
        /// ConsiderHundredths is on, so 987 ms matches hundredths 98.
        /// </summary>
        public bool CheckWildChard(DateTime value)
        {
            if (_hour != HourAny && _hour != value.Hour)
            {
                return false;
            }
            if (_minute != MinuteAny && _minute != value.Minute)
            {
                return false;
            }
            if (_second != SecondAny && _second != value.Second)
            {
                return false;
            }
            if (ConsiderHundredths && _hundredths != HundredthsAny && _hundredths != value.Millisecond / 10)
            {
                return false;
            }

            return true;
        }
#endregion

#region Other methods
        /// <summary>
        /// Reports, without throwing, whether four bytes fit the ranges the Prepare methods accept,
        /// regardless of the Check flags.
        /// </summary>
        public static bool IsCompatible(List<byte> octetString)
        {
            if (octetString.Count != 4)
            {
                return false;
            }
            var en = octetString.GetEnumerator();
            var hour = AxdrHelper.DecodeUInt8(ref en);
            if (hour > 23 && hour < 0xFF)
            {
                return false;
            }

            var minute = AxdrHelper.DecodeUInt8(ref en);
            if (minute > 59 && minute < 0xFF)
            {
                return false;
            }

            var second = AxdrHelper.DecodeUInt8(ref en);
            if (second > 59 && second < 0xFF)
            {
                return false;
            }

            var hundredths = AxdrHelper.DecodeUInt8(ref en);
            if (hundredths > 99 && hundredths < 0xFF)
            {
                return false;
            }

            return true;
        }
#endregion

#region Cosem settings
        /// <summary>
        /// These process-wide switches apply to all instances. The Check flags choose between
        /// throwing and substituting the wildcard in the Prepare methods. ConsiderHundredths
        /// controls whether hundredths are stored, derived from milliseconds, and compared in
        /// CheckWildChard.
        /// </summary>
        public static bool CheckHour = true;
        public static bool CheckMinute = true;
        public static bool CheckSecond = true;
        public static bool CheckHundredths = true;
        public static bool ConsiderHundredths = true;
        public static bool EncodeAsOctetString = false;
#endregion
    }
}
