/*
 * Splits outgoing APDUs into General Block Transfer blocks when they exceed the device's maximum
 * APDU size, and rebuilds block-transfer responses from the server into one decoded APDU.
 * Subclasses supply the channel through OnSendRequest and receive results through
 * OnReceivedResponse and OnReceivedError. All per-device progress is kept in the IGbtStorage
 * passed to the constructor. A request goes through SendRequest, which sends the first window,
 * then through ReceivedResponse for each server block, then through ProcessResponse.
 * ProcessResponse sends more request blocks, sends an acknowledgement, or joins and decodes the
 * answer. ReceivedError sends timeouts into the retry path and aborts on other BlockTransferErrors
 * codes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelraNix;

namespace Add.BlockTransferCore.GBT
{
    public abstract class GeneralBlockTransferBase<DevIdType>
        where DevIdType : IEquatable<DevIdType>
    {
        /// <summary>
        /// The window size this client advertises in every block it sends.
        /// </summary>
        private readonly byte _maxWindowSize;
        // ReSharper disable once InconsistentNaming
        protected int _maxErrorsOnBlock = 3;

        // ReSharper disable once InconsistentNaming
        protected int _maxErrorsOnTransfer = -1;

        /// <summary>
        /// When true, starting a request discards any unfinished transfer for the device instead of
        /// throwing.
        /// </summary>
        private readonly bool _clearStorageBeforeSend;
        private IGbtStorage<DevIdType> _storage;

        protected GeneralBlockTransferBase(byte maxWindowSize, IGbtStorage<DevIdType> storage, bool clearStorageBeforeSend)
        {
            if (storage == null)
            {
                LogError(default(DevIdType), null, "storage is null");
                throw new ArgumentNullException("storage");
            }
            _maxWindowSize = maxWindowSize;
            _storage = storage;
            _clearStorageBeforeSend = clearStorageBeforeSend;
        }

        /// <summary>
        /// Channel hook, called once for a whole APDU or once per block.
        /// </summary>
        protected abstract void OnSendRequest(DevIdType deviceId, CosemApdu apdu, object cliTag);
        protected abstract void OnReceivedResponse(DevIdType deviceId, CosemApdu apdu, object srvTag);
        /// <summary>
        /// errorCode is either a BlockTransferErrors value or the enum given to ReceivedError by
        /// the caller.
        /// </summary>
        protected abstract void OnReceivedError(DevIdType deviceId, Enum errorCode, object srvTag);
        /// <summary>
        /// Must be more than 7 whenever splitting is needed, or GetMaxBlockDataSize throws.
        /// </summary>
        protected abstract Int32 GetMaxApduSize(DevIdType deviceId);

        /// <summary>
        /// Set after a block that leaves the server's window incomplete. Cleared on completion, on
        /// a non-block response and on any error.
        /// </summary>
        protected bool WaitForMoreResponses { get; private set; }


        public void SendRequest(DevIdType deviceId, CosemApdu apdu, object cliTag)
        {
            SendRequest(deviceId, apdu, cliTag, false);
        }

        public void SendRequest(DevIdType deviceId, CosemApdu apdu, object cliTag, bool forceBlockTransfer)
        {
            LogInfo(deviceId, null, "Send {0}", apdu);

            // A null APDU goes straight to the channel unchanged.
            if (apdu == null)
            {
                LogInfo(deviceId, null, "APDU is null - send direct to server");
                OnSendRequest(deviceId, apdu, cliTag);
                return;
            }

            // Association setup and release APDUs bypass block transfer whatever their size and
            // even when forceBlockTransfer is set.
            if (apdu.Type == ApduType.InitialisationRequest
                || apdu.Type == ApduType.InitialisationResponse
                || apdu.Type == ApduType.TerminationRequest
                || apdu.Type == ApduType.TerminationResponse)
            {
                LogInfo(deviceId, null, "{0} - send direct to server", apdu.Type);
                OnSendRequest(deviceId, apdu, cliTag);
                return;
            }

            int maxApduSize = GetMaxApduSize(deviceId);
            LogDebug(deviceId, null, "maxApduSize = {0}", maxApduSize);

            byte[] apduBytes = apdu.Encode();

            // forceBlockTransfer sends even a small APDU as block transfer, possibly a single
            // block.
            if (!forceBlockTransfer && apduBytes.Length <= maxApduSize)
            {
                LogInfo(deviceId, null, "Send direct to server {0} bytes", apduBytes.Length);
                OnSendRequest(deviceId, apdu, cliTag);
                return;
            }

            int maxBlockDataSize = GetMaxBlockDataSize(maxApduSize);
            LogDebug(deviceId, null, "maxBlockDataSize = {0}", maxBlockDataSize);

            // split by max block data size
            List<byte[]> dataBlocks = Split(apduBytes, maxBlockDataSize);
            LogDebug(deviceId, null, "Splits in {0} blocks", dataBlocks.Count);

            // Throws if a transfer for this device is still stored and clearing is turned off.
            _storage.AddRequest(deviceId, dataBlocks, cliTag, _clearStorageBeforeSend);
            var serverWindowSize = _storage.GetServerMaxWindowSize(deviceId);

            LogDebug(deviceId, null, "serverWindowSize = {0}", serverWindowSize);

            // Example: 5 blocks with a learned window of 3 sends blocks 1 to 3 now. The rest
            // follow once the server answers.
            var firstWindowCount = Math.Min(serverWindowSize, dataBlocks.Count);

            // send first window
            for (int i = 0; i < firstWindowCount; i++)
            {
                ushort blockNo = (ushort) (i + 1);

                // Example, 5 blocks and window 3: blocks 1 and 2 are streaming and block 3 is not.
                // No block is last, because block 5 has not been sent yet.
                var streaming = blockNo < firstWindowCount;
                var lastBlock = blockNo >= dataBlocks.Count;

                // The acknowledged number is 0 because no server block has been received yet.
                CosemApdu gbt = new GeneralBlockTransferApdu(
                    _maxWindowSize, streaming, lastBlock,
                    blockNo, 0,
                    dataBlocks[i].ToList());

                LogInfo(deviceId, null, "Send to server {0}", gbt);
                OnSendRequest(deviceId, gbt, cliTag);
            }
        }

        public void ReceivedResponse(DevIdType deviceId, CosemApdu apdu, object srvTag)
        {
            LogInfo(deviceId, null, "Received {0}", apdu);

            var gbt = apdu as GeneralBlockTransferApdu;

            // Any APDU that is not a block transfer, including null, ends the device's transfer
            // and is passed to the client as it is.
            if (gbt == null)
            {
                LogInfo(deviceId, null, "APDU is null - send direct to client");
                _storage.ClearDevice(deviceId);
                OnReceivedResponse(deviceId, apdu, srvTag);
                WaitForMoreResponses = false;
                return;
            }

            // Window 0 is handled as a data notification, with its own buffer separate from the
            // request/response transfer.
            if (gbt.Window == 0)
            {
                ProcessDataNotification(deviceId, gbt, srvTag);
                return;
            }

            bool isWindowComplete, isLast;

            // Missing block data is stored as an empty array, so joining adds nothing for it.
            _storage.SetResponse(deviceId,
                gbt.Streaming,
                gbt.LastBlock,
                gbt.BlockNumber, gbt.BlockData == null ? new byte[0] : gbt.BlockData.ToArray(),
                gbt.BlockNumberAck, gbt.Window, srvTag, out isWindowComplete, out isLast);

            // Waits for the missing or still-streaming blocks before answering the server.
            if (!isWindowComplete)
            {
                WaitForMoreResponses = true;
                LogInfo(deviceId, null, "Wait for any more responses in window or for timeout");
                return;
            }

            WaitForMoreResponses = false;
            ProcessResponse(deviceId, isLast, srvTag);
        }

        public void ReceivedError(DevIdType deviceId, Enum errorCode, object srvTag)
        {
            WaitForMoreResponses = false;
            LogWarning(deviceId, null, "ReceivedError {0}", errorCode);

            // BlockTransferErrors other than Timeout abort at once. Timeouts and enums of other
            // types count toward the error limits and, within them, resume through
            // ProcessResponse.
            if (errorCode is BlockTransferErrors 
                && (BlockTransferErrors) errorCode != BlockTransferErrors.Timeout)
            {
                _storage.ClearDevice(deviceId);
                LogWarning(deviceId, null, "Send error to client ({0})", errorCode);
                OnReceivedError(deviceId, errorCode, srvTag);
                return;
            }

            if (_storage.SetError(deviceId, _maxErrorsOnBlock, _maxErrorsOnTransfer))
            {
                _storage.ClearDevice(deviceId);
                LogWarning(deviceId, null, "Send error to client ({0})", BlockTransferErrors.ErrCountExcided);
                OnReceivedError(deviceId, BlockTransferErrors.ErrCountExcided, srvTag);
                return;
            }

            LogWarning(deviceId, null, "Try to contionue transfer");
            // Passing false means the transfer cannot be finished here. The call resends pending
            // request blocks or an acknowledgement that shows the server the current gap.
            ProcessResponse(deviceId, false, srvTag);
        }

        /// <summary>
        /// The logging hooks do nothing unless overridden.
        /// </summary>
        protected virtual void LogDebug(DevIdType deviceId, Exception ex, string format, params object[] args)
        {
        }

        protected virtual void LogInfo(DevIdType deviceId, Exception ex, string format, params object[] args)
        {
        }

        protected virtual void LogWarning(DevIdType deviceId, Exception ex, string format, params object[] args)
        {
        }

        protected virtual void LogError(DevIdType deviceId, Exception ex, string format, params object[] args)
        {
        }

        private void ProcessDataNotification(DevIdType deviceId, GeneralBlockTransferApdu gbtResponse, object srvTag)
        {
            var buffer = _storage.StoreDataNotificationBlock(deviceId, gbtResponse.LastBlock, gbtResponse.BlockNumber, gbtResponse.BlockData);

            if (buffer == null)
            {
                return; // not all blocks received
            }

            LogInfo(deviceId, null, "DataNotification complete");
            CosemApdu notApdu;
            try
            {
                // If decoding fails, the notification is logged and dropped, and the client is not
                // told.
                notApdu = CosemApdu.Decode(buffer);
            }
            catch (CosemException ex)
            {
                LogError(deviceId, ex, "Join error");
                return;
            }

            LogInfo(deviceId, null, "Send DataNotification to client: {0}", notApdu);
            OnReceivedResponse(deviceId, notApdu, srvTag);
        }

        private void ProcessResponse(DevIdType deviceId, bool lastResponseReceived, object srvTag)
        {
            LogInfo(deviceId, null, "ProcessResponse {0}", lastResponseReceived ? " (last)" : string.Empty);

            ushort blockNo;
            ushort blockNoAccepted;
            bool lastBlockToSend;
            byte window;
            object cliTag;
            List<byte[]> blockData = _storage.GetBlocksToSend(deviceId, _maxWindowSize, out blockNo, out lastBlockToSend, out blockNoAccepted, out window, out cliTag);

            // Finishes only when the server has sent its last block and no request blocks remain
            // to send.
            if (lastResponseReceived && !blockData.Any())
            {
                LogInfo(deviceId, null, "Transfer complete");
                // transfer complete
                // join blocks
                List<byte[]> response = _storage.GetReceivedBlocks(deviceId);

                CosemApdu apdu;
                try
                {
                    apdu = CosemApdu.Decode(Join(response));
                }
                catch (CosemException ex)
                {
                    LogError(deviceId, ex, "Join error");
                    _storage.ClearDevice(deviceId);
                    OnReceivedError(deviceId, BlockTransferErrors.JoinError, srvTag);
                    return;
                }

                _storage.ClearDevice(deviceId);
                LogInfo(deviceId, null, "Send response to client: {0}", apdu);
                OnReceivedResponse(deviceId, apdu, srvTag);
                return;
            }

            if (blockData.Any())
            {
                // Every block carries the same acknowledged number and window. Only the final
                // block of the batch is non-streaming, and it is marked last only if it ends the
                // request.
                for (int i = 0; i < blockData.Count; i++)
                {
                    var streaming = i < blockData.Count - 1;
                    var lastBlock = !streaming && lastBlockToSend;

                    CosemApdu gbt = new GeneralBlockTransferApdu(
                        window, streaming, lastBlock,
                        blockNo, blockNoAccepted,
                        blockData[i].ToList());

                    LogInfo(deviceId, null, "Send to server {0}", gbt);
                    OnSendRequest(deviceId, gbt, cliTag);
                    blockNo++;
                }
                return;
            }

            // With nothing left to send, an empty non-streaming block acknowledges the server
            // blocks received. Its window is the gap size computed in storage, or the configured
            // window.
            CosemApdu ack = new GeneralBlockTransferApdu(window, false, true, blockNo, blockNoAccepted, null);
            LogInfo(deviceId, null, "Send acknowledgment to server {0}", ack);
            OnSendRequest(deviceId, ack, cliTag);
        }

        private int GetMaxBlockDataSize(int maxApduSize)
        {
            // Example: maxApduSize 100 gives 93, whose length fits one byte, so 93 is returned.
            // 200 gives 193, and the extra length bytes AxdrHelper.GetByteLength reports are
            // subtracted. A value of 7 or less throws.
            var maxBlockDataSize = maxApduSize - 7; // 7 is a minimal overhead (byte-control, short-block-no, short-block-id-ack, byte-block-len)
            if (maxBlockDataSize <= 0)
            {
                throw new InvalidOperationException("maxApduSize too small");
            }
            var overhead = 0;
            if (maxBlockDataSize > 127)
            {
                overhead = AxdrHelper.GetByteLength((uint) maxBlockDataSize);
            }
            return maxBlockDataSize - overhead;
        }

        private List<byte[]> Split(byte[] apduBytes, int maxBlockDataSize)
        {
            var blocks = new List<byte[]>();

            // Example: 10 bytes with block size 4 gives blocks of 4, 4 and 2 bytes.
            for (int i = 0; i*maxBlockDataSize < apduBytes.Length; i++)
            {
                blocks.Add(
                    apduBytes
                        .Skip(i*maxBlockDataSize)
                        .Take(maxBlockDataSize)
                        .ToArray());
            }

            return blocks;
        }

        private byte[] Join(List<byte[]> dataBlocks)
        {
            var list = new List<byte>();
            foreach (var dataBlock in dataBlocks)
            {
                list.AddRange(dataBlock);
            }

            return list.ToArray();
        }
    }
}
