/*
 * Carries block-transfer progress to event handlers as a total block count and a current block
 * number, both fixed at construction.
 */
using System;


namespace Add.Transfering
{

    public class BlocksTransferEventArgs : EventArgs
    {
        public uint TotalBlocksCount { get; private set; }

        public uint CurrentBlockNumber { get; private set; }

        public BlocksTransferEventArgs(uint totalBlocksCount, uint currentBlockNumber)
        {
            TotalBlocksCount = totalBlocksCount;
            CurrentBlockNumber = currentBlockNumber;
        }
    }

}
