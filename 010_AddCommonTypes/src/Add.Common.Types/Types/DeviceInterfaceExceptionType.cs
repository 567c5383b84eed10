/*
 * Categories for device interface exceptions as byte codes, with Uncategorized at 0.
 */
namespace DorlaNex.Common.Types
{
    public enum DeviceInterfaceExceptionType : byte
    {
        Uncategorized = 0x00,
		IPNotResolved = 0x01,
        OperationFailed = 0x02,
        UnknownData = 0x03,
        CacheError = 0x04,
        InvalidData = 0x05,
        InterfaceNotResolved = 0x06,
        UnknownDevice = 0x07,
        Security = 0x08
    }
}
