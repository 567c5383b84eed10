namespace SelraNix
{
    /// <summary>
    ///   Values of the error detail - definition service errors
    /// </summary>
    public enum ServiceErrorDefinition : byte
    {
        /// <summary>
        /// Other
        /// </summary>
        Other                       = 0x00,
        /// <summary>
        /// ObjectUndefined
        /// </summary>
        ObjectUndefined             = 0x01,
        /// <summary>
        /// ObjectClassInconsistent
        /// </summary>
        ObjectClassInconsistent     = 0x02,
        /// <summary>
        /// ObjectAttributeInconsistent
        /// </summary>
        ObjectAttributeInconsistent = 0x03
    }
}
