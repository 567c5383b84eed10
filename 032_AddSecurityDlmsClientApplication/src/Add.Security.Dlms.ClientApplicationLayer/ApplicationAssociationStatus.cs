// ReSharper disable InconsistentNaming
namespace Add.Security.Dlms.ClientApplicationLayer
{
    /// <summary>
    /// Unknown is the first member, so it is the default value of this status.
    /// </summary>
    public enum ApplicationAssociationStatus
    {
        Unknown,
        Working,
        Opened,
        Released,
        FatalError
    }
}
