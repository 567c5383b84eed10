namespace SelraNix
{
    /// <summary>
    ///   Bits values representing TokenType-4 token validation result.
    /// </summary>
    [System.Flags]
    public enum ValidationResult : byte
    {
        /// <summary>
        /// Token accepted without any error.
        /// </summary>
        Valid          = 0x01,
        /// <summary>
        /// The counter “CV” transferred by the token is lower than
        ///  the stored value in counter “K505CounterReference”.
        /// </summary>
        OldError       = 0x02,
        /// <summary>
        /// The token transferred key is already stored in the meter.
        /// </summary>
        UsedError      = 0x04,
        /// <summary>
        /// Key expired, the key_expence attribute value is overtaken.
        /// </summary>
        KeyExpiredError = 0x08,
        /// <summary>
        /// For the first account (“SENA”)
        /// for which there is no registered STS meter key-holder yet,
        /// the receipt of a “DDTK” command keeps unchanged the value of
        /// the “key-holder” attribute of “K507KeyHolder” in the object list.
        /// </summary>
        DdtkError       = 0x10
    }
}
