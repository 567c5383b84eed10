using System.Collections.Generic;
using DorlaNex.Common.Types;
namespace Add.Transfering
{
    /// <summary>
    /// Storage of transfer tasks. Task ids are uint throughout, and steps are passed as byte, which
    /// is the underlying type of ImageTransferStep.
    /// </summary>
    public interface IImageTransferMngrDAL
    {
        /// <summary>
        /// Получить первые count заданий разрешенных к выполнению
        /// </summary>
        /// <param name="count">Количество заданий</param>
        /// <param name="devicesToSkip">Устройства для которых не нужно отдавать задания</param>
        IEnumerable<TransferImageTask> GetPendingImageTasks(int count, ICollection<ushort> devicesToSkip);

        /// <summary>
        /// Получить отмененные задания
        /// </summary>
        IEnumerable<TransferImageTask> GetCanceledImageTasks();

        /// <summary>
        /// установить результат выполнения задания
        /// </summary>
        /// <param name="transferId">идентификатор задания</param>
        /// <param name="result">результат выполнения</param>
        /// <param name="step">шаг, выполняемый в данный момент</param>
        /// <param name="blockNumber">номер блока</param>
        int SetResult(uint transferId, string result, byte step, uint blockNumber);
        /// <summary>
        /// Any ImageTransferStep value fits in this byte without loss, since the enum is
        /// byte-backed. Aliases are stored as their shared value.
        /// </summary>
        int SetStep(uint transferId, byte step);
        /// <summary>
        /// The block number is stored together with the total, so progress can be worked out from
        /// the pair. For example, block 50 of 200 is 25%.
        /// </summary>
        int SetBlockNumber(uint transferId, uint blockNumber, uint totalBlocks);

        /// <summary>
        /// Установить статус для задания
        /// </summary>
        /// <param name="transferIds">идентификатор задания</param>
        /// <param name="status">статус задания</param>
        int SetStatus(uint[] transferIds, ImageTransferTaskStatus status);

        /// <summary>
        /// Отметить задания как отмененные
        /// </summary>
        int SetTaskCanceled(uint[] transferIds);

        /// <summary>
        /// Получить задания по идентификатору
        /// </summary>
        IEnumerable<TransferImageTask> GetImageTasks(ICollection<uint> ids);

        /// <summary>
        /// Добавить список заданий в таблицу
        /// </summary>
        /// <param name="unicastTasks">Задания</param>
        /// <param name="memo">Мемо</param>
        /// <returns>транзакция, сгенерированная для задания</returns>
        Dictionary<uint, InternalDeviceId> InsertTasks(ICollection<TransferImageTask> unicastTasks, string memo);

        /// <summary>
        /// Получить список транзакций по заданому memo
        /// </summary>
        /// <returns>список транзакций по заданному мемо</returns>
        Dictionary<uint, InternalDeviceId> GetTaskIdsByMemo(string memo);

        /// <summary>
        /// Получить все задания
        /// </summary>
        IEnumerable<KeyValuePair<string, TransferImageTask>> GetTasks();

        /// <summary>
        /// Удалить задания
        /// </summary>
        /// <param name="ids">Иденитификаторы заданий</param>
        void DeleteTasks(ICollection<uint> ids);
    }
}
