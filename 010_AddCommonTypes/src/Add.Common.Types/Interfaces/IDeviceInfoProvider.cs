/*
 * Fetches a device's passport bytes, current or last, by internal device id.
 */
using DorlaNex.Common.Types;

namespace Add.Common.Types
{
    public interface IDeviceInfoProvider
    {
        byte[] GetDevicePassport(InternalDeviceId device);
        byte[] GetLastDevicePassport(InternalDeviceId device);
    }
}
