namespace SelraNix
{
    /// <summary>
    ///   Bits values representing which one of the tokens is invalid.
    /// </summary>
    [System.Flags]
    public enum TokenFailure : byte
    {
        /// <summary>
        /// One bit per token, so failing tokens 1 and 3 give 0x05.
        /// </summary>
        Token1Failure        = 0x01,
        Token2Failure        = 0x02,
        Token3Failure        = 0x04,
        Token4Failure        = 0x08
    }
}
