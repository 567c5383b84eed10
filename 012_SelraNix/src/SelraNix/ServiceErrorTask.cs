namespace SelraNix
{
    /// <summary>
    ///   Values of the error detail - task service error
    /// </summary>
    public enum ServiceErrorTask : byte
    {
        /// <summary>
        /// Other
        /// </summary>
        Other                   = 0x00,
        /// <summary>
        /// NoRemoteControl
        /// </summary>
        NoRemoteControl         = 0x01,
        /// <summary>
        /// TiStopped
        /// </summary>
        TiStopped               = 0x02,
        /// <summary>
        /// TiRunning
        /// </summary>
        TiRunning               = 0x03,
        /// <summary>
        /// TiUnusable
        /// </summary>
        TiUnusable              = 0x04
    }
}
