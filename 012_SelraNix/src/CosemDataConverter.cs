/*
 * Converts Data values to and from a compact text form in which each value is a type name followed
 * by its content in braces, such as integer{5} or array{integer{5}unsigned{3}}. StringToData
 * drives a recursive descent through InternalStringToData. That method reads the type name up to
 * the next '{' and takes the content up to the next '}' with GetValue. Through lastConsumedIndex
 * it reports where it stopped, so the caller can resume after it. Arrays and structures loop over
 * nested items this way until they reach their own closing brace, and DataToString walks a Data
 * tree the other way to emit the same layout with the date, time and octet formats the parser
 * accepts.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace SelraNix
{
	public static class CosemDataConverter
	{
		/// <summary>
		/// Each value's content sits between these two characters, and nested items are delimited
		/// only by their own braces, so no separator is written between array or structure items.
		/// </summary>
		const char VALUE_START_DELIMITER = '{';
		const char VALUE_END_DELIMITER = '}';
		/// <summary>
		/// Characters allowed between byte pairs when parsing an octet string; output uses only the
		/// single space below, which is one of them.
		/// </summary>
		static readonly char[] _octetStringSeparators = new char[] { ' ', '\r', '\n', '\t' };
		const char OCTET_STRING_BYTES_SEPARATOR = ' ';

		/// <summary>
		/// A date_time value must be exactly one date and one time joined by a single space, so two
		/// spaces give three parts and fail.
		/// </summary>
		const char DATE_TIME_SEPARATOR = ' ';
		const int DATE_TIME_PARTS_COUNT = 2;

		const char DATE_PARTS_SEPARATOR = '/';
		const int DATE_PARTS_COUNT = 3;

		const char TIME_PARTS_SEPARATOR = ':';
		const int TIME_PARTS_COUNT = 3;

		const string NULL_DATA_TYPE_NAME = "null_data";
		const string DONT_CARE_TYPE_NAME = "dont_care";
		const string ARRAY_TYPE_NAME = "array";
		const string STRUCTURE_TYPE_NAME = "structure";
		const string OCTET_STRING_TYPE_NAME = "octet_string";
		const string VISIBLE_STRING_TYPE_NAME = "visible_string";
		const string BIT_STRING_TYPE_NAME = "bit_string";
		const string BOOLEAN_TYPE_NAME = "boolean";
		const string DOUBLE_LONG_TYPE_NAME = "double_long";
		const string DOUBLE_LONG_UNSIGNED_TYPE_NAME = "double_long_unsigned";
		const string BCD_TYPE_NAME = "bcd";
		const string INTEGER_TYPE_NAME = "integer";
		const string LONG_TYPE_NAME = "long";
		const string UNSIGNED_TYPE_NAME = "unsigned";
		const string LONG_UNSIGNED_TYPE_NAME = "long_unsigned";
		const string LONG64_TYPE_NAME = "long64";
		const string LONG64_UNSIGNED_TYPE_NAME = "long64_unsigned";
		const string ENUM_TYPE_NAME = "enum";
		const string FLOAT32_TYPE_NAME = "float_32";
		const string FLOAT64_TYPE_NAME = "float_64";
		const string DATE_TIME_TYPE_NAME = "date_time";
		const string DATE_TYPE_NAME = "date";
		const string TIME_TYPE_NAME = "time";

		/// <summary>
		/// Returns the text strictly between the '{' at valueStartIndex and the first '}' after it,
		/// and reports that '}' in valueEndIndex. For "integer{5}" with valueStartIndex 7, the '}'
		/// is at 9 and the result is "5". When valueStartIndex itself holds the '}', as happens
		/// when an array loop lands on its closing brace, the result is empty. The content cannot
		/// contain '}', because the search stops at the first one.
		/// </summary>
		static string GetValue(string dataString, int valueStartIndex, out int valueEndIndex)
		{
			valueEndIndex = dataString.IndexOf(VALUE_END_DELIMITER, valueStartIndex);

			if (valueEndIndex < 0)
				throw new CosemException("Value end delimiter was not found");

			if (valueEndIndex == valueStartIndex)
				return string.Empty;

			return dataString.Substring(valueStartIndex + 1, valueEndIndex - valueStartIndex - 1);
		}

		/// <summary>
		/// Produces one byte per character, 1 for '1' and 0 for '0': "101" gives {1, 0, 1} and an
		/// empty string gives an empty array. Any other character, including inner spaces, throws.
		/// </summary>
		static byte[] StringToBitStringBytes(string dataString)
		{
			byte[] buf = new byte[dataString.Length];

			for (int i = 0; i < dataString.Length; i++)
			{
				if (dataString[i] == '1')
					buf[i] = 1;
				else if (dataString[i] != '0')
					throw new CosemException(string.Format("Error parsing {0}", BIT_STRING_TYPE_NAME));
			}

			return buf;
		}

		/// <summary>
		/// Parses year/month/day with each field tried as decimal first and then as hex, so
		/// "ffff/ff/ff" yields year 0xFFFF with month and day 0xFF, while "12" stays decimal
		/// twelve.
		/// </summary>
		static CosemDate StringToDate(string dataString)
		{
			string[] parts = dataString.Split(DATE_PARTS_SEPARATOR);

			if (parts.Length != DATE_PARTS_COUNT)
				throw new CosemException(string.Format("{0} format is invalid", DATE_TYPE_NAME));

			ushort year;
			byte month;
			byte day;

			if (!(ushort.TryParse(parts[0], out year) || ushort.TryParse(parts[0], NumberStyles.HexNumber, CultureInfo.InvariantCulture, out year)) ||
				!(byte.TryParse(parts[1], out month) || byte.TryParse(parts[1], NumberStyles.HexNumber, CultureInfo.InvariantCulture, out month)) ||
				!(byte.TryParse(parts[2], out day) || byte.TryParse(parts[2], NumberStyles.HexNumber, CultureInfo.InvariantCulture, out day)))
				throw new CosemException(string.Format("{0} value is invalid", DATE_TYPE_NAME));

			// Values the calendar rejects, like month 0xFF, make DateTime throw;
			// ArgumentOutOfRangeException derives from ArgumentException, so it lands here and the
			// raw fields are kept instead.
			try
			{
				return new CosemDate(new DateTime(year, month, day));
			}
			catch (ArgumentException)
			{
			}

			// Falls back to the field-by-field constructor with 255 as the fourth argument,
			// preserving values DateTime cannot hold.
			return new CosemDate(year, month, day, 255);
		}

		/// <summary>
		/// Parses hour:minute:second with the same decimal-then-hex rule as dates; the fourth
		/// constructor argument is always 0, and TimeToString never prints it.
		/// </summary>
		static CosemTime StringToTime(string dataString)
		{
			string[] parts = dataString.Split(TIME_PARTS_SEPARATOR);

			if (parts.Length != TIME_PARTS_COUNT)
				throw new CosemException(string.Format("{0} format is invalid", TIME_TYPE_NAME));

			byte hour;
			byte minute;
			byte second;

			if (!(byte.TryParse(parts[0], out hour) || byte.TryParse(parts[0], NumberStyles.HexNumber, CultureInfo.InvariantCulture, out hour)) ||
				!(byte.TryParse(parts[1], out minute) || byte.TryParse(parts[1], NumberStyles.HexNumber, CultureInfo.InvariantCulture, out minute)) ||
				!(byte.TryParse(parts[2], out second) || byte.TryParse(parts[2], NumberStyles.HexNumber, CultureInfo.InvariantCulture, out second)))
				throw new CosemException(string.Format("{0} value is invalid", TIME_TYPE_NAME));

			return new CosemTime(hour, minute, second, 0);
		}

		/// <summary>
		/// Splits the trimmed value, parses each half with StringToDate and StringToTime, and first
		/// tries to build a real DateTime from the combined fields.
		/// </summary>
		static CosemDateTime StringToDateTime(string dataString)
		{
			string[] parts = dataString.Split(DATE_TIME_SEPARATOR);

			if (parts.Length != DATE_TIME_PARTS_COUNT)
				throw new CosemException(string.Format("{0} format is invalid", DATE_TIME_TYPE_NAME));

			CosemDate date = StringToDate(parts[0]);
			CosemTime time = StringToTime(parts[1]);

			try
			{
				return new CosemDateTime(new DateTime(date.Year, date.Month, date.Day,
					time.Hour, time.Minute, time.Second));
			}
			catch (ArgumentException)
			{
			}


			// When the fields form no real moment, the deviation comes from a CosemDateTime built
			// from the current local time and the status is 0, so the result depends on when and
			// where the parse runs.
			short deviation = new CosemDateTime(DateTime.Now).Deviation;
			CosemDateTime.Status status = (CosemDateTime.Status)0;

			return new CosemDateTime(date, time, deviation, status);
		}

		/// <summary>
		/// Parses one value starting at startIndex and sets lastConsumedIndex to the index of that
		/// value's closing '}', so callers continue at lastConsumedIndex + 1. The type name is
		/// everything from startIndex to the next '{', trimmed, and must match a constant exactly,
		/// case included.
		/// </summary>
		static Data InternalStringToData(string dataString, int startIndex, out int lastConsumedIndex)
		{
			int valueStartIndex = dataString.IndexOf(VALUE_START_DELIMITER, startIndex);
			if (valueStartIndex < 0)
				throw new CosemException("Value start delimiter was not found");

			lastConsumedIndex = valueStartIndex;

			Data data;
			string dataValueString;

			// parse data type name
			string typeName = dataString.Substring(startIndex, valueStartIndex - startIndex).Trim();

			switch (typeName)
			{
				case NULL_DATA_TYPE_NAME:
					// null_data and dont_care accept only empty or whitespace content.
					if (!string.IsNullOrEmpty(GetValue(dataString, valueStartIndex, out lastConsumedIndex).Trim()))
						throw new CosemException(string.Format("value for {0} is not expected", NULL_DATA_TYPE_NAME));
					data = new Data(Data.Tag.NullData);
					break;

				case DONT_CARE_TYPE_NAME:
					if (!string.IsNullOrEmpty(GetValue(dataString, valueStartIndex, out lastConsumedIndex).Trim()))
						throw new CosemException(string.Format("value for {0} is not expected", DONT_CARE_TYPE_NAME));
					data = new Data(Data.Tag.DontCare);
					break;

				// Trace for "array{integer{5}unsigned{3}}": valueStartIndex is 5, the probe sees
				// "integer{5", and the first item is parsed from 6 and ends at 15. The scan moves
				// to 16, the probe sees non-empty text, and the second item ends at 26. At 27 the
				// probe finds '}' at its own start and returns empty, so the loop stops with
				// lastConsumedIndex on the array's closing brace.
				case ARRAY_TYPE_NAME:
					List<Data> dataList = new List<Data>();
					// This GetValue call is a probe: it checks whether anything but whitespace
					// remains before the next '}', and in the empty case it leaves
					// lastConsumedIndex on that brace.
					while (!string.IsNullOrEmpty(GetValue(dataString, valueStartIndex, out lastConsumedIndex).Trim()))
					{
						// Only the first item starts one past the opening '{'; later items start
						// right after the previous item's '}', where any whitespace before the
						// next type name is trimmed away.
						int dataStartIndex = valueStartIndex + (dataList.Count == 0 ? 1 : 0);
						dataList.Add(InternalStringToData(dataString, dataStartIndex, out lastConsumedIndex));
						valueStartIndex = lastConsumedIndex + 1;
					}
					data = new Data(Data.Tag.Array, dataList);
					break;

				// Structures are parsed exactly like arrays; only the tag differs.
				case STRUCTURE_TYPE_NAME:
					List<Data> dataList2 = new List<Data>();
					while (!string.IsNullOrEmpty(GetValue(dataString, valueStartIndex, out lastConsumedIndex).Trim()))
					{
						int dataStartIndex = valueStartIndex + (dataList2.Count == 0 ? 1 : 0);
						dataList2.Add(InternalStringToData(dataString, dataStartIndex, out lastConsumedIndex));
						valueStartIndex = lastConsumedIndex + 1;
					}
					data = new Data(Data.Tag.Structure, dataList2);
					break;

				// Trimmed content goes to StringToByteArray, whose ArgumentException is rewrapped
				// so callers see a CosemException.
				case OCTET_STRING_TYPE_NAME:
					dataValueString = GetValue(dataString, valueStartIndex, out lastConsumedIndex).Trim();
					try
					{
						byte[] bytes = StringToByteArray(dataValueString, _octetStringSeparators);
						data = new Data(Data.Tag.OctetString, bytes);
					}
					catch (ArgumentException ex)
					{
						throw new CosemException(string.Format("Error parsing {0}", OCTET_STRING_TYPE_NAME), ex);
					}
					break;

				// Content is kept verbatim and untrimmed, so surrounding spaces become part of the
				// string.
				case VISIBLE_STRING_TYPE_NAME:
					data = new Data(Data.Tag.VisibleString, GetValue(dataString, valueStartIndex, out lastConsumedIndex));
					break;

				case BIT_STRING_TYPE_NAME:
					dataValueString = GetValue(dataString, valueStartIndex, out lastConsumedIndex).Trim();
					data = new Data(Data.Tag.BitString, StringToBitStringBytes(dataValueString));
					break;

				// Content is not trimmed, but byte.TryParse with its default style allows
				// surrounding whitespace; only 0 and 1 pass.
				case BOOLEAN_TYPE_NAME:
					dataValueString = GetValue(dataString, valueStartIndex, out lastConsumedIndex);
					byte value;
					if (!byte.TryParse(dataValueString, out value) || value > 1)
						throw new CosemException(string.Format("{0} format is invalid", BOOLEAN_TYPE_NAME));
					data = new Data(Data.Tag.Boolean, value);
					break;

				// The integer types hand the raw content string to the Data constructor; format,
				// cast, overflow or range exceptions raised during conversion are wrapped by
				// StringToData.
				case DOUBLE_LONG_TYPE_NAME:
					data = new Data(Data.Tag.DoubleLong, GetValue(dataString, valueStartIndex, out lastConsumedIndex));
					break;

				case DOUBLE_LONG_UNSIGNED_TYPE_NAME:
					data = new Data(Data.Tag.DoubleLongUnsigned, GetValue(dataString, valueStartIndex, out lastConsumedIndex));
					break;

				case BCD_TYPE_NAME:
					data = new Data(Data.Tag.Bcd, GetValue(dataString, valueStartIndex, out lastConsumedIndex));
					break;

				case INTEGER_TYPE_NAME:
					data = new Data(Data.Tag.Integer, GetValue(dataString, valueStartIndex, out lastConsumedIndex));
					break;

				case LONG_TYPE_NAME:
					data = new Data(Data.Tag.Long, GetValue(dataString, valueStartIndex, out lastConsumedIndex));
					break;

				case UNSIGNED_TYPE_NAME:
					data = new Data(Data.Tag.Unsigned, GetValue(dataString, valueStartIndex, out lastConsumedIndex));
					break;

				case LONG_UNSIGNED_TYPE_NAME:
					data = new Data(Data.Tag.LongUnsigned, GetValue(dataString, valueStartIndex, out lastConsumedIndex));
					break;

				case LONG64_TYPE_NAME:
					data = new Data(Data.Tag.Long64, GetValue(dataString, valueStartIndex, out lastConsumedIndex));
					break;

				case LONG64_UNSIGNED_TYPE_NAME:
					data = new Data(Data.Tag.Long64Unsigned, GetValue(dataString, valueStartIndex, out lastConsumedIndex));
					break;

				case ENUM_TYPE_NAME:
					data = new Data(Data.Tag.Enum, GetValue(dataString, valueStartIndex, out lastConsumedIndex));
					break;

				// Floats are parsed with the invariant culture, so the decimal point is always
				// '.', matching what DataToString writes.
				case FLOAT32_TYPE_NAME:
					dataValueString = GetValue(dataString, valueStartIndex, out lastConsumedIndex);
					float float32;
					if (!float.TryParse(dataValueString, NumberStyles.Float, CultureInfo.InvariantCulture, out float32))
						throw new CosemException(string.Format("{0} format is invalid", FLOAT32_TYPE_NAME));
					data = new Data(Data.Tag.Float32, float32);
					break;

				case FLOAT64_TYPE_NAME:
					dataValueString = GetValue(dataString, valueStartIndex, out lastConsumedIndex);
					double float64;
					if (!double.TryParse(dataValueString, NumberStyles.Float, CultureInfo.InvariantCulture, out float64))
						throw new CosemException(string.Format("{0} format is invalid", FLOAT64_TYPE_NAME));
					data = new Data(Data.Tag.Float64, float64);
					break;

				// Date, time and date_time content is trimmed before splitting, so padding inside
				// the braces is allowed.
				case DATE_TIME_TYPE_NAME:
					dataValueString = GetValue(dataString, valueStartIndex, out lastConsumedIndex).Trim();
					data = new Data(Data.Tag.DateTime, StringToDateTime(dataValueString));
					break;

				case DATE_TYPE_NAME:
					dataValueString = GetValue(dataString, valueStartIndex, out lastConsumedIndex).Trim();
					data = new Data(Data.Tag.Date, StringToDate(dataValueString));
					break;

				case TIME_TYPE_NAME:
					dataValueString = GetValue(dataString, valueStartIndex, out lastConsumedIndex).Trim();
					data = new Data(Data.Tag.Time, StringToTime(dataValueString));
					break;

				// Unknown or misspelled names, and an empty name as in "{}", end the parse here.
				default:
					throw new CosemException(string.Format("Type {0} is not supported", typeName));
			}

			return data;
		}

		/// <summary>
		/// Public entry point: parses the whole string as exactly one value and allows only
		/// whitespace after it.
		/// </summary>
		public static Data StringToData(string dataString)
		{
			// Raised before the try block, so it reaches the caller as ArgumentException, not
			// CosemException.
			if (string.IsNullOrEmpty(dataString))
				throw new ArgumentException("Parameter is null or empty", "dataString");

			try
			{
				int lastConsumedIndex;

				Data data = InternalStringToData(dataString, 0, out lastConsumedIndex);

				// check if all dataString consumed
				string remainedString = dataString.Substring(lastConsumedIndex + 1).Trim();
				// For "integer{5} x" the trailing "x" is left over and the parse fails, even
				// though the value itself was valid.
				if (!string.IsNullOrEmpty(remainedString))
					throw new CosemException("dataString could not be consumed completely");

				return data;
			}
			catch (FormatException ex)
			{
				// These handlers turn library parse failures into CosemException; a CosemException
				// thrown inside is not caught here and passes through unchanged.
				throw new CosemException("Error parsing dataString", ex);
			}
			catch (InvalidCastException ex)
			{
				throw new CosemException("Error parsing dataString", ex);
			}
			catch (OverflowException ex)
			{
				throw new CosemException("Error parsing dataString", ex);
			}
			catch (ArgumentOutOfRangeException ex)
			{
				throw new CosemException("Error parsing dataString", ex);
			}
		}

		/// <summary>
		/// Formats a date so StringToDate can read it back: year 0xFFFF prints as "ffff", any other
		/// year as four decimal digits, and a month above 12 or a day above 31 prints as two hex
		/// digits, so 0xFD becomes "fd".
		/// </summary>
		static string DateToString(CosemDate date)
		{
			string year = date.Year == 0xFFFF ? "ffff" : date.Year.ToString("d4");
			string month = date.Month <= 12 ? date.Month.ToString("d2") : date.Month.ToString("x2");
			string day = date.Day <= 31 ? date.Day.ToString("d2") : date.Day.ToString("x2");
			return year + DATE_PARTS_SEPARATOR +
				month + DATE_PARTS_SEPARATOR +
				day;
		}

		/// <summary>
		/// Same scheme for time: an hour above 23, or a minute or second above 59, prints as hex,
		/// and other values print as two decimal digits.
		/// </summary>
		static string TimeToString(CosemTime time)
		{
			string hour = time.Hour <= 23 ? time.Hour.ToString("d2") : time.Hour.ToString("x2");
			string minute = time.Minute <= 59 ? time.Minute.ToString("d2") : time.Minute.ToString("x2");
			string second = time.Second <= 59 ? time.Second.ToString("d2") : time.Second.ToString("x2");
			return hour + TIME_PARTS_SEPARATOR +
				minute + TIME_PARTS_SEPARATOR +
				second;
		}

		/// <summary>
		/// Decodes hex digit pairs, upper or lower case, into bytes and skips separator characters
		/// between pairs, so "0A 1b" gives {0x0A, 0x1B}. A separator or a missing digit after the
		/// first digit of a pair throws ArgumentException, as does any other character.
		/// </summary>
		static byte[] StringToByteArray(string value, char[] separators)
		{
			if (value.Length == 0)
				return new byte[0];

			// Each byte needs two characters, so Length / 2 bounds the count; separators only
			// lower it, and the array is trimmed afterwards.
			byte[] data = new byte[value.Length / 2];

			int dataIndex = -1;
			for (int i = 0; i < value.Length; i++)
			{
				char ch1 = value[i];

				if (ch1 >= '0' && ch1 <= '9')
					ch1 = (char)(ch1 - '0');
				else if (ch1 >= 'A' && ch1 <= 'F')
					ch1 = (char)(10 + ch1 - 'A');
				else if (ch1 >= 'a' && ch1 <= 'f')
					ch1 = (char)(10 + ch1 - 'a');
				else
				{
					// check separators
					if (Contains(separators, ch1))
						continue;

					throw new ArgumentException(value);
				}
				// A lone digit at the end, as in "0A1", has no partner.
				if (i + 1 > value.Length - 1)
					throw new ArgumentException(value);

				char ch2 = value[i + 1];
				if (ch2 >= '0' && ch2 <= '9')
					ch2 = (char)(ch2 - '0');
				else if (ch2 >= 'A' && ch2 <= 'F')
					ch2 = (char)(10 + ch2 - 'A');
				else if (ch2 >= 'a' && ch2 <= 'f')
					ch2 = (char)(10 + ch2 - 'a');
				else
					throw new ArgumentException(value);

				dataIndex++;
				// Skips the second digit of the pair, which was consumed above.
				i++;
				data[dataIndex] = (byte)((ch1 << 4) + ch2);
			}
			// Copies only the filled part; if the input held only separators, dataIndex is still
			// -1 and the result is empty.
			byte[] result = new byte[dataIndex + 1];
			Array.Copy(data, result, dataIndex + 1);
			return result;
		}

		/// <summary>
		/// Linear search of the separator list; Equals on two chars compares their values.
		/// </summary>
		static bool Contains(char[] separators, char ch)
		{
			foreach (char sep in separators)
				if (Equals(sep, ch))
					return true;
			return false;
		}

		/// <summary>
		/// Writes a Data tree in the format StringToData reads, recursing into array and structure
		/// items.
		/// </summary>
		public static string DataToString(Data data)
		{
			if (data == null)
				throw new ArgumentNullException("data");

			try
			{
				switch (data.CosemTag)
				{
					case Data.Tag.NullData:
						return NULL_DATA_TYPE_NAME + VALUE_START_DELIMITER + VALUE_END_DELIMITER;

					case Data.Tag.DontCare:
						return DONT_CARE_TYPE_NAME + VALUE_START_DELIMITER + VALUE_END_DELIMITER;

					case Data.Tag.Array:
						StringBuilder collStr = new StringBuilder();
						collStr.Append(ARRAY_TYPE_NAME + VALUE_START_DELIMITER);
						// Items are concatenated without separators; each carries its own braces,
						// which is all the parser needs.
						foreach (Data item in data.Array)
						{
							collStr.Append(DataToString(item));
						}
						collStr.Append(VALUE_END_DELIMITER);
						return collStr.ToString();

					case Data.Tag.Structure:
						collStr = new StringBuilder();
						collStr.Append(STRUCTURE_TYPE_NAME + VALUE_START_DELIMITER);
						foreach (Data item in data.Structure)
						{
							collStr.Append(DataToString(item));
						}
						collStr.Append(VALUE_END_DELIMITER);
						return collStr.ToString();

					// Bytes print as two uppercase hex digits joined by single spaces, so {0x0A,
					// 0x1B} becomes "0A 1B".
					case Data.Tag.OctetString:
						return OCTET_STRING_TYPE_NAME + VALUE_START_DELIMITER + string.Join(new string(OCTET_STRING_BYTES_SEPARATOR, 1),
							data.OctetString.ConvertAll<string>(delegate(byte x) { return x.ToString("X2"); }).ToArray()) + VALUE_END_DELIMITER;

					case Data.Tag.VisibleString:
						return VISIBLE_STRING_TYPE_NAME + VALUE_START_DELIMITER + data.VisibleString + VALUE_END_DELIMITER;

					// Any non-zero byte prints as '1', so bytes other than 0 and 1 read back as 1.
					case Data.Tag.BitString:
						StringBuilder bitStr = new StringBuilder();
						bitStr.Append(BIT_STRING_TYPE_NAME + VALUE_START_DELIMITER);
						foreach (byte b in data.BitString)
						{
							bitStr.Append(b == 0 ? '0' : '1');
						}
						bitStr.Append(VALUE_END_DELIMITER);
						return bitStr.ToString();

					case Data.Tag.Boolean:
						return BOOLEAN_TYPE_NAME + VALUE_START_DELIMITER + (data.Boolean ? '1' : '0').ToString() + VALUE_END_DELIMITER;

					// The integer types rely on default string concatenation of the property
					// value.
					case Data.Tag.DoubleLong:
						return DOUBLE_LONG_TYPE_NAME + VALUE_START_DELIMITER + data.DoubleLong + VALUE_END_DELIMITER;

					case Data.Tag.DoubleLongUnsigned:
						return DOUBLE_LONG_UNSIGNED_TYPE_NAME + VALUE_START_DELIMITER + data.DoubleLongUnsigned + VALUE_END_DELIMITER;

					case Data.Tag.Bcd:
						return BCD_TYPE_NAME + VALUE_START_DELIMITER + data.Bcd + VALUE_END_DELIMITER;

					case Data.Tag.Integer:
						return INTEGER_TYPE_NAME + VALUE_START_DELIMITER + data.Integer + VALUE_END_DELIMITER;

					case Data.Tag.Long:
						return LONG_TYPE_NAME + VALUE_START_DELIMITER + data.Long + VALUE_END_DELIMITER;

					case Data.Tag.Unsigned:
						return UNSIGNED_TYPE_NAME + VALUE_START_DELIMITER + data.Unsigned + VALUE_END_DELIMITER;

					case Data.Tag.LongUnsigned:
						return LONG_UNSIGNED_TYPE_NAME + VALUE_START_DELIMITER + data.LongUnsigned + VALUE_END_DELIMITER;

					case Data.Tag.Long64:
						return LONG64_TYPE_NAME + VALUE_START_DELIMITER + data.Long64 + VALUE_END_DELIMITER;

					case Data.Tag.Long64Unsigned:
						return LONG64_UNSIGNED_TYPE_NAME + VALUE_START_DELIMITER + data.Long64Unsigned + VALUE_END_DELIMITER;

					case Data.Tag.Enum:
						return ENUM_TYPE_NAME + VALUE_START_DELIMITER + data.Enum + VALUE_END_DELIMITER;

					case Data.Tag.Float32:
						return FLOAT32_TYPE_NAME + VALUE_START_DELIMITER + data.Float32.ToString(CultureInfo.InvariantCulture) + VALUE_END_DELIMITER;

					case Data.Tag.Float64:
						return FLOAT64_TYPE_NAME + VALUE_START_DELIMITER + data.Float64.ToString(CultureInfo.InvariantCulture) + VALUE_END_DELIMITER;

					case Data.Tag.DateTime:
						return DATE_TIME_TYPE_NAME + VALUE_START_DELIMITER +
							DateToString(data.DateTime.Date) + DATE_TIME_SEPARATOR + TimeToString(data.DateTime.Time) + VALUE_END_DELIMITER;

					case Data.Tag.Date:
						return DATE_TYPE_NAME + VALUE_START_DELIMITER + DateToString(data.Date) + VALUE_END_DELIMITER;

					case Data.Tag.Time:
						return TIME_TYPE_NAME + VALUE_START_DELIMITER + TimeToString(data.Time) + VALUE_END_DELIMITER;

					// Tags with no case here raise CosemException, which the handler below wraps.
					default:
						throw new CosemException(string.Format("Type {0} is not supported", data.CosemTag));
				}
			}
			catch (CosemException ex)
			{
				// Nested items go through this same method, so each level of array or structure
				// adds one more wrapping CosemException around the original.
				throw new CosemException("Error on converting data to string", ex);
			}
		}
	}
}
