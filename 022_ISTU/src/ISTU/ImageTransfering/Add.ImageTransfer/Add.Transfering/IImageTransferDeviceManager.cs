using System;
namespace Add.Transfering
{
    /// <summary>
    /// Управление устройством во время процесса обновления
    /// </summary>
    public interface IImageTransferDeviceManager
    {
        /// <summary>
        /// Сбрасывает информацию об устройстве
        /// </summary>
        /// <param name="device">Устройство</param>
        void ResetDeviceAttributes(ushort device);

        /// <summary>
        /// Запрашивает информацию об устройстве
        /// </summary>
        void RequestDeviceAttributes(ushort device);

        /// <summary>
        /// Запрашивает информацию об устройстве через заданный интервал
        /// </summary>
        void RequestDeviceAttributesScheduled(ushort device, DateTime requestTime);

        /// <summary>
        /// Получить паспорт устройства в бинарном виде (csv)
        /// </summary>
        byte[] GetPassport(ushort device);

        /// <summary>
        /// Получить плм модуль устройства в текстовом виде
        /// </summary>
        byte[] GetPlm(ushort device);
    }
}
