using System;

namespace Add.Interfaces
{
    /// <summary>
    /// состояния объекта
    /// </summary>
    [Serializable]
    public class GrItemStatus
    {
        /// <summary>
        /// текущее состояние объекта
        /// </summary>
        public int Status = 0;
        /// <summary>
        /// время установки состояния
        /// </summary>
        public DateTime StatusDate;
    }

    /// <summary>
    /// Класс описывающий объект в адресном пространстве
    /// </summary>
    [Serializable]
    public class CPDevice
    {
        /// <summary>
        /// информация об объекте
        /// </summary>
        public ControlPointData controlPoint;
        /// <summary>
        /// информация об устройстве (прибор, точка учета)
        /// </summary>
        public DeviceData device;

        public DeviceDataEx deviceEx;

        public GrItemStatus itemStat;

        /// <summary>
        /// Сравниваем на равенство по id устройства
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            // Equal when device ids match; controlPoint, deviceEx and itemStat are ignored. Both
            // device fields must be set, or this throws.
            CPDevice tmp = obj as CPDevice;
            return ((tmp != null) && (tmp.device.Id == this.device.Id));
        }

        /// <summary>
        /// Hash is the device id, matching Equals. Changing device.Id while the object sits in a
        /// hash set or serves as a dictionary key loses it there.
        /// </summary>
        public override int GetHashCode()
        {
            return device.Id;
        }

    }
}
