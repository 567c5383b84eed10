/*
 * Holds one block as a read-only record: streaming flag, last-block flag, block number and the
 * block's bytes.
 */
namespace Add.BlockTransferCore.GBT
{
    internal class BlockInfo
    {
        public readonly bool Streaming;
        public readonly bool IsLast;
        public readonly ushort BlockNo;
        public readonly byte[] BlockData;

        public BlockInfo(bool streaming, bool isLast, ushort blockNo, byte[] blockData)
        {
            Streaming = streaming;
            IsLast = isLast;
            BlockNo = blockNo;
            // The array reference is stored as given, not copied.
            BlockData = blockData;
        }
    }
}
