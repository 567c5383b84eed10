namespace SelraNix
{
    /// <summary>
    ///   Values of the error detail - other service_error
    /// </summary>
    public enum ServiceErrorService : byte
    {
        /// <summary>
        /// Other
        /// </summary>
        Other                   = 0x00,
        /// <summary>
        /// PduSize
        /// </summary>
        PduSize                 = 0x01,
        /// <summary>
        /// ServiceUnsupported
        /// </summary>
        ServiceUnsupported      = 0x02
    }
}
