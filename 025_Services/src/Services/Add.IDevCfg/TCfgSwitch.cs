namespace Add.IDevCfg
{
    #region using

    using System;
    using System.Runtime.InteropServices;

    #endregion

    /// <summary>
    /// Конфигурация на отключение потребителя
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Sequential)]
    public struct TCfgSwitch
    {
        /// <summary>
        /// Статус ошибки (0 - нет. &lt;&gt;0 - есть)
        /// </summary>
        public int err_status;

        /// <summary>
        /// Включено или выключено отключение?
        /// </summary>
        public int SwitchOff;

        /// <summary>
        /// Время на котором построена конфигурация
        /// </summary>
        public DateTime RefTime;
    }
}
