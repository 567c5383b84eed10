/*
 * Wraps a 16-bit device id and classifies its top values into service ranges. Broadcast covers 0
 * and 0xFFC0–0xFFFF, discovery ids are built in 0xFF80–0xFFBF, and discovery-get ids in
 * 0xFF40–0xFF7F. Each range reserves 64 ids, one per interface number 0–63, counted down from the
 * range's top. The static Get...ByInterfaceNumber methods build ids and the instance
 * Get...By...DeviceId methods invert them, while ToString uses the same classifiers to label a
 * value. Conversions to and from ushort are implicit, and the IConvertible and comparison members
 * forward to the underlying value.
 */
using System;

namespace DorlaNex.Common.Types
{
    [Serializable]
    public struct InternalDeviceId : IEquatable<InternalDeviceId>, IConvertible, IComparable<InternalDeviceId>
    {
        /// <summary>
        /// 61440 is 0xF000, below ReservedBound, so IsServiceDevice returns false for it.
        /// </summary>
        public const ushort Unknown = 61440;

        private readonly ushort _value;
        public ushort Value
        {
            get { return _value; }
        }

        /// <summary>
        /// With 0x3F as the highest interface number, each service range spans 64 consecutive ids.
        /// </summary>
        private const byte MaxInterfaceNumber = 0x3F;

        private const ushort MaxBroadcast = 0xFFFF;
        private const ushort MinBroadcast = 0xFFC0;

        private const ushort MaxDiscovery = 0xFFBF;
        private const ushort MinDiscovery = 0xFF80;

        private const ushort MaxDiscoveryGet = 0xFF7F;
        private const ushort MinDiscoveryGet = 0xFF40;

        /// <summary>
        /// Together with MaxReservedBound, bounds all three service ranges: 0xFF40 up to 0xFFFF.
        /// </summary>
        public static ushort ReservedBound = MinDiscoveryGet;
        public static ushort MaxReservedBound = MaxBroadcast;

        public InternalDeviceId(ushort value)
        {
            _value = value;
        }
        /// <summary>
        /// Throws InvalidOperationException above 65535 instead of truncating: 65536 fails, while
        /// 65535 becomes broadcast interface 0.
        /// </summary>
        public InternalDeviceId(uint value)
        {
            if (value > ushort.MaxValue)
            {
                throw new InvalidOperationException("Value is too big for InternalDeviceId");
            }

            _value = (ushort)value;
        }

        public static implicit operator ushort(InternalDeviceId value)
        {
            return value._value;
        }

        public static implicit operator InternalDeviceId(ushort value)
        {
            return new InternalDeviceId(value);
        }

        /// <summary>
        /// Zero gets its own label before IsBroadcast, which also accepts it. DiscoveryGet is
        /// tested before Discovery because IsDiscovery's range contains discovery-get ids. For
        /// example, 0xFF7F prints as DiscoveryGet interface 0 and 0xFFBF as Discovery interface 0.
        /// </summary>
        public override string ToString()
        {
            if (_value == 0)
            {
                return "0 (Broadcast)";
            }
            if (IsBroadcast())
            {
                return string.Format("{0} (Broadcast interface {1})", _value, GetInterfaceNumberByBroadcastDeviceId());
            }
            if (IsDiscoveryGet())
            {
                return string.Format("{0} (DiscoveryGet interface {1})", _value,
                                     GetInterfaceNumberByDiscoveryDeviceId());
            }
            if (IsDiscovery())
            {
                return string.Format("{0} (Discovery interface {1})", _value, GetInterfaceNumberByDiscoveryDeviceId());
            }

            return _value.ToString();
        }

        public override int GetHashCode()
        {
            return _value.GetHashCode();
        }

        public bool Equals(InternalDeviceId other)
        {
            return _value.Equals(other._value);
        }

        #region IConvertible

        /// <summary>
        /// Each IConvertible member forwards to Convert on the ushort. Narrowing targets such as
        /// ToByte or ToSByte throw OverflowException for values beyond their range, and ToDateTime
        /// throws InvalidCastException.
        /// </summary>
        public TypeCode GetTypeCode()
        {
            return Convert.GetTypeCode(_value);
        }

        public bool ToBoolean(IFormatProvider provider)
        {
            return Convert.ToBoolean(_value, provider);
        }

        public char ToChar(IFormatProvider provider)
        {
            return Convert.ToChar(_value, provider);
        }

        public sbyte ToSByte(IFormatProvider provider)
        {
            return Convert.ToSByte(_value, provider);
        }

        public byte ToByte(IFormatProvider provider)
        {
            return Convert.ToByte(_value, provider);
        }

        public short ToInt16(IFormatProvider provider)
        {
            return Convert.ToInt16(_value, provider);
        }

        public ushort ToUInt16(IFormatProvider provider)
        {
            return Convert.ToUInt16(_value, provider);
        }

        public int ToInt32(IFormatProvider provider)
        {
            return Convert.ToInt32(_value, provider);
        }

        public uint ToUInt32(IFormatProvider provider)
        {
            return Convert.ToUInt32(_value, provider);
        }

        public long ToInt64(IFormatProvider provider)
        {
            return Convert.ToInt64(_value, provider);
        }

        public ulong ToUInt64(IFormatProvider provider)
        {
            return Convert.ToUInt64(_value, provider);
        }

        public float ToSingle(IFormatProvider provider)
        {
            return Convert.ToSingle(_value, provider);
        }

        public double ToDouble(IFormatProvider provider)
        {
            return Convert.ToDouble(_value, provider);
        }

        public decimal ToDecimal(IFormatProvider provider)
        {
            return Convert.ToDecimal(_value, provider);
        }

        public DateTime ToDateTime(IFormatProvider provider)
        {
            return Convert.ToDateTime(_value, provider);
        }

        public string ToString(IFormatProvider provider)
        {
            return Convert.ToString(_value, provider);
        }

        public object ToType(Type conversionType, IFormatProvider provider)
        {
            return Convert.ChangeType(_value, conversionType, provider);
        }

        /// <summary>
        /// Orders by numeric value, so every service id except 0 sorts after ordinary ids.
        /// </summary>
        public int CompareTo(InternalDeviceId other)
        {
            return _value.CompareTo(other._value);
        }
        #endregion

        public bool IsBroadcast()
        {
            if (_value == 0)
            {
                return true;
            }
            return _value >= MinBroadcast && _value <= MaxBroadcast;
        }

        /// <summary>
        /// Counts down from 0xFFFF: interface 0 gives 65535 and interface 63 gives 0xFFC0. Anything
        /// above 63 throws ArgumentOutOfRangeException.
        /// </summary>
        public static InternalDeviceId GetBroadcastDeviceIdByInterfaceNumber(byte interfaceNumber)
        {
            if (interfaceNumber > MaxInterfaceNumber)
            {
                throw new ArgumentOutOfRangeException("interfaceNumber", "Invalid interface number");
            }

            return (InternalDeviceId)(MaxBroadcast - interfaceNumber);
        }

        /// <summary>
        /// Inverts GetBroadcastDeviceIdByInterfaceNumber, so 0xFFFE gives 1; a non-broadcast value
        /// throws.
        /// </summary>
        public byte GetInterfaceNumberByBroadcastDeviceId()
        {
            if (!IsBroadcast())
            {
                throw new InvalidOperationException("Not Broadcast Device Id");
            }

            return (byte)(MaxBroadcast - _value);
        }

        /// <summary>
        /// True across 0xFF40–0xFFBF, which includes every discovery-get id. To tell the two apart,
        /// rule out IsDiscoveryGet first, as ToString and GetInterfaceNumberByDiscoveryDeviceId do.
        /// </summary>
        public bool IsDiscovery()
        {
            return _value >= MinDiscoveryGet && _value <= MaxDiscovery;
        }

        public bool IsDiscoveryGet()
        {
            return _value >= MinDiscoveryGet && _value <= MaxDiscoveryGet;
        }

        /// <summary>
        /// Interface 0 gives 0xFFBF; interface 63 gives 0xFF80.
        /// </summary>
        public static InternalDeviceId GetDiscoveryDeviceIdByInterfaceNumber(byte interfaceNumber)
        {
            if (interfaceNumber > MaxInterfaceNumber)
            {
                throw new ArgumentOutOfRangeException("interfaceNumber", "Invalid interface number");
            }

            return (InternalDeviceId)(MaxDiscovery - interfaceNumber);
        }

        /// <summary>
        /// Interface 0 gives 0xFF7F; interface 63 gives 0xFF40.
        /// </summary>
        public static InternalDeviceId GetDiscoveryGetDeviceIdByInterfaceNumber(byte interfaceNumber)
        {
            if (interfaceNumber > MaxInterfaceNumber)
            {
                throw new ArgumentOutOfRangeException("interfaceNumber", "Invalid interface number");
            }

            return (InternalDeviceId)(MaxDiscoveryGet - interfaceNumber);
        }

        /// <summary>
        /// Discovery-get must be tested first because IsDiscovery also covers that range. Testing
        /// it second would map 0xFF7F to 0xFFBF − 0xFF7F = 64 instead of 0.
        /// </summary>
        public byte GetInterfaceNumberByDiscoveryDeviceId()
        {
            if (IsDiscoveryGet())
            {
                return (byte)(MaxDiscoveryGet - _value);
            }

            if (IsDiscovery())
            {
                return (byte)(MaxDiscovery - _value);
            }

            throw new InvalidOperationException("Not Discovery Device Id");
        }

        /// <summary>
        /// True exactly when the value is 0 or lies in 0xFF40–0xFFFF.
        /// </summary>
        public bool IsServiceDevice()
        {
            return IsBroadcast() || IsDiscovery() || IsDiscoveryGet();
        }
    }
}
