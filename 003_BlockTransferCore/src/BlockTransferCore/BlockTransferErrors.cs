namespace Add.BlockTransferCore
{
    /// <summary>
    /// Codes handed to OnReceivedError. ReceivedError ends the transfer at once for every value
    /// here except Timeout, which instead counts toward the error limits and then retries.
    /// </summary>
    public enum BlockTransferErrors
    {
        Success = 0,
        InvalidApduType, // invalid туре apdu (Process Error ERR1)
        UnexpectedApduType, // unexpected APDU type received (Process Error ERR2)
        InvalidApduSubType, // invalid APDU service option for the expected service (Process Error ERR3)
        UnexpectedApduSubType, // APDU service option received deviate from the expected service option (Process Error ERR4)
        UnexpectedBlock, // unexpected data block (Process Error ERR5)
        UnexpectedBlockNumber, // invalid value of the data block number (Process Error ERR6)
        SplitError, // APDU split error (Process Error ERR7)
        JoinError, // APDU join error (Process Error ERR8)
        ServerError, // some server error
        UnexpectedApdu,
        MeterError,
        Timeout,
        ErrCountExcided,
        OsIsNotWorking, // the transport channel below reported an error
    }
}
