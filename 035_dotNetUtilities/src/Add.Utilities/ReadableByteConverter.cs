/*
 * Formats byte data as hexadecimal or printable text and parses hex text back into bytes. The hex
 * overloads all lead to ByteArrayToHexString(byte[], int, string), which caps output at count
 * bytes; the other overloads only convert their arguments first. ByteArrayToVisibleString tries to
 * show bytes as characters and falls back to that hex form. The Get...StringBuilder methods wrap
 * these conversions in DeferredStringBuilder, so formatting runs only at ToString time, on the
 * data as it is then.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Add.Utilities
{
	public static class ReadableByteConverter
	{
		public static string ByteArrayToHexString(byte[] data, char? separator)
		{
			if (data == null)
			{
				throw new ArgumentNullException("data");
			}

			return ByteArrayToHexString(data, data.Length, separator);
		}

		public static string ByteArrayToHexString(IEnumerable<byte> data, char? separator)
		{
			if (data == null)
			{
				throw new ArgumentNullException("data");
			}

			// A byte[] passed as a sequence is used directly; any other sequence is enumerated
			// once into a new array.
			var array = data as byte[] ?? data.ToArray();
			return ByteArrayToHexString(array, separator);
		}

		public static string ByteArrayToHexString(byte[] data, int count, char? separator)
		{
			if (data == null)
			{
				throw new ArgumentNullException("data");
			}

			// A char separator becomes a one-character string; null means no separator.
			return ByteArrayToHexString(data, count, separator.HasValue ? Convert.ToString(separator.Value) : null);
		}

		public static string ByteArrayToHexString(this byte[] data)
		{
			if (data == null)
			{
				throw new ArgumentNullException("data");
			}

			return ByteArrayToHexString(data, data.Length, string.Empty);
		}

		public static string ByteArrayToHexString(IEnumerable<byte> data)
		{
			if (data == null)
			{
				throw new ArgumentNullException("data");
			}

			var array = data as byte[] ?? data.ToArray();
			return ByteArrayToHexString(array, array.Length, string.Empty);
		}

		public static string ByteArrayToHexString(byte[] data, string separator)
		{
			if (data == null)
			{
				throw new ArgumentNullException("data");
			}

			return ByteArrayToHexString(data, data.Length, separator);
		}

		public static string ByteArrayToHexString(byte[] data, int count, string separator)
		{
			if (data == null)
			{
				throw new ArgumentNullException("data");
			}

			if (data.Length == 0)
			{
				return string.Empty;
			}

			var sb = new StringBuilder();

			var counter = 0;

			// TakeWhile stops at the first element whose position exceeds count, so with count 2
			// only the first two bytes are written. A count larger than the array writes all of
			// it.
			foreach (var element in data.TakeWhile(element => ++counter <= count))
            {
                sb.Append(element.ToString("X2"));
                if (!string.IsNullOrEmpty(separator))
                {
                    sb.Append(separator);
                }
            }

			// Every byte was followed by the separator, so the last one is cut off: bytes 0A FF
			// with " " give "0A FF".
			if (!string.IsNullOrEmpty(separator))
			{
				sb.Length -= separator.Length;
			}

			if (data.Length > count)
			{
				// Marks truncation: bytes 0A FF 01 with count 2 and separator " " give "0A FF...
				// (3 bytes total)".
				sb.AppendFormat("... ({0} bytes total)", data.Length);
			}

			return sb.ToString();
		}

		public static string ByteArrayRangeToHexString(byte[] data, int offset, int count, string separator)
		{
			if (data == null)
			{
				throw new ArgumentNullException("data");
			}

		    // This is checked before the empty test, so a range reaching past the end throws even
		    // for an empty array.
		    if (offset + count > data.Length)
		    {
		        throw new InvalidOperationException(string.Format("Wrong array range. Offset: {0}, count: {1}, length: {2}.", offset, count, data.Length));
		    }

			if (data.Length == 0)
			{
				return string.Empty;
			}

			StringBuilder sb = new StringBuilder();

			if (!string.IsNullOrEmpty(separator))
			{
				for (int i = offset; i < offset + count; i++)
				{
					sb.Append(data[i].ToString("X2"));
					sb.Append(separator);
				}

				// Removes the separator written after the last byte.
				sb.Length -= separator.Length;
			}
			else
			{
				for (int i = offset; i < offset + count; i++)
				{
					sb.Append(data[i].ToString("X2"));
				}
			}

			return sb.ToString();
		}

		public static string ByteArrayToVisibleString(byte[] data, char? separator)
		{
			if (data == null)
			{
				throw new ArgumentNullException("data");
			}

			if (data.Length == 0)
			{
				return string.Empty;
			}

			var sb = new StringBuilder();

			foreach (var element in data)
			{
				// A zero byte ends the text like a C string terminator. Text collected before it
				// is returned, but a zero in the first position forces the hex fallback; {0x41,
				// 0x42, 0x00} gives "AB".
				if (element == 0)
				{
					if (sb.Length != 0)
					{
						break;
					}
					
					sb = null;
					break;
				}

				var ch = (char)element;
				// Any control character, including bytes 0x80 to 0x9F once cast to char, makes the
				// whole array be shown in hex instead.
				if (Char.IsControl(ch))
				{
					sb = null;
					break;
				}

				sb.Append(ch);
				if (separator != null)
				{
					sb.Append(separator);
				}
			}

			if (sb != null)
			{
				if (separator != null)
				{
					// Drops the trailing separator, which is always exactly one character.
					sb.Length--;
				}
				
				return sb.ToString();
			}

			// The fallback keeps the same separator, so {0x41, 0x07} with ':' yields "41:07".
			return ByteArrayToHexString(data, separator);
		}

		public static string ByteArrayToVisibleString(byte[] data)
		{
			return ByteArrayToVisibleString(data, null);
		}

		public static string ByteArrayToVisibleString(IEnumerable<byte> data, char? separator)
		{
			if (data == null)
			{
				throw new ArgumentNullException("data");
			}

			var array = data as byte[] ?? data.ToArray();
			return ByteArrayToVisibleString(array, separator);
		}

		public static string ByteArrayToVisibleString(IEnumerable<byte> data)
		{
			return ByteArrayToVisibleString(data, null);
		}

		public static byte[] StringToByteArray(string value, params char[] separators)
		{
			if (value == null)
			{
				throw new ArgumentNullException("value");
			}

			if (separators == null)
			{
				// A null separator list, as when null is passed explicitly for the params
				// argument, allows no separators.
				separators = new char[] { };
			}

			if (value.Length == 0)
			{
				return new byte[] { };
			}

			Func<char, bool> IsSeparator = ch => separators.Any(separator => ch == separator);

			// Every byte needs two characters, so this is an upper bound; the buffer is trimmed to
			// the real count at the end.
			byte[] result = new byte[value.Length / 2];

			int currentDataByte = -1;

			for (int i = 0; i < value.Length; i++)
			{
				char ch = value[i];

				if (ch >= '0' && ch <= '9')
				{
					ch = (char)(ch - '0');
				}
				else if (ch >= 'A' && ch <= 'F')
				{
					ch = (char)(10 + ch - 'A');
				}
				else if (ch >= 'a' && ch <= 'f')
				{
					ch = (char)(10 + ch - 'a');
				}
				else if (IsSeparator(ch))
				{
					// Separators are skipped only between pairs; a pair cannot be split, because
					// its second character must be a hex digit.
					continue;
				}
				else
				{
					throw new ArgumentException(value);
				}

				if (i + 1 > value.Length - 1)
				{
					// A lone trailing digit, as in "ABC", throws ArgumentException whose message
					// is the whole input.
					throw new ArgumentException(value);
				}

				char nextChar = value[i + 1];

				if (nextChar >= '0' && nextChar <= '9')
				{
					nextChar = (char)(nextChar - '0');
				}
				else if (nextChar >= 'A' && nextChar <= 'F')
				{
					nextChar = (char)(10 + nextChar - 'A');
				}
				else if (nextChar >= 'a' && nextChar <= 'f')
				{
					nextChar = (char)(10 + nextChar - 'a');
				}
				else
				{
					throw new ArgumentException(value);
				}

				currentDataByte++;
				i++;

				// High nibble first: 'A' and 'f' give 10 and 15, so the byte is (10 << 4) + 15 =
				// 0xAF.
				result[currentDataByte] = (byte)((ch << 4) + nextChar);
			}

			// Copies out only the bytes written; "0A - ff" with ' ' and '-' fills 2 of the 3 slots
			// and returns a 2-byte array.
			byte[] body = new byte[currentDataByte + 1];
			Array.Copy(result, body, currentDataByte + 1);
			return body;
		}

		public static byte[] StringToByteArrayDefaultSeparators(string value)
		{
			// Covers common dump styles such as "0A:FF", "0A-FF" or "0A FF;10".
			return StringToByteArray(value, ' ', ',', ';', ':', '\n', '\r', '\t', '-');
		}

		public static object GetHexStringBuilder(byte[] data, char? separator)
		{
			// The array is captured, not copied, so changes made to it before ToString is called
			// appear in the output.
			return new DeferredStringBuilder(() => ByteArrayToHexString(data, separator));
		}

		public static object GetHexStringBuilder(byte[] data)
		{
			return new DeferredStringBuilder(() => ByteArrayToHexString(data));
		}

		public static object GetHexStringBuilder(byte[] data, int count, char? separator = null)
		{
			return new DeferredStringBuilder(() => ByteArrayToHexString(data, count, separator));
		}

		public static object GetHexStringBuilder(IEnumerable<byte> data, char? separator)
		{
			// The sequence is enumerated each time ToString runs, not when the builder is created.
			return new DeferredStringBuilder(() => ByteArrayToHexString(data, separator));
		}

		public static object GetHexStringBuilder(IEnumerable<byte> data)
		{
			return new DeferredStringBuilder(() => ByteArrayToHexString(data));
		}

		public static object GetVisibleStringBuilder(byte[] data, char? separator)
		{
			return new DeferredStringBuilder(() => ByteArrayToVisibleString(data, separator));
		}

		public static object GetVisibleStringBuilder(byte[] data)
		{
			return new DeferredStringBuilder(() => ByteArrayToVisibleString(data));
		}

		public static object GetVisibleStringBuilder(IEnumerable<byte> data, char? separator)
		{
			return new DeferredStringBuilder(() => ByteArrayToVisibleString(data, separator));
		}

		public static object GetVisibleStringBuilder(IEnumerable<byte> data)
		{
			return new DeferredStringBuilder(() => ByteArrayToVisibleString(data));
		}

		public static object GetCollectionStringBuilder<T>(IEnumerable<T> data, string separator)
		{
			return new DeferredStringBuilder(() =>
			{
				var ar = data.Select(x => x.ToString()).ToArray();
				// Items are joined with nothing around them: {1, 2, 3} with ", " gives "1, 2, 3".
				return string.Join(separator, ar);
			});
		}

		public static object GetCollectionStringBuilder<T>(IEnumerable<T> data, string head, string tile, string prefix, string separator)
		{
			return new DeferredStringBuilder(() =>
			{
				if (data == null)
				{
					// Checked lazily, so a null collection produces the text "[NULL]" instead of
					// an exception.
					return "[NULL]";
				}

				StringBuilder builder = new StringBuilder();
				builder.Append(head);
				bool first = true;
				foreach (T item in data)
				{
					if (!first)
					{
						builder.Append(separator);
					}

					builder.Append(prefix);
					builder.Append(item);
					first = false;
				}

				builder.Append(tile);
				return builder.ToString();
			});
		}

		public static object GetCollectionComaStringBuilder<T>(IEnumerable<T> data)
		{
			return GetCollectionStringBuilder(data, ", ");
		}

		public static object GetCollectionLinesStringBuilder<T>(IEnumerable<T> data)
		{
			var head = "{" + Environment.NewLine;
			var tail = Environment.NewLine + "}";
			var separator = "," + Environment.NewLine;
			// For {1, 2} this builds "{", newline, tab, 1, comma, newline, tab, 2, newline, "}".
			return GetCollectionStringBuilder(data, head, tail, "\t", separator);
		}
	}
}
