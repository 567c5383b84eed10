/*
 * Serialize a control point together with its device, extended device data and status into one
 * compact byte array stored under the key "v", instead of letting the formatter walk each member.
 * The array starts with a uint of flag bits, one per nullable member, followed by the control
 * point, device, extended device and status sections in that order. A member whose flag is clear
 * is not written at all, so the read methods consult the same flags to know what follows. Writer
 * and reader must stay in step field by field: any change to one order, type or flag needs the
 * same change on the other side.
 */
using System;
using Add.DevTypeRef;
using System.IO;
using System.Runtime.Serialization;

namespace Add.Interfaces
{
    /// <summary>
    /// Класс собирает в себе всю информацию о точке в адресном пространстве
    /// и о привязанной к ней точке учета
    /// </summary>
    [Serializable]
    public struct ControlPointDevice : ISerializable
    {
        public ControlPointData controlPoint;
        public DeviceData device;
        public DeviceDataEx deviceEx;

        public GrItemStatus itemStat;

        /// <summary>
        /// Bits 0x1 to 0x10 mark optional control point members, 0x100 to 0x10000 device members,
        /// and 0x1000000 to 0x4000000 extended device members; each bit must stay unique, since all
        /// share the one flags word.
        /// </summary>
        private const int CP_GEO_ADDR_DESCR_FLAG = 0x00000001;
        private const int CP_CPUID_FLAG = 0x00000002;
        private const int CP_EXTERNAL_SYSTEM_FLAG = 0x00000004;
        private const int CP_PHASE_FLAG = 0x00000008;
        private const int CP_NAME_FLAG = 0x00000010;

        private const int DD_LOG_ID_FLAG = 0x00000100;
        private const int DD_PHYS_ID_FLAG = 0x00000200;
        private const int DD_PRODUCER_FLAG = 0x00000400;
        private const int DD_TYPE_NAME_FLAG = 0x00000800;
        private const int DD_LOG_NAME_FLAG = 0x00001000;
        private const int DD_CUSTOMER_ID_FLAG = 0x00002000;
        private const int DD_UID1_FLAG = 0x00004000;
        private const int DD_UID2_FLAG = 0x00008000;
        private const int DD_EAN_CODE_FLAG = 0x00010000;

        private const int DDEX_PASSPORT_FLAG = 0x01000000;
        private const int DDEX_SOM_VER_FLAG = 0x02000000;
        private const int DDEX_CO_MO_INFO_FLAG = 0x04000000;

        /// <summary>
        /// Sets a bit for each optional member that is non-null or has a value; the write methods
        /// test the same conditions, so the flags describe exactly what they emit.
        /// </summary>
        private uint MakeFlags()
        {
            uint flags = 0;

            if (controlPoint.GeoAddDescription != null)
                flags |= CP_GEO_ADDR_DESCR_FLAG;
            if (controlPoint.CPUID != null)
                flags |= CP_CPUID_FLAG;
            if (controlPoint.ExternalSystem != null)
                flags |= CP_EXTERNAL_SYSTEM_FLAG;
            if (controlPoint.Phase.HasValue)
                flags |= CP_PHASE_FLAG;
            if (controlPoint.Name != null)
                flags |= CP_NAME_FLAG;

            if (device.LogicalId != null)
                flags |= DD_LOG_ID_FLAG;
            if (device.PhysicalId != null)
                flags |= DD_PHYS_ID_FLAG;
            if (device.DeviceType.Producer != null)
                flags |= DD_PRODUCER_FLAG;
            if (device.DeviceType.TypeName != null)
                flags |= DD_TYPE_NAME_FLAG;
            if (device.LogicalName != null)
                flags |= DD_LOG_NAME_FLAG;
            if (device.CustomerID != null)
                flags |= DD_CUSTOMER_ID_FLAG;
            if (device.UID1 != null)
                flags |= DD_UID1_FLAG;
            if (device.UID2 != null)
                flags |= DD_UID2_FLAG;
            if (device.EANCode != null)
                flags |= DD_EAN_CODE_FLAG;

            if (deviceEx.Passport != null)
                flags |= DDEX_PASSPORT_FLAG;
            if (deviceEx.SomVersion != null)
                flags |= DDEX_SOM_VER_FLAG;
            if (deviceEx.CoMoInfo.HasValue)
                flags |= DDEX_CO_MO_INFO_FLAG;

            return flags;
        }

        private void WriteControlPointData(BinaryWriter writer)
        {
            // The six fixed fields are always written as ints, with enums cast to int, and are
            // read back in this order before any optional field.
            writer.Write(controlPoint.Id);
            writer.Write((int)controlPoint.Type);
            writer.Write(controlPoint.ResourceId);
            writer.Write((int)controlPoint.Status);
            writer.Write(controlPoint.DeviceID);
            writer.Write(controlPoint.GeoAddrId);

            // BinaryWriter writes a string with a length prefix, so ReadString knows where it
            // ends.
            if (controlPoint.GeoAddDescription != null)
                writer.Write(controlPoint.GeoAddDescription);
            if (controlPoint.CPUID != null)
                writer.Write(controlPoint.CPUID);
            if (controlPoint.ExternalSystem != null)
                writer.Write(controlPoint.ExternalSystem);
            if (controlPoint.Phase.HasValue)
                writer.Write((int)controlPoint.Phase.Value);
            if (controlPoint.Name != null)
                writer.Write(controlPoint.Name);
        }
        private void WriteDeviceData(BinaryWriter writer)
        {
            writer.Write(device.Id);
            if (device.LogicalId != null)
                writer.Write(device.LogicalId);
            if (device.PhysicalId != null)
                writer.Write(device.PhysicalId);
            writer.Write(device.Channel);
            // DeviceType's members are written inline between Channel and Status, not as a nested
            // object.
            DevType dt = device.DeviceType;
            if (dt.Producer != null)
                writer.Write(dt.Producer);
            writer.Write(dt.TypeId);
            writer.Write(dt.SubType1);
            writer.Write(dt.SubType2);
            writer.Write(dt.ResourceId);
            if (dt.TypeName != null)
                writer.Write(dt.TypeName);
            writer.Write(dt.Interface);
            writer.Write((int)device.Status);
            // Dates are written as Ticks only, so DateTime.Kind is not kept and dates read back as
            // Unspecified.
            writer.Write(device.StatusChanged.Ticks);
            // Activity status is narrowed to one byte and read back with ReadByte, so its values
            // must fit in a byte.
            writer.Write((byte)device.ActivityStatus);
            writer.Write(device.SFSKStatisticsLastDay);
            writer.Write(device.SFSKStatisticsLastPeriod);
            writer.Write(device.InstallDate.Ticks);
            writer.Write(device.CheckDate.Ticks);
            writer.Write(device.ProductDate.Ticks);
            if (device.LogicalName != null)
            {
                // Write(byte[]) emits no length, so the length goes first as an Int32 for
                // ReadBytes to use.
                writer.Write(device.LogicalName.Length);
                writer.Write(device.LogicalName);
            }
            if (device.CustomerID != null)
                writer.Write(device.CustomerID);
            if (device.UID1 != null)
                writer.Write(device.UID1);
            if (device.UID2 != null)
                writer.Write(device.UID2);
            if (device.EANCode != null)
                writer.Write(device.EANCode);
        }
        private void WriteDeviceDataEx(BinaryWriter writer)
        {
            writer.Write(deviceEx.Id);
            if (deviceEx.Passport != null)
            {
                writer.Write(deviceEx.Passport.Length);
                writer.Write(deviceEx.Passport); 
            }
            if (deviceEx.SomVersion != null)
                writer.Write(deviceEx.SomVersion);
            if (deviceEx.CoMoInfo.HasValue)
            {
                CoMoInfo cm = deviceEx.CoMoInfo.Value;
                // CoMoInfo is written as DevType, SerialNo and then five version bytes.
                // ReadDeviceDataEx reads a UInt16, a UInt32 and five bytes in this order, and the
                // types of these members and the parameter order of the CoMoInfo constructor must
                // match that.
                writer.Write(cm.DevType);
                writer.Write(cm.SerialNo);
                writer.Write(cm.SoftMajor);
                writer.Write(cm.SoftMinor);
                writer.Write(cm.SoftExtent);
                writer.Write(cm.SoftBuild);
                writer.Write(cm.HardVer);
            }
        }
        private void WriteGrItemStatus(BinaryWriter writer)
        {
            // itemStat is a GrItemStatus class reference and must be set before serialization,
            // because its fields are read here directly.
            writer.Write(itemStat.Status);
            writer.Write(itemStat.StatusDate.Ticks);
        }

        /// <summary>
        /// Reads must mirror WriteControlPointData exactly; an optional field is read only when its
        /// flag bit is set, and otherwise it keeps the new object's value.
        /// </summary>
        private static ControlPointData ReadControlPointData(uint flags, BinaryReader reader)
        {
            ControlPointData cp = new ControlPointData();
            cp.Id = reader.ReadInt32();
            cp.Type = (CPType)reader.ReadInt32();
            cp.ResourceId = reader.ReadInt32();
            cp.Status = (CPStatus)reader.ReadInt32();
            cp.DeviceID = reader.ReadInt32();
            cp.GeoAddrId = reader.ReadInt32();
            if ((flags & CP_GEO_ADDR_DESCR_FLAG) != 0)
                cp.GeoAddDescription = reader.ReadString();
            if ((flags & CP_CPUID_FLAG) != 0)
                cp.CPUID = reader.ReadString();
            if ((flags & CP_EXTERNAL_SYSTEM_FLAG) != 0)
                cp.ExternalSystem = reader.ReadString();
            if ((flags & CP_PHASE_FLAG) != 0)
                cp.Phase = (GeoInfo.Phase)reader.ReadInt32();
            if ((flags & CP_NAME_FLAG) != 0)
                cp.Name = reader.ReadString();
            
            return cp;
        }
        private static DeviceData ReadDeviceData(uint flags, BinaryReader reader)
        {
            DeviceData dd = new DeviceData();
            dd.Id = reader.ReadInt32();
            if ((flags & DD_LOG_ID_FLAG) != 0)
                dd.LogicalId = reader.ReadString();
            if ((flags & DD_PHYS_ID_FLAG) != 0)
                dd.PhysicalId = reader.ReadString();
            dd.Channel = reader.ReadInt32();
            if ((flags & DD_PRODUCER_FLAG) != 0)
                dd.DeviceType.Producer = reader.ReadString();
            dd.DeviceType.TypeId = reader.ReadInt32();
            dd.DeviceType.SubType1 = reader.ReadInt32();
            dd.DeviceType.SubType2 = reader.ReadInt32();
            dd.DeviceType.ResourceId = reader.ReadInt32();
            if ((flags & DD_TYPE_NAME_FLAG) != 0)
                dd.DeviceType.TypeName = reader.ReadString();
            dd.DeviceType.Interface = reader.ReadInt32();
            dd.Status = (DeviceStatus)reader.ReadInt32();
            dd.StatusChanged = new DateTime(reader.ReadInt64());
            dd.ActivityStatus = (DeviceActivityStatus)reader.ReadByte();
            dd.SFSKStatisticsLastDay = reader.ReadDouble();
            dd.SFSKStatisticsLastPeriod = reader.ReadDouble();
            dd.InstallDate = new DateTime(reader.ReadInt64());
            dd.CheckDate = new DateTime(reader.ReadInt64());
            dd.ProductDate = new DateTime(reader.ReadInt64());
            // The Int32 written before the bytes gives the count; ReadBytes returns fewer bytes
            // only if the stream ends first.
            if ((flags & DD_LOG_NAME_FLAG) != 0)
            {
                int nameLength = reader.ReadInt32();
                dd.LogicalName = reader.ReadBytes(nameLength);
            }
            if ((flags & DD_CUSTOMER_ID_FLAG) != 0)
                dd.CustomerID = reader.ReadString();
            if ((flags & DD_UID1_FLAG) != 0)
                dd.UID1 = reader.ReadString();
            if ((flags & DD_UID2_FLAG) != 0)
                dd.UID2 = reader.ReadString();
            if ((flags & DD_EAN_CODE_FLAG) != 0)
                dd.EANCode = reader.ReadString();

            return dd;
        }
        private static DeviceDataEx ReadDeviceDataEx(uint flags, BinaryReader reader)
        {
            DeviceDataEx ddEx = new DeviceDataEx();
            ddEx.Id = reader.ReadInt32();
            if ((flags & DDEX_PASSPORT_FLAG) != 0)
            {
                int passportLength = reader.ReadInt32();
                ddEx.Passport = reader.ReadBytes(passportLength);
            }
            if ((flags & DDEX_SOM_VER_FLAG) != 0)
                ddEx.SomVersion = reader.ReadString();
            if ((flags & DDEX_CO_MO_INFO_FLAG) != 0)
            {
                // C# evaluates arguments left to right, so these reads consume the stream in the
                // order the writer wrote the values.
                CoMoInfo cm = new CoMoInfo(
                    reader.ReadUInt16(),
                    reader.ReadUInt32(),
                    reader.ReadByte(),
                    reader.ReadByte(),
                    reader.ReadByte(),
                    reader.ReadByte(),
                    reader.ReadByte());
                ddEx.CoMoInfo = cm;
            }
            return ddEx;
        }
        private static GrItemStatus ReadGrItemStatus(BinaryReader reader)
        {
            // Status is not flagged: it is always written and read as an Int32 followed by an
            // Int64 of ticks.
            return new GrItemStatus()
            {
                 Status = reader.ReadInt32(),
                 StatusDate = new DateTime(reader.ReadInt64())
            };
        }

        #region ISerializable Members

        /// <summary>
        /// The formatter calls this constructor to rebuild the struct from the "v" array, and it
        /// assigns every field, as a struct constructor requires. Mismatched flags or layout make a
        /// read run past the end and throw EndOfStreamException.
        /// </summary>
        public ControlPointDevice(SerializationInfo info, StreamingContext context)
        {
            byte[] binBuf = (byte[])info.GetValue("v", typeof(byte[]));
            using (MemoryStream stream = new MemoryStream(binBuf))
            using (BinaryReader reader = new BinaryReader(stream))
            {
                // The flags come first, so every later read can tell which optional fields are
                // present.
                uint flags = reader.ReadUInt32();

                controlPoint = ReadControlPointData(flags, reader);
                device = ReadDeviceData(flags, reader);
                deviceEx = ReadDeviceDataEx(flags, reader);
                itemStat = ReadGrItemStatus(reader);
            }
        }

        /// <summary>
        /// Called by the formatter; it stores only the "v" array, so the struct's own fields never
        /// appear in the SerializationInfo.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                // Disposing the writer flushes it before ToArray runs, and MemoryStream.ToArray
                // still works after the writer has closed the stream.
                using (BinaryWriter writer = new BinaryWriter(stream))
                {
                    writer.Write(MakeFlags());

                    WriteControlPointData(writer);
                    WriteDeviceData(writer);
                    WriteDeviceDataEx(writer);
                    WriteGrItemStatus(writer);
                }
                info.AddValue("v", stream.ToArray());
            }
        }

        #endregion
    }
}
