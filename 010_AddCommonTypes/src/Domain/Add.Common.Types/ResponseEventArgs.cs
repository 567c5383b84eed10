/*
 * Event data that adds nothing to DeviceInteractionEventArgs; handlers read only DeviceId.
 */
namespace Add.Common.Types
{
    public class ResponseEventArgs : DeviceInteractionEventArgs
    {

    }
}
