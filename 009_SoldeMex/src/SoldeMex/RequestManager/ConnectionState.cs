namespace SoldeMex.RequestManager
{
    /// <summary>
    /// Connection state.
    /// </summary>
    public enum ConnectionState
    {
        /// <summary>
        /// Transport is disconnected.
        /// </summary>
        Disconnected = 0,
        /// <summary>
        /// Transport is connecting.
        /// </summary>
        ConnectPending = 1,
        /// <summary>
        /// Alias of ConnectPending with the same underlying value 1, so either name matches the
        /// other in comparisons and switches.
        /// </summary>
        Connecting = ConnectPending,
        /// <summary>
        /// Transport is connected.
        /// </summary>
        Connected = 2,
        /// <summary>
        /// Transport is disconnectiong.
        /// </summary>
        DisconnectPending = 3
    }
}
