namespace Add.IDevCfg
{
    #region using

    using System;
    using System.Runtime.InteropServices;

    #endregion

    /// <summary>
    /// Конфигурация технологических данных
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Sequential)]
    public struct TCfgTechData
    {
        /// <summary>
        /// Статус ошибки (0 - нет. &lt;&gt;0 - есть)
        /// </summary>
        public int err_status;

        /// <summary>
        /// Технологические данные
        /// </summary>
        public TTechData TechData;

        /// <summary>
        /// Время на котором построена конфигурация
        /// </summary>
        public DateTime RefTime;

    }
}
