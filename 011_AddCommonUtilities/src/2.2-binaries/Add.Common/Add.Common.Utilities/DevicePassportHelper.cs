/*
 * Reads device identity fields from a fixed 30-byte passport at fixed offsets. Instance properties
 * read the stored array on each access, and DeviceType combines type, subtype and software
 * version. ParseDeviceType yields the same DeviceType from a raw array without keeping it.
 */
using System;
using DorlaNex.Common.Types;

namespace Add.Common.Utilities
{
    public class DevicePassportHelper
    {
        public const int PASSPORT_BYTE_SIZE = 30;

        readonly byte[] _passportData;

        public DevicePassportHelper(byte[] passportData)
        {
            if (passportData == null)
            {
                throw new ArgumentNullException("passportData");
            }

            if (passportData.Length != PASSPORT_BYTE_SIZE)
            {
                throw new ArgumentException("Invalid passportData length (expected 30 bytes)");
            }

            // The array is stored, not copied, so later changes by the caller show in the
            // properties.
            _passportData = passportData;
        }

        public ushort Type
        {
            // Bytes 3 and 4 in machine byte order; on little-endian, 0x01 then 0x02 give 0x0201 =
            // 513.
            get { return BitConverter.ToUInt16(_passportData, 3); }
        }

        public byte Subtype
        {
            get { return _passportData[28]; }
        }

        public byte SoftVersion
        {
            get { return _passportData[5]; }
        }

        public byte HardwareRevision
        {
            get { return _passportData[21]; }
        }

        public DeviceType DeviceType
        {
            // A new DeviceType is built on each access.
            get { return new DeviceType(Type, Subtype, SoftVersion); }
        }

        public override string ToString()
        {
            return string.Format("{0} h.{1}", DeviceType, HardwareRevision);
        }

        public static DeviceType ParseDeviceType(byte[] passport)
        {
            if (passport == null)
            {
                throw new ArgumentNullException("passport");
            }

            if (passport.Length != PASSPORT_BYTE_SIZE)
            {
                throw new ArgumentException(string.Format("Invalid passport data size, {0} bytes is expected.", PASSPORT_BYTE_SIZE));
            }

            // Offsets 3, 28 and 5 must stay in step with the Type, Subtype and SoftVersion
            // properties.
            return new DeviceType(
                BitConverter.ToUInt16(passport, 3),
                passport[28],
                passport[5]
            );
        }
    }
}
