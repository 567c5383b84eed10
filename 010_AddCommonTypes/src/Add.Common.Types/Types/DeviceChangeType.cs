/*
 * Kinds of device change as byte codes numbered implicitly from Default at 0; inserting a member
 * shifts every later value.
 */
namespace DorlaNex.Common.Types
{
    public enum DeviceChangeType : byte
	{
		Default,
		PlmChanged,
		PlmReseted,
		PassportChanged,
		PassportReseted,
		MeterStatusChanged,
		DeviceRegistrationChanged,
		EventTypeTimeChanged,
		MeterStateChanged,
		NewDevice,
		SetAllowedDevices,
		SetRevokedDevices,
		DevicePassportChanged,
		DevicePlmChanged,
		DeviceMeterStateChanged,
		DevicesChanged,
        ExpiredRevokedTime,
        SecurityMeterStatusChanged
    }
}
