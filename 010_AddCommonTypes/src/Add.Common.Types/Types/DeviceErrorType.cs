namespace DorlaNex.Common.Types
{
    /// <summary>
    /// Type of the error with the channel over which data has been sent.
    /// </summary>
    /// <remarks>
    /// Should match ErrorType enumeration defined in Data Concentrator DI API. </remarks>
    public enum DeviceErrorType
    {
        /// <summary>
        /// Values are pinned to match the external ErrorType. Do not renumber them or insert
        /// members before Unknown.
        /// </summary>
        IPNotResolved = 0x00,
        ModemInterfaceFail = 0x01,
        Dropped = 0x02,                  //packet was dropped
        DestinationUnreachable = 0x03,
        TransmitError = 0x04,
        TTDExpired = 0x05,               //transfer timeout expired
        InvalidDataReceived = 0x06,      //reply has unexpected form
        EventProcessingFail = 0x07,      //when processing reply some unexpected error occured
        InterfaceNotReady = 0x08,        //PLM interface is not ready
        NoPower = 0x09,
        Unknown = 0x0A
    }
}
