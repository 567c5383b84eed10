namespace Add.IDevCfg
{
    #region using

    using System;
    using System.Runtime.InteropServices;

    #endregion

    /// <summary>
    /// Конфигурация на прямое управление выходными реле
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Sequential)]
    public struct TCfgDirect
    {
        /// <summary>
        /// Статус ошибки (0 - нет. &lt;&gt;0 - есть)
        /// </summary>
        public int err_status;

        /// <summary>
        /// Состояние 1-го реле
        /// </summary>
        public byte Channel1;

        /// <summary>
        /// Состояние 2-го реле
        /// </summary>
        public byte Channel2;

        /// <summary>
        /// Время работы в замкнутом состоянии
        /// </summary>
        public ushort ControlTime;

        /// <summary>
        /// Время на котором построена конфигурация
        /// </summary>
        public DateTime RefTime;
    }
}
