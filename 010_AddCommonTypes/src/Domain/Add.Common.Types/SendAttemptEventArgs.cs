/*
 * A DeviceInteractionEventArgs subtype without members, told apart from the others only by its
 * type.
 */
namespace Add.Common.Types
{
    public class SendAttemptEventArgs : DeviceInteractionEventArgs
    {
    }
}
