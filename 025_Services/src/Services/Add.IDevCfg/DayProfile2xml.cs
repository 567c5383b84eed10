namespace Add.IDevCfg
{
    #region using

    using System;
    using System.Xml.Serialization;

    #endregion

    /// <summary>
    /// The day profile
    /// </summary>
    [Serializable]
    public struct Day_profile
    {
        /// <summary>
        /// ID профиля календаря
        /// </summary>
        [XmlAttribute]
        public int day_id;

        /// <summary>
        /// Расписание активаций
        /// </summary>
        [XmlArray]
        public Day_profile_action[] day_schedule;
    }

    /// <summary>
    /// The day profile list
    /// </summary>
    [Serializable]
    public struct Day_profileList
    {
        /// <summary>
        /// Профили календаря
        /// </summary>
        [XmlArray]
        public Day_profile[] Day_profiles;
    }

    /// <summary>
    /// The day profile action
    /// </summary>
    [Serializable]
    public struct Day_profile_action
    {
        /// <summary>
        /// ID профиля календаря
        /// </summary>
        [XmlAttribute]
        public int day_id;

        /// <summary>
        /// номер активации
        /// </summary>
        [XmlAttribute]
        public int number;

        /// <summary>
        /// Логическоое имя скрипта
        /// </summary>
        [XmlIgnore]
        public byte[] script_logical_name;

        /// <summary>
        /// Идентификатор скрипта внутри объекта
        /// </summary>
        [XmlAttribute]
        public ushort script_selector;

        /// <summary>
        /// Время запуска
        /// </summary>
        [XmlIgnore]
        public TimeSpan start_time;

        /// <summary>
        /// Используется для сериализации "script_logical_name"
        /// </summary>
        [XmlAttribute]
        public long script_ln;

        /// <summary>
        /// Используется для сериализации "start_time"
        /// </summary>
        [XmlAttribute]
        public long start_time_sec;
    }
}
