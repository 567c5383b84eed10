/*
 * Drives an image transfer over COSEM for one device. Each public call builds a Get, Action or Set
 * request APDU, stores its callback in a slot for that callback shape and sends the request
 * through the request manager. The manager's OnResponse and OnError events route each reply back
 * to the matching Processing method and callback. A weight counter under a lock limits the work in
 * flight: each block transfer takes one unit, every other call takes the whole capacity, and
 * responses release it. Stop clears the counter and the callbacks, and Cleanup detaches the event
 * handlers that the constructor attached.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Add.Common.Utilities;
using SelraNix;
using DorlaNex.Common.Types;

namespace Add.Transfering
{
    internal class ImageTransferCosem
    {
        /// <summary>
        /// Class id placed in every attribute and method descriptor that this class builds for the
        /// image transfer object.
        /// </summary>
        private const UInt16 IMAGE_TRANSFER_CLASS_ID = 18;
        /// <summary>
        /// Weight one block transfer takes from the capacity, so up to simultaneousBlocksCount
        /// blocks can be in flight at once.
        /// </summary>
        private const Int32 BLOCK_TRANSFER_WEIGHT = 1;
        private const Int32 DEFAULT_TAG = -1;

        /// <summary>
        /// Logical name of the image transfer object, shared by every Get and Action APDU built
        /// here.
        /// </summary>
        private readonly static Byte[] _imageTransferDefaultLn = { 0x00, 0x00, 0x2C, 0x00, 0x00, 0xFF };

        /// <summary>
        /// Guards only _currentOperationsWeight; the request type and the callback slots are plain
        /// fields that are read and written without this lock.
        /// </summary>
        private readonly Object _syncRoot = new Object();
        private readonly IImageTransferRequestManager _requestManager;
        private readonly IImageTransferLogger _logger;
        private readonly InternalDeviceId _device;
        private readonly Byte _priority;
        private readonly Boolean _broadcastBlockTransferEnabled;
        private readonly Byte _clientId;
        /// <summary>
        /// Set by each Get and Action call and read when the reply arrives to choose the callback;
        /// SetExecutionTime leaves it unchanged, because Set replies are dispatched by APDU type
        /// instead.
        /// </summary>
        private RequestType _requestType;

        /// <summary>
        /// One slot per callback shape: a new call overwrites its slot, so only the latest caller
        /// of each shape is notified, and Stop nulls them all.
        /// </summary>
        private Action<UInt32> _currentUintAction;
        private Action<ActionResult> _currentResultAction;
        private Action<image_transfer_status> _currentImageTransferStatusAction;
        private Action<Boolean> _currentBoolAction;
        private Action<UInt32, Boolean> _currentUintBoolAction;
        private Action<image_to_activate_info> _currentImageActivateInfoAction;
        private Action<IEnumerable<Byte>> _currentListByteAction;

        /// <summary>
        /// Units of capacity now in use, touched only under _syncRoot; zero means nothing is
        /// awaited, which ResponseIsUnexpected uses to drop stray replies.
        /// </summary>
        private Int32 _currentOperationsWeight;
        /// <summary>
        /// Capacity taken from simultaneousBlocksCount. For example, with 4, four blocks can be
        /// outstanding, while a Get needs the counter at 0 and then takes all 4 units.
        /// </summary>
        private readonly Int32 _maxOperationsWeight;


        /// <summary>
        /// Checks the manager and logger for null, then subscribes to the manager's response and
        /// error events; Cleanup removes this subscription.
        /// </summary>
        public ImageTransferCosem(InternalDeviceId device,
            IImageTransferRequestManager requestManager,
            IImageTransferLogger logger,
            Byte priority,
            Boolean broadcastBlockTransferEnabled,
            Byte clientId,
            Int32 simultaneousBlocksCount)
        {
            if (requestManager == null) { throw new ArgumentNullException("requestManager"); }
            if (logger == null) { throw new ArgumentNullException("logger"); }

            _device = device;
            _priority = priority;
            _logger = logger;
            _requestManager = requestManager;
            _broadcastBlockTransferEnabled = broadcastBlockTransferEnabled;
            _clientId = clientId;
            _maxOperationsWeight = simultaneousBlocksCount;

            _requestManager.OnResponse += RequestManager_OnResponse;
            _requestManager.OnError += RequestManager_OnError;
        }

        /// <summary>
        /// Writes the activation time with a Set request; the reply arrives as SetResponseNormal or
        /// SetResponseWithList and reaches the bool callback with true only when the write
        /// succeeded.
        /// </summary>
        public virtual void SetExecutionTime(DateTime dt, Boolean needtoSetScript, Action<Boolean> a)
        {
            CheckIfBusy(_maxOperationsWeight);

            _currentBoolAction = a;
            var apdu = CreateApduToScheduleActivation(dt, needtoSetScript);
            _logger.WriteInfo("Sending ActivationSchedule to device: {0}", apdu);
            SendRequest(apdu, DEFAULT_TAG);
        }

        /// <summary>
        /// Reads the attribute whose id is the enum value (2) and passes it to the callback as an
        /// unsigned 32-bit value through Processing(GetDataResult).
        /// </summary>
        public virtual void Get_image_block_size(Action<UInt32> a)
        {
            CheckIfBusy(_maxOperationsWeight);

            _currentUintAction = a;
            _requestType = RequestType.image_block_size;

            var apdu = CreateGetApdu(_requestType);

            _logger.WriteInfo("Sending Apdu to device: {0}", apdu);
            SendRequest(apdu, DEFAULT_TAG);
        }

        /// <summary>
        /// The callback receives the attribute's bit string value as a byte sequence.
        /// </summary>
        public virtual void Get_image_transferred_blocks_status(Action<IEnumerable<Byte>> a)
        {
            CheckIfBusy(_maxOperationsWeight);

            _currentListByteAction = a;
            _requestType = RequestType.image_transferred_blocks_status;

            var apdu = CreateGetApdu(_requestType);
            _logger.WriteInfo("Sending Apdu to device: {0}", apdu);
            SendRequest(apdu, DEFAULT_TAG);
        }

        public virtual void Get_image_first_not_transferred_block_number(Action<UInt32> a)
        {
            CheckIfBusy(_maxOperationsWeight);

            _currentUintAction = a;
            _requestType = RequestType.image_first_not_transferred_block_number;

            var apdu = CreateGetApdu(_requestType);
            _logger.WriteInfo("Sending Apdu to device: {0}", apdu);
            SendRequest(apdu, DEFAULT_TAG);
        }

        public virtual void Get_image_transfer_enabled(Action<Boolean> a)
        {
            CheckIfBusy(_maxOperationsWeight);

            _currentBoolAction = a;
            _requestType = RequestType.image_transfer_enabled;

            var apdu = CreateGetApdu(_requestType);
            _logger.WriteInfo("Sending Apdu to device: {0}", apdu);
            SendRequest(apdu, DEFAULT_TAG);
        }

        /// <summary>
        /// resetLastSuccessfullReceiveTime is only passed on to the request manager's Send
        /// overload.
        /// </summary>
        public virtual void Get_image_transfer_status(Action<image_transfer_status> a, Boolean resetLastSuccessfullReceiveTime)
        {
            CheckIfBusy(_maxOperationsWeight);

            _currentImageTransferStatusAction = a;
            _requestType = RequestType.image_transfer_status;

            var apdu = CreateGetApdu(_requestType);
            _logger.WriteInfo("Sending Apdu to device: {0}", apdu);
            SendRequest(apdu, DEFAULT_TAG, resetLastSuccessfullReceiveTime);
        }

        public virtual void Get_image_to_activate_info(Action<image_to_activate_info> a)
        {
            CheckIfBusy(_maxOperationsWeight);

            _currentImageActivateInfoAction = a;
            _requestType = RequestType.image_to_activate_info;

            var apdu = CreateGetApdu(_requestType);
            _logger.WriteInfo("Sending Apdu to device: {0}", apdu);
            SendRequest(apdu, DEFAULT_TAG);
        }

        /// <summary>
        /// Invokes method 1 with a structure of identifier then size; the callback gets true only
        /// for ActionResult.success.
        /// </summary>
        public virtual void Action_image_transfer_initiate(image_transfer_initiate data, Action<Boolean> a)
        {
            CheckIfBusy(_maxOperationsWeight);

            _currentBoolAction = a;
            _requestType = RequestType.image_transfer_initiate;

            var inoveData =
                InitStructureData(data.image_identifier, data.image_size);

            var apdu = CreateActionApdu(_requestType, inoveData);
            _logger.WriteInfo("Sending Apdu to device: {0}", apdu);
            SendRequest(apdu, DEFAULT_TAG);
        }

        /// <summary>
        /// Takes a single unit so that several blocks can overlap; the block number travels as the
        /// request tag and comes back in the response, so the callback can report which block
        /// finished.
        /// </summary>
        public virtual void Action_image_block_transfer(image_block data, Action<UInt32, Boolean> a)
        {
            CheckIfBusy(BLOCK_TRANSFER_WEIGHT);

            _currentUintBoolAction = a;
            _requestType = RequestType.image_block_transfer;

            var inoveData =
                InitStructureData(data.image_block_number, data.image_block_value);

            var apdu = CreateActionApdu(_requestType, inoveData);

            if (_broadcastBlockTransferEnabled)
            {
                // In broadcast mode the request is marked unconfirmed and sent through
                // SendBroadcast, and a later null response APDU counts as success. This path has
                // no try/catch, so a manager exception reaches the caller.
                apdu.InvokeIdAndPriority.IsConfirmed = false;
                _logger.WriteInfo("Sending broadcast Apdu: {0}", apdu);
                _requestManager.SendBroadcast(apdu, _priority, (Int32)data.image_block_number);
            }
            else
            {
                _logger.WriteInfo("Sending Apdu to device: {0}", apdu);
                SendRequest(apdu, (Int32)data.image_block_number);
            }
        }

        public virtual void Action_image_verify(Action<ActionResult> a)
        {
            CheckIfBusy(_maxOperationsWeight);

            _currentResultAction = a;
            _requestType = RequestType.image_verify;

            // The verify action is invoked with integer 0 as its parameter.
            var invokeData = new Data(Data.Tag.integer, 0);

            var apdu = CreateActionApdu(_requestType, invokeData);
            _logger.WriteInfo("Sending Apdu to device: {0}", apdu);
            SendRequest(apdu, DEFAULT_TAG);
        }


        public virtual void Action_image_activate(Action<ActionResult> a)
        {
            CheckIfBusy(_maxOperationsWeight);

            _currentResultAction = a;
            _requestType = RequestType.image_activate;

            var invokeData = new Data(Data.Tag.integer, 0);

            var apdu = CreateActionApdu(_requestType, invokeData);
            _logger.WriteInfo("Sending Apdu to device: {0}", apdu);
            // Unlike verify, activation passes true for resetLastSuccessfullReceiveTime to the
            // manager.
            SendRequest(apdu, DEFAULT_TAG, true);
        }

        /// <summary>
        /// Static, so it can be used without an instance; the enum value becomes the attribute id,
        /// so image_transfer_status gives attribute 6.
        /// </summary>
        public static CosemApduLn CreateGetApdu(RequestType attributeId)
        {
            var priority = new InvokeIdAndPriority(0x00, true, false);
            var attributeDescriptor = new AttributeDescriptor(IMAGE_TRANSFER_CLASS_ID,
                                                              _imageTransferDefaultLn,
                                                              (SByte)attributeId);
            var attributeDescriptorWithSelection = new AttributeDescriptorWithSelection(attributeDescriptor);

            var result = new GetRequestNormalApdu(priority, attributeDescriptorWithSelection);
            return result;
        }

        public static CosemApduLn CreateActionApdu(RequestType requestType, Data invokeData)
        {
            SByte methodId;

            // Maps the four action types to method ids 1 to 4; any Get-only type, such as
            // image_block_size, throws.
            switch (requestType)
            {
                case RequestType.image_transfer_initiate:
                    methodId = 1;
                    break;
                case RequestType.image_block_transfer:
                    methodId = 2;
                    break;
                case RequestType.image_verify:
                    methodId = 3;
                    break;
                case RequestType.image_activate:
                    methodId = 4;
                    break;
                default:
                    throw new InvalidOperationException(
                        String.Format("RequestType {0} is invalid for action", requestType));
            }

            var priority = new InvokeIdAndPriority(0x00, true, false);
            var methodDescriptor =
                new MethodDescriptor(IMAGE_TRANSFER_CLASS_ID, _imageTransferDefaultLn, methodId);

            var result = new ActionRequestNormalApdu(priority, methodDescriptor, invokeData);

            return result;
        }

        /// <summary>
        /// Only these two results count as access denied; every other failure goes through the
        /// normal error path.
        /// </summary>
        private Boolean IsAccessDeniedResult(DataAccessResult result)
        {
            return ((result == DataAccessResult.scope_of_access_violated) || (result == DataAccessResult.read_write_denied));
        }

        private Boolean IsAccessDeniedResult(ActionResult result)
        {
            return ((result == ActionResult.scope_of_access_violated) || (result == ActionResult.read_write_denied));
        }

        private void Processing(ActionResult result, Int32 tag)
        {
            _logger.WriteInfo("Received data for RequestType {0} {1}", _requestType, result);

            // An access-denied result ends the whole operation: the counter goes to 0, a
            // non-resumable error is raised and no callback runs. Other failures still reach the
            // callback, as false or as the raw result.
            if ((result != ActionResult.success) && IsAccessDeniedResult(result))
            {
                lock (_syncRoot)
                {
                    _currentOperationsWeight = 0;
                }

                var error = String.Format("Access denied: you do not have the rights to upgrade the meter ({0})", result);
                _logger.WriteError(error);
                RaiseOnError(error, false);
                return;
            }

            // The callbacks are read before the counter is released below, so a call that starts
            // once capacity frees up cannot swap in its own callback first.
            var currentResultAction = _currentResultAction;
            var currentBoolAction = _currentBoolAction;
            var currentBoolUintAction = _currentUintBoolAction;

            lock (_syncRoot)
            {
                // A block reply frees only its own unit, so a counter of 3 becomes 2; every other
                // action held the whole capacity, so the counter resets to 0.
                _currentOperationsWeight = _requestType == RequestType.image_block_transfer ? _currentOperationsWeight - 1 : 0;
            }

            switch (_requestType)
            {
                case RequestType.image_verify:
                case RequestType.image_activate:
                    currentResultAction(result);
                    break;
                case RequestType.image_block_transfer:
                    currentBoolUintAction((UInt32)tag, (result == ActionResult.success));
                    break;
                case RequestType.image_transfer_initiate:
                    currentBoolAction(result == ActionResult.success);
                    break;
                default:
                    throw new NotImplementedException(string.Format("Not valid RequestType {0}", _requestType));
            }
        }

        private void Processing(GetDataResult data)
        {
            _logger.WriteInfo("Received data for RequestType {0} {1}", _requestType, data.ToString());

            // Any non-success result resets the counter and raises a non-resumable error; the
            // message names access denial only for the two results IsAccessDeniedResult accepts.
            if (data.Result != DataAccessResult.success)
            {
                lock (_syncRoot)
                {
                    _currentOperationsWeight = 0;
                }

                var errorMessage = IsAccessDeniedResult(data.Result)
                                       ? String.Format("Access denied: you do not have the rights to upgrade the meter ({0})", data.Result)
                                       : String.Format("Error on DataReceived {0}", data.Result);

                _logger.WriteError(errorMessage);
                RaiseOnError(errorMessage, false);
                return;
            }

            var currentUintAction = _currentUintAction;
            var currentListByteAction = _currentListByteAction;
            var currentImageActivateInfoAction = _currentImageActivateInfoAction;
            var currentBoolAction = _currentBoolAction;
            var currentImageTransferStatusAction = _currentImageTransferStatusAction;

            lock (_syncRoot)
            {
                _currentOperationsWeight = 0;
            }

            try
            {
                switch (_requestType)
                {
                    case RequestType.image_block_size:
                    case RequestType.image_first_not_transferred_block_number:
                        currentUintAction(data.Value.DoubleLongUnsigned);
                        break;
                    case RequestType.image_transferred_blocks_status:
                        currentListByteAction(data.Value.BitString);
                        break;
                    case RequestType.image_to_activate_info:
                        // Requires an array whose first element is a structure with at least three
                        // fields; only that first entry is used, read as a number followed by two
                        // octet strings.
                        if ((data.Value.CosemTag == Data.Tag.array) && (data.Value.Array.Count > 0 && data.Value.Array[0].CosemTag == Data.Tag.structure && data.Value.Array[0].Structure.Count > 2))
                        {
                            var imageToActivateInfo = new image_to_activate_info(data.Value.Array[0].Structure[0].DoubleLongUnsigned,
                                                                                 data.Value.Array[0].Structure[1].OctetString.ToArray(),
                                                                                 data.Value.Array[0].Structure[2].OctetString.ToArray());

                            currentImageActivateInfoAction(imageToActivateInfo);
                        }
                        else
                        {
                            var errMes = String.Format("Response for RequestType {0} is invalid", _requestType);
                            _logger.WriteError(errMes);
                            // This error is resumable and no callback fires; the counter was
                            // already released above.
                            RaiseOnError(errMes, true);
                        }
                        break;
                    case RequestType.image_transfer_enabled:
                        currentBoolAction(data.Value.Boolean);
                        break;
                    case RequestType.image_transfer_status:
                        currentImageTransferStatusAction((image_transfer_status)data.Value.Enum);
                        break;
                    default:
                        throw new NotImplementedException(string.Format("Not valid RequestType {0}", _requestType));
                }
            }
            catch (CosemException coex)
            {
                // A CosemException thrown while reading the value is raised with the default
                // canResume of true.
                _logger.WriteError("Error on Receive GetResponse {0}", data.ToString());
                RaiseOnError(String.Format("Error on Receive GetResponse for RequestType {0} - {1}", _requestType, coex.Message));
            }
        }

        /// <summary>
        /// Both forms write attribute 4 of a class 22 object with the time. When needtoSetScript is
        /// true, attribute 2 is set with the script data in the same list request, and the order of
        /// the descriptors matches the order of listToSet.
        /// </summary>
        private CosemApduLn CreateApduToScheduleActivation(DateTime executionDt, Boolean needtoSetScript)
        {
            var priority = new InvokeIdAndPriority(0x00, true, false);

            var dataActivationSchedulerByteArray = new Byte[] { 0, 0, 0x0F, 0, 2, 255 };

            if (needtoSetScript)
            {
                var attributeDescriptorsWithSelections =
                    new List<AttributeDescriptorWithSelection>
                        {
                            new AttributeDescriptorWithSelection(new AttributeDescriptor(22, dataActivationSchedulerByteArray, 2)),
                            new AttributeDescriptorWithSelection(new AttributeDescriptor(22, dataActivationSchedulerByteArray, 4)),
                        };

                var listToSet = new List<Data> { GetExecutedScriptData(), GetExecutionTimeData(executionDt) };

                return new SetRequestWithListApdu(priority, attributeDescriptorsWithSelections, listToSet);
            }

            var attributeDescriptorWithSelection = new AttributeDescriptorWithSelection(new AttributeDescriptor(22, dataActivationSchedulerByteArray, 4));

            return new SetRequestNormalApdu(priority, attributeDescriptorWithSelection, GetExecutionTimeData(executionDt));

        }

        public event EventHandler<ErrorEventArgs> OnError;

        /// <summary>
        /// Copies the handler before the null check, so an unsubscribe between the check and the
        /// call cannot cause a null call; the sender is null and canResume defaults to true.
        /// </summary>
        private void RaiseOnError(String message, Boolean canResume = true)
        {
            var error = OnError;
            if (error == null)
            {
                return;
            }
            error(null, new ErrorEventArgs(message, canResume));
        }

        /// <summary>
        /// Manager exceptions are logged and turned into a resumable OnError instead of
        /// propagating; the weight taken by CheckIfBusy is not released here.
        /// </summary>
        private void SendRequest(CosemApduLn apdu, Int32 tag)
        {
            try
            {
                _requestManager.Send(_device, apdu, _priority, _clientId, tag);
            }
            catch (ImageTransferRequestManagerException exc)
            {
                _logger.WriteError("SendRequest {0}", exc);
                RaiseOnError(exc.Message);
            }
        }

        private void SendRequest(CosemApduLn apdu, Int32 tag, Boolean resetLastSuccessfullReceiveTime)
        {
            try
            {
                _requestManager.Send(_device, apdu, _priority, _clientId, tag, resetLastSuccessfullReceiveTime);
            }
            catch (ImageTransferRequestManagerException exc)
            {
                _logger.WriteError("SendRequest {0}", exc);
                RaiseOnError(exc.Message);
            }
        }

        /// <summary>
        /// The check and the increment share one lock, so the reservation is atomic, and nothing is
        /// reserved when the call would exceed capacity. For example, with max 4 and counter 3, a
        /// block of weight 1 fits and makes 4, while a Get of weight 4 throws.
        /// </summary>
        private void CheckIfBusy(Int32 operationWeight)
        {
            var isBusy = false;
            lock (_syncRoot)
            {
                if (_currentOperationsWeight + operationWeight > _maxOperationsWeight)
                {
                    isBusy = true;
                }
                else
                {
                    _currentOperationsWeight += operationWeight;
                }
            }

            if (isBusy)
            {
                _logger.WriteError("ImageTransferCosem is busy");
                throw new InvalidOperationException("ImageTransferCosem is busy");
            }
        }

        /// <summary>
        /// Field order follows parameter order. This overload puts the number before the bytes, as
        /// a block transfer sends block number then block value, and the other overload puts the
        /// bytes first for initiate. The bytes are copied into a new list.
        /// </summary>
        public static Data InitStructureData(UInt32 doubleLongUnsigned, IEnumerable<Byte> octetString)
        {
            var dataArray = new List<Data>();

            dataArray.Add(new Data(Data.Tag.double_long_unsigned, doubleLongUnsigned));
            dataArray.Add(new Data(Data.Tag.octet_string, new List<Byte>(octetString)));

            var result = new Data(Data.Tag.structure, dataArray);
            return result;
        }
        public static Data InitStructureData(IEnumerable<Byte> octetString, UInt32 doubleLongUnsigned)
        {
            var dataArray = new List<Data>();

            dataArray.Add(new Data(Data.Tag.octet_string, new List<Byte>(octetString)));
            dataArray.Add(new Data(Data.Tag.double_long_unsigned, doubleLongUnsigned));

            var result = new Data(Data.Tag.structure, dataArray);
            return result;
        }

        /// <summary>
        /// Builds an array of one structure holding time then date, both taken from executionDt.
        /// </summary>
        private static Data GetExecutionTimeData(DateTime executionDt)
        {
            var cosemDate = new CosemDate(executionDt);
            var cosemTime = new CosemTime(executionDt.TimeOfDay);
            var inner = new List<Data> { new Data(Data.Tag.time, cosemTime), new Data(Data.Tag.date, cosemDate) };

            var tmpData = new Data(Data.Tag.structure, inner);

            var outer = new List<Data> { tmpData };
            var execTime = new Data(Data.Tag.array, outer);

            return execTime;
        }

        /// <summary>
        /// Builds the fixed structure written to attribute 2: an octet string and a long_unsigned
        /// value, both constants.
        /// </summary>
        private static Data GetExecutedScriptData()
        {
            var dataExecutedScriptByteArray = new Byte[] { 0, 0, 10, 0, 1, 255 };

            var data1 = new List<Data> { new Data(Data.Tag.octet_string, dataExecutedScriptByteArray), new Data(Data.Tag.long_unsigned, (UInt16)604) };
            var structure = new Data(Data.Tag.structure, data1);
            return structure;
        }

        /// <summary>
        /// Resets the counter, so later replies are dropped as unexpected, and nulls every
        /// callback; the event subscription stays until Cleanup.
        /// </summary>
        public void Stop()
        {
            lock (_syncRoot)
            {
                _currentOperationsWeight = 0;
            }

            _currentUintAction = null;
            _currentResultAction = null;
            _currentImageTransferStatusAction = null;
            _currentBoolAction = null;
            _currentImageActivateInfoAction = null;
            _currentListByteAction = null;
            _currentUintBoolAction = null;
        }

        public void Cleanup()
        {
            _requestManager.OnResponse -= RequestManager_OnResponse;
            _requestManager.OnError -= RequestManager_OnError;
        }

        /// <summary>
        /// Returns true when nothing is outstanding (counter 0). With resetWeightCounter set, an
        /// awaited error also releases all capacity, even when several blocks were in flight.
        /// </summary>
        private Boolean ResponseIsUnexpected(bool resetWeightCounter)
        {
            var expected = false;
            lock (_syncRoot)
            {
                if (_currentOperationsWeight == 0)
                {
                    expected = true;
                }
                else if (resetWeightCounter)//If we are waiting error, reset counter
                {
                    _currentOperationsWeight = 0;
                }
            }

            return expected;
        }

        /// <summary>
        /// Returns true only if every result is success, and an empty result list also gives true;
        /// the counter is reset before the bool callback runs.
        /// </summary>
        private void ProcessSetResponseWithList(SetResponseWithListApdu apdu)
        {
            var allSucceeded = true;
            var sb = new StringBuilder();

            foreach (var dataAccessResult in apdu.Results)
            {
                if (dataAccessResult != DataAccessResult.success)
                {
                    allSucceeded = false;
                }
                sb.AppendFormat("{0} ", dataAccessResult);
            }

            _logger.WriteInfo("SetResponseWithList results received: {0}", sb);

            lock (_syncRoot)
            {
                _currentOperationsWeight = 0;
            }

            _currentBoolAction.Invoke(allSucceeded);
        }

        /// <summary>
        /// Errors that arrive while nothing is awaited are dropped; otherwise ResponseIsUnexpected
        /// has already reset the counter, and the error is raised as resumable.
        /// </summary>
        private void RequestManager_OnError(object sender, ErrorEventArgs e)
        {
            _logger.WriteInfo("Error received from RequestManger: {0}", e.Message);

            if (ResponseIsUnexpected(true))
            {
                _logger.WriteWarning("Error from RequestManager ignored because it is not expected");
                return;
            }

            RaiseOnError(e.Message, true);
        }

        private void RequestManager_OnResponse(object sender, ResponseEventArgs e)
        {
            if (ResponseIsUnexpected(false))
            {
                _logger.WriteWarning("Response from RequestManager ignored, because it is not expected.");
                return;
            }

            // A null APDU is expected for broadcast block sends and counts as success for the
            // block in e.Tag; without broadcast it is raised as an error.
            if (e.ResponseApdu == null)
            {
                if (_broadcastBlockTransferEnabled)
                {
                    Processing(ActionResult.success, e.Tag);
                }
                else
                {
                    RaiseOnError("Received null from RequestManager");
                }
                return;
            }

            _logger.WriteInfo("Response received from RequestManger:{0}{1}", Environment.NewLine, e.ResponseApdu);

            if (e.ResponseApdu is GetResponseNormalApdu)
            {
                var responseApdu = e.ResponseApdu as GetResponseNormalApdu;
                Processing(responseApdu.Result);
            }
            else if (e.ResponseApdu is ActionResponseNormalApdu)
            {
                var responseApdu = e.ResponseApdu as ActionResponseNormalApdu;
                Processing(responseApdu.Response.Result, e.Tag);
            }
            else if (e.ResponseApdu is SetResponseNormalApdu)
            {
                // Releases the capacity, then reports success to the bool callback that
                // SetExecutionTime stored.
                var responseApdu = e.ResponseApdu as SetResponseNormalApdu;
                _logger.WriteInfo("Received data for SetResponse {0}", responseApdu.Result);

                lock (_syncRoot)
                {
                    _currentOperationsWeight = 0;
                }

                _currentBoolAction.Invoke(responseApdu.Result == DataAccessResult.success);
            }
            else if (e.ResponseApdu is SetResponseWithListApdu)
            {
                ProcessSetResponseWithList((SetResponseWithListApdu)e.ResponseApdu);
            }
            else
            {
                // Any other APDU type raises a resumable error and leaves the counter held.
                var message = "APDU is not GetResponse, SetResponse or ActionResponse";
                _logger.WriteWarning(message);
                RaiseOnError(message);
                return;
            }
        }

        /// <summary>
        /// Get members carry their attribute ids and action members the matching method ids 1 to 4;
        /// the two groups reuse the same numbers, so a numeric value alone does not tell them
        /// apart.
        /// </summary>
        internal enum RequestType
        {
            image_block_size = 2,
            image_transferred_blocks_status = 3,
            image_first_not_transferred_block_number = 4,
            image_transfer_enabled = 5,
            image_transfer_status = 6,
            image_to_activate_info = 7,
            image_transfer_initiate = 1,
            image_block_transfer = 2,
            image_verify = 3,
            image_activate = 4
        }
    }
}
