namespace SelraNix
{
    /// <summary>
    ///   Values of the error detail - initiate service error
    /// </summary>
    public enum ServiceErrorInitiate : byte
    {
        /// <summary>
        /// Other
        /// </summary>
        Other                   = 0x00,
        /// <summary>
        /// DlmsVersionTooLow
        /// </summary>
        DlmsVersionTooLow       = 0x01,
        /// <summary>
        /// IncompatibleConformance
        /// </summary>
        IncompatibleConformance = 0x02,
        /// <summary>
        /// PduSizeTooShort
        /// </summary>
        PduSizeTooShort         = 0x03,
        /// <summary>
        /// RefusedByTheVDEHandler
        /// </summary>
        RefusedByTheVDEHandler  = 0x04
    }
}
