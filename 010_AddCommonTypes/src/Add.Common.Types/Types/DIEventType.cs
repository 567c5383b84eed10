/*
 * Byte codes naming an event's category, from Service 0 to ParameterGetSet 3.
 */
namespace DorlaNex.Common.Types
{
    public enum DIEventType : byte
    {
        Service = 0x00,
        Discovery = 0x01,
        StatusNotification = 0x02,
        ParameterGetSet = 0x03
    }
}
