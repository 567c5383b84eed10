using System;

namespace Add.Interfaces
{
    [Serializable]
    public struct DevInterfaceInfo
    {
        public int InterfaceId;
        public int ChannelsNum;

        /// <summary>
        /// Example: InterfaceId 2 and ChannelsNum 4 give "Interface 2 has 4 channel(s)".
        /// </summary>
        public override string ToString()
        {
            return string.Format("Interface {0} has {1} channel(s)", InterfaceId, ChannelsNum);
        }
    }

    /// <summary>
    /// Конфигурационная информация в пространстве имен канального уровня
    /// </summary>
    [Serializable]
    public class ChannelConfig
    {
        /// <summary>
        /// id устройства
        /// </summary>
        public int DevID;
        /// <summary>
        /// id канального уровня
        /// </summary>
        public int InterfaceID;
        /// <summary>
        /// номер канала, на котором зарегистрирован объект
        /// для ПЛМ для DCU-08 == 0, для PLC-I == 0..4
        /// 
        /// </summary>
        public int Channel;
        /// <summary>
        /// id ЛУ
        /// </summary>
        public int LogDevId;
        /// <summary>
        /// логическое имя в массиве
        /// </summary>
        public byte[] LogicalName;
        public int InitValue0; // и SFSK-качество связи
        public int InitValue1;
    }

    /// <summary>
    /// Расширенная информация
    /// </summary>
    [Serializable]
    public class ChannelConfigEx
    {
        /// <summary>
        /// базовая конфигурация
        /// </summary>
        public ChannelConfig baseConfig;
        /// <summary>
        /// логическое устройство
        /// </summary>
        public DeviceData LogDevice;
    }

    /// <summary>
    /// кортеж используемый в объектах DevNotifEventArgs
    /// </summary>
    public struct DeviceAndTime
    {
        public int DeviceId;
        public DateTime Time;
        //view logical name in string format
        public string LogId;
        //constructor for initialization during creation
        public DeviceAndTime(int deviceId, DateTime time, string logId)
        {
            DeviceId = deviceId;
            Time = time;
            LogId = logId;
        }
    }
    /// <summary>
    /// данное событие содержит массив id и времени установки значения состояния
    /// </summary>
    public class DevNotifEventArgs : EventArgs
    {
        /// <summary>
        /// The array is kept as passed, not copied, so handlers and the sender share one array.
        /// </summary>
        public DeviceAndTime[] DevIdAndTimes;

        public DevNotifEventArgs(DeviceAndTime[] devIdAndTimes)
        {
            // Assign data value
            DevIdAndTimes = devIdAndTimes;
        }
    }

    /// <summary>
    /// Carries a device id together with its DevType, both stored as given.
    /// </summary>
    public class DevPassportEventArgs : EventArgs
    {
        public int DeviceId;
        public Add.DevTypeRef.DevType DeviceType;

        public DevPassportEventArgs(int deviceId, Add.DevTypeRef.DevType deviceType)
        {
            DeviceId = deviceId;
            DeviceType = deviceType;
        }
    }

    //all fields optional
    public class MeterInfo
    {
        public string LogicalName { get; set; }
        public byte[] Passport { get; set; }
        public byte[] Plm { get; set; }
    }
}
