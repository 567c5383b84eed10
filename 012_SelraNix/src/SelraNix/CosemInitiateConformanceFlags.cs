namespace SelraNix
{
    /// <summary>
    /// The bits representing COSEM conformance
    /// </summary>
    [System.Flags]
    public enum CosemInitiateConformanceFlags
    {
        /// <summary>
        /// HasFlag(None) is true for every value, so test for no bits with == None.
        /// </summary>
        None                       = 0x00000000,
        /*3-byte bit string*/
        ReservedZero               = 0x00800000, //0:  reserved-zero 保留   bit-23
        GeneralProtection          = 0x00400000, //1:  general-protection 一般防护  bit-22
        GeneralBlockTransfer       = 0x00200000, //2:  general-block-transfer  一般分块传输 
        Read                       = 0x00100000, //3:  read  读服务
        Write                      = 0x00080000, //4:  write   写服务
        UnconfirmedWrite           = 0x00040000, //5:  unconfirmed-write  不需确认的写服务
        ReservedSix                = 0x00020000, //6:  reserved-six
        ReservedSeven              = 0x00010000, //7:  reserved-seven
        Attribute0SupportedWithSet = 0x00008000, //8:  attribute-0-supported-with-SET
        PriorityMgmtSupported      = 0x00004000, //9:  priority-mgmt-supported  优先服务控制
        Attribute0SupportedWithGet = 0x00002000, //10: attribute-0-supported-with-GET 
        BlockTransferWithGetOrRead = 0x00001000, //11: block-transfer-with-get-or-read  GB分块的GET/READ  bit-12
        BlockTransferWithSetOrWrite= 0x00000800, //12: block-transfer-with-set-or-write  GB分块的SET/WRITE
        BlockTransferWithAction    = 0x00000400, //13: block-transfer-with-action GB分块的ACTION
        MultipleReferences         = 0x00000200, //14: multiple-references  多参考
        InformationReport          = 0x00000100, //15: information-report  信息报告
        ReservedSixteen            = 0x00000080, //16: reserved-sixteen
        ReservedSeventeen          = 0x00000040, //17: reserved-seventeen
        ParameterizedAccess        = 0x00000020, //18: parameterized-access  可参数化访问  bit-5
        Get                        = 0x00000010, //19: get  GET服务
        Set                        = 0x00000008, //20: set  SET服务
        SelectiveAccess            = 0x00000004, //21: selective-access  选择性访问
        EventNotification          = 0x00000002, //22: event-notification  事件通知
        Action                     = 0x00000001, //23: action  行为
        /// <summary>
        /// Composites are ORs of single bits, so HasFlag(ReadWrite) is true only when both Read and
        /// Write are set.
        /// </summary>
        ReadWrite                  = Read | Write,
        Attribute0SupportedGetSet  = Attribute0SupportedWithSet | Attribute0SupportedWithGet,
        BlockTransferFull          = BlockTransferWithGetOrRead | BlockTransferWithSetOrWrite | BlockTransferWithAction,
        GetSetAction               = Action | Set | Get,
        /// <summary>
        /// Same single bit 0x00400000 as GeneralProtection.
        /// </summary>
        General_Ciphering          = GeneralProtection
    }
}
