namespace Add.Transfering
{
    /// <summary>
    /// Статус выполнения задания (в базе)
    /// !!! Таким же статусом соответствует справочник IMAGE_TRANSFER_TASK_STATUS !!!
    /// </summary>
    public enum ImageTransferTaskStatus : int
    {
        /// <summary>
        /// Values are explicit, so reordering the members does not change them.
        /// </summary>
        New = 0,
        InProgress = 1,
        Done = 2,
        Canceled = 3
    }
}
