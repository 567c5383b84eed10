namespace SelraNix
{
    /// <summary>
    /// Values of the error detail - application-reference service error
    /// </summary>
    public enum ServiceErrorApplicationReference : byte
    {
        /// <summary>
        /// Other
        /// </summary>
        Other                       = 0x00,
        /// <summary>
        /// TimeElapsed
        /// </summary>
        TimeElapsed                 = 0x01,
        /// <summary>
        /// ApplicationUnreachable
        /// </summary>
        ApplicationUnreachable      = 0x02,
        /// <summary>
        /// ApplicationReferenceInvalid
        /// </summary>
        ApplicationReferenceInvalid = 0x03,
        /// <summary>
        /// ApplicationContextUnsupported
        /// </summary>
        ApplicationContextUnsupported = 0x04,
        /// <summary>
        /// ProviderCommunicationError
        /// </summary>
        ProviderCommunicationError  = 0x05,
        /// <summary>
        /// DecipheringError
        /// </summary>
        DecipheringError            = 0x06
    }
}
