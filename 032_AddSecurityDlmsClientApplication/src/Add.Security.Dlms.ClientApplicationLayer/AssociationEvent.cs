/*
 * Byte-backed association events, from opening through release; AssociationReleased is first, so
 * it is the zero default.
 */
namespace Add.Security.Dlms.ClientApplicationLayer
{
    public enum AssociationEvent : byte
    {
        AssociationReleased,

        Open,
        SendAARQ,

        AssociationAlreadyOpened,

        AAREReceived,
        SendFStoC,

        FCtoSReceived,
        SendFStoC2,

        FCtoSReceived2,

        Release,
        RLREReceived,
        AssociationOpened,
    }
}
