/*
 * Service request codes, plus signed-byte method and attribute numbers for service and clock
 * objects.
 */
namespace DorlaNex.Common.Types
{
    public enum DIServiceType : byte
    {
        Restart = 0x00,
        StatusNotification = 0x01,
        ResetPendingRequests = 0x02
    }

    public enum DIServiceObjectMethods : sbyte
    {
        StartDiscovery = 0x01,
        AbortDiscovery = 0x02,
        UnregisterDeviceOnRtr = 0x03,
        RegisterDevice = 0x04,
        CheckForAlarms = 0x05,
        GetAlarmDevices = 0x06,
        /// <summary>
        /// Same value 4 as RegisterDevice, so a switch can take only one of the two names as a
        /// case.
        /// </summary>
        RegisterNewLogicalDevice = RegisterDevice,
        AbortDSAPDiscovery = AbortDiscovery
    }

    public enum DIClockObjectAttributes : sbyte
    {
        time = 0x02
    }
}
