namespace Add.Interfaces
{
    /// <summary>
    /// What an HHU did on a meter, as written to the SIMS event log (HhuEvent.Action).
    /// Each value is the tag of the DLMS APDU that does it.
    /// </summary>
    public enum ActionType
    {
        Connect = 0x60,     // AARQ
        Disconnect = 0x62,  // RLRQ
        Get = 0xC0,         // GET-Request
        Set = 0xC1,         // SET-Request
        Action = 0xC3,      // ACTION-Request
    }
}
