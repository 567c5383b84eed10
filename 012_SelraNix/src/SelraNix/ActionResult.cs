/*
 * Action results as byte codes, with three lower-case aliases that share the values of their
 * members.
 */
namespace SelraNix
{
    /// <summary>
    ///   Result of an action (Action-Result of xDLMS).
    /// </summary>
    public enum ActionResult : byte
    {
        Success                         = 0,
        HardwareFault                   = 1,
        TemporaryFailure                = 2,
        ReadWriteDenied                 = 3,
        ObjectUndefined                 = 4,
        /// <summary>
        /// Codes 5 to 8 and 10 have no member; a byte cast from them still gives an ActionResult,
        /// shown as its number.
        /// </summary>
        ObjectClassInconsistent         = 9,
        ObjectUnavailable               = 11,
        TypeUnmatched                   = 12,
        ScopeOfAccessViolated           = 13,
        DataBlockUnavailable            = 14,
        LongActionAborted               = 15,
        NoLongActionInProgress          = 16,
        OtherReason                     = 250,
        /* the same results under their ASN.1 names */
        success                         = Success,
        /// <summary>
        /// Aliases share values, so ToString may print either name for them.
        /// </summary>
        read_write_denied               = ReadWriteDenied,
        scope_of_access_violated        = ScopeOfAccessViolated
    }
}
