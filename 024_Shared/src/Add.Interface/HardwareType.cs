namespace Add.DevTypeRef
{
    /// <summary>
    /// DevType of a COMO (communication module).
    /// </summary>
    public enum HardwareType : ushort
    {
        ASAS = 7001,
        I650 = 7002
    }

    /// <summary>
    /// Hardware version of a COMO.
    /// </summary>
    public enum HardwareVer : byte
    {
        Som1a01 = 1,
        Som1a = 2,
        Som1b = 3,
        Som2a = 4,
        Som2a01 = 5,
        Som3a = 6,
        Som3a02 = 8,
        Som3a04 = 9,
        Som3a06 = 10,
        Som2c = 11,
        Som2d = 12,
        Som2d01 = 13,
        Som2e = 15,
        Som2d04 = 18,
        Som2e04 = 19,
        Som2m = 1,
        Som3m = 11
    }
}
