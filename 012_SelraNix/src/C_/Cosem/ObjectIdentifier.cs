/*
 * Represents an object identifier as an array of unsigned components and converts it to and from a
 * length-prefixed byte form. Encoding packs the first two components into one number (40 × first +
 * second), writes it and each later component with the helper's unsigned-integer encoding, then
 * prefixes the byte count. Decoding reads that count, copies the bytes into a buffer and parses
 * components until the buffer is exhausted. Equality and hashing compare component values, not
 * array references, so identifiers built from distinct arrays holding the same numbers are equal.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace SelraNix
{
    [Serializable]
    public struct ObjectIdentifier : IEquatable<ObjectIdentifier>
    {
        public static readonly uint[] DLMS_USER_ASSOCIATION_PREFIX
            = new uint[] { 2, 16, 756, 5, 8 };

        public static readonly uint[] Empty = new uint[] { 0, 0, 0, 0, 0 };

        /// <summary>
        /// Null only in a default-constructed struct; the constructor always sets it to an array of
        /// at least two elements.
        /// </summary>
        readonly uint[] _value;

        /// <summary>
        /// Returns the stored array itself, not a copy; a default struct yields a fresh array of
        /// five zeros on each read.
        /// </summary>
        public uint[] Value
        {
            get
            {
                if (_value == null)
                {
                    return new uint[5];
                }
                return _value;
            }
        }

        /// <summary>
        /// Keeps the caller's array without copying it; at least two components are required
        /// because ToBytes combines the first two.
        /// </summary>
        public ObjectIdentifier(uint[] value)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }
            if (value.Length < 2)
            {
                throw new ArgumentException("Invalid length", "value");
            }

            _value = value;
        }

        public override string ToString()
        {
            return ToString(0);
        }
        /// <summary>
        /// Joins the components with dots and trims the trailing dot, e.g. {2, 16, 756, 5, 8} gives
        /// "2.16.756.5.8" after the indent.
        /// </summary>
        public string ToString(int level)
        {
            string indent = new string('\t', level);
            StringBuilder sb = new StringBuilder();
            sb.Append(indent);
            foreach (var s in Value)
            {
                sb.Append(s);
                sb.Append('.');
            }

            return sb.ToString().TrimEnd('.');
        }

        public bool Equals(ObjectIdentifier other)
        {
            if (Value.Length != other.Value.Length)
            {
                return false;
            }

            for (int i = 0; i < Value.Length; ++i)
            {
                if (Value[i] != other.Value[i])
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// XORs all components into a constant seed, so identifiers that Equals accepts always hash
        /// alike.
        /// </summary>
        public override int GetHashCode()
        {
            int result = 0x55555555;
            foreach (var v in Value)
            {
                result ^= (int)(v);
            }

            return result;
        }

        public override bool Equals(object obj)
        {
            return (obj is ObjectIdentifier) && Equals((ObjectIdentifier)obj);
        }

        /// <summary>
        /// Never indexes an empty array: constructed values have at least two components and the
        /// default has five.
        /// </summary>
        public uint LastValue
        {
            get
            {
                return Value[Value.Length - 1];
            }
        }

        /// <summary>
        /// Worked example: {2, 16, 756, 5, 8} yields 40 × 2 + 16 = 96 first, then 756, 5 and 8,
        /// each encoded by AxdrHelper.EncodeUInt.
        /// </summary>
        private List<byte> ToBytes()
        {
            List<byte> result = new List<byte>();

            AxdrHelper.EncodeUInt(40 * Value[0] + Value[1], result);

            for (int i = 2; i < Value.Length; ++i)
            {
                AxdrHelper.EncodeUInt(Value[i], result);
            }

            return result;
        }
        /// <summary>
        /// Splits the first number back by division and remainder by 40, e.g. 96 gives 2 and 16;
        /// this recovers the pair only when the second component is below 40. The loop below has no
        /// length test and stops only through the exception caught after it.
        /// </summary>
        private static ObjectIdentifier FromBytes(List<byte> b)
        {
            List<uint> result = new List<uint>();

            var en = b.GetEnumerator();

            ulong v = AxdrHelper.DecodeUInt(ref en);

            uint first = (uint)(v / 40);
            uint second = (uint)(v % 40);

            result.Add(first);
            result.Add(second);

            try
            {
                while (true)
                {
                    uint component = (uint)AxdrHelper.DecodeUInt(ref en);
                    result.Add(component);
                }
            }
            catch (CosemException)
            {
                // normal to hit end of array here
            }

            return new ObjectIdentifier(result.ToArray());
        }

        /// <summary>
        /// The length prefix counts the packed component bytes, not the number of components.
        /// </summary>
        public void Encode(List<byte> buf)
        {
            var b = ToBytes();
            AxdrHelper.EncodeLength(b.Count, buf);
            buf.AddRange(b);
        }
        public void Encode(Stream stream)
        {
            var b = ToBytes();
            AxdrHelper.EncodeLength(b.Count, stream);
            stream.Write(b.ToArray(), 0, b.Count);
        }

        /// <summary>
        /// Copies exactly length bytes first, so FromBytes, which reads until its buffer ends,
        /// cannot run into data that follows the identifier.
        /// </summary>
        public static ObjectIdentifier Decode(ref List<byte>.Enumerator en)
        {
            int length = AxdrHelper.DecodeLength(ref en);
            List<byte> lenatedBytes = new List<byte>(length);
            for (int i = 0; i < length; ++i)
            {
                lenatedBytes.Add(AxdrHelper.DecodeUInt8(ref en));
            }

            return ObjectIdentifier.FromBytes(lenatedBytes);
        }
        public static ObjectIdentifier Decode(Stream stream)
        {
            int length = AxdrHelper.DecodeLength(stream);
            List<byte> lenatedBytes = new List<byte>(length);
            for (int i = 0; i < length; ++i)
            {
                lenatedBytes.Add(AxdrHelper.DecodeUInt8(stream));
            }

            return ObjectIdentifier.FromBytes(lenatedBytes);
        }
    }
}
