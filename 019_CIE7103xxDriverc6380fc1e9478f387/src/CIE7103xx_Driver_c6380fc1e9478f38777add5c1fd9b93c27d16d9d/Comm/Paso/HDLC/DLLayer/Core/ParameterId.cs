namespace Add.HDLC.DLLayerCore
{
    /// <summary>
    /// Identifiers of the parameters in the information field of the connect request.
    /// </summary>
    public enum ParameterId : byte
    {
        /// <summary>
        /// These values are the id bytes written by EncodeConnectInformationField and matched when
        /// decoding.
        /// </summary>
        MaxInfoFieldLengthTransmit = 5,

        MaxInfoFieldLengthReceive = 6,

        WindowSizeTransmit = 7,

        WindowSizeReceive = 8
    }
}
