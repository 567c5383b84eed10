/*
 * Pairs a block number that stays writable with a byte list built from a given sequence.
 */
using System.Collections.Generic;

namespace Add.BlockTransferCore.GBT
{
    internal class DataNotificationGbtInfo
    {
        public ushort LastBlockNo;
        public readonly List<byte> Buffer;

        public DataNotificationGbtInfo(ushort lastBlockNo, IEnumerable<byte> buffer)
        {
            LastBlockNo = lastBlockNo;
            // Copies the input into a new list, so the source sequence can change without
            // affecting Buffer.
            Buffer = new List<byte>(buffer);
        }
    }
}
