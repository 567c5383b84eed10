namespace Add.IDevCfg
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// описание класса TCosF
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Sequential)]
    public struct TCosF
    {
        /// <summary>
        /// Предупредительный превышения коэффициента мощности
        /// </summary>
        public int? CosWarn;

        /// <summary>
        /// Уставка "предупредительного превышения" в ваттах
        /// </summary>
        public int? CosWarnPower;

        /// <summary>
        /// Предельный коэффициент мощности для P
        /// </summary>
        public int? CosTariffP;

        /// <summary>
        /// Уставка "предельного коэффициента мощности" в ваттах
        /// </summary>
        public int? CosTariffPPower;

        /// <summary>
        /// Предельный коэффициент мощности до отключения потребителя
        /// </summary>
        public int? CosOff;

        /// <summary>
        /// Уставка "предельного коэффициента мощности" в ваттах
        /// </summary>
        public int? CosOffPower;
    }
}
