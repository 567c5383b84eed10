/*
 * Drives a firmware image update on one device through an asynchronous request object,
 * ImageTransferCosem. The sequence is: confirm transfer is enabled, read the block size,
 * optionally check the image against the device passport or PLM, initiate, send blocks, find and
 * resend missing blocks, verify, compare the image info the device reports, then activate the
 * image now or schedule it. Each step starts from the response callback of the previous request,
 * so control moves through chains of handlers rather than a loop. Callbacks share block
 * bookkeeping through the tries map, the per-block status list, the missing-block cursor and the
 * image reader's own position, guarded by _syncRoot. Init must run before any request is sent.
 * Stop or Dispose tears the run down, and progress and failures are reported through OnStep,
 * OnBlockTransfer and OnError.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Threading;
using System.Timers;
using SelraNix;
using Add.Utilities;
using DorlaNex.Common.Types;
using Add.Common.Utilities;
using Timer = System.Timers.Timer;

namespace Add.Transfering
{
    public class ImageTransfer : IImageTransfer, IDisposable
    {
        /// <summary>
        /// Status byte that marks a block the device has not received; every other value in a
        /// status list counts as transferred.
        /// </summary>
        private const byte MISSING_BLOCK_STATUS = 0;

        /// <summary>
        /// Request object for the device. Init() creates it, or an internal constructor supplies
        /// it, and Cleanup detaches the error handler and cleans it up. It stays assigned after
        /// Cleanup, so ErrorEventRaise can still call Stop on it.
        /// </summary>
        private ImageTransferCosem _imageTransferCosem;
        private readonly IImageReader _imageReader;
        private readonly IImageTransferRequestManager _requestManager;
        private readonly IImageTransferLogger _logger;
        private readonly IImageTransferDeviceManager _deviceManager;
        /// <summary>
        /// Maximum number of timed status re-reads while verification or activation is still
        /// running. The handlers compare it with the loop indices using '&gt;', so an index equal
        /// to the limit still schedules one more wait.
        /// </summary>
        private readonly int _loopLimitForGetImageTransferStatus;
        /// <summary>
        /// Delay before each timed re-read of the transfer status while the device reports
        /// verification or activation as still in progress.
        /// </summary>
        private readonly TimeSpan _waitForRegetImageTransferStatus;
        /// <summary>
        /// Total sends allowed per block, counting the first one. With 3, a block is sent once and
        /// resent twice; the third failure raises an error (see TryRepeatBlockTransfer).
        /// </summary>
        private readonly int _imageBlockSendAttemptsLimit;
        /// <summary>
        /// Turns on the passport/PLM compatibility check before initiation. For image types with no
        /// explicit case, it also makes RequestDeviceInfo and ResetDeviceInfo throw instead of
        /// falling back to the generic attribute call.
        /// </summary>
        private readonly bool _needToCheckImage = true;
        /// <summary>
        /// When set, ImageActivate asks the device to run activation at this time instead of
        /// activating at once, unless the time has passed and forced activation is enabled.
        /// </summary>
        private readonly DateTime? _dateTimeWhenImageWillBeActivated;
        /// <summary>
        /// Makes a scheduled activation time that already lies in the past mean "activate now"
        /// instead of still scheduling it.
        /// </summary>
        private readonly bool _forceActivateIfActivateDateIsInPast;
        /// <summary>
        /// Target device; Init casts it to InternalDeviceId when it builds the request object, and
        /// it keys every passport, PLM and attribute call to the device manager.
        /// </summary>
        public readonly ushort DeviceId;
        private readonly byte _priority;
        private readonly byte _clientId;
        /// <summary>
        /// Count of timed status re-reads during verification; OnRegetVerifyElapsed increments it,
        /// and Start and Stop reset it to zero.
        /// </summary>
        private int _loopIndexForGetImageTransferStatusVerif;
        /// <summary>
        /// Count of timed status re-reads during activation; OnRegetActivateElapsed increments it,
        /// and Start and Stop reset it to zero.
        /// </summary>
        private int _loopIndexForGetImageTransferStatusActiv;
        /// <summary>
        /// Block size in bytes, from a constructor argument or read from the device. While it is
        /// zero, BlocksCount stays zero and every block path stops with a "BlocksCount is 0" error.
        /// </summary>
        private uint _image_block_size;
        /// <summary>
        /// Expected image size, identification and signature. Null means it has not been loaded;
        /// the ImageToActivateInfo getter then fills it from the reader.
        /// </summary>
        private image_to_activate_info _image_to_activate_info;
        /// <summary>
        /// Blocks sent and not yet confirmed, each mapped to its failure count. Each first send
        /// adds an entry with 0, a success removes it, and a resend reuses the entry. An empty map
        /// therefore means nothing is in flight, and Add throws if the same block is registered
        /// twice.
        /// </summary>
        private readonly Dictionary<uint, int> _blockNumberToTriesMap;
        /// <summary>
        /// Number of block requests kept outstanding at once in the sequential pass and in the
        /// first batch of the missing-block pass.
        /// </summary>
        private readonly int _simultaneousBlocksCount;
        /// <summary>
        /// One byte per block, holding MISSING_BLOCK_STATUS until the block is confirmed. It is
        /// created lazily from BlocksCount, or replaced by the list the device returns or the
        /// caller passes in.
        /// </summary>
        private List<byte> _transferredBlocksStatus;
        /// <summary>
        /// Guards the initialization flag, the tries map, the missing-block cursor loop and timer
        /// replacement, because device responses and timer callbacks can arrive on other threads.
        /// </summary>
        private readonly object _syncRoot = new object();
        /// <summary>
        /// Five-minute wait between passport or PLM lookups while the device manager does not have
        /// them yet.
        /// </summary>
        private readonly TimeSpan _identificationRegetSpan = new TimeSpan(0, 5, 0);
        /// <summary>
        /// Passed to SetExecutionTime together with the activation time when activation is
        /// scheduled.
        /// </summary>
        private readonly bool _needToSetScheduleScript = true;
        /// <summary>
        /// Chooses how the end of the sequential pass and a resumed transfer look for gaps: the
        /// whole transferred-blocks bitmap, or only the device's first-not-transferred block
        /// number.
        /// </summary>
        private readonly ImageCompletionStrategy _completionStrategy = ImageCompletionStrategy.FirstNotTransferredBlock;
        /// <summary>
        /// Set by Init and cleared by Cleanup under _syncRoot. Timer restarts check it, so a
        /// stopped transfer does not start new lookups or polls.
        /// </summary>
        private bool _isInitialized;
        /// <summary>
        /// Stored by Start and read inside the transfer-enabled callback to choose between
        /// ForceStart and the status-driven start.
        /// </summary>
        private bool _forceStart;
        /// <summary>
        /// Selects passport versus PLM checks and decides which device-attribute calls
        /// RequestDeviceInfo and ResetDeviceInfo make.
        /// </summary>
        private readonly ImageType _imageType;
        /// <summary>
        /// Таймаут, после которого передача будет отменена, если не будет поучена идентификация изображения
        /// </summary>
        private readonly TimeSpan? _identificationtWaitTimeout;
        /// <summary>
        /// Compatibility descriptor checked against the parsed passport or PLM;
        /// CheckImageCompatibility raises an error when it is null.
        /// </summary>
        private readonly ImageIdentification _imageIdentification;
        /// <summary>
        /// When true, GetImageToActivateInfo reads the image info back from the device and compares
        /// it before activating; when false, it activates directly.
        /// </summary>
        private readonly bool _checkImageBeforeActivation;
        /// <summary>
        /// When activation answers TemporaryFailure, stop at once instead of polling the activation
        /// status.
        /// </summary>
        private readonly bool _stopAfterStartActivation;

        /// <summary>
        /// Кол-во блоков файла прошивки
        /// </summary>
        private uint _blocksCount;
        /// <summary>
        /// Кол-во отсутствующих блоков (для дозаписи)
        /// </summary>
        private uint _notTransferredBlocksCount;
        /// <summary>
        /// Количество переданных блоков в рамках потока дозаписи отсуствующих блоков
        /// </summary>
        private uint _notTransferredBlockNumber;
        /// <summary>
        /// Passed to the request object when Init builds it; the broadcast-oriented constructors
        /// also log it.
        /// </summary>
        private readonly bool _broadcastBlockTransferEnabled;
        /// <summary>
        /// Index into TransferredBlocksStatus where the next scan for missing blocks resumes. It is
        /// left just after the last block sent.
        /// </summary>
        private int _bitStringIndex;
        /// <summary>
        /// Single shared one-shot timer used for passport, PLM and status re-reads. Each new wait
        /// replaces it, and Cleanup stops it and detaches every handler.
        /// </summary>
        private Timer _timer;
        /// <summary>
        /// Deadline for passport or PLM retries: the moment the first lookup failed, plus the
        /// identification wait timeout.
        /// </summary>
        private DateTime _identificationControlTime;

        /// <summary>
        /// Primary constructor that every other constructor chains to. It only stores settings and
        /// sizes the tries map; it does not call Init, so the request object is built when Start or
        /// a public step method runs.
        /// </summary>
        public ImageTransfer(ushort device, byte priority, byte clientId, IImageReader imageReader,
            IImageTransferRequestManager requestManager, IImageTransferLogger logger, IImageTransferDeviceManager deviceManager,
            int loopLimitForGetImageTransferStatus, TimeSpan waitForRegetImageTransferStatus, 
            int imageBlockSendAttemptsLimit, TimeSpan? identificationWaitTimeout,
            DateTime? dateTimeWhenImageWillBeActivated, 
            bool forceActivateIfActivateDateIsInPast, 
            bool needToSetScheduleScript,
            ImageCompletionStrategy completionStrategy,
            bool broadCastBlockTransferEnabled,
            uint imageBlockSize, bool needToCheckImage, bool checkImageBeforeActivation, bool stopAfterStartActivation, int simultaneousBlocksCount)
        {
            DeviceId = device;
            _priority = priority;
            _clientId = clientId;
            _imageReader = imageReader;
            _requestManager = requestManager;
            _logger = logger;
            _deviceManager = deviceManager;
            _loopLimitForGetImageTransferStatus = loopLimitForGetImageTransferStatus;
            _waitForRegetImageTransferStatus = waitForRegetImageTransferStatus;
            _imageBlockSendAttemptsLimit = imageBlockSendAttemptsLimit;
            _identificationtWaitTimeout = identificationWaitTimeout;
            _dateTimeWhenImageWillBeActivated = dateTimeWhenImageWillBeActivated;
            _forceActivateIfActivateDateIsInPast = forceActivateIfActivateDateIsInPast;
            _needToSetScheduleScript = needToSetScheduleScript;
            _completionStrategy = completionStrategy;
            _broadcastBlockTransferEnabled = broadCastBlockTransferEnabled;
            _image_block_size = imageBlockSize;
            _needToCheckImage = needToCheckImage;
            _checkImageBeforeActivation = checkImageBeforeActivation;
            _stopAfterStartActivation = stopAfterStartActivation;
            _simultaneousBlocksCount = simultaneousBlocksCount;

            // The capacity is only a sizing hint; the map still grows past the simultaneous block
            // count if more entries are added.
            _blockNumberToTriesMap = new Dictionary<uint, int>(_simultaneousBlocksCount);
        }

        /// <summary>
        /// Internal constructor that takes a ready request object and fixes most options: device 0,
        /// no identification timeout, no forced activation, first-not-transferred strategy, block
        /// size 0. It calls Init with the supplied object, so a later Start finds the flag set and
        /// keeps that object.
        /// </summary>
        internal ImageTransfer(IImageReader imageReader, ImageTransferCosem imageTransferCosem, 
            IImageTransferRequestManager requestManager, IImageTransferLogger logger, 
            IImageTransferDeviceManager deviceManager,
            int loopLimitForGetImageTransferStatus, TimeSpan waitForRegetImageTransferStatus, 
            int imageBlockSendAttemptsLimit,
            DateTime? dateTimeWhenImageWillBeActivated,
        ImageIdentification imageIdentification,
            bool needToCheckImage, int simultaneousBlocksCount)
            : this(0, 0, 0, imageReader, requestManager, logger, deviceManager,
            loopLimitForGetImageTransferStatus, waitForRegetImageTransferStatus, imageBlockSendAttemptsLimit,
            null, //identificationWaitTimeout
            dateTimeWhenImageWillBeActivated, false, true, ImageCompletionStrategy.FirstNotTransferredBlock, 
            false, 0, needToCheckImage, true, false, simultaneousBlocksCount)
        {
            _imageIdentification = imageIdentification;
            // The image type comes from the identification; without one it is the enum value 0.
            _imageType = (ImageType) (_imageIdentification != null ? (int) _imageIdentification.ImageType : 0);
            Init(imageTransferCosem);
        }

        /// <summary>
        /// Internal constructor with a supplied request object, block size and image info. With
        /// both known, BlocksCount can be computed before the device is asked for anything.
        /// </summary>
        internal ImageTransfer(ushort device, byte priority, IImageReader imageReader, 
            ImageTransferCosem imageTransferCosem, IImageTransferRequestManager requestManager,
            IImageTransferLogger logger, IImageTransferDeviceManager deviceManager,
            int loopLimitForGetImageTransferStatus, TimeSpan waitForRegetImageTransferStatus, 
            int imageBlockSendAttemptsLimit, DateTime? dateTimeWhenImageWillBeActivated,
            uint imageBlockSize, image_to_activate_info imageToActivateInfo,
            ImageType imageType, bool needToCheckImage, int simultaneousBlocksCount)
            : this(device, priority, 0, imageReader, requestManager, logger, deviceManager, loopLimitForGetImageTransferStatus,
                waitForRegetImageTransferStatus, imageBlockSendAttemptsLimit, 
                null, dateTimeWhenImageWillBeActivated, 
                false, true,//forceActivateIfActivateDateIsInPast, needToSetScheduleScript
                ImageCompletionStrategy.FirstNotTransferredBlock, false,
                imageBlockSize, needToCheckImage, true, false, simultaneousBlocksCount)
        {
            _image_to_activate_info = imageToActivateInfo;
            _imageType = imageType;
            Init(imageTransferCosem);
        }

        /// <summary>
        /// Public constructor that receives the image info and type up front but no identification.
        /// With needToCheckImage set, CheckImageCompatibility would then stop with
        /// "ImageIdentification is null".
        /// </summary>
        public ImageTransfer(ushort device, byte priority, byte clientId, IImageReader imageReader,
            IImageTransferRequestManager requestManager, IImageTransferLogger logger, IImageTransferDeviceManager deviceManager,
            int loopLimitForGetImageTransferStatus, TimeSpan waitForRegetImageTransferStatus,
            int imageBlockSendAttemptsLimit, DateTime? dateTimeWhenImageWillBeActivated,
            bool forceActivateIfActivateDateIsInPast, uint imageBlockSize, 
            image_to_activate_info imageToActivateInfo, ImageType imageType, bool needToCheckImage, bool checkImageBeforeActivation, 
            int simultaneousBlocksCount, bool needToSetScheduleScript) 
            : this(device, priority, clientId, imageReader, requestManager, logger, deviceManager, loopLimitForGetImageTransferStatus,
                waitForRegetImageTransferStatus, imageBlockSendAttemptsLimit, 
                null, dateTimeWhenImageWillBeActivated, 
                forceActivateIfActivateDateIsInPast, needToSetScheduleScript,
                ImageCompletionStrategy.FirstNotTransferredBlock, false,
                imageBlockSize, needToCheckImage, checkImageBeforeActivation, false, simultaneousBlocksCount)
        {
            _image_to_activate_info = imageToActivateInfo;
            _imageType = imageType;
        }

        /// <summary>
        /// Public constructor for a compatibility-checked transfer that may wait up to
        /// identificationWaitTimeout for the passport or PLM. The block size starts at 0 and is
        /// read from the device.
        /// </summary>
        public ImageTransfer(ushort device, byte priority, byte clientId, IImageReader imageReader,
            IImageTransferRequestManager requestManager, IImageTransferLogger logger, IImageTransferDeviceManager deviceManager,
            int loopLimitForGetImageTransferStatus, TimeSpan waitForRegetImageTransferStatus,
            int imageBlockSendAttemptsLimit, DateTime? dateTimeWhenImageWillBeActivated,
            bool forceActivateIfActivateDateIsInPast, TimeSpan identificationWaitTimeout,
            ImageIdentification imageIdentification, bool needToCheckImage, bool checkImageBeforeActivation, 
            int simultaneousBlocksCount, bool needToSetScheduleScript) 
            : this(device, priority, clientId, imageReader, requestManager, logger, deviceManager, loopLimitForGetImageTransferStatus,
                waitForRegetImageTransferStatus, imageBlockSendAttemptsLimit,
                identificationWaitTimeout, dateTimeWhenImageWillBeActivated,
                forceActivateIfActivateDateIsInPast, needToSetScheduleScript,
                ImageCompletionStrategy.FirstNotTransferredBlock, false,
                0u, needToCheckImage, checkImageBeforeActivation, false, simultaneousBlocksCount)
        {
            _imageIdentification = imageIdentification;
            _imageType = (ImageType) (_imageIdentification != null ? (int) _imageIdentification.ImageType : 0);
        }
        
        /// <summary>
        /// Constructor for the broadcast path: it chooses the completion strategy, sends one block
        /// at a time, skips the compatibility check and sets no block size. It logs both chosen
        /// settings.
        /// </summary>
        public ImageTransfer(ushort device, byte priority, IImageReader imageReader,
            IImageTransferRequestManager requestManager,
            IImageTransferLogger logger, IImageTransferDeviceManager deviceManager,
            int loopLimitForGetImageTransferStatus, TimeSpan waitForRegetImageTransferStatus,
            int imageBlockSendAttemptsLimit, DateTime? dateTimeWhenImageWillBeActivated,
            ImageCompletionStrategy completionStrategy, bool broadCastBlockTransferEnabled,
            ImageType imageType, bool stopAfterStartActivation): this(device, priority, 0, imageReader, requestManager, logger, 
                deviceManager, loopLimitForGetImageTransferStatus,
            waitForRegetImageTransferStatus, imageBlockSendAttemptsLimit, 
            null, dateTimeWhenImageWillBeActivated,
            false, true, completionStrategy, broadCastBlockTransferEnabled, 0u, false, true, stopAfterStartActivation, 1)
        {
            _imageType = imageType;
            _logger.WriteInfo("BroadCastBlockTransferEnabled = {0}", _broadcastBlockTransferEnabled);
            _logger.WriteInfo("CompletionStrategy = {0}", _completionStrategy);
        }

        /// <summary>
        /// Same as the broadcast constructor, but activation status is still polled after a
        /// temporary failure.
        /// </summary>
        public ImageTransfer(ushort device, byte priority, IImageReader imageReader,
            IImageTransferRequestManager requestManager,
            IImageTransferLogger logger, IImageTransferDeviceManager deviceManager,
            int loopLimitForGetImageTransferStatus, TimeSpan waitForRegetImageTransferStatus,
            int imageBlockSendAttemptsLimit, DateTime? dateTimeWhenImageWillBeActivated,
            ImageCompletionStrategy completionStrategy, bool broadCastBlockTransferEnabled,
            ImageType imageType): this(device, priority, imageReader, requestManager, logger, 
                deviceManager, loopLimitForGetImageTransferStatus,
            waitForRegetImageTransferStatus, imageBlockSendAttemptsLimit, dateTimeWhenImageWillBeActivated,
            completionStrategy, broadCastBlockTransferEnabled, imageType, false)
        {

        }

        /// <summary>
        /// Number of blocks in the image, computed once both the block size and the image info are
        /// known, then cached. It rounds up: 1000 bytes with 256-byte blocks gives 3 full blocks
        /// plus 232 bytes, so 4. Stop does not reset the cache.
        /// </summary>
        private uint BlocksCount 
        {
            get
            {
                if (_blocksCount==0 && _image_block_size>0 && ImageToActivateInfo != null)
                {
                    _blocksCount = (ImageToActivateInfo.image_size % _image_block_size == 0)
                                       ? ImageToActivateInfo.image_size/_image_block_size
                                       : ImageToActivateInfo.image_size/_image_block_size + 1;    
                }
                return _blocksCount;
            }
        }

        private List<byte> TransferredBlocksStatus
        {
            get 
            {
                // On first use, creates a list of BlocksCount zero bytes, so every block starts as
                // missing. If BlocksCount is still zero at that moment, the list is empty.
                return _transferredBlocksStatus ?? (_transferredBlocksStatus = new List<byte>(new byte[BlocksCount]));
            }
        }

        public image_to_activate_info ImageToActivateInfo
        {
            get 
            {
                // Loads the info from the reader on first access. A reader failure raises OnError
                // and leaves the value null, which is why callers test for null afterwards.
                if (_image_to_activate_info == null)
                {
                    try
                    {
                        _image_to_activate_info = _imageReader.GetImageToActivateInfo();
                    }
                    catch (ImageReaderException ex)
                    {
                        ErrorEventRaise(ex.Message);
                    }
                }
                return _image_to_activate_info; 
            }
        }

        /// <summary>
        /// The attribute is only metadata; the property starts false and ImageVerify sets it to
        /// true when verification is requested.
        /// </summary>
        [DefaultValue(false)]
        public bool MissingBlocksCompletedSuccessfully { get; private set; }

        /// <summary>
        /// Starts or restarts a run. Init builds the request object if needed, progress counters
        /// and the tries map are reset, and the device is asked whether image transfer is enabled.
        /// Only then does the run continue, either directly with the block size (forced) or from
        /// the device's current transfer status.
        /// </summary>
        public void Start(bool forceStart)
        {
            Init();
            _forceStart = forceStart;
            _loopIndexForGetImageTransferStatusVerif = 0;
            _loopIndexForGetImageTransferStatusActiv = 0;
            lock (_syncRoot)
            {
                // Entries left from a previous run would make Add throw on the same block numbers,
                // or make CheckBlockNumber accept stale responses.
                _blockNumberToTriesMap.Clear();
            }
            _imageTransferCosem.Get_image_transfer_enabled(isEnabled =>
                                                               {
                                                                   _logger.WriteInfo("GetImageTransferEnabledHandler0: isEnabled = {0}", isEnabled);
                                                                   if (!isEnabled)
                                                                   {
                                                                       ErrorEventRaise("Image transfer is not enabled on device");
                                                                       return;
                                                                   }
                                                                   if (_forceStart)
                                                                   {
                                                                       ForceStart();
                                                                   }
                                                                   else
                                                                   {
                                                                       ImageTransferStart();
                                                                   }
                                                               });
        }

        /// <summary>
        /// Ends the run. With requestDeviceInfo it first asks the device manager for the device
        /// attributes. It then cleans up and forgets the block size, image info and status list, so
        /// the next Start reads them again, and reports the Stopped step.
        /// </summary>
        public void Stop(bool requestDeviceInfo = true)
        {
            if (requestDeviceInfo)
            {
                RequestDeviceInfo();
            }
            Cleanup();
            _loopIndexForGetImageTransferStatusVerif = 0;
            _loopIndexForGetImageTransferStatusActiv = 0;
            _image_block_size = 0;
            _image_to_activate_info = null;
            _transferredBlocksStatus = null;
            // Runs after Cleanup, which leaves the request object assigned, so this call is still
            // valid.
            _imageTransferCosem.Stop();
            StepEventRaise(ImageTransferStep.Stopped);
        }

        public event EventHandler<StepEventArgs> OnStep;

        public event EventHandler<BlocksTransferEventArgs> OnBlockTransfer;

        public event EventHandler<ErrorEventArgs> OnError;

        /// <summary>
        /// Releases timers, requests and the error subscription only. It raises no Stopped step and
        /// keeps the cached image state.
        /// </summary>
        public void Dispose()
        {
            Cleanup();
        }

        /// <summary>
        /// Skips reading the transfer status: it reads the block size and goes straight to the
        /// compatibility check or initiation, so any partial transfer on the device is started
        /// over.
        /// </summary>
        private void ForceStart()
        {
            _imageTransferCosem.Get_image_block_size(blockSize =>
                                                         {
                                                             _logger.WriteInfo("GetImageBlockSizeHandler1: blockSize = {0}", blockSize);
                                                             _image_block_size = blockSize;
                                                             StepEventRaise(ImageTransferStep.GetImageBlockSize);
                                                             // The getter may itself raise an error if the reader
                                                             // fails; this check then ends the chain.
                                                             if (ImageToActivateInfo == null)
                                                             {
                                                                 ErrorEventRaise("ImageToActivateInfo is null");
                                                                 return;
                                                             }
                                                             if (_needToCheckImage)
                                                             {
                                                                 CheckImageCompatibility();
                                                             }
                                                             else
                                                             {
                                                                 InitiateImageTransfer();
                                                             }
                                                         });
        }

        /// <summary>
        /// Lets the device's current status decide whether to start fresh, resume block sending, or
        /// continue verification or activation (see GetImageTransferStatusHandler0).
        /// </summary>
        private void ImageTransferStart()
        {
            _imageTransferCosem.Get_image_transfer_status(GetImageTransferStatusHandler0, false);
        }

        /// <summary>
        /// Builds the request manager and request object once per run. The flag is tested and set
        /// under the lock, so a second call returns at once; that lets public step methods call
        /// Init without a prior Start. The object is built outside the lock.
        /// </summary>
        private void Init()
        {
            lock (_syncRoot)
            {
                if (_isInitialized) return;
                _isInitialized = true;
            }
            _requestManager.Init();
            _imageTransferCosem = new ImageTransferCosem((InternalDeviceId)DeviceId, _requestManager, _logger, _priority,
                _broadcastBlockTransferEnabled, _clientId, _simultaneousBlocksCount);
            _imageTransferCosem.OnError += ImageTransferCosem_OnError;
        }

        /// <summary>
        /// Same one-time setup, but adopts the caller's request object instead of creating one.
        /// </summary>
        private void Init(ImageTransferCosem imageTransferCosem)
        {
            lock (_syncRoot)
            {
                if (_isInitialized) return;
                _isInitialized = true;
            }
            _requestManager.Init();
            _imageTransferCosem = imageTransferCosem;
            _imageTransferCosem.OnError += ImageTransferCosem_OnError;
        }

        /// <summary>
        /// Undoes Init once per run; a second call returns early. The timer is stopped and all four
        /// elapsed handlers are detached. A failure from the request manager is only logged, so the
        /// request object is still unsubscribed and cleaned up.
        /// </summary>
        private void Cleanup()
        {
            lock (_syncRoot)
            {
                if (!_isInitialized) return;
                _isInitialized = false;
            }
            if (_timer != null)
            {
                _timer.Stop();
                _timer.Elapsed -= OnRegetVerifyElapsed;
                _timer.Elapsed -= OnRegetActivateElapsed;
                _timer.Elapsed -= OnRegetHostElapsed;
                _timer.Elapsed -= OnRegetPlmElapsed;
            }
            try
            {
                _requestManager.Cleanup();
            }
            catch (ImageTransferRequestManagerException ex)
            {
                _logger.WriteError("ClearRequests failure {0}", ex);
            }
            _imageTransferCosem.OnError -= ImageTransferCosem_OnError;
            _imageTransferCosem.Cleanup();
        }

        /// <summary>
        /// Formats the step message as "Step &lt;numeric value&gt;(&lt;name&gt;)", adding ": " and
        /// the formatted text when a message is given. It logs the message and then passes the same
        /// text to OnStep.
        /// </summary>
        private void StepEventRaise(ImageTransferStep step, string message = "", params object[] messageArgs)
        {
            message = string.Format("Step {0}({1}){2}", (byte) step, step,
                                    string.IsNullOrEmpty(message) ? "" : ": " + string.Format(message, messageArgs));
            _logger.WriteInfo(message);
            if (OnStep != null)
            {
                OnStep(this, new StepEventArgs(step, message));
            }
        }

        /// <summary>
        /// Reports progress as blockNumber + 1 out of BlocksCount, for example block 4 of 10 as 5
        /// of 10. This assumes blocks complete roughly in order, which matches the sequential pass.
        /// </summary>
        private void BlocksTransferEventRaise(uint blockNumber)
        {
            _logger.WriteInfo("Transferred {0} of {1} image block(s)", blockNumber + 1, BlocksCount);
            
            if (OnBlockTransfer != null)
            {
                OnBlockTransfer(this, new BlocksTransferEventArgs(BlocksCount, blockNumber + 1));
            }
        }

        /// <summary>
        /// Path for errors raised by the request object. It stops the request object before
        /// notifying OnError.
        /// </summary>
        private void ErrorEventRaise(ErrorEventArgs args)
        {
            _logger.WriteError("Image Transfer Error:{0}", args.Message);
            _imageTransferCosem.Stop();
            if (OnError != null)
            {
                OnError(this, args);
            }
        }

        /// <summary>
        /// Builds the error text with the arguments, stops the request object if it exists, and
        /// raises OnError with a new ErrorEventArgs. The null test matters because errors can arise
        /// before Init has built the object.
        /// </summary>
        private void ErrorEventRaise(string message, params object[] messageArgs)
        {
            _logger.WriteError("Image Transfer Error:{0}", string.Format(message, messageArgs));
            if (_imageTransferCosem != null)
                _imageTransferCosem.Stop();
            if (OnError != null)
            {
                OnError(this, new ErrorEventArgs(string.Format(message, messageArgs), true));
            }
        }

        /// <summary>
        /// Timer callback for a missing passport. Before the deadline it retries the lookup; if the
        /// passport is still absent, it restarts the one-shot timer, but only while the run is
        /// initialized. After the deadline it raises an error.
        /// </summary>
        private void OnRegetHostElapsed(object sender, ElapsedEventArgs e)
        {
            if (DateTime.Now <= _identificationControlTime)
            {
                var passport = _deviceManager.GetPassport(DeviceId);
                if (passport != null)
                {
                    CheckHostCompatibility(passport);
                }
                else
                {
                    lock (_syncRoot)
                    {
                        if (_isInitialized)
                        {
                            _timer.Start();
                        }
                    }    
                }
            }
            else
            {
                ErrorEventRaise("Passport is null");
            }
        }

        /// <summary>
        /// Parses the raw passport; a malformed one raises its ArgumentException message as an
        /// error. A compatible image continues to InitiateImageTransfer; otherwise the run ends
        /// with "Image is not compatible".
        /// </summary>
        private void CheckHostCompatibility(byte[] passport)
        {
            DevicePassportHelper hostPassport;
            try
            {
                hostPassport = new DevicePassportHelper(passport);
            }
            catch (ArgumentException ex)
            {
                ErrorEventRaise(ex.Message);
                return;
            }
            _logger.WriteInfo("Passport = {0}", hostPassport);

            if (_imageIdentification.IsCompatible(hostPassport))
            {
                InitiateImageTransfer();
            }
            else
            {
                ErrorEventRaise("Image is not compatible");
            }
        }

        /// <summary>
        /// First passport lookup. If the passport is missing and a wait timeout was configured, it
        /// sets the deadline and starts a one-shot five-minute timer whose callback retries.
        /// Without a timeout, a missing passport is an immediate error.
        /// </summary>
        private void CheckHostCompatibility()
        {
            var passport = _deviceManager.GetPassport(DeviceId);
            if (passport == null)
            {
                if (_identificationtWaitTimeout.HasValue)
                {
                    _identificationControlTime = DateTime.Now.Add(_identificationtWaitTimeout.Value);

                    lock (_syncRoot)
                    {
                        if (_isInitialized)
                        {
                            // AutoReset is false, so the timer fires once per Start;
                            // OnRegetHostElapsed starts it again when it needs another try.
                            _timer = new Timer(_identificationRegetSpan.TotalMilliseconds) {AutoReset = false};
                            _timer.Elapsed += OnRegetHostElapsed;
                            _timer.Start();
                        }                        
                    }                        
                }
                else
                {
                    ErrorEventRaise("Passport is null");
                }
            }
            else
            {
                CheckHostCompatibility(passport);
            }
        }

        /// <summary>
        /// Timer callback for a missing PLM, with the same deadline and restart rules as the
        /// passport retry.
        /// </summary>
        private void OnRegetPlmElapsed(object sender, ElapsedEventArgs e)
        {
            if (DateTime.Now <= _identificationControlTime)
            {
                var plm = _deviceManager.GetPlm(DeviceId);
                if (plm != null)
                {
                    CheckPlmCompatibility(plm);
                }
                else
                {
                    lock (_syncRoot)
                    {
                        if (_isInitialized)
                        {
                            _timer.Start();
                        }                        
                    }    
                }
            }
            else
            {
                ErrorEventRaise("Passport is null");
            }
        }

        /// <summary>
        /// Parses the raw PLM data; an ArgumentException from parsing becomes an error.
        /// Compatibility then decides between initiation and the "Image is not compatible" error.
        /// </summary>
        private void CheckPlmCompatibility(byte[] plm)
        {
            DevicePLMHelper devicePlm;
            try
            {
                devicePlm = new DevicePLMHelper(plm);
            }
            catch (ArgumentException ex)
            {
                ErrorEventRaise(ex.Message);
                return;
            }
            _logger.WriteInfo("PLM = {0}", devicePlm);

            if (_imageIdentification.IsCompatible(devicePlm))
            {
                InitiateImageTransfer();
            }
            else
            {
                ErrorEventRaise("Image is not compatible");
            }
        }

        /// <summary>
        /// First PLM lookup, with the same timeout-or-error choice as CheckHostCompatibility.
        /// </summary>
        private void CheckPlmCompatibility()
        {
            var plm = _deviceManager.GetPlm(DeviceId);
            if (plm == null)
            {
                if (_identificationtWaitTimeout.HasValue)
                {
                    _identificationControlTime = DateTime.Now.Add(_identificationtWaitTimeout.Value);

                    lock (_syncRoot)
                    {
                        if (_isInitialized)
                        {
                            _timer = new Timer(_identificationRegetSpan.TotalMilliseconds) { AutoReset = false };
                            _timer.Elapsed += OnRegetPlmElapsed;
                            _timer.Start();
                        }
                    }
                }
                else
                {
                    ErrorEventRaise("PLM is null");
                }
            }
            else
            {
                CheckPlmCompatibility(plm);
            }
        }

        /// <summary>
        /// Chooses the compatibility check. A missing identification is an error. The two listed
        /// DevType values skip the check and initiate directly. Otherwise PLM images use the PLM
        /// check, Host images the passport check, and any other type is an error.
        /// </summary>
        private void CheckImageCompatibility()
        {
            if (_imageIdentification == null)
            {
                ErrorEventRaise("ImageIdentification is null");
                return;
            }

            if (_imageIdentification.DevType==7004 || 
                _imageIdentification.DevType == 8004)
            {
                _logger.WriteInfo("Skipping image compatibility check");
                InitiateImageTransfer();
                return;
            }

            switch (_imageType)
            {
                case ImageType.PLM:
                    CheckPlmCompatibility();
                    return;
                case ImageType.Host:
                    CheckHostCompatibility();
                    return;
            }
            ErrorEventRaise("Image type {0} is not supported", _imageType);
        }

        /// <summary>
        /// Sends the initiate action with the expected identification and size. Only a positive
        /// answer starts the sequential block pass at block 0; a negative one ends the run.
        /// </summary>
        private void InitiateImageTransfer()
        {
            if (ImageToActivateInfo == null)
            {
                ErrorEventRaise("ImageToActivateInfo is null");
                return;
            }
            _imageTransferCosem.Action_image_transfer_initiate(new image_transfer_initiate(ImageToActivateInfo.image_identification,
                                                                        ImageToActivateInfo.image_size),
                                                               isInitiated => //on response
                                                                   {

                                                                       _logger.WriteInfo("ActionImageTransferInitiateHandler0: isInitiated = {0}", isInitiated);

                                                                       if (!isInitiated)
                                                                       {
                                                                           ErrorEventRaise(
                                                                               "Image transfer stopped because it is not initiated");
                                                                           return;
                                                                       }
                                                                       ImageBlockTransfer(0); //первоначальный запуск
                                                                   });
        }

        /// <summary>
        /// Starts the sequential pass at startBlockNumber. A start at or beyond BlocksCount means
        /// nothing is left, so verification begins. Otherwise the reader is positioned, the first
        /// block is sent, and up to _simultaneousBlocksCount - 1 following blocks are sent too.
        /// Each block is registered with zero failures. For example, with 4 simultaneous, a start
        /// of 0 and 10 blocks, blocks 0 to 3 go out now, and each success pulls one more.
        /// </summary>
        private void ImageBlockTransfer(uint startBlockNumber)
        {
            if (BlocksCount == 0)
            {
                ErrorEventRaise("BlocksCount is 0");
                return;
            }

            if (startBlockNumber >= BlocksCount)
            {
                ImageVerify();
                return;
            }
            if (ImageToActivateInfo == null)
            {
                ErrorEventRaise("ImageToActivateInfo is null");
                return;
            }
            StepEventRaise(ImageTransferStep.InitiateImageTransfer, ImageToActivateInfo.ToString());
            try
            {
                var imageBlock = _imageReader.StartRead(_image_block_size, startBlockNumber);

                // CheckBlockNumber takes the same lock, so a response handled on another thread
                // cannot look up a block before its entry is added just after the send.
                lock (_syncRoot)
                {
                    _imageTransferCosem.Action_image_block_transfer(imageBlock, ActionImageBlockTransferHandler0);
                    _blockNumberToTriesMap.Add(imageBlock.image_block_number, 0);
                    for (var i = 1; i < _simultaneousBlocksCount; i++)
                    {
                        // Stops filling the window early when the image has fewer remaining blocks
                        // than the window size.
                        if (_imageReader.IsLastBlock())
                            break;
                        imageBlock = _imageReader.GetNextImageBlock();
                        _imageTransferCosem.Action_image_block_transfer(imageBlock, ActionImageBlockTransferHandler0);
                        _blockNumberToTriesMap.Add(imageBlock.image_block_number, 0);
                    }
                }
            }
            catch (ImageReaderException ex)
            {
                _logger.WriteError("ImageBlockTransfer {0}", ex);
                ErrorEventRaise(ex.Message);
            }
            catch (ImageTransferRequestManagerException ex)
            {
                _logger.WriteError("ImageBlockTransfer {0}", ex);
                ErrorEventRaise(ex.Message);
            }
        }

        /// <summary>
        /// Response handler for the sequential pass. A failure resends the same block with this
        /// handler. A success marks the block, reports progress and, while the reader has more
        /// blocks, sends the next one to keep the window full. After the reader's last block, the
        /// response that empties the tries map starts the completion check for the chosen strategy.
        /// </summary>
        private void ActionImageBlockTransferHandler0(uint blockNumber, bool isTransfered)
        {
            _logger.WriteInfo("ActionImageBlockTransferHandler0: block #{0} is {1}transferred", blockNumber,
                isTransfered ? string.Empty : "not ");
            int triesCount;
            bool blocksMapIsEmpty;
            // Throws InvalidOperationException for a block that has no entry in the tries map;
            // otherwise it returns the failure count and whether the map is now empty.
            CheckBlockNumber(blockNumber, isTransfered, out triesCount, out blocksMapIsEmpty);
            if (!isTransfered)
            {
                TryRepeatBlockTransfer(blockNumber, triesCount, ActionImageBlockTransferHandler0);
                return;
            }
            TransferredBlocksStatus[(int) blockNumber] = 1; //mark block as transferred
            BlocksTransferEventRaise(blockNumber);
            // IsLastBlock reflects the reader's position, which is the newest block handed out,
            // not the block this response is about.
            if (!_imageReader.IsLastBlock())
            {
                try
                {
                    var nextBlock = _imageReader.GetNextImageBlock();
                    lock (_syncRoot)
                    {
                        _imageTransferCosem.Action_image_block_transfer(nextBlock,
                            ActionImageBlockTransferHandler0);
                        _blockNumberToTriesMap.Add(nextBlock.image_block_number, 0);
                    }
                }
                catch (ImageReaderException ex)
                {
                    _logger.WriteError("ActionImageBlockTransferHandler0 {0}", ex);
                    ErrorEventRaise(ex.Message);
                }
                catch (ImageTransferRequestManagerException ex)
                {
                    _logger.WriteError("ActionImageBlockTransferHandler0 {0}", ex);
                    ErrorEventRaise(ex.Message);
                }
            }
            else if (blocksMapIsEmpty)
            {
                switch (_completionStrategy)
                {
                    case ImageCompletionStrategy.TransferredBlocksStatus:
                        GetImageTransferredBlocksStatus();
                        break;
                    case ImageCompletionStrategy.FirstNotTransferredBlock:
                        GetImageFirstNotTransferredBlockNumber();
                        break;
                    default:
                        ErrorEventRaise("ImageCompletionStrategy.{0} not supported", _completionStrategy);
                        break;
                }
            }
        }

        /// <summary>
        /// Response handler for the one-block-at-a-time path of the FirstNotTransferredBlock
        /// strategy. After each success it asks the device again for its first missing block, and
        /// repeats until that number reaches BlocksCount.
        /// </summary>
        private void ActionImageBlockTransferHandler1(uint blockNumber, bool isTransfered)
        {
            _logger.WriteInfo("ActionImageBlockTransferHandler1: block #{0} is {1}transferred", blockNumber,
                isTransfered ? string.Empty : "not ");
            int triesCount;
            bool blocksMapIsEmpty;
            CheckBlockNumber(blockNumber, isTransfered, out triesCount, out blocksMapIsEmpty);
            if (!isTransfered)
            {
                TryRepeatBlockTransfer(blockNumber, triesCount, ActionImageBlockTransferHandler1);
                return;
            }
            TransferredBlocksStatus[(int) blockNumber] = 1; //mark block as transferred
            BlocksTransferEventRaise(blockNumber);
            GetImageFirstNotTransferredBlockNumber();
        }

        /// <summary>
        /// Response handler for the missing-block pass. Each success is counted and reported as
        /// missing-block progress. While fewer than _notTransferredBlocksCount have been confirmed,
        /// one more missing block is sent from the cursor. Once all are counted and nothing is in
        /// flight, the device is asked to confirm completeness.
        /// </summary>
        private void ActionImageBlockTransferHandler2(uint blockNumber, bool isTransfered)
        {
            _logger.WriteInfo("ActionImageBlockTransferHandler2: block {0} is {1}transferred", blockNumber,
                isTransfered ? string.Empty : "not ");
            int triesCount;
            bool blocksMapIsEmpty;
            CheckBlockNumber(blockNumber, isTransfered, out triesCount, out blocksMapIsEmpty);
            if (!isTransfered)
            {
                TryRepeatBlockTransfer(blockNumber, triesCount, ActionImageBlockTransferHandler2);
                return;
            }
            TransferredBlocksStatus[(int) blockNumber] = 1; //mark block as transferred
            _notTransferredBlockNumber++;
            _logger.WriteInfo("Transferred {0} of {1} missing blocks", _notTransferredBlockNumber, _notTransferredBlocksCount);
            if (OnBlockTransfer != null)
                OnBlockTransfer(this, new BlocksTransferEventArgs(_notTransferredBlocksCount, _notTransferredBlockNumber));
            if (_notTransferredBlockNumber < _notTransferredBlocksCount)
            {
                // Sends exactly one replacement per confirmed block, so the number in flight stays
                // at the size of the first batch.
                TransferMissingBlocks(1);
                return;
            }
            if (blocksMapIsEmpty)
            {
                // Empties the local status list; the completeness check that follows relies only
                // on the device's first-not-transferred number.
                _transferredBlocksStatus.Clear();
                CheckImageCompleteness();
            }
        }

        /// <summary>
        /// Reads the device's per-block bitmap and counts the missing entries among the first
        /// BlocksCount. If none are missing, verification starts. Otherwise the counters and cursor
        /// are reset, the device list is adopted as the local status, and the first batch of
        /// missing blocks is sent.
        /// </summary>
        private void GetImageTransferredBlocksStatus()
        {
            StepEventRaise(ImageTransferStep.TransferImageBlocks);
            _imageTransferCosem.Get_image_transferred_blocks_status((blocksStatus) =>
                {
                    if (BlocksCount == 0)
                    {
                        ErrorEventRaise("BlocksCount is 0");
                        return;
                    }
                    _notTransferredBlocksCount = 0;
                    int i = 0;
                    foreach (var blockStatus in blocksStatus) 
                    {
                        if (blockStatus == MISSING_BLOCK_STATUS)
                        {
                            _notTransferredBlocksCount++;
                        }
                        // The device may return more entries than the image has blocks: with 10
                        // blocks and 16 entries, counting stops after the tenth.
                        if (++i == BlocksCount) //ignore blocks that outside the image
                            break;
                    }
                    _logger.WriteInfo("GetImageTransferredBlocksStatusHandler0: missing {0} blocks", _notTransferredBlocksCount);
                    if (_notTransferredBlocksCount == 0)
                    {
                        if (OnBlockTransfer != null)
                            OnBlockTransfer(this, new BlocksTransferEventArgs(0, 0));
                        //все успешно передано
                        ImageVerify();
                    }
                    else
                    {
                        _notTransferredBlockNumber = 0;
                        _bitStringIndex = 0;
                        _transferredBlocksStatus = new List<byte>(blocksStatus);
                        TransferMissingBlocks(_simultaneousBlocksCount);
                    }
                });
        }

        /// <summary>
        /// Resumes a missing-block pass from progress saved by the caller: how many blocks were
        /// missing, how many of them are already done, and the status list. BlocksCount must be
        /// known first. This needs a nonzero block size from the constructor and image info from
        /// the reader, because nothing is read from the device here.
        /// </summary>
        public void TransferMissingBlocks(uint missingBlocksCount, uint transferredBlocksCount, List<byte> transferredBlocksStatus)
        {
            if (BlocksCount == 0)
            {
                ErrorEventRaise("BlocksCount is 0");
                return; //будет исключение, т.к. image_size и image_block_size могут оказаться пустыми
            }

            //чтобы метод мог работать без предварительного Start()
            Init();

            _notTransferredBlockNumber = transferredBlocksCount;
            _notTransferredBlocksCount = missingBlocksCount;
            _transferredBlocksStatus = transferredBlocksStatus;

            //рассчет конечного индекса в массиве TransferredBlocksStatus
            if (transferredBlocksCount > 0)
            {
                // Moves the cursor past as many missing entries as are already transferred. With
                // status [1,0,1,0,0] and 2 done: index 1 counts the first, index 3 the second, and
                // j ends at 4, so block 4 is sent next. With 0 done, the cursor keeps its current
                // value.
                uint i = 0;
                var j = 0;
                while (i < transferredBlocksCount && j < BlocksCount)
                {
                    if (TransferredBlocksStatus[j++] == MISSING_BLOCK_STATUS)
                        i++;
                }
                _bitStringIndex = j;    
            }

            _logger.WriteInfo("TransferMissingBlocks: missing {0} blocks", _notTransferredBlocksCount - _notTransferredBlockNumber);

            // Starts with a full batch; Handler2 then keeps it topped up one block at a time.
            TransferMissingBlocks(_simultaneousBlocksCount);
        }

        /// <summary>
        /// Scans the status list from the cursor and sends each missing block with Handler2,
        /// stopping after blocksToSendCount sends or at the end of the usable range. A reader or
        /// request failure moves the cursor to the end to stop the scan, and the error is raised
        /// once the lock is released.
        /// </summary>
        private void TransferMissingBlocks(int blocksToSendCount)
        {
            if (BlocksCount == 0)
            {
                ErrorEventRaise("BlocksCount is 0");
                return; //будет исключение, т.к. image_size и image_block_size могут оказаться пустыми
            }

            // Bounds the scan by both the image block count and the list length, so padding
            // entries in a device bitmap are never sent.
            var missedBlocksCount = Math.Min(BlocksCount, TransferredBlocksStatus.Count);
            var blocksSent = 0;
            Exception caughtedException = null;
            lock (_syncRoot)
            {
                while (_bitStringIndex < missedBlocksCount)
                {
                    if (TransferredBlocksStatus[_bitStringIndex] == MISSING_BLOCK_STATUS)
                    {
                        // The log shows block numbers counted from 1, so block index 0 appears as
                        // "block 1".
                        _logger.WriteInfo("TransferMissingBlocks: reading block {0} from image", _bitStringIndex + 1);
                        try
                        {
                            var imageBlock = _imageReader.GetImageBlock((uint)_bitStringIndex, _image_block_size);
                            _imageTransferCosem.Action_image_block_transfer(
                                imageBlock, ActionImageBlockTransferHandler2);
                            _blockNumberToTriesMap.Add(imageBlock.image_block_number, 0);
                        }
                        catch (ImageReaderException ex)
                        {
                            caughtedException = ex;
                            // Putting the cursor at the bound ends the while loop on its next
                            // test, so no further blocks are sent after the failure.
                            _bitStringIndex = (int) missedBlocksCount;
                        }
                        catch (ImageTransferRequestManagerException ex)
                        {
                            caughtedException = ex;
                            _bitStringIndex = (int)missedBlocksCount;
                        }
                        // On break, the cursor is advanced here because the increment at the
                        // bottom of the loop is skipped; the next scan starts after the block just
                        // sent.
                        if (++blocksSent >= blocksToSendCount)
                        {
                            _bitStringIndex++;
                            break;
                        }
                    }
                    _bitStringIndex++;
                } //while
            }
            // The error is raised outside the lock, so OnError subscribers and Stop on the request
            // object do not run while the lock is held.
            if (caughtedException != null)
            {
                _logger.WriteError("TransferMissingBlocks {0}", caughtedException);
                ErrorEventRaise(caughtedException.Message);
            }
        }

        /// <summary>
        /// Public completeness check that can run without Start. It asks the device for its first
        /// missing block: a value at or beyond BlocksCount starts verification, and anything lower
        /// is an error.
        /// </summary>
        public void CheckImageCompleteness()
        {
            //чтобы метод мог работать без предварительного Start()
            Init();

            _imageTransferCosem.Get_image_first_not_transferred_block_number((firstNotTransferredBlock) =>
                                                                                 {
                                                                                     if (BlocksCount == 0)
                                                                                     {
                                                                                         ErrorEventRaise("BlocksCount is 0");
                                                                                         return;
                                                                                     }
                                                                                     _logger.WriteInfo(
                                                                                         "GetImageFirstNotTransferredBlockNumberHandler2: firstNotTransferredBlock = {0}, blocksCount = {1}",
                                                                                         firstNotTransferredBlock, BlocksCount);

                                                                                     if (firstNotTransferredBlock >= BlocksCount)
                                                                                     {
                                                                                         ImageVerify();
                                                                                     }
                                                                                     else
                                                                                     {
                                                                                         ErrorEventRaise(
                                                                                             "Not transferred blocks found after completing image");
                                                                                     }
                                                                                 });
        }

        /// <summary>
        /// Reports the transfer step with the block size, then asks the device for its first
        /// missing block; the answer drives the one-block-at-a-time loop in Handler1.
        /// </summary>
        private void GetImageFirstNotTransferredBlockNumber()
        {
            StepEventRaise(ImageTransferStep.TransferImageBlocks, "image_block_size = {0}", _image_block_size);
            _imageTransferCosem.Get_image_first_not_transferred_block_number(GetImageFirstNotTransferredBlockNumberHandler1);
        }

        /// <summary>
        /// Resume path when the device says transfer was initiated. Blocks before the device's
        /// first missing block are marked done locally, then the sequential pass restarts at that
        /// block.
        /// </summary>
        private void GetImageFirstNotTransferredBlockNumberHandler0(uint firstNotTransferredBlock)
        {
            if (BlocksCount == 0)
            {
                ErrorEventRaise("BlocksCount is 0");
                return;
            }

            _logger.WriteInfo(
                "GetImageFirstNotTransferredBlockNumberHandler0: firstNotTransferredBlock = {0}, blocksCount = {1}",
                firstNotTransferredBlock, BlocksCount);
            //помечаем блоки, которые точно были записаны (но не индицированы устройством из-за того, что оно перезагружалось)
            var indicatedTransferredBlocksCount = Math.Min((long)(firstNotTransferredBlock - 1), (long)TransferredBlocksStatus.Count);
            for (int i = 0; i < indicatedTransferredBlocksCount; i++)
            {
                TransferredBlocksStatus[i] = 1; //mark block as transferred 
            }
            ImageBlockTransfer(firstNotTransferredBlock);
        }

        /// <summary>
        /// Handles the device's first missing block number. If it is at or beyond BlocksCount, the
        /// transfer is complete and verification starts. If the local status also shows that block
        /// missing, it is read and sent with Handler1. If the local status says it was already
        /// delivered, the disagreement ends the run.
        /// </summary>
        private void GetImageFirstNotTransferredBlockNumberHandler1(uint firstNotTransferredBlock)
        {
            if (BlocksCount == 0)
            {
                ErrorEventRaise("BlocksCount is 0");
                return;
            }

            _logger.WriteInfo(
                "GetImageFirstNotTransferredBlockNumberHandler1: firstNotTransferredBlock = {0}, blocksCount = {1}",
                firstNotTransferredBlock, BlocksCount);
            if (firstNotTransferredBlock >= BlocksCount)
            {
                ImageVerify();
                return;
            }
            if (TransferredBlocksStatus[(int) firstNotTransferredBlock] == MISSING_BLOCK_STATUS)
            {
                try
                {
                    var imageBlock = _imageReader.GetImageBlock(firstNotTransferredBlock, _image_block_size);
                    lock (_syncRoot)
                    {
                        _imageTransferCosem.Action_image_block_transfer(imageBlock, ActionImageBlockTransferHandler1);
                        _blockNumberToTriesMap.Add(imageBlock.image_block_number, 0);
                    }
                }
                catch (ImageReaderException ex)
                {
                    _logger.WriteError("GetImageFirstNotTransferredBlockNumberHandler1 {0}", ex);
                    ErrorEventRaise(ex.Message);
                }
                catch (ImageTransferRequestManagerException ex)
                {
                    _logger.WriteError("GetImageFirstNotTransferredBlockNumberHandler1 {0}", ex);
                    ErrorEventRaise(ex.Message);
                }
            }
            else
            {
                ErrorEventRaise("Block number {0} is in status {1}, but expected {2}", firstNotTransferredBlock,
                    TransferredBlocksStatus[(int) firstNotTransferredBlock], MISSING_BLOCK_STATUS);
            }
        }

        /// <summary>
        /// Public verification step. It sets MissingBlocksCompletedSuccessfully before sending the
        /// verify action. Success moves on to the image-info check. TemporaryFailure starts polling
        /// the status through Handler1, because verification is still running on the device. Any
        /// other result ends the run.
        /// </summary>
        public void ImageVerify()
        {
            Init();
            MissingBlocksCompletedSuccessfully = true;
            StepEventRaise(ImageTransferStep.CheckCompleteness);
            _imageTransferCosem.Action_image_verify(result =>
                {
                    _logger.WriteInfo("ActionImageVerifyHandler0: result = {0}", result);
                    switch (result)
                    {
                            case ActionResult.Success:
                                GetImageToActivateInfo();
                            break;
                            case ActionResult.TemporaryFailure:
                                _imageTransferCosem.Get_image_transfer_status(GetImageTransferStatusHandler1, false);
                            break;
                            default:
                                ErrorEventRaise("Image verify result {0} is not valid", result);
                            break;
                    }
                });
        }

        /// <summary>
        /// Optional check before activation. The device's image info is read and compared with the
        /// expected info. Equal objects, or a match under CheckImageToActivateInfo's wildcard
        /// rules, lead to activation; otherwise an error lists the expected and actual size,
        /// identification and signature in hex.
        /// </summary>
        public void GetImageToActivateInfo()
        {
           if (_checkImageBeforeActivation)
           {
               Init();
               StepEventRaise(ImageTransferStep.VerifyImage);
               _imageTransferCosem.Get_image_to_activate_info(info =>
               {
                   _logger.WriteInfo("GetImageToActivateInfoHandler0: {0}", info);
                   if (ImageToActivateInfo == null)
                   {
                       ErrorEventRaise("ImageToActivateInfo is null");
                   }
                   else if (!info.Equals(ImageToActivateInfo))
                   {
                       if (CheckImageToActivateInfo(ImageToActivateInfo, info))
                       {
                           ImageActivate();
                       }
                       else
                       {
                           var logMsg = new StringBuilder();
                           logMsg.AppendLine("Information about image from device is not what expected.");
                           logMsg.AppendFormat("expect image size: {0}", ImageToActivateInfo.image_size);
                           logMsg.AppendLine();
                           logMsg.AppendFormat("actual image size: {0}", info.image_size);
                           logMsg.AppendLine();
                           logMsg.AppendFormat("expect identification: {0}", ReadableByteConverter.ByteArrayToHexString(ImageToActivateInfo.image_identification));
                           logMsg.AppendLine();
                           logMsg.AppendFormat("actual identification: {0}", ReadableByteConverter.ByteArrayToHexString(info.image_identification));
                           logMsg.AppendLine();
                           logMsg.AppendFormat("expect signature: {0}", ReadableByteConverter.ByteArrayToHexString(ImageToActivateInfo.image_signature));
                           logMsg.AppendLine();
                           logMsg.AppendFormat("actual signature: {0}", ReadableByteConverter.ByteArrayToHexString(info.image_signature));

                           ErrorEventRaise(logMsg.ToString());
                       }
                   }
                   else
                   {
                       ImageActivate();
                   }
               });
            }
            else
            {
                ImageActivate();
            }
        }

        public void ImageActivate()
        {
            Init();
            StepEventRaise(ImageTransferStep.CheckImageBeforeActivation);
            // Schedules instead of activating when a time is set and it is either in the future or
            // forced activation is off. A past time with forcing off is still scheduled; a past
            // time with forcing on activates immediately.
            if (_dateTimeWhenImageWillBeActivated.HasValue && 
                (_dateTimeWhenImageWillBeActivated.Value > DateTime.Now || !_forceActivateIfActivateDateIsInPast))
            {
                _imageTransferCosem.SetExecutionTime(_dateTimeWhenImageWillBeActivated.Value, _needToSetScheduleScript, result =>
                {
                    _logger.WriteInfo("SetExecutionTime: result = {0}", result);
                    if (result)
                    {
                        StepEventRaise(ImageTransferStep.ImageSheduledToActivate);
                        if (_dateTimeWhenImageWillBeActivated != null)
                        {
                            // After scheduling, it asks for the device attributes five minutes
                            // after the activation time, in UTC, and stops without requesting them
                            // now.
                            _deviceManager.RequestDeviceAttributesScheduled(DeviceId,
                                                             _dateTimeWhenImageWillBeActivated.Value.ToUniversalTime().
                                                                 AddMinutes(5));
                            //запрос полного набора атрибутов устройства, необходимых для гарантированной доставки событий базовых счетчиков (которые могут быть привязаны в этом шлюзе)
                            Stop(false); //нельзя запрашивать данные с устройства в это время, будет ошибка
                        }
                        else
                        {
                            Stop(true);
                        }
                    }
                    else
                    {
                        ErrorEventRaise("SetExecutionTime failure");
                    }
                });
            }
            else
            {
                // Clears the cached device attributes before activating; for an unsupported image
                // type with checking enabled this throws before the action is sent.
                ResetDeviceInfo(); //если активируем, то данные не нужны
                _imageTransferCosem.Action_image_activate(result =>
                    {
                        _logger.WriteInfo("ActionImageActivateHandler0: result = {0}", result);
                        switch (result)
                        {
                            case ActionResult.Success:
                                StepEventRaise(ImageTransferStep.ActivateImage);
                                // Stop() with its default argument requests the device attributes
                                // again after a successful activation.
                                Stop(); //также сбрасываем данные устройства
                                break;
                            case ActionResult.TemporaryFailure:
                                // TemporaryFailure means activation has not finished; depending on
                                // configuration the run either stops here or polls the activation
                                // status through Handler2.
                                if (_stopAfterStartActivation)
                                {
                                    Stop();
                                }
                                else
                                {
                                    _imageTransferCosem.Get_image_transfer_status(GetImageTransferStatusHandler2, true);    
                                }
                                break;
                            default:
                                RequestDeviceInfo(); //если работу прервали, то надо запрашивать данные
                                ErrorEventRaise("Image activate result {0} is not valid", result);
                                break;
                        }
                    });
            }
        }

        /// <summary>
        /// Requests fresh device attributes for PLM and Host images and does nothing for USB and
        /// GprsModem images. Any other type throws NotImplementedException when image checking is
        /// on, and otherwise still makes the generic request.
        /// </summary>
        private void RequestDeviceInfo()
        {
            switch (_imageType)
            {
                case ImageType.PLM:
                    _deviceManager.RequestDeviceAttributes(DeviceId);
                    break;
                case ImageType.Host:
                    _deviceManager.RequestDeviceAttributes(DeviceId);
                    break;
                case ImageType.USB:
                    //usb
                    break;
                case ImageType.GprsModem:
                    //gprs-f
                    break;
                default:
                    if (_needToCheckImage)
                    {
                        throw new NotImplementedException(string.Format("Invalid image type value {0}", _imageType));        
                    }
                    else
                    {
                        _logger.WriteInfo("RequestDeviceInfo for image type {0}", _imageType);
                        _deviceManager.RequestDeviceAttributes(DeviceId);    
                    }
                    break;
            }
        }

        /// <summary>
        /// Mirror of RequestDeviceInfo that resets the cached attributes, with the same per-type
        /// rules and the same throw for unknown types when checking is on.
        /// </summary>
        private void ResetDeviceInfo()
        {
            switch (_imageType)
            {
                case ImageType.PLM:
                    _deviceManager.ResetDeviceAttributes(DeviceId);
                    break;
                case ImageType.Host:
                    _deviceManager.ResetDeviceAttributes(DeviceId);
                    break;
                case ImageType.USB:
                    //usb
                    break;
                case ImageType.GprsModem:
                    //gprs-f
                    break;
                default:
                    if (_needToCheckImage)
                    {
                        throw new NotImplementedException(string.Format("Invalid image type value {0}", _imageType));
                    }
                    else
                    {
                        _logger.WriteInfo("ResetDeviceInfo for image type {0}", _imageType);
                        _deviceManager.ResetDeviceAttributes(DeviceId);
                    }
                    break;
            }
        }

        /// <summary>
        /// Timer callback for verification polling. It reads the status again into Handler1 and
        /// increments the verify counter after issuing the request.
        /// </summary>
        private void OnRegetVerifyElapsed(object sender, ElapsedEventArgs e)
        {
            _imageTransferCosem.Get_image_transfer_status(GetImageTransferStatusHandler1, false);
            _loopIndexForGetImageTransferStatusVerif++;
        }

        /// <summary>
        /// Timer callback for activation polling. It reads the status again into Handler2 and
        /// increments the activate counter after issuing the request.
        /// </summary>
        private void OnRegetActivateElapsed(object sender, ElapsedEventArgs e)
        {
            _imageTransferCosem.Get_image_transfer_status(GetImageTransferStatusHandler2, true);
            _loopIndexForGetImageTransferStatusActiv++;
        }

        /// <summary>
        /// Updates the tries map for one response under the lock. An unknown block throws
        /// InvalidOperationException, which also covers a second success for the same block. A
        /// success removes the entry. A failure returns the count before incrementing it: the first
        /// failure yields 0 and stores 1. Emptiness is measured after the update.
        /// </summary>
        private void CheckBlockNumber(uint blockNumber, bool isTransferred, out int triesCount, out bool blocksMapIsEmpty)
        {
            triesCount = 0;
            lock (_syncRoot)
            {
                if (!_blockNumberToTriesMap.ContainsKey(blockNumber))
                {
                    throw new InvalidOperationException("Block number " + blockNumber + " is unexpected");
                }
                if (isTransferred)
                {
                    _blockNumberToTriesMap.Remove(blockNumber);
                }
                else
                {
                    triesCount = _blockNumberToTriesMap[blockNumber]++;
                }
                blocksMapIsEmpty = _blockNumberToTriesMap.Count == 0;
            }
        }

        /// <summary>
        /// Resends a failed block with the same response handler. The incremented count is compared
        /// with the limit: with a limit of 3, the failures seen with counts 0 and 1 resend, and the
        /// one with count 2 raises an error. The resend keeps the existing tries-map entry instead
        /// of adding a new one.
        /// </summary>
        private void TryRepeatBlockTransfer(uint blockNumber, int triesCount, 
            Action<uint, bool> responseAction)
        {
            triesCount++;
            _logger.WriteInfo("Failed to transfer block {0} on attempt {1} of {2}", blockNumber, triesCount, _imageBlockSendAttemptsLimit);
            if (triesCount < _imageBlockSendAttemptsLimit)
            {
                try
                {
                    var imageBlock = _imageReader.GetImageBlock(blockNumber, _image_block_size);
                    _imageTransferCosem.Action_image_block_transfer(imageBlock, responseAction);
                }
                catch (ImageReaderException ex)
                {
                    _logger.WriteError("TryRepeatBlockTransfer {0}", ex);
                    ErrorEventRaise(ex.Message);
                }
                catch (ImageTransferRequestManagerException ex)
                {
                    _logger.WriteError("TryRepeatBlockTransfer {0}", ex);
                    ErrorEventRaise(ex.Message);
                }
            }
            else
            {
                ErrorEventRaise(string.Format("Failed to transfer block {0}", blockNumber));
            }
        }
        
        /// <summary>
        /// Treats the two infos as matching when the sizes are equal and the identification and
        /// signature arrays are equal. An empty expected array acts as a wildcard, so an empty
        /// expected signature accepts any signature from the device.
        /// </summary>
        private static bool CheckImageToActivateInfo(image_to_activate_info infoFromDb, image_to_activate_info infoFromDevice)
        {
            return infoFromDb.image_size == infoFromDevice.image_size &&
                   (infoFromDb.image_identification.Length == 0 ||
                    EqualsHelper.CompareArray(infoFromDb.image_identification, infoFromDevice.image_identification)) 
                   &&
                   (infoFromDb.image_signature.Length == 0 ||
                    EqualsHelper.CompareArray(infoFromDb.image_signature, infoFromDevice.image_signature));
        }

        /// <summary>
        /// Handles the status read at the start of a run. Not initiated starts fresh: block size,
        /// optional check, initiation. Initiated resumes block sending with the configured
        /// strategy. The verification states go to Handler1, and the activation states go to
        /// Handler2. Any other value throws NotImplementedException inside the response callback.
        /// </summary>
        private void GetImageTransferStatusHandler0(image_transfer_status status)
        {
            _logger.WriteInfo("GetImageTransferStatusHandler0: status = {0}", status);

            switch (status)
            {
                case image_transfer_status.Image_transfer_not_initiated:
                    _imageTransferCosem.Get_image_block_size(blockSize =>
                    {
                        _logger.WriteInfo("GetImageBlockSizeHandler1: blockSize = {0}", blockSize);
                        _image_block_size = blockSize;
                        StepEventRaise(ImageTransferStep.GetImageBlockSize);
                        if (ImageToActivateInfo == null)
                        {
                            ErrorEventRaise("ImageToActivateInfo is null");
                            return;
                        }
                        if (_needToCheckImage)
                        {
                            CheckImageCompatibility();
                        }
                        else
                        {
                            InitiateImageTransfer();
                        }
                    });
                    break;
                case image_transfer_status.Image_transfer_initiated:
                    _imageTransferCosem.Get_image_block_size(blockSize =>
                    {
                        _logger.WriteInfo("GetImageBlockSizeHandler0: blockSize = {0}", blockSize);
                        _image_block_size = blockSize;
                        switch (_completionStrategy)
                        {
                            case ImageCompletionStrategy.TransferredBlocksStatus:
                                GetImageTransferredBlocksStatus();
                                break;
                            case ImageCompletionStrategy.FirstNotTransferredBlock:
                                _imageTransferCosem.Get_image_first_not_transferred_block_number(GetImageFirstNotTransferredBlockNumberHandler0);
                                break;
                            default:
                                ErrorEventRaise("ImageCompletionStrategy.{0} not supported", _completionStrategy);
                                break;
                        }
                    });
                    break;
                case image_transfer_status.Image_verification_initiated:
                case image_transfer_status.Image_verification_successful:
                case image_transfer_status.Image_verification_failed:
                    GetImageTransferStatusHandler1(status);
                    break;
                case image_transfer_status.Image_activation_initiated:
                    //пόлучаем статус активации изображения для того, чтобы не перезаписывать изображение, а лишь активировать его
                case image_transfer_status.Image_activation_successful:
                case image_transfer_status.Image_activation_failed:
                    GetImageTransferStatusHandler2(status);
                    break;
                default:
                    throw new NotImplementedException(string.Format("Invalid enum value {0}", status));
            }
        }

        /// <summary>
        /// Handles statuses during verification. Failed ends the run and successful moves on to the
        /// image-info check. Initiated polls again after the configured delay until the loop limit
        /// is exceeded. Any other status is an error.
        /// </summary>
        private void GetImageTransferStatusHandler1(image_transfer_status status)
        {
            _logger.WriteInfo("GetImageTransferStatusHandler1: status = {0}", status);
            switch (status)
            {
                case image_transfer_status.Image_verification_failed:
                    ErrorEventRaise(ImageTransferConstants.ImageVerificationFailedErrorText);
                    break;
                case image_transfer_status.Image_verification_successful:
                    GetImageToActivateInfo();
                    break;
                case image_transfer_status.Image_verification_initiated:
                    _logger.WriteInfo("loop {0} of {1}", _loopIndexForGetImageTransferStatusVerif, _loopLimitForGetImageTransferStatus);
                    if (_loopIndexForGetImageTransferStatusVerif > _loopLimitForGetImageTransferStatus)
                    {
                        ErrorEventRaise("The limit for count of loops for getting image transfer status from device is reached.");
                        break;
                    }
                    lock (_syncRoot)
                    {
                        if (_isInitialized)
                        {
                            if (_timer != null)
                            {
                                // The replaced timer may still carry the passport or PLM handler;
                                // detaching both keeps an earlier identification retry from firing
                                // into the new run.
                                _timer.Elapsed -= OnRegetHostElapsed;
                                _timer.Elapsed -= OnRegetPlmElapsed;
                            }
                            _timer = new Timer(_waitForRegetImageTransferStatus.TotalMilliseconds) {AutoReset = false};
                            _timer.Elapsed += OnRegetVerifyElapsed;
                            _timer.Start();
                        }                        
                    }
                    break;
                default:
                    ErrorEventRaise("Status {0} is not valid in this scope.", status);
                    break;
            }
        }

        /// <summary>
        /// Handles statuses during activation. Failed requests device info and ends the run.
        /// Initiated polls again until the loop limit is exceeded, then requests device info and
        /// fails. Successful reports the step, requests device info, and Stop() requests it once
        /// more. Any other status requests device info and fails.
        /// </summary>
        private void GetImageTransferStatusHandler2(image_transfer_status status)
        {
            _logger.WriteInfo("GetImageTransferStatusHandler2: status = {0}", status);
            switch (status)
            {
                case image_transfer_status.Image_activation_failed:
                    RequestDeviceInfo(); //если работу прервали, то надо запрашивать данные
                    ErrorEventRaise(ImageTransferConstants.ImageActivationFailedErrorText);
                    break;
                case image_transfer_status.Image_activation_initiated:
                    _logger.WriteInfo("loop {0} of {1}", _loopIndexForGetImageTransferStatusActiv, _loopLimitForGetImageTransferStatus);
                    if (_loopIndexForGetImageTransferStatusActiv > _loopLimitForGetImageTransferStatus)
                    {
                        RequestDeviceInfo();
                        ErrorEventRaise("The limit for count of loops for getting image transfer status from device is reached");
                        break;
                    }
                    lock (_syncRoot)
                    {
                        if (_isInitialized)
                        {
                            if (_timer != null)
                            {
                                _timer.Elapsed -= OnRegetHostElapsed;
                                _timer.Elapsed -= OnRegetPlmElapsed;
                            }
                            _timer = new Timer(_waitForRegetImageTransferStatus.TotalMilliseconds) {AutoReset = false};
                            _timer.Elapsed += OnRegetActivateElapsed;
                            _timer.Start();
                        }                        
                    }
                    break;
                case image_transfer_status.Image_activation_successful:
                    StepEventRaise(ImageTransferStep.ActivateImage);
                    RequestDeviceInfo();
                    Stop(); //также завершаем процесс активации образа
                    break;
                default:
                    RequestDeviceInfo(); //если работу прервали, то надо запрашивать данные
                    ErrorEventRaise("Status {0} is not valid", status);
                    break;
            }
        }

        /// <summary>
        /// Forwards errors from the request object to OnError; that path also stops the request
        /// object.
        /// </summary>
        private void ImageTransferCosem_OnError(object sender, ErrorEventArgs e)
        {
            ErrorEventRaise(e);
        }
    }
}
