/*
 * Byte codes selecting which extended parameter a get or set addresses.
 */
namespace DorlaNex.Common.Types
{
    public enum DIGetSetParameterExParamType : byte
    {
        TransmissionDelay = 0x00,
        RoundtripDelay = 0x01,
        RegisteredDevicesList = 0x02,
    }
}
