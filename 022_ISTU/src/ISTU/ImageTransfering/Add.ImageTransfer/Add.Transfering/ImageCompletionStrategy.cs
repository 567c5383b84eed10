namespace Add.Transfering
{
    /// <summary>
    /// Aliases share values with the two real members. Code that stores or compares the number
    /// cannot tell which name was used.
    /// </summary>
    public enum ImageCompletionStrategy : byte
    {
        /// <summary>
        /// Определяет готовность по статусу передачи блоков
        /// В защищенном режиме некоторые ПУ не позволяет проверить ready
        /// </summary>
        TransferedBlocksStatus = 0,

        /// <summary>
        /// Определяет готовность по номеру первого непереданного блока
        /// </summary>
        FirstNotTransferredBlock = 1,

        /// <summary>
        /// Same value as TransferedBlocksStatus (0).
        /// </summary>
        TransferredBlocksStatus = TransferedBlocksStatus,
        PreventDoubleTransfer = TransferedBlocksStatus,
        /// <summary>
        /// Same value as FirstNotTransferredBlock (1).
        /// </summary>
        ContinueAfterImageTransfered = FirstNotTransferredBlock
    }
}
