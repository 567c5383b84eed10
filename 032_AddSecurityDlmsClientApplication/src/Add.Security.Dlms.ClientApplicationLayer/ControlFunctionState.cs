/*
 * Byte-backed control function states; Idle is zero and so the default.
 */
namespace Add.Security.Dlms.ClientApplicationLayer
{
    public enum ControlFunctionState : byte
    {
        Idle,
        AssociationPending,
        AssociationReleasePending,
        Associated,
    }
}
