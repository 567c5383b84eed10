namespace SelraNix
{
     /// <summary>
    /// Reason for ReleaseRequest
     /// </summary>
    public enum ReleaseRequestReason : sbyte
    {
        /// <summary>
        /// Normal
        /// </summary>
        Normal = 0,
        /// <summary>
        /// Urgent
        /// </summary>
        Urgent = 1,
        /// <summary>
        /// User Defined
        /// </summary>
        UserDefined = 30
    }
}
