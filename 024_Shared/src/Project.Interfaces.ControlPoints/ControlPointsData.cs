using System;
using Add.GeoInfo;
using Add.Utils;

namespace Add.Interfaces
{
    /// <summary>
    /// This is a plain serializable record. Renaming or removing a public field changes its
    /// serialized form.
    /// </summary>
    [Serializable]
    public class ControlPointData
    {
        /// <summary>
        /// Id ТУ
        /// </summary>
        public int Id;
        /// <summary>
        /// Тип ТУ - определяет тип ресурса
        /// </summary>
        public CPType Type;
        /// <summary>
        /// Id ресурса
        /// </summary>
        public int ResourceId;
        public CPStatus Status;
        public int DeviceID; //Id-прибора учета
        public int GeoAddrId; //ссылка на GeoAddress объект, которы инициализирован при вызове конструктора/метода синхронизации с БД!
        public string GeoAddDescription;
        public string CPUID;
        public string ExternalSystem;
        public Phase? Phase;
        public string Name;
    }
}
