/*
 * Converts primitive values to and from a compact binary wire format: fixed-width big-endian
 * integers and floats, 5-byte 40-bit integers, one-byte booleans, raw byte runs, a count-prefixed
 * two's-complement integer form, a base-128 unsigned form and a length prefix. Each operation
 * comes as a pair that produces the same bytes. One overload appends to a List<byte> or decodes
 * through a List<byte>.Enumerator passed by ref, and the other writes to or reads from a Stream.
 * Every read goes through NextByte or NextBytes, which throw CosemException when input runs out,
 * so a truncated buffer never yields a partly filled value. The class keeps no state and values
 * carry no type tags. Callers advance position by passing the same enumerator or stream to
 * successive decode calls, and must decode values in the order they were encoded.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace SelraNix
{
    /// <summary>
    /// Declared abstract with only static members, so it acts as a container for the codec routines
    /// and is not instantiated directly.
    /// </summary>
    public abstract class AxdrHelper
    {
        /// <summary>
        /// Message shared by every exception raised when input ends before a value is complete.
        /// </summary>
        const string BufferEnd = "Unexpected end of buffer";

        /// <summary>
        /// List&lt;byte&gt;.Enumerator is a struct, so it is taken by ref; passed by value, only a
        /// copy would advance and the caller would read the same byte again.
        /// </summary>
        static byte NextByte(ref List<byte>.Enumerator en)
        {
            if (!en.MoveNext())
                throw new CosemException(BufferEnd);

            return en.Current;
        }

        static byte NextByte(Stream stream)
        {
            int value = stream.ReadByte();

            // Stream.ReadByte returns -1 at end of stream, which becomes a CosemException; any
            // other result fits in a byte.
            if (value < 0)
                throw new CosemException(BufferEnd);

            return (byte)value;
        }

        /// <summary>
        /// Returns exactly length bytes or throws; a length of zero returns an empty array without
        /// reading.
        /// </summary>
        public static byte[] NextBytes(Stream stream, int length)
        {
            if (length < 0)
                throw new CosemException("Unsupported length");

            // On seekable streams the remaining byte count is checked before the array is
            // allocated, so an oversized length fails at once; non-seekable streams rely on the
            // read loop below.
            if (stream.CanSeek && length > stream.Length - stream.Position)
                throw new CosemException(BufferEnd);

            byte[] result = new byte[length];

            int offset = 0;

            // Stream.Read may return fewer bytes than requested, so reading repeats until the
            // array is full; a return of 0 means the stream ended early.
            while (offset < length)
            {
                int read = stream.Read(result, offset, length - offset);

                if (read <= 0)
                    throw new CosemException(BufferEnd);

                offset += read;
            }
            
            return result;
        }

        /// <summary>
        /// Returns the smallest number of bytes, 1 to 8, that holds value as an unsigned number;
        /// zero counts as 1 byte. Example: 0x1234 is above 0xFF but not above 0xFFFF, so the result
        /// is 2.
        /// </summary>
        public static byte GetByteLength(ulong value)
        {
            if (value <= byte.MaxValue)
                return 1;

            if (value <= ushort.MaxValue)
                return 2;

            if (value <= 0xFFFFFF)
                return 3;

            if (value <= uint.MaxValue)
                return 4;

            if (value <= 0xFFFFFFFFFF)
                return 5;

            if (value <= 0xFFFFFFFFFFFF)
                return 6;

            if (value <= 0xFFFFFFFFFFFFFF)
                return 7;

            return 8;
        }

        /// <summary>
        /// Writes 0 to 127 as one byte, otherwise a count byte 0x80|n followed by n
        /// two's-complement bytes, most significant first. Example: 200 first gets n = 1, but 0xC8
        /// has bit 7 set, so n grows to 2 and the output is 0x82 0x00 0xC8. For -200 the masked
        /// byte is 0x38 with bit 7 clear, so a 0xFF is added and the output is 0x82 0xFF 0x38.
        /// </summary>
        public static void EncodeInt(long value, List<byte> buf)
        {
            // Only non-negative values can skip the count byte; every negative, even -1, takes the
            // long form (0x81 0xFF).
            if (value >= 0 && value < 128)
            {
                buf.Add((byte)value);
                return;
            }

            byte byteLength = GetByteLength((ulong)Math.Abs(value));

            // Magnitudes of 2^56 or more are rejected, which also keeps the mask shift below at 56
            // bits or fewer.
            if (byteLength > 7)
                throw new CosemException("Unsupported value");

            bool isNegative = value < 0;

            // Keeps only the low byteLength bytes of the two's complement; for -200 with
            // byteLength 1 that leaves 0x38.
            if (value < 0)
                value &= (1L << (byteLength * 8)) - 1;

            // b is read back from index byteLength-1 down to 0, so on a little-endian host the
            // most significant kept byte is emitted first.
            byte[] b = BitConverter.GetBytes(value);

            // A positive value whose top kept byte has bit 7 set would decode as negative, so one
            // more byte is included; that byte is zero because the value fits in byteLength bytes.
            if (!isNegative && b[byteLength - 1] >= 0x80)
                ++byteLength;

            // A negative value whose top kept byte has bit 7 clear would decode as positive, so a
            // sign byte is added; the mask zeroed that position, so 0xFF must be stored
            // explicitly.
            if (isNegative && b[byteLength - 1] < 0x80)
            {
                ++byteLength;
                b[byteLength - 1] = 0xFF;
            }

            // Bit 7 marks the long form and the low bits give how many value bytes follow.
            buf.Add((byte)(byteLength | 0x80));

            while (byteLength > 0)
                buf.Add(b[--byteLength]);
        }

        /// <summary>
        /// Stream counterpart of the List&lt;byte&gt; overload above, with the same thresholds,
        /// sign handling and byte order.
        /// </summary>
        public static void EncodeInt(long value, Stream stream)
        {
            if (value >= 0 && value < 128)
            {
                stream.WriteByte((byte)value);
                return;
            }

            byte byteLength = GetByteLength((ulong)Math.Abs(value));

            if (byteLength > 7)
                throw new CosemException("Unsupported value");

            bool isNegative = value < 0;

            if (value < 0)
                value &= (1L << (byteLength * 8)) - 1;

            byte[] b = BitConverter.GetBytes(value);

            if (!isNegative && b[byteLength - 1] >= 0x80)
                ++byteLength;

            if (isNegative && b[byteLength - 1] < 0x80)
            {
                ++byteLength;
                b[byteLength - 1] = 0xFF;
            }
            
            stream.WriteByte((byte)(byteLength | 0x80));

            while (byteLength > 0)
                stream.WriteByte(b[--byteLength]);
        }

        /// <summary>
        /// Inverse of EncodeInt. A first byte below 0x80 is the value itself; otherwise its low 7
        /// bits give how many bytes follow, at most 7. Example: 0x82 0xFF 0x38 reads count 2,
        /// stores 0x38 at b[0] and 0xFF at b[1], then sign-extends to -200.
        /// </summary>
        public static Int64 DecodeInt(ref List<byte>.Enumerator en)
        {
            byte byteLength = NextByte(ref en);

            if (byteLength < 0x80)
                return byteLength;

            byteLength &= 0x7F;

            if (byteLength > 7)
                throw new CosemException("Unsupported value");

            Byte[] b = new Byte[8];
            // Bytes arrive most significant first, so they are stored from index byteLength-1
            // downward, the little-endian layout BitConverter.ToInt64 reads on a little-endian
            // host.
            byte i = byteLength;

            while (i > 0)
            {
                --i;
                b[i] = NextByte(ref en);
            }

            // If the top received byte has bit 7 set the value is negative, so the unused upper
            // bytes are filled with 0xFF; otherwise they stay zero from allocation.
            if (b[byteLength - 1] > 0x7F)
                while (byteLength < 8)
                {
                    b[byteLength] = 0xFF;
                    ++byteLength;
                }

            return BitConverter.ToInt64(b, 0);
        }

        /// <summary>
        /// Stream version of the decoder above, with the same count limit and sign extension.
        /// </summary>
        public static Int64 DecodeInt(Stream stream)
        {
            byte byteLength = NextByte(stream);

            if (byteLength < 0x80)
                return byteLength;

            byteLength &= 0x7F;

            if (byteLength > 7)
                throw new CosemException("Unsupported value");

            Byte[] b = new Byte[8];
            byte i = byteLength;

            while (i > 0)
            {
                --i;
                b[i] = NextByte(stream);
            }

            if (b[byteLength - 1] > 0x7F)
                while (byteLength < 8)
                {
                    b[byteLength] = 0xFF;
                    ++byteLength;
                }

            return BitConverter.ToInt64(b, 0);
        }

        /// <summary>
        /// Writes value as 7-bit groups, most significant first, setting bit 7 on every byte but
        /// the last to show more follow. One to five bytes are used, so only values below 2^35
        /// (0x800000000) are accepted. Example: 300 is below 0x4000, giving (300 &gt;&gt; 7) | 0x80
        /// = 0x82, then 300 &amp; 0x7F = 0x2C.
        /// </summary>
        public static void EncodeUInt(UInt64 value, List<byte> buf)
        {
            if (value < 0x80)
            {
                buf.Add((byte)value);
                return;
            }

            if (value < 0x4000)
            {
                buf.Add((byte)((value >> 7) | 0x80));
                buf.Add((byte)(value & 0x7F));
                return;
            }

            if (value < 0x200000)
            {
                buf.Add((byte)((value >> 14) | 0x80));
                buf.Add((byte)(((value >> 7) & 0x7F) | 0x80));
                buf.Add((byte)(value & 0x7F));
                return;
            }

            if (value < 0x10000000)
            {
                buf.Add((byte)((value >> 21) | 0x80));
                buf.Add((byte)(((value >> 14) & 0x7F) | 0x80));
                buf.Add((byte)(((value >> 7) & 0x7F) | 0x80));
                buf.Add((byte)(value & 0x7F));
                return;
            }

            if (value < 0x800000000)
            {
                buf.Add((byte)((value >> 28) | 0x80));
                buf.Add((byte)(((value >> 21) & 0x7F) | 0x80));
                buf.Add((byte)(((value >> 14) & 0x7F) | 0x80));
                buf.Add((byte)(((value >> 7) & 0x7F) | 0x80));
                buf.Add((byte)(value & 0x7F));
                return;
            }

            // Values of 2^35 and above would need a sixth group and are rejected.
            throw new CosemException("Unsupported value");
        }

        /// <summary>
        /// Stream counterpart with the same thresholds, byte layout and upper limit.
        /// </summary>
        public static void EncodeUInt(UInt64 value, Stream stream)
        {
            if (value < 0x80)
            {
                stream.WriteByte((byte)value);
                return;
            }

            if (value < 0x4000)
            {
                stream.WriteByte((byte)((value >> 7) | 0x80));
                stream.WriteByte((byte)(value & 0x7F));
                return;
            }

            if (value < 0x200000)
            {
                stream.WriteByte((byte)((value >> 14) | 0x80));
                stream.WriteByte((byte)(((value >> 7) & 0x7F) | 0x80));
                stream.WriteByte((byte)(value & 0x7F));
                return;
            }

            if (value < 0x10000000)
            {
                stream.WriteByte((byte)((value >> 21) | 0x80));
                stream.WriteByte((byte)(((value >> 14) & 0x7F) | 0x80));
                stream.WriteByte((byte)(((value >> 7) & 0x7F) | 0x80));
                stream.WriteByte((byte)(value & 0x7F));
                return;
            }

            if (value < 0x800000000)
            {
                stream.WriteByte((byte)((value >> 28) | 0x80));
                stream.WriteByte((byte)(((value >> 21) & 0x7F) | 0x80));
                stream.WriteByte((byte)(((value >> 14) & 0x7F) | 0x80));
                stream.WriteByte((byte)(((value >> 7) & 0x7F) | 0x80));
                stream.WriteByte((byte)(value & 0x7F));
                return;
            }

            throw new CosemException("Unsupported value");
        }

        /// <summary>
        /// Gathers 7 bits per byte until a byte with bit 7 clear ends the value; the shift happens
        /// only between bytes, so the last group stays in the low bits. Example: 0x82 0x2C gives 2,
        /// shifted to 256, then OR 44 gives 300.
        /// </summary>
        public static UInt64 DecodeUInt(ref List<byte>.Enumerator en)
        {
            UInt64 value = 0;

            while (true)
            {
                byte b = NextByte(ref en);
                value |= (byte)(b & 0x7F);

                if (b < 0x80)
                    break;

                value <<= 7;
            }

            return value;
        }

        /// <summary>
        /// Stream version of the base-128 decoder; it reads until the terminating byte rather than
        /// a fixed count.
        /// </summary>
        public static UInt64 DecodeUInt(Stream stream)
        {
            UInt64 value = 0;

            while (true)
            {
                byte b = NextByte(stream);
                value |= (byte)(b & 0x7F);

                if (b < 0x80)
                    break;

                value <<= 7;
            }

            return value;
        }

        /// <summary>
        /// Writes a non-negative length in one byte when below 128, otherwise as 0x80|n plus its n
        /// significant bytes, most significant first; n is at most 4 because value is an int.
        /// Example: 300 becomes 0x82 0x01 0x2C. Unlike EncodeInt, no sign byte is added, so 200
        /// becomes 0x81 0xC8.
        /// </summary>
        public static void EncodeLength(int value, List<byte> buf)
        {
            if (value < 0)
                throw new CosemException("Unsupported length");

            if (value < 0x80)
            {
                buf.Add((byte)value);
                return;
            }

            // On a little-endian host b holds the least significant byte first, so taking
            // b[--byteLength] emits the most significant byte first.
            byte[] b = BitConverter.GetBytes(value);
            byte byteLength = GetByteLength((ulong)value);

            buf.Add((byte)(byteLength | 0x80));

            while (byteLength > 0)
                buf.Add(b[--byteLength]);
        }

        /// <summary>
        /// Stream counterpart, producing the same bytes as the List&lt;byte&gt; overload.
        /// </summary>
        public static void EncodeLength(int value, Stream stream)
        {
            if (value < 0)
                throw new CosemException("Unsupported length");

            if (value < 0x80)
            {
                stream.WriteByte((byte)value);
                return;
            }

            byte[] b = BitConverter.GetBytes(value);
            byte byteLength = GetByteLength((ulong)value);

            stream.WriteByte((byte)(byteLength | 0x80));

            while (byteLength > 0)
                stream.WriteByte(b[--byteLength]);
        }

        /// <summary>
        /// Inverse of EncodeLength. A first byte below 0x80 is the length itself; otherwise its low
        /// 7 bits give 0 to 4 following bytes, most significant first. A count byte of 0x80 reads
        /// nothing more and yields 0.
        /// </summary>
        public static int DecodeLength(ref List<byte>.Enumerator en)
        {
            byte byteLength = NextByte(ref en);

            if (byteLength < 0x80)
                return byteLength;

            byteLength &= 0x7F;

            if (byteLength > 4)
                throw new CosemException("Unsupported length");

            Byte[] b = new Byte[4];

            // Filling from the highest used index down rebuilds the little-endian layout
            // BitConverter.ToInt32 reads on a little-endian host; unused upper bytes stay zero.
            while (byteLength > 0)
            {
                --byteLength;
                b[byteLength] = NextByte(ref en);
            }

            int length = BitConverter.ToInt32(b, 0);

            // Four bytes with the top bit set decode as a negative int, which cannot be a length;
            // for example, 0x84 0x80 0x00 0x00 0x00 is rejected here.
            if (length < 0)
                throw new CosemException("Unsupported length");

            return length;
        }

        /// <summary>
        /// Stream version with the same 4-byte limit and negative check.
        /// </summary>
        public static int DecodeLength(Stream stream)
        {
            byte byteLength = NextByte(stream);

            if (byteLength < 0x80)
                return byteLength;

            byteLength &= 0x7F;

            if (byteLength > 4)
                throw new CosemException("Unsupported length");

            Byte[] b = new Byte[4];

            while (byteLength > 0)
            {
                --byteLength;
                b[byteLength] = NextByte(stream);
            }

            int length = BitConverter.ToInt32(b, 0);

            if (length < 0)
                throw new CosemException("Unsupported length");

            return length;
        }

        /// <summary>
        /// A boolean takes one byte, 1 for true and 0 for false.
        /// </summary>
        public static void EncodeBool(bool value, List<byte> buf)
        {
            buf.Add((byte)(value ? 1 : 0));
        }

        public static void EncodeBool(bool value, Stream stream)
        {
            stream.WriteByte((byte)(value ? 1 : 0));
        }

        /// <summary>
        /// Written as its raw two's-complement byte, so -1 becomes 0xFF.
        /// </summary>
        public static void EncodeInt8(SByte value, List<byte> buf)
        {
            buf.Add((byte)value);
        }

        public static void EncodeInt8(SByte value, Stream stream)
        {
            stream.WriteByte((byte)value);
        }

        public static void EncodeUInt8(byte value, List<byte> buf)
        {
            buf.Add(value);
        }

        public static void EncodeUInt8(byte value, Stream stream)
        {
            stream.WriteByte(value);
        }

        /// <summary>
        /// Fixed-width values are written big-endian. BitConverter gives host byte order, and the
        /// reversal turns a little-endian host's layout into most significant first, so 0x1234 is
        /// written as 0x12 0x34.
        /// </summary>
        public static void EncodeInt16(Int16 value, List<byte> buf)
        {
            Byte[] b = BitConverter.GetBytes(value);
            Array.Reverse(b);
            buf.AddRange(b);
        }

        public static void EncodeInt16(Int16 value, Stream stream)
        {
            Byte[] b = BitConverter.GetBytes(value);
            Array.Reverse(b);
            stream.Write(b, 0, b.Length);
        }

        public static void EncodeUInt16(UInt16 value, List<byte> buf)
        {
            Byte[] b = BitConverter.GetBytes(value);
            Array.Reverse(b);
            buf.AddRange(b);
        }

        public static void EncodeUInt16(UInt16 value, Stream stream)
        {
            Byte[] b = BitConverter.GetBytes(value);
            Array.Reverse(b);
            stream.Write(b, 0, b.Length);
        }

        /// <summary>
        /// Four bytes, most significant first, using the same reversal as EncodeInt16.
        /// </summary>
        public static void EncodeInt32(Int32 value, List<byte> buf)
        {
            Byte[] b = BitConverter.GetBytes(value);
            Array.Reverse(b);
            buf.AddRange(b);
        }

        public static void EncodeInt32(Int32 value, Stream stream)
        {
            Byte[] b = BitConverter.GetBytes(value);
            Array.Reverse(b);
            stream.Write(b, 0, b.Length);
        }

        public static void EncodeUInt32(UInt32 value, List<byte> buf)
        {
            Byte[] b = BitConverter.GetBytes(value);
            Array.Reverse(b);
            buf.AddRange(b);
        }

        public static void EncodeUInt32(UInt32 value, Stream stream)
        {
            Byte[] b = BitConverter.GetBytes(value);
            Array.Reverse(b);
            stream.Write(b, 0, b.Length);
        }

        /// <summary>
        /// Eight bytes, most significant first.
        /// </summary>
        public static void EncodeInt64(Int64 value, List<byte> buf)
        {
            Byte[] b = BitConverter.GetBytes(value);
            Array.Reverse(b);
            buf.AddRange(b);
        }

        public static void EncodeInt64(Int64 value, Stream stream)
        {
            Byte[] b = BitConverter.GetBytes(value);
            Array.Reverse(b);
            stream.Write(b, 0, b.Length);
        }

        public static void EncodeUInt64(UInt64 value, List<byte> buf)
        {
            Byte[] b = BitConverter.GetBytes(value);
            Array.Reverse(b);
            buf.AddRange(b);
        }

        public static void EncodeUInt64(UInt64 value, Stream stream)
        {
            Byte[] b = BitConverter.GetBytes(value);
            Array.Reverse(b);
            stream.Write(b, 0, b.Length);
        }

        /// <summary>
        /// Floats are written as their IEEE 754 bit pattern, reversed the same way, so 1.0f becomes
        /// 0x3F 0x80 0x00 0x00.
        /// </summary>
        public static void EncodeFloat32(float value, List<byte> buf)
        {
            Byte[] b = BitConverter.GetBytes(value);
            Array.Reverse(b);
            buf.AddRange(b);
        }

        public static void EncodeFloat32(float value, Stream stream)
        {
            Byte[] b = BitConverter.GetBytes(value);
            Array.Reverse(b);
            stream.Write(b, 0, b.Length);
        }

        /// <summary>
        /// Eight-byte IEEE 754 double, most significant byte first.
        /// </summary>
        public static void EncodeFloat64(double value, List<byte> buf)
        {
            Byte[] b = BitConverter.GetBytes(value);
            Array.Reverse(b);
            buf.AddRange(b);
        }

        public static void EncodeFloat64(double value, Stream stream)
        {
            Byte[] b = BitConverter.GetBytes(value);
            Array.Reverse(b);
            stream.Write(b, 0, b.Length);
        }

        /// <summary>
        /// Keeps the first five bytes of the host-order conversion, which on a little-endian host
        /// are the low 40 bits, and writes them most significant first; higher bits are dropped.
        /// Example: -2 becomes 0xFF 0xFF 0xFF 0xFF 0xFE.
        /// </summary>
        public static void EncodeInt40(long value, List<byte> buf)
        {
            Byte[] b = new Byte[5];
            Array.Copy(BitConverter.GetBytes(value), b, b.Length);
            Array.Reverse(b);
            buf.AddRange(b);
        }

        public static void EncodeInt40(long value, Stream stream)
        {
            Byte[] b = new Byte[5];
            Array.Copy(BitConverter.GetBytes(value), b, b.Length);
            Array.Reverse(b);
            stream.Write(b, 0, b.Length);
        }

        /// <summary>
        /// Unsigned 40-bit form, with the same truncation to the low five bytes.
        /// </summary>
        public static void EncodeUInt40(ulong value, List<byte> buf)
        {
            Byte[] b = new Byte[5];
            Array.Copy(BitConverter.GetBytes(value), b, b.Length);
            Array.Reverse(b);
            buf.AddRange(b);
        }

        public static void EncodeUInt40(ulong value, Stream stream)
        {
            Byte[] b = new Byte[5];
            Array.Copy(BitConverter.GetBytes(value), b, b.Length);
            Array.Reverse(b);
            stream.Write(b, 0, b.Length);
        }

        /// <summary>
        /// Raw bytes are appended with no length prefix, so the reader must already know the count
        /// to pass to DecodeBytes.
        /// </summary>
        public static void EncodeBytes(byte[] value, List<byte> buf)
        {
            buf.AddRange(value);
        }

        public static void EncodeBytes(byte[] value, Stream stream)
        {
            stream.Write(value, 0, value.Length);
        }

        /// <summary>
        /// Any non-zero byte reads as true, so more values are accepted than the 0 and 1 that
        /// EncodeBool writes.
        /// </summary>
        public static bool DecodeBool(ref List<byte>.Enumerator en)
        {
            return NextByte(ref en) != 0;
        }

        public static bool DecodeBool(Stream stream)
        {
            return NextByte(stream) != 0;
        }

        /// <summary>
        /// The byte's bit pattern is reinterpreted as signed, so 0xFF reads as -1.
        /// </summary>
        public static SByte DecodeInt8(ref List<byte>.Enumerator en)
        {
            return (SByte)NextByte(ref en);
        }

        public static SByte DecodeInt8(Stream stream)
        {
            return (SByte)NextByte(stream);
        }

        public static byte DecodeUInt8(ref List<byte>.Enumerator en)
        {
            return NextByte(ref en);
        }

        public static byte DecodeUInt8(Stream stream)
        {
            return NextByte(stream);
        }

        /// <summary>
        /// C# evaluates array initializer elements left to right, so the first byte read lands at
        /// index 0. The reversal then gives the layout BitConverter expects on a little-endian
        /// host, so 0x12 0x34 reads as 0x1234.
        /// </summary>
        public static Int16 DecodeInt16(ref List<byte>.Enumerator en)
        {
            byte[] b = new byte[] { NextByte(ref en),
                                    NextByte(ref en)
                                  };
            Array.Reverse(b);
            return BitConverter.ToInt16(b, 0);
        }

        /// <summary>
        /// NextBytes throws if fewer than 2 bytes remain, so no partial value is returned.
        /// </summary>
        public static Int16 DecodeInt16(Stream stream)
        {
            byte[] b = NextBytes(stream, 2);
            Array.Reverse(b);
            return BitConverter.ToInt16(b, 0);
        }

        public static UInt16 DecodeUInt16(ref List<byte>.Enumerator en)
        {
            byte[] b = new byte[] { NextByte(ref en),
                                    NextByte(ref en)
                                  };
            Array.Reverse(b);
            return BitConverter.ToUInt16(b, 0);
        }

        public static UInt16 DecodeUInt16(Stream stream)
        {
            byte[] b = NextBytes(stream, 2);
            Array.Reverse(b);
            return BitConverter.ToUInt16(b, 0);
        }

        /// <summary>
        /// Four big-endian bytes, read in order and reversed as in DecodeInt16.
        /// </summary>
        public static Int32 DecodeInt32(ref List<byte>.Enumerator en)
        {
            byte[] b = new byte[] { NextByte(ref en),
                                    NextByte(ref en),
                                    NextByte(ref en),
                                    NextByte(ref en)
                                  };
            Array.Reverse(b);
            return BitConverter.ToInt32(b, 0);
        }

        public static Int32 DecodeInt32(Stream stream)
        {
            byte[] b = NextBytes(stream, 4);
            Array.Reverse(b);
            return BitConverter.ToInt32(b, 0);
        }

        public static UInt32 DecodeUInt32(ref List<byte>.Enumerator en)
        {
            byte[] b = new byte[] { NextByte(ref en),
                                    NextByte(ref en),
                                    NextByte(ref en),
                                    NextByte(ref en)
                                  };
            Array.Reverse(b);
            return BitConverter.ToUInt32(b, 0);
        }

        public static UInt32 DecodeUInt32(Stream stream)
        {
            byte[] b = NextBytes(stream, 4);
            Array.Reverse(b);
            return BitConverter.ToUInt32(b, 0);
        }

        /// <summary>
        /// Eight big-endian bytes, handled the same way.
        /// </summary>
        public static Int64 DecodeInt64(ref List<byte>.Enumerator en)
        {
            byte[] b = new byte[] { NextByte(ref en),
                                    NextByte(ref en),
                                    NextByte(ref en),
                                    NextByte(ref en),
                                    NextByte(ref en),
                                    NextByte(ref en),
                                    NextByte(ref en),
                                    NextByte(ref en)
                                  };
            Array.Reverse(b);
            return BitConverter.ToInt64(b, 0);
        }

        public static Int64 DecodeInt64(Stream stream)
        {
            byte[] b = NextBytes(stream, 8);
            Array.Reverse(b);
            return BitConverter.ToInt64(b, 0);
        }

        public static UInt64 DecodeUInt64(ref List<byte>.Enumerator en)
        {
            byte[] b = new byte[] { NextByte(ref en),
                                    NextByte(ref en),
                                    NextByte(ref en),
                                    NextByte(ref en),
                                    NextByte(ref en),
                                    NextByte(ref en),
                                    NextByte(ref en),
                                    NextByte(ref en)
                                  };
            Array.Reverse(b);
            return BitConverter.ToUInt64(b, 0);
        }

        public static UInt64 DecodeUInt64(Stream stream)
        {
            byte[] b = NextBytes(stream, 8);
            Array.Reverse(b);
            return BitConverter.ToUInt64(b, 0);
        }

        /// <summary>
        /// Reinterprets four big-endian bytes as an IEEE 754 float.
        /// </summary>
        public static float DecodeFloat32(ref List<byte>.Enumerator en)
        {
            byte[] b = new byte[] { NextByte(ref en),
                                    NextByte(ref en),
                                    NextByte(ref en),
                                    NextByte(ref en)
                                  };
            Array.Reverse(b);
            return BitConverter.ToSingle(b, 0);
        }

        public static float DecodeFloat32(Stream stream)
        {
            byte[] b = NextBytes(stream, 4);
            Array.Reverse(b);
            return BitConverter.ToSingle(b, 0);
        }

        public static double DecodeFloat64(ref List<byte>.Enumerator en)
        {
            byte[] b = new byte[] { NextByte(ref en),
                                    NextByte(ref en),
                                    NextByte(ref en),
                                    NextByte(ref en),
                                    NextByte(ref en),
                                    NextByte(ref en),
                                    NextByte(ref en),
                                    NextByte(ref en)
                                  };
            Array.Reverse(b);
            return BitConverter.ToDouble(b, 0);
        }

        public static double DecodeFloat64(Stream stream)
        {
            byte[] b = NextBytes(stream, 8);
            Array.Reverse(b);
            return BitConverter.ToDouble(b, 0);
        }

        /// <summary>
        /// The five received bytes fill positions 3 to 7 of a big-endian 8-byte array, so after the
        /// reversal they form the low 40 bits of the result.
        /// </summary>
        public static long DecodeInt40(ref List<byte>.Enumerator en)
        {
            byte[] b = new byte[] { 0,
                                    0,
                                    0,
                                    NextByte(ref en),
                                    NextByte(ref en),
                                    NextByte(ref en),
                                    NextByte(ref en),
                                    NextByte(ref en)
                                  };

            // b[3] holds the most significant received byte. If its top bit is set the value is
            // negative, so positions 0 to 2 become 0xFF; for example, FF FF FF FF FE becomes FF FF
            // FF FF FF FF FF FE, which reads as -2.
            if (b[3] >= 0x80)
            {
                b[0] = 0xFF;
                b[1] = 0xFF;
                b[2] = 0xFF;
            }

            Array.Reverse(b);
            return BitConverter.ToInt64(b, 0);
        }

        public static long DecodeInt40(Stream stream)
        {
            byte[] b = new byte[8];
            // Copying to index 3 gives the same array layout as the enumerator version.
            NextBytes(stream, 5).CopyTo(b, 3);

            if (b[3] >= 0x80)
            {
                b[0] = 0xFF;
                b[1] = 0xFF;
                b[2] = 0xFF;
            }

            Array.Reverse(b);
            return BitConverter.ToInt64(b, 0);
        }

        /// <summary>
        /// Unsigned form: the upper three bytes stay zero, so the result is always below 2^40.
        /// </summary>
        public static ulong DecodeUInt40(ref List<byte>.Enumerator en)
        {
            byte[] b = new byte[] { 0,
                                    0,
                                    0,
                                    NextByte(ref en),
                                    NextByte(ref en),
                                    NextByte(ref en),
                                    NextByte(ref en),
                                    NextByte(ref en)
                                  };
            Array.Reverse(b);
            return BitConverter.ToUInt64(b, 0);
        }

        public static ulong DecodeUInt40(Stream stream)
        {
            byte[] b = new byte[8];
            NextBytes(stream, 5).CopyTo(b, 3);
            Array.Reverse(b);
            return BitConverter.ToUInt64(b, 0);
        }

        /// <summary>
        /// Reads exactly length bytes one at a time, throwing on a negative length or when the
        /// enumerator runs out; a length of zero returns an empty array.
        /// </summary>
        public static byte[] DecodeBytes(int length, ref List<byte>.Enumerator en)
        {
            if (length < 0)
                throw new CosemException("Unsupported length");

            List<byte> value = new List<byte>();

            for (int i = 0; i < length; ++i)
                value.Add(NextByte(ref en));

            return value.ToArray();
        }

        /// <summary>
        /// Delegates to NextBytes, which applies the same negative-length and end-of-input checks.
        /// </summary>
        public static byte[] DecodeBytes(int length, Stream stream)
        {
            return NextBytes(stream, length);
        }
    }
}
