/*
 * Byte-sized discovery request codes; the values have gaps (0x05 jumps to 0x0C), so each value is
 * set explicitly rather than by order.
 */
namespace DorlaNex.Common.Types
{
    public enum DIDiscoveryType : byte
    {
        Initiate = 0x00,
        Abort = 0x01,
        Register = 0x02,
        Unregister = 0x03,
        Start = 0x04,
        Stop = 0x05,
        AlarmNotification = 0x0C,
        ClearAlarm = 0x0D,
        GoingNotification = 0x13,
        DeleteServerFromList = 0x14,
        AlarmCheck = 0x16,
        SendRegisterframe = 0x1E
    }
}
