/*
 * Serializable, mutable pairing of a device id with an alarm name, exposed through plain get and
 * set properties.
 */
using System;

namespace Add.Interfaces.Windows
{
    [Serializable]
    public class DeviceIdAlarmNamePair
    {
        private int _deviceId;
        private String _alarmName;

        /// <summary>
        /// Leaves the id at zero and the name null until the properties are set.
        /// </summary>
        public DeviceIdAlarmNamePair()
        {
        }

        public DeviceIdAlarmNamePair(int devId, String alarmName)
        {
            this._deviceId = devId;
            this._alarmName = alarmName;
        }

        public int DeviceId
        {
            get { return _deviceId; }
            set { _deviceId = value; }
        }

        public String AlarmName
        {
            get { return _alarmName; }
            set { _alarmName = value; }
        }
    }
}
