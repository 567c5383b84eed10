namespace Add.Transfering
{
    /// <summary>
    /// статус переданного блока
    /// </summary>
    public enum image_transferred_blocks_status : byte
    {
        /// <summary>
        /// блок не передан
        /// </summary>
        Not_transferred = 0,

        /// <summary>
        /// блок передан
        /// </summary>
        Transferred = 1
    }
}
