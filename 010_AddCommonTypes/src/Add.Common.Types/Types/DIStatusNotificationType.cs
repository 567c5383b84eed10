/*
 * Two status code sets sharing names but not numbers: NoPower is 7 in the first and 1 in the
 * second, so casting between them mismatches.
 */
namespace DorlaNex.Common.Types
{
    public enum DIStatusNotificationType : byte
	{
		Success = 0x00,
		Dropped = 0x01,
		DestinationUnreachable = 0x02,
		ModemInterfaceFail = 0x03,
		TransmitError = 0x04,
		NoAck = 0x05,
		NoReplyData = 0x06,
		NoPower = 0x07
	}

    public enum DIServiceStatusNotificationType
    {
        Success = 0x00,
        NoPower = 0x01,
        NoRespond = 0x02
    }
}
