namespace SelraNix
{
    /// <summary>
    ///   Bits values representing current ID record validation result.
    /// </summary>
    [System.Flags]
    public enum IdRecordResult : byte
    {
        /// <summary>
        /// Valid
        /// </summary>
        Valid = 0x01,

        /// <summary>
        /// Meter PAN Mismatch
        /// </summary>
        MeterPanMismatch = 0x02,

        /// <summary>
        /// ID Record Expired
        /// </summary>
        IdRecordExpired = 0x04,

        /// <summary>
        /// TCT Mismatch
        /// </summary>
        TctMismatch = 0x08,

        /// <summary>
        /// EA Mismatch
        /// </summary>
        EaMismatch = 0x10,

        /// <summary>
        /// SGC Mismatch
        /// </summary>
        SgcMismatch = 0x20,

        /// <summary>
        /// TI Mismatch
        /// </summary>
        TiMismatch = 0x40,

        /// <summary>
        /// KRN Mismatch
        /// </summary>
        KrnMismatch = 0x80
    }
}
