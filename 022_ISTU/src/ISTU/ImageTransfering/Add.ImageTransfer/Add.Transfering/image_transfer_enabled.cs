namespace Add.Transfering
{
    /// <summary>
    /// Byte-backed. 0 and 1 are the only named values.
    /// </summary>
    public enum image_transfer_enabled : byte
    {
        /// <summary>
        /// Отключен
        /// </summary>
        Disabled = 0,

        /// <summary>
        /// Включен
        /// </summary>
        Enabled = 1
    }
}
