/*
 * Holds the writable state of one block transfer: server window size, three timestamps, the
 * request fragments, received blocks, counters, error counts and two tag objects.
 */
using System;
using System.Collections.Generic;

namespace Add.BlockTransferCore.GBT
{
    internal class GbtInfo
    {
        public byte ServerWindowSize;
        /// <summary>
        /// Taken as the current UTC time at construction; the other two times stay
        /// DateTime.MinValue until assigned.
        /// </summary>
        public DateTime FirstRequestTime = DateTime.UtcNow;
        public DateTime LastRequestTime = DateTime.MinValue;
        public DateTime LastResponseTime = DateTime.MinValue;
        public readonly List<byte[]> Request;
        public readonly List<BlockInfo> ReceivedBlocks = new List<BlockInfo>();
        public ushort SentBlocks;
        public ushort ResponsesAcknowledged;
        public ushort RequestsAcknowledged;
        public int TotalErrors;
        public int LastBlockErrors;
        public readonly object CliTag;
        public object SrvTag;

        public GbtInfo(byte serverWindowSize, List<byte[]> request, object cliTag)
        {
            ServerWindowSize = serverWindowSize;
            // Stores the caller's list itself, so changes through either reference are shared.
            Request = request;
            CliTag = cliTag;
        }
    }
}
