namespace SelraNix
{
    /// <summary>
    /// Values of the error detail - hardware-resource service error
    /// </summary>
    public enum ServiceErrorHardwareResource : byte
    {
        /// <summary>
        /// Other
        /// </summary>
        Other                   = 0x00,
        /// <summary>
        /// MemoryUnavailable
        /// </summary>
        MemoryUnavailable       = 0x01,
        /// <summary>
        /// ProcessorResourceUnavailable
        /// </summary>
        ProcessorResourceUnavailable = 0x02,
        /// <summary>
        /// MassStorageUnavailable
        /// </summary>
        MassStorageUnavailable  = 0x03,
        /// <summary>
        /// OtherResourceUnavailable
        /// </summary>
        OtherResourceUnavailable = 0x04
    }
}
