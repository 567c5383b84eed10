namespace Add.IDevCfg
{
    using System;

    using System.Xml.Serialization;

    /// <summary>
    /// The config list
    /// </summary>
    [Serializable]
    public struct ConfigList
    {
        /// <summary>
        /// Тип устройства
        /// </summary>
        [XmlElement]
        public Add.DevTypeRef.DevType DeviceType;

        /// <summary>
        /// Массив конфигураций
        /// </summary>
        [XmlArray]
        public Add.Interfaces.TCfg[] Configs;
    }
}
