using SelraNix;

namespace Add.BlockTransferCore.SSBT
{
    /// <summary>
    /// Block-transfer messages per device and client pair. Entries can be checked and read by
    /// invoke id or by request id, but SetMessage and RemoveMessage take only the invoke id.
    /// </summary>
    public interface IBlockTransferStorage
    {
        /// <summary>
        /// Проверяет, существует сообщение
        /// </summary>
        /// <param name="deviceAndClient">Устройство и клиент</param>
        /// <param name="invokeId">InvokeId сообщения</param>
        /// <returns>true - сообщение существует</returns>
        bool IsExists(DeviceAndClient deviceAndClient, InvokeIdAndPriority invokeId);

        /// <summary>
        /// Проверяет, существует сообщение
        /// </summary>
        /// <param name="deviceAndClient">Устройство и клиент</param>
        /// <param name="requestId">Идентификатор запроса</param>
        /// <returns>true - сообщение существует</returns>
        bool IsExists(DeviceAndClient deviceAndClient, uint requestId);

        /// <summary>
        /// Удаляет сообщение из хранилища
        /// </summary>
        /// <param name="deviceAndClient">Устройство и клиент</param>
        /// <param name="invokeId">InvokeId сообщения</param>
        void RemoveMessage(DeviceAndClient deviceAndClient, InvokeIdAndPriority invokeId);

        void RemoveDevice(int device);
        void RemoveDevice(DeviceAndClient deviceAndClient);

        /// <summary>
        /// Возвращает сообщение из хранилища
        /// </summary>
        /// <param name="deviceAndClient">Устройство и клиент</param>
        /// <param name="invokeId">InvokeId сообщения</param>
        /// <returns>Сообщение</returns>
        BlockTransferStorageItem GetMessage(DeviceAndClient deviceAndClient, InvokeIdAndPriority invokeId);

        /// <summary>
        /// Возвращает сообщение из хранилища
        /// </summary>
        /// <param name="deviceAndClient">Устройство и клиент</param>
        /// <param name="requestId">Идентификатор запроса</param>
        /// <returns>Сообщение</returns>
        BlockTransferStorageItem GetMessage(DeviceAndClient deviceAndClient, uint requestId);

        /// <summary>
        /// Помещает сообщение в хранилище
        /// </summary>
        /// <param name="deviceAndClient">Устройство и клиент</param>
        /// <param name="invokeId">InvokeId сообщения</param>
        /// <param name="item">Сообщение</param>
        void SetMessage(DeviceAndClient deviceAndClient, InvokeIdAndPriority invokeId, BlockTransferStorageItem item);

        void SetPause(int device);
    }
}
