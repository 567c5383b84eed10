namespace Add.HDLC.DLLayerCore
{
    /// <summary>
    /// The list of the possible results of the connect operation.
    /// </summary>
    public enum ConnectResult : byte
    {
        /// <summary>
        /// The connection was successfully established.
        /// </summary>
        Ok,

        /// <summary>
        /// The remote device rejected the connection attempt.
        /// </summary>
        NokRemote,

        /// <summary>
        /// The remote device rejected the connection attempt (DM received).
        /// </summary>
        Nok = NokRemote,

        /// <summary>
        /// Internal problem occured. The connection was not established.
        /// </summary>
        NokLocal,

        /// <summary>
        /// No response was offered in defined time.
        /// </summary>
        NoResponse
    }

    /// <summary>
    /// The list of the possible result of a disconnect operation.
    /// </summary>
    public enum DisconnectResult : byte
    {
        /// <summary>
        /// The disconnect operation was successfully completed.
        /// </summary>
        Ok,

        /// <summary>
        /// The connection cannot be closed properly - it was closed forcefully.
        /// </summary>
        Nok,

        /// <summary>
        /// No response was offered in defined time.
        /// </summary>
        NoResponse
    }

    /// <summary>
    /// The list of the possible reasons of an unexpected or asynchronous connection closure from a device.
    /// </summary>
    public enum DisconnectIndicationReason : byte
    {
        /// <summary>
        /// The connection was closed by a device.
        /// </summary>
        Remote,

        /// <summary>
        /// The connection was ended locally by the data link layer.
        /// </summary>
        LocalDl,

        /// <summary>
        /// The connection was ended locally by the physical layer.
        /// </summary>
        LocalPhy,

        /// <summary>
        /// The device answered out of sequence (N(R) error).
        /// </summary>
        ProtocolError,

        /// <summary>
        /// The device rejected a frame (FRMR received).
        /// </summary>
        InvalidFrameReceivedByDevice
    }

    /// <summary>
    /// The list of the possible results of a remote data request.
    /// </summary>
    public enum DataIndicationResult : byte
    {
        /// <summary>
        /// The query was successfully completed.
        /// </summary>
        Ok,

        /// <summary>
        /// The query was not successfully completed due to incorrect offered data.
        /// </summary>
        LlcError,

        /// <summary>
        /// The LLC header of the response is not valid.
        /// </summary>
        LocalError = LlcError,

        /// <summary>
        /// The query was not successfully completed due it was not possible to settle a response during defined time.
        /// </summary>
        Timeout,

        /// <summary>
        /// The query was not successfully completed due to an internal error.
        /// </summary>
        Error,

        /// <summary>
        /// No result was received.
        /// </summary>
        ResultIsInvalid
    }

    /// <summary>
    /// Notification is an alias of EventReport, so the two names compare equal and cannot be
    /// separate cases in one switch. Because of the alias, Ping takes the value 2.
    /// </summary>
    public enum DataIndicationReason : byte
    {
        /// <summary>
        /// The data was sent as an answer to a currently processed query.
        /// </summary>
        Response,

        /// <summary>
        /// The data has the nature of an URC (unsolicited result code).
        /// </summary>
        EventReport,

        /// <summary>
        /// The data is a notification from the device (an event report).
        /// </summary>
        Notification = EventReport,

        /// <summary>
        /// The data has the nature of an Ping Message
        /// </summary>
        Ping
    }

    /// <summary>
    /// Members take their values from declaration order, starting at 0. Inserting a member in the
    /// middle renumbers every member after it, so any code comparing these states by number would
    /// shift.
    /// </summary>
    public enum DlLayerState
    {
        /// <summary>
        /// The FMT layer is online and there are no data exchanged.
        /// </summary>
        Idle,

        /// <summary>
        /// The FMT layer is in the connection establishment phase.
        /// </summary>
        Connecting,

        /// <summary>
        /// The FMT layer is NOT connected, but check data from meter and not passed connect event yet
        /// </summary>
        CheckMeterData,

        /// <summary>
        /// The FMT layer is connected.
        /// </summary>
        Connected,

        /// <summary>
        /// The FMT layer is in the query phase, waiting for a response.
        /// </summary>
        WaitingResponse,

        /// <summary>
        /// The FMT layer is processing the 'ping' element-up purpose.
        /// </summary>
        Ping,

        /// <summary>
        /// The FMT layer is in the disconnection phase.
        /// </summary>
        Disconnecting,
        
        /// <summary>
        /// As the last member, this takes the value 7.
        /// </summary>
        WaitingUResponse
    }
}
