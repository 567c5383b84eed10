namespace Add.IDevCfg
{
    #region using

    using System;
    using System.Runtime.InteropServices;

    #endregion

    /// <summary>
    /// Конфигурация на глобальное управление
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Sequential)]
    public struct TCfgControl
    {
        /// <summary>
        /// Статус ошибки (0 - нет. &lt;&gt;0 - есть)
        /// </summary>
        public int err_status;

        /// <summary>
        /// Номер 1-го профиля
        /// </summary>
        public byte Channel_profile1;

        /// <summary>
        /// Результат 1-го операнда
        /// </summary>
        public byte Channel1;

        /// <summary>
        /// Номер 2-го профиля
        /// </summary>
        public byte Channel_profile2;

        /// <summary>
        /// Результат 2-го операнда
        /// </summary>
        public byte Channel2;

        /// <summary>
        /// Номер 3-го профиля
        /// </summary>
        public byte Channel_profile3;

        /// <summary>
        /// Результат 3-го операнда
        /// </summary>
        public byte Channel3;

        /// <summary>
        /// Время на котором построена конфигурация
        /// </summary>
        public DateTime RefTime;
    }
}
