namespace SelraNix
{
    /// <summary>
    /// Most common security suites
    /// </summary>
    public enum SecuritySuiteId : byte
    {
        SECURITY_SUITE_0    = 0x00,
        SECURITY_SUITE_1    = 0x01,
        SECURITY_SUITE_2    = 0x02
    }
}
