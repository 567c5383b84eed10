namespace SelraNix
{
    /// <summary>
    /// Values of the enumerated service error types, due to "confirmed" service error APDUs,
    /// </summary>
    public enum ConfirmedServiceErrorReason : byte
    {
        /// <summary>
        /// InitiateError
        /// </summary>
        InitiateError         = 1,
        /// <summary>
        /// Values run 1..19 without gaps. 0 has no name, so default(ConfirmedServiceErrorReason) is
        /// an unnamed value.
        /// </summary>
        GetStatus             = 2,
        GetNameList           = 3,
        GetVariableAttribute  = 4,
        Read                  = 5,
        Write                 = 6,
        GetDataSetAttribute   = 7,
        GetTIAttribute        = 8,
        ChangeScope           = 9,
        Start                 = 10,
        Stop                  = 11,
        Resume                = 12,
        MakeUsable            = 13,
        InitiateLoad          = 14,
        LoadSegment           = 15,
        TerminateLoad         = 16,
        InitiateUpLoad        = 17,
        UpLoadSegment         = 18,
        TerminateUpLoad       = 19
    }
}
