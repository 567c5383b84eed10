/*
 * Holds one alarm raised for a device. For equality, an alarm is identified by its name together
 * with the device id. GroupId is the only property that can change after construction.
 */
using System;

namespace Add.Interfaces
{
    public class Alarm
    {
        /// <summary>
        /// Leaves PhysicalId and DeviceType null and DateTime at its default value.
        /// </summary>
        public Alarm(string name, int deviceId)
        {
            Name = name;
            DeviceId = deviceId;
        }

        public Alarm(string name, int deviceId, string physicalId, string deviceType, DateTime dateTime)
        {
            Name = name;
            DeviceId = deviceId;
            PhysicalId = physicalId;
            DeviceType = deviceType;
            DateTime = dateTime;
        }

        public string Name { get; private set; }
        public int DeviceId { get; private set; }
        public string DeviceType { get; private set; }
        public string PhysicalId { get; private set; }
        public int GroupId { get; set; }
        public DateTime DateTime { get; private set; }

        public override bool Equals(object obj)
        {
            var alarm = obj as Alarm;
            return alarm != null && alarm.Name == Name && alarm.DeviceId == DeviceId;
        }

        /// <summary>
        /// Uses only Name, which keeps equal alarms on equal hashes because Equals also requires
        /// matching names.
        /// </summary>
        public override int GetHashCode()
        {
            return Name.GetHashCode();
        }
    }
}
