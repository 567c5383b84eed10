namespace DorlaNex.Common.Types
{
	/// <summary>
	/// Meter security events
	/// </summary>
    public enum MeterSecurityEvent
    {
		/// <summary>
		/// Authentication Result of Low Level authentication (association LN)
		/// </summary>
        AssociationLlsRejected = 0x0,

	    /// <summary>
	    /// Security Result of High Level Authentication (GMAC)
	    /// </summary>
        AssociationHlsRejected,

	    /// <summary>
	    /// Encryption or authentication failed
	    /// </summary>
        EncryptionOrAuthenticationFailed,

		/// <summary>
		/// Frame counter overflow
		/// </summary>
        FrameCounterOverflow,

		/// <summary>
		/// Exception response
		/// </summary>
        ExceptionResponse
    }
}
