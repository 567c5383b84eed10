namespace SelraNix
{
    /// <summary>
    /// Most common security suites
    /// </summary>
    public enum SecuritySuiteId : byte
    {
        SECURITY_SUITE_0    = 0x00,
        SECURITY_SUITE_1    = 0x01,
        SECURITY_SUITE_2    = 0x02,
        /// <summary>
        /// Only 3 of the reserved range has a name, so a cast of 4..15 gives unnamed values.
        /// </summary>
        Reseved             = 0x03, // 3..15 are reserved: no suite given
        I                   = SECURITY_SUITE_0,
        II                  = SECURITY_SUITE_1,
        AesGcm128           = SECURITY_SUITE_0
    }
}
