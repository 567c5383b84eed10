/*
 * Runs a block-transfer layer between a client and a metering device: an outgoing APDU is split
 * into blocks, the blocks are sent one by one, replies are checked and accumulated, and once the
 * exchange ends a single joined response or error is handed back. Send, ReceivedData and
 * ReceivedError are the entry points. Each one updates a BlockTransferStorageItem in _storage
 * under _storageLock, then asks ProcessBlockTransfer what to do next. It then carries that
 * decision out through DoCall, which invokes DoSend, DoReceived or DoError. Items are keyed by
 * device, client and invoke id. _lastInvokeId records which key is active for each device and
 * client, so errors and empty replies that carry no invoke id can still be matched.
 */
using System;
using System.Collections.Generic;
using SelraNix;

namespace Add.BlockTransferCore.SSBT
{
    public abstract class BlockTransferBase
    {
        /// <summary>
        /// Guards every read and write of _storage and _lastInvokeId. The abstract callbacks are
        /// invoked only after this lock is released, except GetMaxBlockSizeForDevice, which
        /// PrepareSend calls while holding it.
        /// </summary>
        private readonly object _storageLock = new object();
        /// <summary>
        /// Invoke id most recently used as a storage key for each device and client. PrepareSend
        /// writes it on both the fresh and the retry path. ReceivedError and the null-APDU branch
        /// of ReceivedData read it, because those inputs carry no invoke id of their own.
        /// </summary>
        private readonly Dictionary<DeviceAndClient, InvokeIdAndPriority> _lastInvokeId = new Dictionary<DeviceAndClient, InvokeIdAndPriority>();
        /// <summary>
        /// Must be assigned before any entry point is used, because every method dereferences it.
        /// The parameterless constructor leaves it unset for a subclass to fill in.
        /// </summary>
        protected IBlockTransferStorage _storage;
        /// <summary>
        /// When false, a response with no matching stored request is turned into an UnexpectedApdu
        /// error item, and the device's other pending items are removed. When true, such a response
        /// only produces the warning-free lookup in ProcessBlockTransfer, which returns null.
        /// </summary>
        protected bool IgnoreUnexpectedResponces;
        /// <summary>
        /// Retry budget checked in PrepareSend. With the default of 3, an existing item with
        /// ErrorCount 2 is retried, while one with ErrorCount 3 is discarded and the request is
        /// split afresh.
        /// </summary>
        protected byte TryCountOnBlock = 3;

        protected BlockTransferBase()
        {
        }
        protected BlockTransferBase(IBlockTransferStorage storage)
        {
            _storage = storage;
        }

        /// <summary>
        /// Отправить запрос клиенту
        /// </summary>
        /// <param name="device">id устройства</param>
        /// <param name="client">id клиента</param>
        /// <param name="apdu">apdu</param>
        /// <param name="requestId">id заявки</param>
        /// <param name="resendOnError">Признак повторного запуска при ошибке</param>
        /// <param name="tag"></param>
        protected void Send(int device, int client, CosemApdu apdu, uint requestId, bool resendOnError, object tag)
        {
            // The flow is: PrepareSend stores or refreshes the item and picks the next action
            // under the lock, then DoCall carries it out after the lock is released.
            LogInfo(device, client, "Request {0}. RequestId = {1}, Parameters: {2}", apdu, requestId, tag);
            var cosemApduLn = apdu as CosemApduLn;
            // Only logical-name APDUs carry an invoke id. Every other APDU uses the default value
            // as its storage key, so such requests from one device and client share one key.
            var invokeId = cosemApduLn != null ? cosemApduLn.InvokeIdAndPriority : default(InvokeIdAndPriority);
            var cb = PrepareSend(device, client, apdu, invokeId, requestId, resendOnError, tag);
            DoCall(device, client, invokeId, cb);
        }

        /// <summary>
        /// Получен ответ от клиента
        /// </summary>
        /// <param name="device">id устройства</param>
        /// <param name="client">id клиента</param>
        /// <param name="apdu">apdu</param>
        /// <param name="responseTime">Время получения ответа</param>
        /// <param name="tag"></param>
        protected void ReceivedData(int device, int client, CosemApdu apdu, DateTime? responseTime, object tag)
        {
            // A null APDU is treated as an empty reply to the last request sent to this device and
            // client. That request is found through _lastInvokeId rather than through the APDU.
            if (apdu == null)
            {
                LogInfo(device, client, "Received NULL");
                InvokeIdAndPriority tempInvokeId;
                CallBase cbTemp;
                lock (_storageLock)
                {
                    var deviceAndClient = new DeviceAndClient(device, client);
                    if (!_lastInvokeId.ContainsKey(deviceAndClient))
                    {
                        LogError(device, client, "LastInvokeId not found");
                        return;
                    }
                    tempInvokeId = _lastInvokeId[deviceAndClient];
                    if (_storage.IsExists(new DeviceAndClient(device, client), tempInvokeId))
                    {
                        BlockTransferStorageItem tmpMi = _storage.GetMessage(new DeviceAndClient(device, client), tempInvokeId);
                        // Marks the pending item as finished with a null result.
                        // ProcessBlockTransfer then reports it as complete, unless an error code
                        // is already set.
                        tmpMi.SetResult(null, null, tag);
                        _storage.SetMessage(new DeviceAndClient(device, client), tempInvokeId, tmpMi);
                    }
                    else if (IgnoreUnexpectedResponces == false)
                    {
                        LogWarning(device, client, "Request not found.");
                        var bsi = new BlockTransferStorageItem(ApduType.Unknown, tempInvokeId, 0, 0, new CosemApdu[] { }, null);
                        bsi.SetErrorCode(BlockTransferErrors.UnexpectedApdu, responseTime, tag);
                        // The device is cleared before the new error item is stored. The error
                        // item therefore survives, and ProcessBlockTransfer below finds it and
                        // produces an ErrorCall.
                        _storage.RemoveDevice(device);
                        _storage.SetMessage(new DeviceAndClient(device, client), tempInvokeId, bsi);
                    }
                    cbTemp = ProcessBlockTransfer(device, client, tempInvokeId);
                }
                // Called outside the lock so that the subclass callback does not run while
                // _storageLock is held. cbTemp carries everything it needs out of the locked
                // section.
                DoCall(device, client, tempInvokeId, cbTemp);
                return;
            }

            LogInfo(device, client, "Received {0}", apdu);

            // These types bypass block handling entirely. Notifications and error responses go
            // straight to the client with no storage lookup. ConfirmedServiceError and
            // ReleaseRequest first drop every stored item for the device, because no pending
            // exchange can continue after them.
            switch (apdu.Type)
            {
                //Cosem Application LN Data-Notification
                case ApduType.DataNotification:
                //Cosem Application LN error_response_pdu
                case ApduType.ErrorResponse:
                //Cosem Application LN  EvConfReportApdu
                case ApduType.EventNotificationResponseAPDU:
                    LogInfo(device, client, "Send direct to client");
                    DoReceived(device, client, apdu, responseTime, tag);
                    return;
                //Cosem Application LN ConfirmedServiceError 0x0e
                case ApduType.ConfirmedServiceError:
                //Cosem Application LN Release request
                case ApduType.ReleaseRequest:
                    LogInfo(device, client, "Send direct to client");
                    lock (_storageLock)
                    {
                        _storage.RemoveDevice(device);
                    }
                    DoReceived(device, client, apdu, responseTime, tag);
                    return;
            }

            var cosemApduLn = apdu as CosemApduLn;
            var invokeId = cosemApduLn != null ? cosemApduLn.InvokeIdAndPriority : default(InvokeIdAndPriority);
            // The lookup key for every response has IsConfirmed set, whatever the received APDU
            // carried.
            invokeId.IsConfirmed = true;
            CallBase cb;
            lock (_storageLock)
            {

                // Each handler below receives the item by ref and only changes its state: blocks
                // added, result or error code set. The item is then written back, and
                // ProcessBlockTransfer decides the next step from that new state.
                if (_storage.IsExists(new DeviceAndClient(device, client), invokeId))
                {
                    BlockTransferStorageItem mi = _storage.GetMessage(new DeviceAndClient(device, client), invokeId);
                    switch (apdu.Type)
                    {
                        //Cosem Get-Resposne
                        case ApduType.GetResponse:
                            GetResponse(device, client, apdu as GetResponseApdu, responseTime, ref mi, tag);
                            break;
                        //Cosem Set-Resposne
                        case ApduType.SetResponse:
                            SetResponse(device, client, apdu as SetResponseApdu, responseTime, ref mi, tag);
                            break;
                        //Cosem Action-Resposne
                        case ApduType.ActionResponse:
                            ActionResponse(device, client, apdu as ActionResponseApdu, responseTime, ref mi, tag);
                            break;
                        //Cosem LN Read-Response
                        case ApduType.ReadResponse:
                            ReadResponse(device, client, apdu as ReadResponseApdu, responseTime, ref mi, tag);
                            break;
                        //Cosem LN Write-Resposne
                        case ApduType.WriteResponse:
                            WriteResponse(device, client, apdu as WriteResponseApdu, responseTime, ref mi, tag);
                            break;

                        //Cosem Application LN ConfirmedServiceResponse APDU
                        case ApduType.ConfirmedServiceResponseApdu:
                            CosemOpenResponse(device, client, apdu as CosemOpenResponseApdu, responseTime, ref mi, tag);
                            break;
                        //Cosem Application LN ReleaseResponse (RLRE) APDU 
                        case ApduType.ReleaseResponse:
                            CosemReleaseResponse(device, client, apdu as CosemReleaseResponseApdu, responseTime, ref mi, tag);
                            break;

                        case ApduType.GeneralGloCiphering:
                        case ApduType.GeneralDedCiphering:
                        case ApduType.GeneralCiphering:
                            GloResponse(device, client, apdu, responseTime, ref mi, tag);
                            break;

                        default:
                            LogError(device, client, "Invalid response type {0}", apdu.Type);
                            mi.SetErrorCode(BlockTransferErrors.InvalidApduType, responseTime, tag);
                            break;
                    }
                    _storage.SetMessage(new DeviceAndClient(device, client), invokeId, mi);
                }
                else if (IgnoreUnexpectedResponces == false)
                {
                    LogWarning(device, client, "Request not found.");
                    var bsi = new BlockTransferStorageItem(ApduType.Unknown, invokeId, 0, 0, new CosemApdu[] { }, null);
                    bsi.SetErrorCode(BlockTransferErrors.UnexpectedApdu, responseTime, tag);
                    _storage.RemoveDevice(device);
                    _storage.SetMessage(new DeviceAndClient(device, client), invokeId, bsi);
                }
                // This runs even when the request was not found and IgnoreUnexpectedResponces is
                // true. In that case ProcessBlockTransfer logs and returns null, so DoCall does
                // nothing.
                cb = ProcessBlockTransfer(device, client, invokeId);
            }
            DoCall(device, client, invokeId, cb);
        }

        /// <summary>
        /// Получено возникновение ошибки. Например: таймаут
        /// </summary>
        /// <param name="device">id устройства</param>
        /// <param name="client">id клиента</param>
        /// <param name="errorCode">код ошибки</param>
        /// <param name="responseTime">Время получения ответа</param>
        /// <param name="tag"></param>
        protected void ReceivedError(int device, int client, Enum errorCode, DateTime? responseTime, object tag)
        {
            // Failures such as timeouts carry no APDU. The error is applied to the item under the
            // last invoke id for this device and client, and the resulting ErrorCall is delivered
            // through DoError by DoCall.
            LogWarning(device, client, "Received error {0}. Tag = {1}", errorCode, tag);
            CallBase cb = null;
            InvokeIdAndPriority invokeId;
            lock (_storageLock)
            {
                var deviceAndClient = new DeviceAndClient(device, client);
                if (!_lastInvokeId.ContainsKey(deviceAndClient))
                {
                    LogError(device, client, "LastInvokeId not found");
                    // Returning here skips DoCall. If no request was ever sent to this pair, the
                    // error is only logged.
                    return;
                }
                invokeId = _lastInvokeId[deviceAndClient];
                lock (_storageLock)
                {
                    if (_storage.IsExists(new DeviceAndClient(device, client), invokeId))
                    {
                        BlockTransferStorageItem mi = _storage.GetMessage(new DeviceAndClient(device, client), invokeId);
                        // Once ErrorCode is set, ProcessBlockTransfer returns an ErrorCall for
                        // this item. The same ErrorCount is what PrepareSend later compares
                        // against TryCountOnBlock when deciding whether to retry.
                        mi.SetErrorCode(errorCode, responseTime, tag);
                        _storage.SetMessage(new DeviceAndClient(device, client), invokeId, mi);
                        cb = ProcessBlockTransfer(device, client, invokeId);
                    }
                    else
                    {
                        // cb stays null in this branch, so the DoCall below returns without
                        // notifying the subclass.
                        LogWarning(device, client, "Request not found.");
                    }
                }
            }
            DoCall(device, client, invokeId, cb);
        }

        /// <summary>
        /// Удаление всех заявок устройства. Например при удалении устройства из базы.
        /// </summary>
        /// <param name="device">id устройства</param>
        protected void DeviceDeleted(int device)
        {
            // Clears by device id alone. TimeIsOut and Cancel instead pass the device-and-client
            // pair.
            LogInfo(device, null, "Device Deleted");
            lock (_storageLock)
            {
                _storage.RemoveDevice(device);
            }
        }

        /// <summary>
        /// Удаление всех заявок устройства. Например при истекшем таймауте клиента.
        /// </summary>
        /// <param name="device">id устройства</param>
        /// <param name="client">id клиента</param>
        protected void TimeIsOut(int device, int client)
        {
            LogInfo(device, client, "TimeIsOut");

            lock (_storageLock)
            {
                // Removes the stored items for this device and client without producing any
                // callback, so the client gets no DoError for the abandoned request.
                _storage.RemoveDevice(new DeviceAndClient(device, client));
            }
        }

        /// <summary>
        /// Отмена выполнения задачи. Например нет связи с клиентом.
        /// </summary>
        /// <param name="device">id устройства</param>
        /// <param name="client">id клиента</param>
        protected void Cancel(int device, int client)
        {
            LogInfo(device, client, "Cancel");

            lock (_storageLock)
            {
                _storage.RemoveDevice(new DeviceAndClient(device, client));
            }
        }

        /// <summary>
        /// Удаление заявки устройства по invoke id. Например при истекшем таймауте клиента.
        /// </summary>
        /// <param name="device">id устройства</param>
        /// <param name="client">id клиента</param>
        /// <param name="iip">Invoke id</param>
        protected void TimeIsOut(int device, int client, InvokeIdAndPriority iip)
        {
            LogInfo(device, client, "invoke {0} - TimeIsOut", iip);

            lock (_storageLock)
            {
                // Removes only the item stored under this invoke id, leaving the device's other
                // requests in place.
                _storage.RemoveMessage(new DeviceAndClient(device, client), iip);
            }
        }

        /// <summary>
        /// Пауза выполнения заявки
        /// </summary>
        /// <param name="device">id устройства</param>
        protected void Pause(int device)
        {
            LogInfo(device, null, "Pause");
            lock (_storageLock)
            {
                // A paused item is skipped by ProcessBlockTransfer, which returns null for it. A
                // later Send with the same request id and resendOnError set clears the pause in
                // PrepareSend.
                _storage.SetPause(device);
            }
        }

        /// <summary>
        /// Runs entirely under _storageLock and returns the first action for the request. An
        /// existing request with the same id is either retried from its stored state or discarded.
        /// Otherwise the APDU is split into blocks no larger than GetMaxBlockSizeForDevice returns,
        /// a new item is stored, and ProcessBlockTransfer yields the first block to send.
        /// </summary>
        private CallBase PrepareSend(int device, int client, CosemApdu apdu, InvokeIdAndPriority invokeId, uint requestId, bool resendOnError, object tag)
        {
            var tempArray = new List<CosemApdu>();
            lock (_storageLock)
            {
            if (_storage.IsExists(new DeviceAndClient(device, client), requestId))
            {
                LogWarning(device, client, "Request already exists");
                BlockTransferStorageItem tmi = _storage.GetMessage(new DeviceAndClient(device, client), requestId);
                LogInfo(device, client, "ErrorCount = {0}", tmi.ErrorCount);
                // A retry requires all three conditions: the stored item is a real request (AType
                // not Unknown), fewer than TryCountOnBlock errors have occurred, and the caller
                // asked for resending. If any one fails, the old item is removed and the request
                // is split again.
                if ((tmi.AType != ApduType.Unknown && tmi.ErrorCount < TryCountOnBlock)                      // Еще остались шансы
                  && resendOnError)                                                                           // Если нужно пробовать заново
                {
                    LogInfo(device, client, "Retry");
                    tmi.IsPaused = false;// Снимаю паузу
                    // The retried item stays keyed by InitialInvokeId. The new request's invoke id
                    // is kept as ResponseInvokeId, and ProcessBlockTransfer later stamps it onto
                    // the joined response.
                    tmi.ResponseInvokeId = invokeId;
                    // Clearing the error code is required, because ProcessBlockTransfer would
                    // otherwise return the old ErrorCall instead of resuming the transfer.
                    tmi.ResetErrorCode(tag);
                    _storage.SetMessage(new DeviceAndClient(device, client), tmi.InitialInvokeId, tmi);
                    _lastInvokeId[new DeviceAndClient(device, client)] = tmi.InitialInvokeId;
                    return ProcessBlockTransfer(device, client, tmi.InitialInvokeId);
                }
                LogInfo(device, client, "Remove existing request");
                _storage.RemoveMessage(new DeviceAndClient(device, client), invokeId);
            }
            var maxBlockSize = GetMaxBlockSizeForDevice(device, client, apdu, tag);
            LogInfo(device, client, "maxBlockSize = {0}", maxBlockSize);

            try
            {
            // If Splitter.Split throws BlockTransferBlockSizeException, the catch below answers
            // the request locally with an error response of the matching service. The device is
            // not contacted in that case.
            tempArray.AddRange(Splitter.Split(apdu, maxBlockSize));
            }
            catch (BlockTransferBlockSizeException ex)
            {
                LogException(device, client, ex, ex.Message);
                CosemApdu retApdu;
                // Each request type gets a response of its own kind: buffer overflow for reads and
                // gets, write-block-unavailable for writes and sets, and temporary failure for
                // actions. The get, set and action variants reuse the request's invoke id and list
                // count. Any other type throws BlockTransferException out of Send.
                switch (apdu.Type)
                {
                    case ApduType.ReadRequest:
                        retApdu = ErrorApduMaker.ReadResponse(DataAccessResult.BufferOverflow);
                        break;
                    case ApduType.WriteRequest:
                        retApdu = ErrorApduMaker.WriteResponse(DataAccessResult.WriteBlockUnavaliable);
                        break;
                    case ApduType.GetRequest:
                        retApdu = ErrorApduMaker.GetResponse(((CosemApduLn)apdu).InvokeIdAndPriority, DataAccessResult.BufferOverflow, apdu.WithListCount());
                        break;
                    case ApduType.SetRequest:
                        retApdu = ErrorApduMaker.SetResponse(((CosemApduLn)apdu).InvokeIdAndPriority, DataAccessResult.WriteBlockUnavaliable, apdu.WithListCount());
                        break;
                    case ApduType.ActionRequest:
                        retApdu = ErrorApduMaker.ActionResponse(((CosemApduLn)apdu).InvokeIdAndPriority, ActionResult.TemporaryFailure, apdu.WithListCount());
                        break;
                    default:
                        throw new BlockTransferException("unsupported APDU type");
                }
                var tempMI = new BlockTransferStorageItem(apdu.Type, invokeId, apdu.WithListCount(), requestId, new CosemApdu[] { }, tag);
                // The item is stored already holding its result, so ProcessBlockTransfer sees it
                // as complete and returns a ReceivedCall with this synthetic response.
                tempMI.SetResult(retApdu, null, tag);
                _storage.SetMessage(new DeviceAndClient(device, client), invokeId, tempMI);
                return ProcessBlockTransfer(device, client, invokeId);
            }
            LogInfo(device, client, "Send in {0} block(s)", tempArray.Count);
            var mi = new BlockTransferStorageItem(apdu.Type, invokeId, apdu.WithListCount(), requestId, tempArray, tag);//сохраняем в случае с
            _storage.SetMessage(new DeviceAndClient(device, client), invokeId, mi);                                     //блочной передачей
            // Recording the key here lets a later timeout or empty reply for this device and
            // client find this request.
            _lastInvokeId[new DeviceAndClient(device, client)] = invokeId;
            return ProcessBlockTransfer(device, client, invokeId);
            }
        }

        /// <summary>
        /// Dispatches on the runtime type of the decision built by ProcessBlockTransfer or the
        /// entry points. Null means there is nothing to do: the request is missing or paused, or no
        /// block is left to send. The invokeId passed to DoSend is the storage key, not necessarily
        /// the invoke id inside the APDU being sent.
        /// </summary>
        private void DoCall(int device, int client, InvokeIdAndPriority invokeId, CallBase cb)
        {
            if (cb == null)
            {
                return;
            }
            var apduCb = cb as SendCall;
            if (apduCb != null)
            {
                DoSend(device, client, invokeId, apduCb.Apdu, cb.Parameter2);
                return;
            }
            var inCb = cb as ReceivedCall;
            if (inCb != null)
            {
                DoReceived(device, client, inCb.Apdu, inCb.ResponseTime, cb.Parameter2);
                return;
            }
            //Error process
            var errorCb = cb as ErrorCall;
            if (errorCb != null)
            {
                DoError(device, client, errorCb.ErrorCode, errorCb.ResponseTime, cb.Parameter2);
            }
        }

        /// <summary>
        /// Every call site in this class holds _storageLock. The checks run in a fixed order:
        /// missing item, then pause, then error, then completion, then transfer direction. The
        /// order matters because an item that has both an error and a result must report the error.
        /// </summary>
        private CallBase ProcessBlockTransfer(int device, int client, InvokeIdAndPriority invokeId)
        {
            if (!_storage.IsExists(new DeviceAndClient(device, client), invokeId))
            {
                LogWarning(device, client, "Request not found. Ignored.");
                return null;
            }
            BlockTransferStorageItem mi = _storage.GetMessage(new DeviceAndClient(device, client), invokeId);
            if (mi.IsPaused)
            {
                LogInfo(device, client, "Request is paused.");
                return null;
            }
            if (mi.ErrorCode != null)
            {
                // Errors take priority over a result, so an item marked with an error after
                // partial success is still reported as a failure.
                return new ErrorCall(mi.ErrorCode, mi.LastResponseTime, mi.SrvTag);
            }
            if (mi.IsComplete)
            {
                try
                {
                    // Joiner.Join merges all received blocks into one APDU shaped by
                    // WithListCount. Both a COSEM decoding failure and a wrong block type are
                    // reported as JoinError rather than thrown to the caller.
                    var resultApdu = Joiner.Join(mi.BlocksReceived, mi.WithListCount);
                    if (resultApdu is CosemApduLn)
                    {
                        ((CosemApduLn)resultApdu).InvokeIdAndPriority = mi.ResponseInvokeId;
                    }
                    return new ReceivedCall(resultApdu, mi.LastResponseTime, mi.SrvTag);
                }
                catch (CosemException ex)
                {
                    LogException(device, client, ex, "Join exception");
                    return new ErrorCall(BlockTransferErrors.JoinError, mi.LastResponseTime, mi.SrvTag);
                }
                catch (InvalidCastException ex)
                {
                    LogException(device, client, ex, "Join exception");
                    return new ErrorCall(BlockTransferErrors.JoinError, mi.LastResponseTime, mi.SrvTag);
                }
            }
            //Не последние транспортные блоки. Ждем получение всех блоков с сервера
            if (mi.SentBlocksCount == mi.TotalBlocksCount)
            {
                switch (mi.AType)
                {
                    case ApduType.GetRequest:
                        return new SendCall(new GetRequestNextApdu(invokeId, mi.ReceivedBlocksCount), mi.CliTag);
                    case ApduType.ActionRequest:
                        return new SendCall(new ActionRequestNextPblockApdu(invokeId, mi.ReceivedBlocksCount), mi.CliTag);
                    default:
                        return new ErrorCall(BlockTransferErrors.UnexpectedBlock, mi.LastResponseTime, mi.SrvTag);
                }
            }
            // Any other state means request blocks remain to be sent. The item is saved again
            // after GetBlockToSend so that the advanced send position persists. A null block ends
            // processing without any callback.
            var apdu = mi.GetBlockToSend();
            if (apdu == null)
            {
                return null;
            }
            _storage.SetMessage(new DeviceAndClient(device, client), invokeId, mi);
            return new SendCall(apdu, mi.CliTag);
        }

        /// <summary>
        /// These access results from the device are treated as failures of the block transfer
        /// itself. They become MeterError instead of being passed to the client as an ordinary
        /// response.
        /// </summary>
        private bool IsDeviceBtError(DataAccessResult value)
        {
            switch (value)
            {
                case DataAccessResult.OtherReason:
                case DataAccessResult.BufferOverflow:
                case DataAccessResult.WriteBlockUnknown:
                case DataAccessResult.WriteBlockUnavaliable:
                case DataAccessResult.BlockNumberInvalid:
                case DataAccessResult.BlockRetry:
                    return true;
                default:
                    return false;
            }
        }

        private void GetResponse(int device, int client, GetResponseApdu apdu, DateTime? responseTime, ref BlockTransferStorageItem mi, object tag)
        {
            // The service type of the reply must match the stored request. A get response to a set
            // request, for instance, is recorded as UnexpectedApduType.
            if (mi.AType != ApduType.GetRequest)
            {
                LogError(device, client, "Invalid APDU type: {0} on {1}", apdu.Type, mi.AType);
                mi.SetErrorCode(BlockTransferErrors.UnexpectedApduType, responseTime, tag);
                return;
            }
            switch (apdu.ASubType)
            {
                case GetResponseApdu.SubType.Normal:
                    GetResponseNormal(device, client, apdu as GetResponseNormalApdu, responseTime, ref mi, tag);
                    break;
                case GetResponseApdu.SubType.WithDatablock:
                    GetResponseWithDatablock(device, client, apdu as GetResponseWithDatablockApdu, responseTime, ref mi, tag);
                    break;
                case GetResponseApdu.SubType.WithList:
                    GetResponseWithList(device, client, apdu as GetResponseWithListApdu, responseTime, ref mi, tag);
                    break;
                default:
                    LogError(device, client, "Invalid response subtype {0}", apdu.ASubType);
                    mi.SetErrorCode(BlockTransferErrors.InvalidApduSubType, responseTime, tag);
                    break;
            }
        }

        private void SetResponse(int device, int client, SetResponseApdu apdu, DateTime? responseTime, ref BlockTransferStorageItem mi, object tag)
        {
            if (mi.AType != ApduType.SetRequest)
            {
                LogError(device, client, "Invalid APDU type: {0} on {1}", apdu.Type, mi.AType);
                mi.SetErrorCode(BlockTransferErrors.UnexpectedApduType, responseTime, tag);
                return;
            }
            switch (apdu.ASubType)
            {
                case SetResponseApdu.SubType.Normal:
                    SetResponseNormal(device, client, apdu as SetResponseNormalApdu, responseTime, ref mi, tag);
                    break;
                case SetResponseApdu.SubType.Datablock:
                    SetResponseDatablock(device, client, apdu as SetResponseDatablockApdu, responseTime, ref mi, tag);
                    break;
                case SetResponseApdu.SubType.LastDatablock:
                    SetResponseLastDatablock(device, client, apdu as SetResponseLastDatablockApdu, responseTime, ref mi, tag);
                    break;
                case SetResponseApdu.SubType.LastDatablockWithList:
                    SetResponseLastDatablockWithList(device, client, apdu as SetResponseLastDatablockWithListApdu, responseTime, ref mi, tag);
                    break;
                case SetResponseApdu.SubType.WithList:
                    SetResponseWithList(device, client, apdu as SetResponseWithListApdu, responseTime, ref mi, tag);
                    break;
                default:
                    LogError(device, client, "Invalid response subtype {0}", apdu.ASubType);
                    mi.SetErrorCode(BlockTransferErrors.InvalidApduSubType, responseTime, tag);
                    break;
            }
        }

        private void ActionResponse(int device, int client, ActionResponseApdu apdu, DateTime? responseTime, ref BlockTransferStorageItem mi, object tag)
        {
            if (mi.AType != ApduType.ActionRequest)
            {
                LogError(device, client, "Invalid APDU type: {0} on {1}", apdu.Type, mi.AType);
                mi.SetErrorCode(BlockTransferErrors.UnexpectedApduType, responseTime, tag);
                return;
            }
            switch (apdu.ASubType)
            {
                case ActionResponseApdu.SubType.Normal:
                    ActionResponseNormal(device, client, apdu as ActionResponseNormalApdu, responseTime, ref mi, tag);
                    break;
                case ActionResponseApdu.SubType.WithPblock:
                    ActionResponseWithPblock(device, client, apdu as ActionResponseWithPblockApdu, responseTime, ref mi, tag);
                    break;
                case ActionResponseApdu.SubType.WithList:
                    ActionResponseWithList(device, client, apdu as ActionResponseWithListApdu, responseTime, ref mi, tag);
                    break;
                case ActionResponseApdu.SubType.NextPblock:
                    ActionResponseNextPblock(device, client, apdu as ActionResponseNextPblockApdu, responseTime, ref mi, tag);
                    break;
                default:
                    LogError(device, client, "Invalid response subtype {0}", apdu.ASubType);
                    mi.SetErrorCode(BlockTransferErrors.InvalidApduSubType, responseTime, tag);
                    break;
            }
        }

        private void GetResponseNormal(int device, int client, GetResponseNormalApdu apdu, DateTime? responseTime, ref BlockTransferStorageItem mi, object tag)
        {
            // A negative WithListCount marks the original request as a single-item request, so the
            // normal response is passed through. For a list request, a failing normal response is
            // expanded into a with-list response built from the result and WithListCount. A
            // successful normal response to a list request is an error.
            if (IsDeviceBtError(apdu.Result.Result))
            {
                LogError(device, client, "Device block transfer error {0}", apdu.Result.Result);
                mi.SetErrorCode(BlockTransferErrors.MeterError, responseTime, tag);
                return;
            }
            if (mi.WithListCount < 0)
            {
                LogInfo(device, client, "Send direct to client");
                mi.SetResult(apdu, responseTime, tag);
                return;
            }
            if (apdu.Result.Result != DataAccessResult.Success)
            {
                var retApdu = ErrorApduMaker.GetResponseWithList(((CosemApduLn)apdu).InvokeIdAndPriority, apdu.Result.Result, mi.WithListCount);
                mi.SetResult(retApdu, responseTime, tag);
                return;
            }
            LogError(device, client, "Get response normal on get request with list");
            mi.SetErrorCode(BlockTransferErrors.UnexpectedApduSubType, responseTime, tag);
        }

        private void GetResponseWithDatablock(int device, int client, GetResponseWithDatablockApdu apdu, DateTime? responseTime, ref BlockTransferStorageItem mi, object tag)
        {
            // Server blocks must arrive in sequence starting at 1. With 2 blocks already received,
            // only block number 3 is accepted, and any other number sets UnexpectedBlockNumber.
            if (apdu.Datablock.BlockNumber != mi.ReceivedBlocksCount + 1)
            {
                LogError(device, client, "Invalid block number");
                mi.SetErrorCode(BlockTransferErrors.UnexpectedBlockNumber, responseTime, tag);
                return;
            }
            if (apdu.Datablock.Result != DataAccessResult.Success)
            {
                // A failing block result ends the transfer with a synthetic get response that
                // carries that result, discarding the blocks received so far.
                var retApdu = ErrorApduMaker.GetResponse(((CosemApduLn)apdu).InvokeIdAndPriority, apdu.Datablock.Result, mi.WithListCount);
                mi.SetResult(retApdu, responseTime, tag);
                return;
            }
            // The last-block flag decides whether ProcessBlockTransfer will see the item as
            // complete and join it, or will instead request the next block.
            if (apdu.Datablock.IsLastBlock)
            {
                mi.AddLastReceivedBlock(apdu, responseTime, tag);
            }
            else
            {
                mi.AddReceivedBlock(apdu, responseTime, tag);
            }
        }

        private void GetResponseWithList(int device, int client, GetResponseWithListApdu apdu, DateTime? responseTime, ref BlockTransferStorageItem mi, object tag)
        {
            // A with-list response is only valid for a list request, which is marked by a
            // WithListCount of zero or more.
            if (mi.WithListCount < 0)
            {
                LogError(device, client, "Get response with list on get request normal");
                mi.SetErrorCode(BlockTransferErrors.UnexpectedApduSubType, responseTime, tag);
                return;
            }
            LogInfo(device, client, "Send direct to client");
            mi.SetResult(apdu, responseTime, tag);
        }

        private void SetResponseNormal(int device, int client, SetResponseNormalApdu apdu, DateTime? responseTime, ref BlockTransferStorageItem mi, object tag)
        {
            // Follows the same three-way rule as GetResponseNormal: pass through for single
            // requests, expand failures for list requests, and treat success on a list request as
            // an error.
            if (IsDeviceBtError(apdu.Result))
            {
                LogError(device, client, "Device block transfer error {0}", apdu.Result);
                mi.SetErrorCode(BlockTransferErrors.MeterError, responseTime, tag);
                return;
            }
            if (mi.WithListCount < 0)
            {
                LogInfo(device, client, "Send direct to client");
                mi.SetResult(apdu, responseTime, tag);
                return;
            }
            if (apdu.Result != DataAccessResult.Success)
            {
                var retApdu = ErrorApduMaker.SetResponseWithList(((CosemApduLn)apdu).InvokeIdAndPriority, apdu.Result, mi.WithListCount);
                mi.SetResult(retApdu, responseTime, tag);
                return;
            }
            LogError(device, client, "Set response normal on set request with list");
            mi.SetErrorCode(BlockTransferErrors.UnexpectedApduSubType, responseTime, tag);

        }

        private void SetResponseDatablock(int device, int client, SetResponseDatablockApdu apdu, DateTime? responseTime, ref BlockTransferStorageItem mi, object tag)
        {
            // The server confirms the block just sent, so its number must equal SentBlocksCount. A
            // plain datablock confirmation when every block has already been sent is rejected,
            // because the final block expects a last-datablock response.
            if (apdu.BlockNumber != mi.SentBlocksCount)
            {
                LogError(device, client, "Invalid block number");
                mi.SetErrorCode(BlockTransferErrors.UnexpectedBlockNumber, responseTime, tag);
                return;
            }
            if (mi.SentBlocksCount == mi.TotalBlocksCount)
            {
                LogError(device, client, "UnexpectedBlock");
                mi.SetErrorCode(BlockTransferErrors.UnexpectedBlock, responseTime, tag);
                return;
            }
            // Confirming the block lets ProcessBlockTransfer hand out the next request block.
            mi.ConfirmBlock(responseTime, tag);
            LogInfo(device, client, "Send next block to server");
        }

        private void SetResponseLastDatablock(int device, int client, SetResponseLastDatablockApdu apdu, DateTime? responseTime, ref BlockTransferStorageItem mi, object tag)
        {
            if (apdu.BlockNumber != mi.SentBlocksCount)
            {
                LogError(device, client, "Invalid block number");
                mi.SetErrorCode(BlockTransferErrors.UnexpectedBlockNumber, responseTime, tag);
                return;
            }
            // The last-block confirmation is converted into a normal set response carrying the
            // device's result, so the client receives the same shape it would get without block
            // transfer.
            if (mi.WithListCount < 0)
            {
                var newApdu = new SetResponseNormalApdu(((CosemApduLn)apdu).InvokeIdAndPriority, apdu.Result);
                mi.SetResult(newApdu, responseTime, tag);
                return;
            }
            LogError(device, client, "Set response normal(block) on set request with list");
            mi.SetErrorCode(BlockTransferErrors.UnexpectedApduSubType, responseTime, tag);

        }

        private void SetResponseLastDatablockWithList(int device, int client, SetResponseLastDatablockWithListApdu apdu, DateTime? responseTime, ref BlockTransferStorageItem mi, object tag)
        {
            if (apdu.BlockNumber != mi.SentBlocksCount)
            {
                LogError(device, client, "Invalid block number");
                mi.SetErrorCode(BlockTransferErrors.UnexpectedBlockNumber, responseTime, tag);
                return;
            }
            if (mi.WithListCount < 0)
            {
                LogError(device, client, "Set response with list(block) on set request normal");
                mi.SetErrorCode(BlockTransferErrors.UnexpectedApduSubType, responseTime, tag);
                return;
            }
            // The per-item results of the last-block confirmation are repackaged as an ordinary
            // with-list set response.
            var newApdu = new SetResponseWithListApdu(((CosemApduLn)apdu).InvokeIdAndPriority, apdu.Results);
            mi.SetResult(newApdu, responseTime, tag);
        }

        private void SetResponseWithList(int device, int client, SetResponseWithListApdu apdu, DateTime? responseTime, ref BlockTransferStorageItem mi, object tag)
        {
            if (mi.WithListCount < 0)
            {
                LogError(device, client, "Set response with list on set request normal");
                mi.SetErrorCode(BlockTransferErrors.UnexpectedApduSubType, responseTime, tag);
                return;
            }
            // Accepted only after every request block has gone out. An earlier with-list reply
            // means the device answered before receiving the whole request.
            if (mi.SentBlocksCount < mi.TotalBlocksCount)
            {
                LogError(device, client, "Set response with list when block expected");
                mi.SetErrorCode(BlockTransferErrors.UnexpectedBlock, responseTime, tag);
                return;
            }
            LogInfo(device, client, "Send direct to client");
            mi.SetResult(apdu, responseTime, tag);
        }

        private void ActionResponseNormal(int device, int client, ActionResponseNormalApdu apdu, DateTime? responseTime, ref BlockTransferStorageItem mi, object tag)
        {
            // The action result is cast to DataAccessResult so that the same block-error check can
            // be applied. It then follows the same single-versus-list rules as the get and set
            // normal handlers.
            if (IsDeviceBtError((DataAccessResult)apdu.Response.Result))
            {
                LogError(device, client, "Device block transfer error {0}", apdu.Response.Result);
                mi.SetErrorCode(BlockTransferErrors.MeterError, responseTime, tag);
                return;
            }
            if (mi.WithListCount < 0)
            {
                LogInfo(device, client, "Send direct to client");
                mi.SetResult(apdu, responseTime, tag);
                return;
            }
            if (apdu.Response.Result != ActionResult.Success)
            {
                var retApdu = ErrorApduMaker.ActionResponseWithList(((CosemApduLn)apdu).InvokeIdAndPriority, apdu.Response.Result, mi.WithListCount);
                mi.SetResult(retApdu, responseTime, tag);
                return;
            }
            LogError(device, client, "Action response normal on action request with list");
            mi.SetErrorCode(BlockTransferErrors.UnexpectedApduSubType, responseTime, tag);
        }

        private void ActionResponseWithPblock(int device, int client, ActionResponseWithPblockApdu apdu, DateTime? responseTime, ref BlockTransferStorageItem mi, object tag)
        {
            // Uses the same sequencing rule as get datablocks, where the next number must be
            // ReceivedBlocksCount + 1. Unlike GetResponseWithDatablock, no per-block result is
            // checked here.
            if (apdu.Datablock.BlockNumber != mi.ReceivedBlocksCount + 1)
            {
                LogError(device, client, "Invalid block number");
                mi.SetErrorCode(BlockTransferErrors.UnexpectedBlockNumber, responseTime, tag);
                return;
            }
            if (apdu.Datablock.IsLastBlock)
            {
                LogInfo(device, client, "Last block");
                mi.AddLastReceivedBlock(apdu, responseTime, tag);
            }
            else
            {
                mi.AddReceivedBlock(apdu, responseTime, tag);
                LogInfo(device, client, "Send next block to server");
            }
        }

        private void ActionResponseWithList(int device, int client, ActionResponseWithListApdu apdu, DateTime? responseTime, ref BlockTransferStorageItem mi, object tag)
        {
            if (mi.WithListCount < 0)
            {
                LogError(device, client, "Action response with list on action request normal");
                mi.SetErrorCode(BlockTransferErrors.UnexpectedApduSubType, responseTime, tag);
                return;
            }
            // As with SetResponseWithList, a list reply is only valid once SentBlocksCount has
            // reached TotalBlocksCount.
            if (mi.SentBlocksCount < mi.TotalBlocksCount)
            {
                LogError(device, client, "Action response with list when block expected");
                mi.SetErrorCode(BlockTransferErrors.UnexpectedBlock, responseTime, tag);
                return;
            }
            LogInfo(device, client, "Send direct to client");
            mi.SetResult(apdu, responseTime, tag);
        }

        private void ActionResponseNextPblock(int device, int client, ActionResponseNextPblockApdu apdu, DateTime? responseTime, ref BlockTransferStorageItem mi, object tag)
        {
            // Acknowledges a request block sent to the server. It follows the same rules as
            // SetResponseDatablock: the number must equal SentBlocksCount, and no confirmation is
            // accepted once all blocks are sent.
            if (apdu.BlockNumber != mi.SentBlocksCount)
            {
                LogError(device, client, "Invalid block number");
                mi.SetErrorCode(BlockTransferErrors.UnexpectedBlockNumber, responseTime, tag);
                return;
            }
            if (mi.SentBlocksCount == mi.TotalBlocksCount)
            {
                LogError(device, client, "UnexpectedBlock");
                mi.SetErrorCode(BlockTransferErrors.UnexpectedBlock, responseTime, tag);
                return;
            }
            mi.ConfirmBlock(responseTime, tag);
            LogInfo(device, client, "Send next block to server");
        }

        private void ReadResponse(int device, int client, ReadResponseApdu apdu, DateTime? responseTime, ref BlockTransferStorageItem mi, object tag)
        {
            InvokeIdAndPriority invokeId = new InvokeIdAndPriority();
            if (mi.AType != ApduType.ReadRequest)
            {
                LogError(device, client, "Invalid APDU type: {0} on {1}", apdu.Type, mi.AType);
                mi.SetErrorCode(BlockTransferErrors.UnexpectedApduType, responseTime, tag);
                return;
            }
            // A read reply without block data is final and goes to the client as is. Block replies
            // are checked against SentBlocksCount, unlike get replies, which are compared to
            // ReceivedBlocksCount + 1.
            if (!apdu.IsBlockApdu())
            {
                LogInfo(device, client, "Send direct to client");
                mi.SetResult(apdu, responseTime, tag);

            }
            else
            {
                var dblocReult = apdu.Specification[0].ADataBlockResult;
                if (dblocReult.BlockNumber != mi.SentBlocksCount)
                {
                    _storage.RemoveMessage(new DeviceAndClient(device, client), invokeId);//Если было прерывание и причем с опрсом высокого приоритета
                    LogError(device, client, "Invalid block number");
                    mi.SetErrorCode(BlockTransferErrors.UnexpectedBlockNumber, responseTime, tag);
                    return;
                }
                // The last block completes the item for joining. Otherwise the block is added, and
                // ProcessBlockTransfer continues the exchange.
                if (dblocReult.IsLastBlock)
                {
                    LogInfo(device, client, "Last block");
                    mi.AddLastReceivedBlock(apdu, responseTime, tag);
                }
                else
                {
                    mi.AddReceivedBlock(apdu, responseTime, tag);
                    LogInfo(device, client, "Send next block to server");
                }
            }
        }

        private void WriteResponse(int device, int client, WriteResponseApdu apdu, DateTime? responseTime, ref BlockTransferStorageItem mi, object tag)
        {
            InvokeIdAndPriority invokeId = new InvokeIdAndPriority();
            if (mi.AType != ApduType.WriteRequest)
            {
                LogError(device, client, "Invalid APDU type: {0} on {1}", apdu.Type, mi.AType);
                mi.SetErrorCode(BlockTransferErrors.UnexpectedApduType, responseTime, tag);
                return;
            }
            // A write reply without block data is the final answer. A block reply must carry
            // SentBlocksCount as its number.
            if (!apdu.IsBlockApdu())
            {
                LogInfo(device, client, "Send direct to client");
                mi.SetResult(apdu, responseTime, tag);

            }
            else
            {
                if (apdu.Specification[0].BlockNumber != mi.SentBlocksCount)
                {
                    _storage.RemoveMessage(new DeviceAndClient(device, client), invokeId); //Если было прерывание и причем с опрсом высокого приоритета
                    LogError(device, client, "Invalid block number");
                    mi.SetErrorCode(BlockTransferErrors.UnexpectedBlockNumber, responseTime, tag);
                    return;
                }
                LogInfo(device, client, "Send next block to server");
            }
        }

        private void CosemOpenResponse(int device, int client, CosemOpenResponseApdu apdu, DateTime? responseTime, ref BlockTransferStorageItem mi, object tag)
        {
            // Association open and release replies are passed to the client unchanged, with no
            // block handling.
            LogInfo(device, client, "Send direct to client");
            mi.SetResult(apdu, responseTime, tag);
        }

        private void CosemReleaseResponse(int device, int client, CosemReleaseResponseApdu apdu, DateTime? responseTime, ref BlockTransferStorageItem mi, object tag)
        {
            LogInfo(device, client, "Send direct to client");
            mi.SetResult(apdu, responseTime, tag);
        }

        /// <summary>
        /// Ciphered APDUs are not decoded or reassembled here. They are handed to the client as
        /// received.
        /// </summary>
        private void GloResponse(int device, int client, CosemApdu apdu, DateTime? responseTime, ref BlockTransferStorageItem mi, object tag)
        {
            LogInfo(device, client, "Send direct to client");
            mi.SetResult(apdu, responseTime, tag);
        }

        /// <summary>
        /// Отправить запрос
        /// </summary>
        /// <param name="device">id устройства</param>
        /// <param name="client">id клиента</param>
        /// <param name="invokeId">Invoke id</param>
        /// <param name="apdu">APDU</param>
        /// <param name="tag"></param>
        protected abstract void DoSend(int device, int client, InvokeIdAndPriority invokeId, CosemApdu apdu, object tag);

        /// <summary>
        /// Получить сообщение. Это основной результат
        /// </summary>
        /// <param name="device">id устройства</param>
        /// <param name="client">id клиента</param>
        /// <param name="apdu">APDU</param>
        /// <param name="responseTime">Время </param>
        /// <param name="tag"></param>
        protected abstract void DoReceived(int device, int client, CosemApdu apdu, DateTime? responseTime, object tag);

        /// <summary>
        /// Получить сообщение об ошибке.
        /// </summary>
        /// <param name="device">id устройства</param>
        /// <param name="client">id клиента</param>
        /// <param name="errorCode">Код ошибки</param>
        /// <param name="responseTime">Время получения ошибки</param>
        /// <param name="tag"></param>
        protected abstract void DoError(int device, int client, Enum errorCode, DateTime? responseTime, object tag);

        /// <summary>
        /// Получить размер блока
        /// </summary>
        /// <param name="device">id устройства</param>
        /// <param name="client">id клиента</param>
        /// <param name="apdu">APDU</param>
        /// <param name="tag"></param>
        /// <returns></returns>
        protected abstract int GetMaxBlockSizeForDevice(int device, int client, CosemApdu apdu, object tag);

        #region Debug

        /// <summary>
        /// The logging hooks do nothing by default. Subclasses override them to record the messages
        /// and arguments passed in.
        /// </summary>
        protected virtual void LogInfo(int? device, int? client, string message, params object[] args)
        {
        }
        protected virtual void LogWarning(int? device, int? client, string message, params object[] args)
        {
        }
        protected virtual void LogError(int? device, int? client, string message, params object[] args)
        {
        }
        protected virtual void LogException(int? device, int? client, Exception ex, string message, params object[] args)
        {
        }

        #endregion

        #region Internal classes

        /// <summary>
        /// Describes the single next action chosen under the lock. Parameter2 carries the tag
        /// passed on to the callback: the item's CliTag for sends, and SrvTag for results and
        /// errors.
        /// </summary>
        private abstract class CallBase
        {
            private readonly object _tag;

            protected CallBase(object tag)
            {
                _tag = tag;
            }

            public object Parameter2
            {
                get { return _tag; }
            }
        }

        /// <summary>
        /// Tells DoCall to transmit this APDU through DoSend.
        /// </summary>
        private class SendCall : CallBase
        {
            private readonly CosemApdu _apdu;

            public SendCall(CosemApdu apdu, object tag)
                : base(tag)
            {
                _apdu = apdu;
            }

            public CosemApdu Apdu
            {
                get { return _apdu; }
            }
        }

        /// <summary>
        /// Tells DoCall to deliver a finished response, together with its response time, through
        /// DoReceived.
        /// </summary>
        private class ReceivedCall : CallBase
        {
            private readonly CosemApdu _apdu;
            private readonly DateTime? _responseTime;

            public ReceivedCall(CosemApdu apdu, DateTime? responseTime, object tag)
                : base(tag)
            {
                _apdu = apdu;
                _responseTime = responseTime;
            }
            public CosemApdu Apdu
            {
                get { return _apdu; }
            }
            public DateTime? ResponseTime
            {
                get { return _responseTime; }
            }
        }

        /// <summary>
        /// Tells DoCall to report a failure through DoError.
        /// </summary>
        private class ErrorCall : CallBase
        {
            private readonly Enum _errorCode;
            private readonly DateTime? _responseTime;

            public ErrorCall(Enum errorCode, DateTime? responseTime, object tag)
                : base(tag)
            {
                _errorCode = errorCode;
                _responseTime = responseTime;
            }

            public Enum ErrorCode
            {
                get { return _errorCode; }
            }
            public DateTime? ResponseTime
            {
                get { return _responseTime; }
            }
        }

        #endregion
    }
}
