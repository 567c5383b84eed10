namespace SelraNix
{
    /// <summary>
    /// Values of the error detail - access service error
    /// </summary>
    public enum ServiceErrorAccess : byte
    {
        /// <summary>
        /// Other
        /// </summary>
        Other                     = 0x00,
        /// <summary>
        /// ScopeOfAccessViolated
        /// </summary>
        ScopeOfAccessViolated     = 0x01,
        /// <summary>
        /// ObjectAccessViolated
        /// </summary>
        ObjectAccessViolated      = 0x02,
        /// <summary>
        /// HardwareFault
        /// </summary>
        HardwareFault             = 0x03,
        /// <summary>
        /// ObjectUnavailable
        /// </summary>
        ObjectUnavailable         = 0x04
    }
}
