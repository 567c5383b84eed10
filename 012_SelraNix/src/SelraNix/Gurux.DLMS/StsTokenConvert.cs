using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace SelraNix
{
    /// <summary>
    /// A class to convert 9-byte STS token values between different data types.
    /// Converting to/from hexadecimal is straight-forward, but for integer values a
    /// helper implementation of higher precision loss-less integer math is provided.
    /// </summary>
    public static class StsTokenConvert
    {
        private const int BYTE_SIZE = 9;
        /// <summary>
        /// One digit less than the 18 that nine bytes print to.
        /// </summary>
        private const int HEX_SIZE = BYTE_SIZE * 2 - 1;
        /// <summary>
        /// 20 digits hold any 66-bit value: 2^66 = 73786976294838206464.
        /// </summary>
        private const int DEC_SIZE = 20;

        /// <summary>
        /// Converts a hexadecimal string to a 9-byte STS token.
        /// The hex parameter can contain 0 to 17 hexadecimal digits (case insensitive).
        /// If it contains an odd number of digits a zero is prefixed before the conversion.
        /// </summary>
        /// <param name="hex">The hexadecimal value to convert.</param>
        public static byte[] FromHex(string hex)
        {
            if (hex == null) throw new ArgumentNullException("hex");
            if (hex.Length % 2 != 0)
                hex = "0" + hex; // make sure we only parse byte pairs

            // One byte per digit pair, not always 9: "ABC" becomes "0ABC" and yields {0x0A, 0xBC},
            // while an empty string yields an empty array.
            var result = new byte[hex.Length / 2];
            var pos = -1;
            for (var i = 0; i < hex.Length; i++)
            {
                var v1 = hex[i];
                if (v1 >= '0' && v1 <= '9')
                {
                    v1 = (char)(v1 - '0');
                }
                else if (v1 >= 'A' && v1 <= 'F')
                {
                    v1 = (char)(10 + v1 - 'A');
                }
                else if (v1 >= 'a' && v1 <= 'f')
                {
                    v1 = (char)(10 + v1 - 'a');
                }
                else throw new ArgumentException(hex);

                var v2 = hex[i + 1];
                if (v2 >= '0' && v2 <= '9')
                {
                    v2 = (char)(v2 - '0');
                }
                else if (v2 >= 'A' && v2 <= 'F')
                {
                    v2 = (char)(10 + v2 - 'A');
                }
                else if (v2 >= 'a' && v2 <= 'f')
                {
                    v2 = (char)(10 + v2 - 'a');
                }
                else throw new ArgumentException(hex);

                result[++pos] = (byte)((v1 << 4) + v2);
                i++; // skip the second digit of the pair
            }

            var trimmed = new byte[pos + 1];
            Array.Copy(result, trimmed, pos + 1);
            return trimmed;
        }

        /// <summary>
        /// Converts a decimal string to a 9-byte STS token.
        /// The dec parameter can contain 0 to 20 decimal digits.
        /// </summary>
        /// <param name="dec">The decimal value to convert.</param>
        public static byte[] FromDec(string dec)
        {
            if (dec == null) throw new ArgumentNullException("dec");

            var value = BigIntMake(dec);

            var tmp = new List<byte>();

            // invert bytes while dividing on 2
            int bitNumber = 0;
            byte result = 0;
            // Bits come out least significant first and fill each byte from bit 0 upwards. This
            // leaves tmp little-endian until the Reverse below.
            while (value.Count > 1 || value[0] > 0)
            {
                byte mod;
                value = BigIntDiv2(value, out mod);
                result = (byte)(result + (mod << bitNumber++));

                if (bitNumber == 8)
                {
                    tmp.Add(result);
                    result = 0;
                    bitNumber = 0;
                }
            }
            if (bitNumber > 0)
                tmp.Add(result);

            // Pads to 9 bytes but never truncates, so values above 72 bits give longer arrays.
            // Example: "300" (0x012C) gives seven zero bytes, then 0x01, 0x2C. "0" skips the loop
            // and gives nine zeros.
            while (tmp.Count < BYTE_SIZE)
                tmp.Add(0);
            tmp.Reverse();
            return tmp.ToArray();
        }

        /// <summary>
        /// Converts a 9-byte STS token to a hexadecimal string.
        /// The hex value will be 17 uppercase hexadecimal digits.
        /// </summary>
        /// <param name="bytes">The STS token bytes to convert.</param>
        public static string ToHex(byte[] bytes)
        {
            if (bytes == null) throw new ArgumentNullException("bytes");

            // the 9 byte hex interpretation skips the topmost half byte
            var hex = BitConverter.ToString(bytes).Replace("-", string.Empty);
            // The leading zero nibble is dropped only for 9-byte input. Nine bytes with a first
            // byte of 0x10 or more keep all 18 digits.
            if (bytes.Length == BYTE_SIZE && bytes[0] < 0x10)
                hex = hex.Substring(1);
            // Shorter input is left-padded with zeros to 17 digits.
            if (hex.Length < HEX_SIZE)
                hex = new string('0', HEX_SIZE - hex.Length) + hex;
            
            return hex;
        }

        /// <summary>
        /// Converts a 9-byte STS token to a decimal string.
        /// The dec value will be 20 decimal digits.
        /// </summary>
        /// <param name="bytes">The STS token bytes to convert.</param>
        public static string ToDec(byte[] bytes)
        {
            if (bytes == null) throw new ArgumentNullException("bytes");

            // Sums bytes[i] * 256^(n-1-i) as a decimal digit list. Example: {0x01, 0x2C} gives
            // 1*256 + 44 = 300.
            var result = new List<byte> { 0 };
            for (var i = 0; i < bytes.Length; i++)
            {
                var m = BigIntMake(bytes[i].ToString());
                for (var j = 0; j < bytes.Length - i - 1; j++ )
                    m = BigIntMul256(m);
                BigIntAdd(result, m);
            }

            var text = BigIntToString(result);
            // Pads to 20 digits but never truncates; nine arbitrary bytes can reach 22 digits.
            if (text.Length < DEC_SIZE)
                text = new string('0', DEC_SIZE - text.Length) + text;

            return text;
        }

        /// <summary>
        /// Convenience function that converts hexadecimal strings to decimal strings.
        /// Semantically equivalent to ToDec(FromHex(hex)).
        /// </summary>
        public static string HexToDec(string hex)
        {
            return ToDec(FromHex(hex));
        }

        /// <summary>
        /// Convenience function that converts decimal strings to hexadecimal strings.
        /// Semantically equivalent to ToHex(FromDec(dec)).
        /// </summary>
        public static string DecToHex(string dec)
        {
            return ToHex(FromDec(dec));
        }

        /// <summary>
        /// Digits are stored least significant first, one per byte. Leading zeros are dropped, and
        /// empty or all-zero input gives {0}, the single form of zero that FromDec's loop tests
        /// for.
        /// </summary>
        private static List<byte> BigIntMake(string dec)
        {
            var result = new List<byte>();
            var chars = dec.TrimStart('0').ToCharArray();
            for (var i = chars.Length - 1; i >= 0; i--)
            {
                byte b;
                // Any character other than 0-9 throws.
                if (!byte.TryParse(chars[i].ToString(), out b))
                    throw new ArgumentException(string.Format("Invalid dec value {0}", dec), "dec");
                result.Add(b);
            }
            if (result.Count == 0)
                result.Add(0);
            return result;
        }

        private static string BigIntToString(List<byte> value)
        {
            var sb = new StringBuilder();
            for (var i = value.Count - 1; i >= 0; i--)
                sb.Append(value[i]);
            return sb.ToString();
        }

        private static void BigIntTrimZero(List<byte> result)
        {
            while (result.Count > 1 && result[result.Count - 1] == 0)
                result.RemoveAt(result.Count - 1);
        }

        /// <summary>
        /// Halves digit by digit. An odd digit leaves 5 for the next lower digit. That digit is at
        /// most 4 after halving, so adding 5 never carries. Example: 36 as {6, 3} gives {8, 1},
        /// i.e. 18, with mod 0.
        /// </summary>
        private static List<byte> BigIntDiv2(List<byte> value, out byte mod)
        {
            mod = 0;
            var result = new List<byte>();
            for (var i = 0; i < value.Count; i++)
            {
                var b = (byte)(value[i] & 1);
                if (i == 0)
                    mod = b;
                else if (b > 0)
                    result[i - 1] += 5;

                result.Add((byte)(value[i] >> 1));
            }
            // Zero stays {0}, so FromDec's loop condition can end.
            BigIntTrimZero(result);

            return result;
        }

        /// <summary>
        /// Adds b into a in place. a grows as needed, and each carry is at most 1.
        /// </summary>
        private static void BigIntAdd(List<byte> a, List<byte> b)
        {
            var i = Math.Max(a.Count, b.Count);
            var q = 0;
            var j = 0;
            while (j < i)
            {
                while (a.Count <= j)
                    a.Add(0);
                var r = a[j] + q + (b.Count > j ? b[j] : 0);
                a[j] = (byte)(r % 10);
                q = r / 10;
                j++;
            }

            if (q != 0)
            {
                while (a.Count <= i)
                    a.Add((byte)0);
                a[i] = (byte)q;
            }
        }

        /// <summary>
        /// 256 = 6 + 5*10 + 2*100. In least-significant-first form, each prepended 0 digit
        /// multiplies by 10.
        /// </summary>
        private static List<byte> BigIntMul256(List<byte> a)
        {
            var r6 = BigIntMulDigit(a, 6);
            var r5 = new List<byte> { 0 };
            r5.AddRange(BigIntMulDigit(a, 5));
            var r2 = new List<byte> { 0, 0 };
            r2.AddRange(BigIntMulDigit(a, 2));

            BigIntAdd(r6, r5);
            BigIntAdd(r6, r2);
            BigIntTrimZero(r6);

            return r6;
        }

        private static List<byte> BigIntMulDigit(List<byte> a, byte b)
        {
            var result = new List<byte>();
            var q = 0;
            for (var i = 0; i < a.Count; i++)
            {
                var r = a[i] * b + q;
                result.Add((byte)(r % 10));
                q = r / 10;
            }
            if (q != 0)
                result.Add((byte)q);

            return result;
        }
    }
}
