namespace DorlaNex.Common.Types
{
    /// <summary>
	/// DO NOT CHANGE VALUES UNDER ANY CIRCUMSTANCES
	/// </summary>
    public enum MeterStatus : byte
	{
        /// <summary>
        /// These numbers are relied on elsewhere, as the warning above says.
        /// </summary>
        Registered = 0x00,
        Revoked = 0x01,
        Allowed = 0x02
    }
}
