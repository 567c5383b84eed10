/*
 * Defines the per-device state store that GeneralBlockTransferBase relies on, so transfer progress
 * can be kept apart from the protocol logic. GbtRamStorage is an in-memory implementation. The
 * base class starts a transfer with AddRequest, alternates SetResponse and GetBlocksToSend, and
 * calls ClearDevice on completion or error.
 */
using System;
using System.Collections.Generic;

namespace Add.BlockTransferCore.GBT
{
    public interface IGbtStorage<DevIdType>
        where DevIdType : IEquatable<DevIdType>
    {
        byte GetServerMaxWindowSize(DevIdType deviceId);

        void AddRequest(DevIdType deviceId, List<byte[]> blocks, object cliTag, bool clearOldInfo);
        void SetBlockSent(DevIdType deviceId, UInt16 blockNo);
        /// <summary>
        /// Returns the request blocks still to send, plus the block number, acknowledged number and
        /// window to put in their headers.
        /// </summary>
        List<byte[]> GetBlocksToSend(DevIdType deviceId, byte maxWindowSize, out UInt16 blockNo, out bool isLast, out UInt16 blockNoAccepted, out byte window,
            out object cliTag);

        void SetResponse(DevIdType deviceId, bool streaming, bool isLast, UInt16 blockNo, byte[] blockData,
            UInt16 blockNoAccepted, byte window, object srvTag, out bool isWindowComplete, out bool isLastResponse);

        bool SetError(DevIdType deviceId, int maxErrorsOnBlock, int maxErrorsOnTransfer);

        List<byte[]> GetReceivedBlocks(DevIdType deviceId);

        void ClearDevice(DevIdType devId);
        byte[] StoreDataNotificationBlock(DevIdType deviceId, bool isLlast, ushort blockNo, IEnumerable<byte> blockData);
    }
}
