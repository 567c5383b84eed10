/*
 * A serializable struct that mirrors fifteen fields of DeviceData: the constructor builds it from
 * a DeviceData, and ToClass turns it back into a new DeviceData, so the values can travel as a
 * plain value type.
 */
using System;
using Add.DevTypeRef;

namespace Add.Interfaces
{
    [Serializable]
    public struct DeviceDataStruct
    {
        public int Id;
        public string LogicalId;
        public string PhysicalId;
        public int Channel;
        public DevType DeviceType;
        public DeviceStatus Status;
        public DateTime StatusChanged;
        public DateTime InstallDate;
        public DateTime CheckDate;
        public DateTime ProductDate;
        public byte[] LogicalName;
        public string CustomerID;
        public string UID1;
        public string UID2;
        public string EANCode;

        public DeviceDataStruct(DeviceData dd)
        {
            Id = dd.Id;
            LogicalId = dd.LogicalId;
            PhysicalId = dd.PhysicalId;
            Channel =  dd.Channel;
            DeviceType = dd.DeviceType;
            Status = dd.Status;
            StatusChanged = dd.StatusChanged;
            InstallDate = dd.InstallDate;
            CheckDate = dd.CheckDate;
            ProductDate = dd.ProductDate;
            // LogicalName is copied as a reference, so the struct and the source DeviceData share
            // the same byte array.
            LogicalName = dd.LogicalName;
            CustomerID = dd.CustomerID;
            UID1 = dd.UID1;
            UID2 = dd.UID2;
            EANCode = dd.EANCode;
        }

        public DeviceData ToClass()
        {
            // Only the fifteen fields below are set; any other DeviceData member, such as the
            // activity status that ControlPointDevice also carries, stays as the parameterless
            // constructor leaves it.
            DeviceData dd = new DeviceData();
            dd.Id = Id;
            dd.LogicalId = LogicalId;
            dd.PhysicalId = PhysicalId;
            dd.Channel = Channel;
            dd.DeviceType = DeviceType;
            dd.Status = Status;
            dd.StatusChanged = StatusChanged;
            dd.InstallDate = InstallDate;
            dd.CheckDate = CheckDate;
            dd.ProductDate = ProductDate;
            dd.LogicalName = LogicalName;
            dd.CustomerID = CustomerID;
            dd.UID1 = UID1;
            dd.UID2 = UID2;
            dd.EANCode = EANCode;
            return dd;
        }
    }
}
