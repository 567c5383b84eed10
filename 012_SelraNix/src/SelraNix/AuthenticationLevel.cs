namespace SelraNix
{
    /// <summary>
    /// All authentication level specified by IEC 62056-51/52.
    /// </summary>
    public enum AuthenticationLevel : byte
    {
        /// <summary>
        /// Preestablished
        /// </summary>
        Preestablished = 0x00,
        /// <summary>
        /// Lowest
        /// </summary>
        Lowest         = 0x01,
        /// <summary>
        /// Low
        /// </summary>
        Low            = 0x02,
        /// <summary>
        /// High
        /// </summary>
        High           = 0x03,
        /// <summary>
        /// HighId2
        /// </summary>
        HighId2        = 0x04,
        /// <summary>
        /// High5dk
        /// </summary>
        High5dk        = 0x05,
        /// <summary>
        /// High7
        /// </summary>
        High7          = 0x06,
        /// <summary>
        /// High7dk
        /// </summary>
        High7dk        = 0x07,
        /// <summary>
        /// Lowdk
        /// </summary>
        Lowdk          = 0x08
    }
    /// <summary>
    /// Flag bits to indicate EUIBR authentication results.
    /// </summary>
    [System.Flags]
    public enum AuthenticationResult : byte
    {
        /// <summary>
        /// Authentication pass
        /// </summary>
        Authentic    = 0x01, //1<<0 - Bit0 == 1:验证成功;
        /// <summary>
        /// CRC check error
        /// </summary>
        CrcError     = 0x02, //1<<1 - Bit1 == 1:CRC校验出错
        /// <summary>
        /// Manufacturer code error
        /// </summary>
        MfrCodeError = 0x04  //1<<2 - Bit2 == 1:厂商代码验证出错
    }
}
