namespace Add.IDevCfg
{
    #region using

    using System;
    using System.Runtime.InteropServices;

    #endregion

    /// <summary>
    /// Конфигурация на управление сиреной
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Sequential)]
    public struct TCfgSiren
    {
        /// <summary>
        /// Статус ошибки (0 - нет. &lt;&gt;0 - есть)
        /// </summary>
        public int err_status;

        /// <summary>
        /// Состояние сирены 1
        /// </summary>
        public byte Siren1;

        /// <summary>
        /// Состояние сирены 2
        /// </summary>
        public byte Siren2;

        /// <summary>
        /// Время на котором построена конфигурация
        /// </summary>
        public DateTime RefTime;
    }
}
