namespace DorlaNex.Common.Types
{
    /// <summary>
    /// Quality of Service flag.
    /// </summary>
    /// <remarks>Determines how to handle errors with sending data over the channel.</remarks>
    public enum QoS : byte
    {
        /// <summary>
        /// Default is 0, so an unset QoS reads as Default.
        /// </summary>
        Default = 0x00,
        ResendSomeTimes = 0x01,
        ResendAlways = 0x02
    }
}
