namespace SelraNix
{
    /// <summary>
    /// Reason for ReleaseResponse
    /// </summary>
    public enum ReleaseResponseReason : sbyte
    {
        /// <summary>
        /// Normal
        /// </summary>
        Normal = 0,
        /// <summary>
        /// Not Finished
        /// </summary>
        NotFinished = 1,
        /// <summary>
        /// User Defined
        /// </summary>
        UserDefined = 30
    }
}
