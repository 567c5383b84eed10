namespace SelraNix
{
    /// <summary>
    /// All defined APDU tags (single byte Identifiers)
    /// </summary>
    public enum ApduType : byte
    {
        /* Products in the AA set (COSEM AA) */
        /// <summary>
        /// Undefined
        /// </summary>
        Undefined               = 0x00,
        /// <summary>
        /// InitiateRequest
        /// </summary>
        InitiateRequest         = 0x01,
        /// <summary>
        /// ReadRequest
        /// </summary>
        ReadRequest             = 0x05,
        /// <summary>
        /// WriteRequest
        /// </summary>
        WriteRequest            = 0x06,
        /// <summary>
        /// InitiateResponse
        /// </summary>
        InitiateResponse        = 0x08,
        /// <summary>
        /// ReadResponse
        /// </summary>
        ReadResponse            = 0x0c,
        /// <summary>
        /// WriteResponse
        /// </summary>
        WriteResponse           = 0x0d,
        /// <summary>
        /// ConfirmedServiceError
        /// </summary>
        ConfirmedServiceError   = 0x0e,
        /// <summary>
        /// DataNotification
        /// </summary>
        DataNotification        = 0x0f,
        /// <summary>
        /// UnconfirmedWriteRequest
        /// </summary>
        UnconfirmedWriteRequest = 0x16,
        /// <summary>
        /// InformationReportRequest
        /// </summary>
        InformationReportRequest = 0x18,
        /* Security related products of the AA (COSEM AA) */
        GloInitiateRequest      = 0x21,
        /// <summary>
        /// Glo forms of the short-name services: each tag is the plain tag plus 0x20, e.g.
        /// ReadRequest 0x05 becomes 0x25 and InformationReportRequest 0x18 becomes 0x38.
        /// </summary>
        GloReadRequest          = 0x25,
        GloWriteRequest         = 0x26,
        GloInitiateResponse     = 0x28,
        GloReadResponse         = 0x2c,
        GloWriteResponse        = 0x2d,
        GloConfirmedServiceError = 0x2e,
        GloUnconfirmedWriteRequest = 0x36,
        GloInformationReportRequest = 0x38,

        /// <summary>
        /// Ded forms: each tag is the plain tag plus 0x40, e.g. ReadRequest 0x05 becomes 0x45 and
        /// WriteResponse 0x0d becomes 0x4d.
        /// </summary>
        DedInitiateRequest      = 0x41,
        DedReadRequest          = 0x45,
        DedWriteRequest         = 0x46,
        DedInitiateResponse     = 0x48,
        DedReadResponse         = 0x4c,
        DedWriteResponse        = 0x4d,
        DedConfirmedServiceError = 0x4e,
        DedUnconfirmedWriteRequest = 0x56,
        DedInformationReportRequest = 0x58,
        /* Products in the ACSE (COSEM AA) */
        aarq = 0x60,
        /// <summary>
        /// The four tags run 0x60 to 0x63 without gaps, and several aliases below resolve to them.
        /// </summary>
        aare = 0x61,
        rlrq = 0x62,
        rlre = 0x63,
        /* Products in the xDLMS ASE */
        GetRequest              = 0xc0,
        /// <summary>
        /// 0xc6 has no name, so ActionResponse sits at 0xc7 and a cast of 0xc6 gives an unnamed
        /// value.
        /// </summary>
        SetRequest              = 0xc1,
        EventNotificationRequest = 0xc2,
        ActionRequest           = 0xc3,
        GetResponse             = 0xc4,
        SetResponse             = 0xc5,
        ActionResponse          = 0xc7,

        /// <summary>
        /// Glo forms here are the plain tag plus 0x08, e.g. GetRequest 0xc0 becomes 0xc8 and
        /// ActionResponse 0xc7 becomes 0xcf.
        /// </summary>
        GloGetRequest           = 0xc8,
        GloSetRequest           = 0xc9,
        GloEventNotificationRequest = 0xca,
        GloActionRequest        = 0xcb,
        GloGetResponse          = 0xcc,
        GloSetResponse          = 0xcd,
        GloActionResponse       = 0xcf,

        /// <summary>
        /// Ded forms are the plain tag plus 0x10, e.g. GetRequest 0xc0 becomes 0xd0.
        /// </summary>
        DedGetRequest           = 0xd0,
        DedSetRequest           = 0xd1,
        DedEventNotificationRequest = 0xd2,
        DedActionRequest        = 0xd3,
        DedGetResponse          = 0xd4,
        DedSetResponse          = 0xd5,
        DedActionResponse       = 0xd7,
        /// <summary>
        /// From here the tags follow no plain, Glo or Ded offset, and 0xde has no name.
        /// </summary>
        ExceptionResponse       = 0xd8,
        AccessRequest           = 0xd9,
        AccessResponse          = 0xda,
        GeneralGloCiphering     = 0xdb,
        GeneralDedCiphering     = 0xdc,
        GeneralCiphering        = 0xdd,
        GeneralSigning          = 0xdf,
        GeneralBlockTransfer    = 0xe0,
        /* the same APDUs under other names */
        Unknown                 = Undefined,
        /// <summary>
        /// Each alias shares its byte with a member above. Two names of one value cannot both be
        /// case labels in one switch, and ToString on that value returns one of the names with no
        /// defined choice.
        /// </summary>
        Aarq                    = aarq,
        AARQ                    = aarq,
        InitialisationRequest   = aarq,
        ConfirmedServiceResponseApdu = aare,
        OpenResponse            = aare,
        InitialisationResponse  = aare,
        Rlrq                    = rlrq,
        RLRQ                    = rlrq,
        ReleaseRequest          = rlrq,
        TerminationRequest      = rlrq,
        ReleaseResponse         = rlre,
        TerminationResponse     = rlre,
        GlobalInitiateResponse  = GloInitiateResponse,
        /// <summary>
        /// Same byte 0xc2 as EventNotificationRequest, so a test against this name also matches
        /// requests.
        /// </summary>
        EventNotificationResponseAPDU = EventNotificationRequest,
        ErrorResponse           = ExceptionResponse
    }
    /// <summary>
    ///   Result of a data access (get, set or action).
    /// </summary>
    public enum DataAccessResult : byte
    {
        /// <summary>
        ///   Success to make data access (get, set or action)
        /// </summary>
        Success                         = 0,
        /// <summary>
        ///   Hardware fault
        /// </summary>
        HardwareFault                   = 1,
        /// <summary>
        ///   Temporary failure
        /// </summary>
        TemporaryFailure                = 2,
        /// <summary>
        ///   Read/write denied
        /// </summary>
        ReadWriteDenied                 = 3,
        /// <summary>
        ///   Undefined object
        /// </summary>
        ObjectUndefined                 = 4,
        ObjectClassInconsistent         = 9,
        ObjectUnavailable               = 11,
        TypeUnmatched                   = 12,
        ScopeOfAccessViolated           = 13,
        DataBlockUnavailable            = 14,
        LongGetAborted                  = 15,
        NoLongGetInProgress             = 16,
        LongSetAborted                  = 17,
        NoLongSetInProgress             = 18,
        DataBlockNumberInvalid          = 19,
        /// <summary>
        /// Values from 180 up lie outside the 0..19 range above, and 5..8 and 10 have no name.
        /// </summary>
        InvalidRequest                  = 180,
        UnexpectedResponse              = 181,
        TransportError                  = 182,
        DCUError                        = 183,
        DeviceNotExists                 = 184,
        ExceptionResponse               = 185,
        RequestRejected                 = 186,
        DcuNotExists                    = 187,  //获取异常响应时出错，即链路上无设备（程序用）
        BufferOverflow                  = 188,  //block transfer: the block does not fit the buffer (program use)
        WriteBlockUnknown               = 189,  //block transfer: the written block is not known (program use)
        BlockRetry                      = 190,  //block transfer: the block must be sent again (program use)
        OtherReason                     = 250,
        /* the same results under other names */
        SUCCESS                         = Success,
        success                         = Success,
        read_write_denied               = ReadWriteDenied,
        scope_of_access_violated        = ScopeOfAccessViolated,
        /// <summary>
        /// Shares 14 with DataBlockUnavailable, so the two cannot be told apart by value.
        /// </summary>
        WriteBlockUnavaliable           = DataBlockUnavailable,
        BlockNumberInvalid              = DataBlockNumberInvalid
    }
}
