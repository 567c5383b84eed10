/*
 * Serializable snapshot of a metering device: its identifiers, type, status, statistics, dates and
 * external system codes. Equality and hashing look only at Id, so two snapshots of one device with
 * different status still compare equal.
 */
using System;
using Add.DevTypeRef;
using Add.GeoInfo;
using Add.Utils;


namespace Add.Interfaces
{
    [Serializable]
    public class DeviceData
    {
        public int Id;
        public string LogicalId; //(moxa_port_<порт>_logical_adr_<адресс>)
        public string PhysicalId; //(mac_adr_<mac_адресс>)
        public int Channel;//для гприс модемов-УПСВ :порт
        public DevType DeviceType;
        public DeviceStatus Status;
        public DateTime StatusChanged;
        public DeviceActivityStatus ActivityStatus;
        public double SFSKStatisticsLastDay;
        public double SFSKStatisticsLastPeriod;
        public DateTime InstallDate;
        public DateTime CheckDate;
        public DateTime ProductDate;
        public byte[] LogicalName;

        #region External system info

        public string CustomerID;
        public string UID1;
        public string UID2;
        public string EANCode;

        #endregion

        /// <summary>
        /// Null or any other type yields false; every field other than Id is ignored.
        /// </summary>
        public override bool Equals(object obj)
        {
            if(!(obj is DeviceData))
                return false;
            return ((DeviceData) obj).Id == Id;
        }

        public override int GetHashCode()
        {
            // Id serves directly as the hash, matching the Id-only equality.
            return Id;
        }
    }
}
