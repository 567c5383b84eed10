/*
 * Block transfer result codes; Success is 0 and later members number up implicitly, so inserting
 * one renumbers the rest.
 */
namespace DorlaNex.Common.Types
{
    public enum BlockTransferErrors
    {
        Success = 0x0,
        InvalidApduType,
        UnexpectedApduType,
        InvalidApduSubType,
        UnexpectedApduSubType,
        UnexpectedBlock,
        UnexpectedBlockNumber,
        SplitError,
        JoinError,
        ServerError,
        UnexpectedApdu
    }
}
