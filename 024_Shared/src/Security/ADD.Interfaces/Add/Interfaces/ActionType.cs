namespace Add.Interfaces
{
    /// <summary>
    /// What an HHU did on a meter, as written to the SIMS event log (HhuEvent.Action).
    /// Its members are not known here. Flags, so that an event without one (0) can still be
    /// serialized: it goes as an empty element.
    /// </summary>
    [System.Flags]
    public enum ActionType
    {
    }
}
