namespace SelraNix
{
    /// <summary>
    /// Values of the error detail - vde-state-error service error
    /// </summary>
    public enum ServiceErrorVdeStateError : byte
    {
        /// <summary>
        /// Other
        /// </summary>
        Other                   = 0x00,
        /// <summary>
        /// NoDlmsContext
        /// </summary>
        NoDlmsContext           = 0x01,
        /// <summary>
        /// LoadingDataSet
        /// </summary>
        LoadingDataSet          = 0x02,
        /// <summary>
        /// StatusNochange
        /// </summary>
        StatusNochange          = 0x03,
        /// <summary>
        /// StatusInoperable
        /// </summary>
        StatusInoperable        = 0x04
    }
}
