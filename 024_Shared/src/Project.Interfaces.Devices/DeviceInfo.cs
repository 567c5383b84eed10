/*
 * Pairs a device id with a device type name for serialization. It keeps default reference
 * equality, so two instances holding the same values are still different keys.
 */
using System;


namespace Add.Interfaces
{
    [Serializable]
    public class DeviceInfo
    {
        private int _deviceId;
        private string _deviceType;

        public int DeviceId
        {
            get { return _deviceId; }
            set { _deviceId = value; }
        }

        public string DeviceType
        {
            get { return _deviceType; }
            set { _deviceType = value; }
        }

        /// <summary>
        /// Leaves the id at zero and the type null until the properties are set.
        /// </summary>
        public DeviceInfo()
        {
        }

        public DeviceInfo(int deviceId, string deviceType)
        {
            _deviceId = deviceId;
            _deviceType = deviceType;
        }
    }
}
