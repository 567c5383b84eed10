/*
 * Keeps per-device General Block Transfer state in memory, with one lock around all of it so calls
 * from different threads see consistent dictionaries. It holds three maps: the largest window size
 * each server has announced, the active transfer per device (outgoing request blocks, received
 * response blocks and counters), and partial data-notification buffers. A transfer starts with
 * AddRequest, or with the server's block 1 arriving in SetResponse. It then alternates SetResponse
 * and GetBlocksToSend, and ends with GetReceivedBlocks and ClearDevice. Learned window sizes
 * survive ClearDevice, so later transfers to the same device start with the larger window.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Add.BlockTransferCore.GBT
{
    public class GbtRamStorage<DevIdType> : IGbtStorage<DevIdType>
        where DevIdType : IEquatable<DevIdType>
    {
        /// <summary>
        /// Guards all three dictionaries. AddRequest calls GetServerMaxWindowSize while already
        /// holding it, which works because C# lock is re-entrant on the same thread.
        /// </summary>
        private readonly object _lock = new object();
        /// <summary>
        /// Only grows, through StoreMaxSrwWindowSize, and ClearDevice never removes entries from
        /// it.
        /// </summary>
        private readonly Dictionary<DevIdType, byte> _deviceToMaxWindowSize = new Dictionary<DevIdType, byte>();
        private readonly Dictionary<DevIdType, GbtInfo> _deviceToInfo = new Dictionary<DevIdType, GbtInfo>();
        private readonly Dictionary<DevIdType, DataNotificationGbtInfo> _deviceToDataNotificationInfo =
            new Dictionary<DevIdType, DataNotificationGbtInfo>();

        public byte GetServerMaxWindowSize(DevIdType deviceId)
        {
            lock (_lock)
            {
                byte maxWindowSize;
                // A device that has never answered gets window 1, so the first request sends a
                // single block and waits.
                if (!_deviceToMaxWindowSize.TryGetValue(deviceId, out maxWindowSize))
                    maxWindowSize = 1;
                return maxWindowSize;
            }
        }

        public void AddRequest(DevIdType deviceId, List<byte[]> blocks, object cliTag, bool clearOldInfo)
        {
            lock (_lock)
            {
                // With clearOldInfo an unfinished transfer is discarded. Without it, a second
                // start for the same device throws instead of overwriting the stored blocks.
                if (clearOldInfo)
                {
                    _deviceToInfo.Remove(deviceId);
                }
                else if (_deviceToInfo.ContainsKey(deviceId))
                {
                    throw new BlockTransferException("GeneralBlockTransfer for device {0} already started", deviceId);
                }

                var maxWindowSize = GetServerMaxWindowSize(deviceId);
                var info = new GbtInfo(maxWindowSize, blocks, cliTag);
                _deviceToInfo.Add(deviceId, info);
            }
        }

        public void SetBlockSent(DevIdType deviceId, UInt16 blockNo)
        {
            lock (_lock)
            {
                GbtInfo info;
                if (!_deviceToInfo.TryGetValue(deviceId, out info))
                {
                    throw new BlockTransferException("GeneralBlockTransfer for device {0} not started", deviceId);
                }

                info.SentBlocks = blockNo;
            }
        }

        public List<byte[]> GetBlocksToSend(DevIdType deviceId, byte maxWindowSize,
            out UInt16 blockNo, out bool isLast, out UInt16 blockNoAccepted, out byte window,
            out object cliTag)
        {
            lock (_lock)
            {
                GbtInfo info;
                if (!_deviceToInfo.TryGetValue(deviceId, out info))
                {
                    throw new BlockTransferException("GeneralBlockTransfer for device {0} not started", deviceId);
                }

                info.LastRequestTime = DateTime.UtcNow;
                // ResponsesAcknowledged is the count of server blocks received without a gap, and
                // it is reported back to the server as the acknowledged block number.
                blockNoAccepted = info.ResponsesAcknowledged;

                ushort restSize;
                // A gap exists when the highest received block number is past the contiguous
                // count. Example: blocks 1, 2 and 5 received gives 2 acknowledged; the lowest
                // block above 2 is 5, so window = 5-2-1 = 2 (blocks 3 and 4 missing).
                // ServerWindowSize drops to 1, so only one request block goes out meanwhile.
                if (info.ReceivedBlocks.Any() &&
                    blockNoAccepted != info.ReceivedBlocks.Last().BlockNo)
                {
                    var minBlockNo = (from x in info.ReceivedBlocks
                        where x != null && x.BlockNo > info.ResponsesAcknowledged
                        select x.BlockNo).Min();

                    window = (byte) (minBlockNo - blockNoAccepted - 1);
                    info.ServerWindowSize = 1;
                }
                else
                {
                    // With no gap, the client's configured window is advertised.
                    window = maxWindowSize;
                }

                // The next request block to send follows the last one the server acknowledged.
                blockNo = (ushort) (info.RequestsAcknowledged + 1);
                cliTag = info.CliTag;
                // With every request block acknowledged, an empty list with isLast true is
                // returned. The caller then either finishes the transfer or sends a bare
                // acknowledgement.
                if (info.Request.Count <= info.RequestsAcknowledged)
                {
                    isLast = true;
                    return new List<byte[]>();
                }

                // Example: 10 request blocks, 4 acknowledged, server window 3 gives restSize 3,
                // blocks 5 to 7, isLast false. With window 8 it gives restSize 6 and isLast true.
                restSize = (ushort) Math.Min(info.ServerWindowSize, info.Request.Count - info.RequestsAcknowledged);
                isLast = info.RequestsAcknowledged + restSize >= info.Request.Count;

                return
                    info.Request
                        .Skip(blockNo - 1)
                        .Take(restSize)
                        .ToList();
            }
        }

        /// <summary>
        /// Records one block from the server together with what the server acknowledged of the
        /// request, then reports whether the server's current window has fully arrived.
        /// </summary>
        public void SetResponse(DevIdType deviceId, bool streaming, bool isLast, UInt16 blockNo, byte[] blockData,
            UInt16 blockNoAccepted, byte window, object srvTag,
            out bool isWindowComplete, out bool isLastResponse)
        {
            lock (_lock)
            {
                // Runs before the transfer lookup, so even a block that is then rejected raises
                // the learned window.
                StoreMaxSrwWindowSize(deviceId, window);
                GbtInfo info;
                if (!_deviceToInfo.TryGetValue(deviceId, out info))
                {
                    // The server may open a transfer on its own only with block 1. That transfer
                    // gets no request blocks and no client tag.
                    if (blockNo != 1)
                    {
                        throw new BlockTransferException("GeneralBlockTransfer for device {0} not started", deviceId);
                    }
                    info = new GbtInfo(window, new List<byte[]>(), null);
                    _deviceToInfo.Add(deviceId, info);
                }
                info.LastResponseTime = DateTime.UtcNow;
                info.ServerWindowSize = window;
                info.RequestsAcknowledged = blockNoAccepted;
                info.SrvTag = srvTag;
                // Pads with nulls so a block arriving out of order lands at index blockNo-1, and
                // the nulls mark the gaps.
                while (info.ReceivedBlocks.Count < blockNo)
                {
                    info.ReceivedBlocks.Add(null);
                }
                info.ReceivedBlocks[blockNo - 1] = new BlockInfo(streaming, isLast, blockNo, blockData);

                // Advances the contiguous count from its previous value up to the first gap.
                // Example: 2 acknowledged, stored [b1, b2, null, b4]; block 3 arrives, and the
                // count moves to 4.
                for (int i = info.ResponsesAcknowledged; i < info.ReceivedBlocks.Count; i++)
                {
                    if (info.ReceivedBlocks[i] == null)
                    {
                        break;
                    }

                    info.ResponsesAcknowledged++;
                }

                var lastReceived = info.ReceivedBlocks.Last();
                // The window is complete only if nothing is missing up to the highest block
                // received and that block was sent without the streaming flag. isLastResponse
                // additionally needs the server's last-block flag.
                isWindowComplete = info.ResponsesAcknowledged == lastReceived.BlockNo && !lastReceived.Streaming;
                isLastResponse = isWindowComplete && lastReceived.IsLast;
            }
        }

        /// <summary>
        /// Counts one error against both the current block and the whole transfer, and returns true
        /// once either limit is passed. A negative limit disables that check. Example: a limit of 3
        /// returns true on the fourth error.
        /// </summary>
        public bool SetError(DevIdType deviceId, int maxErrorsOnBlock, int maxErrorsOnTransfer)
        {
            lock (_lock)
            {
                GbtInfo info;
                if (!_deviceToInfo.TryGetValue(deviceId, out info))
                {
                    throw new BlockTransferException("GeneralBlockTransfer for device {0} not started", deviceId);
                }

                info.LastBlockErrors++;
                info.TotalErrors++;

                return (maxErrorsOnBlock >= 0 && info.LastBlockErrors > maxErrorsOnBlock)
                       || (maxErrorsOnTransfer >= 0 && info.TotalErrors > maxErrorsOnTransfer);
            }
        }

        public List<byte[]> GetReceivedBlocks(DevIdType deviceId)
        {
            lock (_lock)
            {
                GbtInfo info;
                if (!_deviceToInfo.TryGetValue(deviceId, out info))
                {
                    throw new BlockTransferException("GeneralBlockTransfer for device {0} not started", deviceId);
                }
                // Returns the block data in block-number order, ready for the caller to
                // concatenate.
                return (info.ReceivedBlocks.Select(x => x.BlockData)).ToList();
            }
        }

        public void ClearDevice(DevIdType devId)
        {
            lock (_lock)
            {
                // Drops only the transfer state. Learned window sizes and data-notification
                // buffers stay.
                _deviceToInfo.Remove(devId);
            }
        }

        /// <summary>
        /// Rebuilds a notification sent as numbered blocks. Returns the whole byte array once the
        /// block marked last arrives in sequence, and null otherwise.
        /// </summary>
        public byte[] StoreDataNotificationBlock(DevIdType deviceId, bool isLlast, ushort blockNo,
            IEnumerable<byte> blockData)
        {
            lock (_lock)
            {
                // Block 1 always restarts the buffer and throws away any unfinished one. A
                // single-block notification is returned at once without storing anything.
                if (blockNo == 1)
                {
                    _deviceToDataNotificationInfo.Remove(deviceId);
                    if (isLlast)
                        return blockData.ToArray();
                    _deviceToDataNotificationInfo.Add(deviceId, new DataNotificationGbtInfo(1, blockData));

                    return null;
                }

                DataNotificationGbtInfo info;
                // Blocks arriving without a preceding block 1 are ignored.
                if (!_deviceToDataNotificationInfo.TryGetValue(deviceId, out info))
                    return null;

                // A block out of sequence, for example 3 right after 1, abandons the whole
                // notification. Later blocks return null until a new block 1 arrives.
                if (info.LastBlockNo + 1 != blockNo)
                {
                    _deviceToDataNotificationInfo.Remove(deviceId);
                    return null;
                }

                info.LastBlockNo++;
                info.Buffer.AddRange(blockData);
                if (isLlast)
                {
                    _deviceToDataNotificationInfo.Remove(deviceId);
                    return info.Buffer.ToArray();
                }
                return null;
            }
        }

        /// <summary>
        /// Called under the caller's lock. Keeps the maximum: a stored 4 stays 4 when window 2
        /// arrives.
        /// </summary>
        private void StoreMaxSrwWindowSize(DevIdType deviceId, byte window)
        {
            byte value;
            if (!_deviceToMaxWindowSize.TryGetValue(deviceId, out value))
            {
                _deviceToMaxWindowSize.Add(deviceId, window);
                return;
            }

            if (value < window)
            {
                _deviceToMaxWindowSize[deviceId] = window;
            }
        }
    }
}
