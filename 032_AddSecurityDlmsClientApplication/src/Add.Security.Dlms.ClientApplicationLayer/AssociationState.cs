/*
 * Byte-backed association states; Ready and Idle alias Released, value zero, and Open aliases
 * Opened, so those names compare equal.
 */
namespace Add.Security.Dlms.ClientApplicationLayer
{
    public enum AssociationState : byte
    {
        Released,
        WaitingForAARE,
        AAREReceived,
        WaitingForFCtoS,
        FCtoSReceived,
        WaitingForFCtoS2,
        FCtoSReceived2,
        WaitingForRLRE,
        RLREReceived,
        Opened,

        Ready = Released,
        Idle = Released,
        Open = Opened,
    }
}
