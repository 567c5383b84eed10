namespace Add.IDevCfg
{
    #region using

    using System;
    using System.Runtime.InteropServices;

    #endregion

    /// <summary>
    /// Конфигурация на лимитирование
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Sequential)]
    public struct TCfgPowerLim
    {
        /// <summary>
        /// Статус ошибки (0 - нет. &lt;&gt;0 - есть)
        /// </summary>
        public int err_status;

        /// <summary>
        /// уставки мощностей
        /// </summary>
        public TPowerlim Powerlim;

        /// <summary>
        /// Уставки предупреждения
        /// </summary>
        public TCosF CosF;

        /// <summary>
        /// Время на котором построена конфигурация
        /// </summary>
        public DateTime RefTime;
    }
}
