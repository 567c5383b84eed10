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
        Lowdk          = 0x08,
        /// <summary>
        /// High5: HLS with GMAC (mechanism_id 5); the console's High (005 -RM:AL High)
        /// </summary>
        High5          = High,
        /// <summary>
        /// HighMd5: HLS with MD5 (mechanism_id 3)
        /// </summary>
        HighMd5        = 0x0A,
        /// <summary>
        /// LowMD5: password sent as MD5 of the challenge
        /// </summary>
        LowMD5         = 0x0B,
        /// <summary>
        /// HLS_SHA1: HLS with SHA-1 (mechanism_id 4)
        /// </summary>
        HLS_SHA1       = 0x0C,
        /// <summary>
        /// LowLevelSecurityESA: LLS, ESA variant
        /// </summary>
        LowLevelSecurityESA = 0x0D,
        /// <summary>
        /// HLS_ECDSA_ESA: HLS with ECDSA, ESA variant
        /// </summary>
        HLS_ECDSA_ESA  = 0x0E,
        /// <summary>
        /// HighLevelSecurityAuthenticationAndEncryption: HLS with ciphered xDLMS-Initiate; the highest level
        /// </summary>
        HighLevelSecurityAuthenticationAndEncryption = 0x0F,

        /* the same levels under other names */
        NoAuthenticationNoCiphering = Preestablished,
        /// <summary>
        /// Every name from here is an alias of a value above. ToString on a shared value returns
        /// one of its names with no defined choice, so compare by numeric value.
        /// </summary>
        ClientPreEstablished = Preestablished,
        /// <summary>
        /// Same 0x00 as Preestablished and NoAuthenticationNoCiphering, so equality tests cannot
        /// tell these apart.
        /// </summary>
        None = Preestablished,             // 009: no authentication and no policy - no association to open
        LowestLevelSecurity = Lowest,
        LowLevelSecurity = Low,
        ClientLowLevelSecurity = Low,
        lls = Low,
        ClientHighLevelSecurity = High,
        HighLevelSecurityManufacturerSpecific = HighId2,
        HighLevelSecurityAuthentication = HighId2,
        ManufacturerFlowControl = HighId2,
        High4 = HighId2,
        Hls4 = HighId2,
        /// <summary>
        /// High6 is High5dk, 0x05, while High5 is 0x03, so the digits in these names do not follow
        /// the values.
        /// </summary>
        High6 = High5dk,
        HighLevelSecurityGMACwithoutClientChallenge = High5dk,
        HighLevelSecurityAuthenticationGMacCiphering = High5dk,
        highAES256 = High5dk,
        HighLevelSecurityEcdsa = High7,
        HLS_ECDSA = High7,
        HighECDSA = High7,
        Hls3 = High7,
        bTransfer = High7,
        HighEcdsa = High7dk,
        HighLevelSecurityEcdsaV2 = High7dk,
        HighTls = High7dk,
        Hls2 = High7dk,
        dlmsAssociationAES = High7dk,
        ECDSAWithoutClientChallenge = Lowdk,
        LowLevelSecurityAuthenticationCiphering = Lowdk,
        LowGmac = Lowdk,
        locallyStrongAES = Lowdk,
        /// <summary>
        /// High5 itself equals High, so these names, ClientHighLevelSecurity and High all compare
        /// equal at 0x03.
        /// </summary>
        HighLevelSecurityGmac = High5,
        HighLevelSecurityAuthenticationGMac = High5,
        HLS_GMAC = High5,
        Hls5DirectPskAuthentication = High5,
        Hls = High5,
        HighGmac = High5,
        highAES128 = High5,
        /// <summary>
        /// HighMd5 is 0x0A and 0x09 has no name, so Enum.IsDefined returns false for a byte 0x09.
        /// </summary>
        HLS_MD5 = HighMd5,
        clientManagementAES = LowMD5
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
