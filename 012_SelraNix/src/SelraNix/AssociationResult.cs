namespace SelraNix
{
    /// <summary>
    /// Type of aarq.result
    /// </summary>
    public enum AssociationResult
    {
        /// <summary>
        /// Accepted
        /// </summary>
        Accepted  = 0x00,
        /// <summary>
        /// RejectedPermanent
        /// </summary>
        RejectedPermanent = 0x01,
        /// <summary>
        /// RejectedTransient
        /// </summary>
        RejectedTransient = 0x02,
        /// <summary>
        /// Rejected
        /// </summary>
        Rejected = RejectedPermanent
    }
}
