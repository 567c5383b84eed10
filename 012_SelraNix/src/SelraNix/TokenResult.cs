namespace SelraNix
{
    /// <summary>
    ///   Bits values representing token validation result.
    /// </summary>
    [System.Flags]
    public enum TokenResult : ushort
    {
        /// <summary>
        /// Token accepted without any error.
        /// </summary>
        Accept               = 0x01,
        /// <summary>
        /// Token Type 1 role is incorrect.
        /// </summary>
        Kct1                 = 0x02,
        /// <summary>
        /// Token Type 2 role is incorrect.
        /// </summary>
        Kct2                 = 0x04,
        /// <summary>
        /// Token Type 3 role is incorrect.
        /// </summary>
        Kct3                 = 0x08,
        /// <summary>
        /// Token Type 4 role is incorrect.
        /// </summary>
        Kct4                 = 0x10,
        /// <summary>
        /// Token operation caused in the "counter" attribute number register overflow.
        /// </summary>
        OverflowError        = 0x20,
        /// <summary>
        /// Token operation caused in the "key_type" type incorrectness.
        /// </summary>
        KeyTypeError         = 0x40,
        /// <summary>
        /// Token structure or its parameters incorrectness.
        /// </summary>
        FormatError          = 0x80,
        /// <summary>
        /// Token parameters out of range. Operation impossible.
        /// </summary>
        RangeError           = 0x100,
        /// <summary>
        /// Function ineffective.
        /// </summary>
        FunctionError        = 0x200,
        /// <summary>
        /// Token type unsupported
        /// </summary>
        InvalidTokenDataType = 0x400
    }
}
