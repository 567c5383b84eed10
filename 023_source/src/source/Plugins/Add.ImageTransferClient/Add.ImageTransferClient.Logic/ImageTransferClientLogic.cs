/*
 * Loads firmware images from a single file or a zip archive, checks them against the connected
 * device, and runs their transfer through an ImageTransfer object, reporting progress back to the
 * host as events. LoadImage resets the previous load, reads each file into _imageList and
 * classifies the set. For most image types it then sends a GET request whose reply comes back
 * through Receive, which stores the device data and lets ReceiveImage pick the matching image for
 * the ImageReader. Start and Resume create the ImageTransfer on demand, subscribe to its step,
 * error and block events, and re-raise them with progress, estimated remaining time and status
 * text. _syncRoot guards _transferIsRunning, the ImageTransfer instance and the reconnect timer,
 * because the timer thread, the DeviceConnected setter and the transfer callbacks all touch them.
 * A link loss during the TransferImage step starts the timer: a reconnect before it fires resumes
 * the transfer, and expiry ends it with an error.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Timers;
using DorlaNex.Wrapper;
using Add.DevTypeRef;
using Add.ImageFileReader;
using Add.Interfaces;
using Add.Interfaces.Windows;
using Add.InterfacesEx;
using Add.Common;
using SelraNix;
using Add.Transfering;

namespace Add.ImageTransferCli.Logic
{
    /// <summary>
    /// Only the APDU overload of Receive does any work; the raw-buffer overload from
    /// IDeviceRequestManagerCli throws NotSupportedException. The host must call LoadImage before
    /// Start, because Start passes the _mode chosen by LoadImage to the ImageTransfer it creates.
    /// </summary>
    public class ImageTransferClientLogic : IDeviceRequestManagerCliEx, IDeviceRequestManagerCli
    {
        /// <summary>
        /// Passed to GetLngString as the language key section; most lookups pass it as both the
        /// section and the subsection.
        /// </summary>
        public const string SUBPARTITION_NAME = "ImageTransfer";

        /// <summary>
        /// LoadImage requests attribute 2 of this object when the image type is Passport, and
        /// Receive stores the returned octet string as the device passport.
        /// </summary>
        public static readonly byte[] PassportObjectLn = {0x00, 0x00, 0x81, 0x00, 0x00, 0x00};

        /// <summary>
        /// SOMVersion requests fall back to this object when the device type does not list
        /// PlmInfoObjectLn. Receive then decodes the reply as an ASCII string.
        /// </summary>
        public static readonly byte[] PlmVersionObjectLn = {0x01, 0x01, 0x00, 0x02, 0x00, 0xff};

        /// <summary>
        /// Requested instead of PlmVersionObjectLn when CheckCosemObject reports it for the current
        /// device type. Receive runs the same check to decide how to parse the reply.
        /// </summary>
        public static readonly byte[] PlmInfoObjectLn = {0x00, 0x00, 0x82, 0x00, 0x02, 0xff};

        /// <summary>
        /// Requested only when the device type supports it. If it does not, LoadImage clears the
        /// image list and ends the operation.
        /// </summary>
        public static readonly byte[] UsbInfoObjectLn = {0x00, 0x00, 0x82, 0x00, 0x05, 0xff};

        /// <summary>
        /// Read with attribute id -1, and Receive unpacks the reply as a DoubleLongUnsigned.
        /// </summary>
        public static readonly byte[] GprsModuleFirmwareVersionLn = {0x00, 0x00, 0x82, 0x00, 0x01, 0xff};

        /// <summary>
        /// Passed as the second constructor argument of every ImageTransfer created in Start.
        /// </summary>
        private const int CONFIG_HIGH_PRIORITY = 160; // Будем использовать высокий приоритет настойки в приборе на время транспортировок

        /// <summary>
        /// Used only for the GPRS request. The other GET requests use attribute 2.
        /// </summary>
        public const sbyte GPRS_MODULE_FIRMWARE_VERSION_ATTRIBUTE_ID = -1;
        public const int SOFT_MAJOR_INDEX = 3;
        public const int SOFT_MINOR_INDEX = 2;
        public const int SOFT_EXTENT_INDEX = 1;
        public const int SOFT_BUILD_INDEX = 0;

        private readonly IFrameWork _frameWork;
        private readonly ILog _log;
        private ImageTransfer _imageTransfer;       // Манипуляция прошивкой

        private readonly IDeviceRequestManager _devRequestMngr;
        private readonly ImageReader _imageReader;  // Для получения изображения с устройства и передачи в _imageTransfer
        private readonly DCWrapper _dcWrapper;      // Утический класс, решающий задачу взаимодействия с приборм
        private readonly IDevTypeRef _devTypeRef;

        /// <summary>
        /// While this is still NullValue and image checking is on, LoadImage refuses every file.
        /// DeviceTypeChanged is the only way to set it after construction.
        /// </summary>
        private DevType _devType = DevType.NullValue;
        /// <summary>
        /// Receive fills in Passport, SomVersion or CoMoInfo according to _mode. ReceiveImage then
        /// passes the whole structure to ImageClass.TryGetValidImage.
        /// </summary>
        private DeviceDataEx _devDataEx;
        /// <summary>
        /// Advanced before each GET request. See SendGetRequest for the values it cycles through.
        /// </summary>
        private byte _invokeId = 0x80;

        /// <summary>
        /// Identifications that ImageClass.GetImageMode produced for the loaded images. LoadImage
        /// resets it to an empty array on every call.
        /// </summary>
        private IdentificationClass.IdentificationAndName[] _imageIdents = new IdentificationClass.IdentificationAndName[0];
        /// <summary>
        /// Raw contents of every loaded file, keyed by bare file name. When a load fails, this list
        /// is cleared, which makes HaveImages false.
        /// </summary>
        private readonly List<ImageAndName> _imageList = new List<ImageAndName>();

        /// <summary>
        /// Name of the loaded file (a zip or a single image), shown through the TxtFile event and
        /// ImageFileName. It is empty until the image type has been determined.
        /// </summary>
        private string _txtFile = string.Empty;

        // переменные для определения времени до конца транспортировки в режиме FreeRunning
        private readonly EstimatedTime _estimatedTime = new EstimatedTime();

        /// <summary>
        /// These three limits are not used here and are passed unchanged to each new ImageTransfer.
        /// </summary>
        private readonly int _attemptsGetImageStatus;
        private readonly TimeSpan _imageStatusTime;
        private readonly int _imageBlockSendAttemptsLimit;

        // Таймаут на пошивку памяти для UxxD приборов
        private readonly Timer _timerTimeout;
        /// <summary>
        /// Held around every read and write of _transferIsRunning, around the timer's Start and
        /// Stop, and around creating, starting and disposing _imageTransfer.
        /// </summary>
        private readonly object _syncRoot = new object();
        private bool _needToCheckImage = true;  //Определяет производиться ли проверка файла на соотвествие типу устройства.

        /// <summary>
        /// Builds its own ImageReader and a DCWrapper around the request manager, then chains to
        /// the full constructor. The same DCWrapper later fills three constructor slots of
        /// ImageTransfer.
        /// </summary>
        public ImageTransferClientLogic(IFrameWork frameWork, ILog log, int connectionTimeoutSec, DevType devType,
            int attemptsGetImageStatus, TimeSpan imageStatusTime, int imageBlockSendAttemptsLimit, IDeviceRequestManager devRequestMngr, IDevTypeRef devTypeRef)
            : this(frameWork, new ImageReader(), log, devRequestMngr.IsConnected, connectionTimeoutSec, devType, new DCWrapper(devRequestMngr, log), 
            attemptsGetImageStatus, imageStatusTime, imageBlockSendAttemptsLimit, devRequestMngr, devTypeRef)
        {
        }

        /// <summary>
        /// Stores its dependencies and prepares the reconnect timer without starting it. Nothing is
        /// sent to the device until LoadImage or Start is called.
        /// </summary>
        public ImageTransferClientLogic(IFrameWork frameWork, ImageReader imageReader, ILog log, bool deviceConnected, 
            int connectionTimeoutSec, DevType devType, DCWrapper dcWrapper, int attemptsGetImageStatus, TimeSpan imageStatusTime, int imageBlockSendAttemptsLimit,
            IDeviceRequestManager devRequestMngr, IDevTypeRef devTypeRef)
        {
            _frameWork = frameWork;
            _imageReader = imageReader;
            _log = log;
            _dcWrapper = dcWrapper;

            _devRequestMngr = devRequestMngr;
            _devTypeRef = devTypeRef;

            _devType = devType;
            _attemptsGetImageStatus = attemptsGetImageStatus;
            _imageStatusTime = imageStatusTime;
            _imageBlockSendAttemptsLimit = imageBlockSendAttemptsLimit;

            // connectionTimeoutSec is in seconds, so 30 becomes an interval of 30000 ms. A value
            // of zero or less makes System.Timers.Timer throw, so the argument must be positive.
            _timerTimeout = new Timer { Interval = connectionTimeoutSec * 1000 };
            // Elapsed is raised on a thread-pool thread, which is why the handler takes _syncRoot
            // before it touches any shared state.
            _timerTimeout.Elapsed += OnTimerTimeoutElapsed;

            CurrentStep = ImageTransferStep.Start;
        }

        /// <summary>
        /// Runs when the device has not reconnected within the timeout after a link loss in the
        /// TransferImage step. If the transfer has already ended, it only stops the timer.
        /// Otherwise it marks the transfer as stopped, disposes the ImageTransfer, and reports the
        /// failure.
        /// </summary>
        private void OnTimerTimeoutElapsed(object sender, ElapsedEventArgs e)
        {
            lock (_syncRoot)
            {
                // The timer fires repeatedly by default, so it is stopped first to make this a
                // one-shot timeout.
                _timerTimeout.Stop();

                if (!_transferIsRunning)
                {
                    return;
                }

                _transferIsRunning = false;
                SetImageTransferNull();
            }

            // Raised after the lock is released, so the error and finished handlers do not run
            // while _syncRoot is held.
            DoOnProgressError(_frameWork.GetLngString(LangDecl.LNG_SECTION_IMAGE_TRANSFER, SUBPARTITION_NAME, "Device_connection_failed", "Device connection failed!"));
            DoOnProgressFinished();
        }

        /// <summary>
        /// Only updates the field. Images that are already loaded are not checked again; the new
        /// type affects the next LoadImage and the next reply handled by Receive.
        /// </summary>
        public void DeviceTypeChanged(DevType devType)
        {
            _devType = devType;
        }

        public bool IsImageTransfer()
        {
            return true;
        }

        /// <summary>
        /// The getter asks the request manager directly. The setter serves as a connection-change
        /// notification and does not store the value.
        /// </summary>
        public bool DeviceConnected
        {
            get { return _devRequestMngr.IsConnected; }
            set
            {
                lock (_syncRoot)
                {
                    if (value)
                    {
                        // The timer runs only after a link loss during TransferImage, so this
                        // resumes only that case. A reconnect at any other time does nothing here.
                        if (_timerTimeout.Enabled && _transferIsRunning)
                        {
                            _timerTimeout.Stop();

                            _log.WriteInfo(0, 0, "Device Connected: Resume transfer task");

                            // Uses forceStart false and the activation settings stored by the last
                            // Start or Resume. The old ImageTransfer was disposed on disconnect,
                            // so a new one is created.
                            Start(false, IsBroadCast);
                        }
                    }
                    else
                    {
                        // Every disconnect discards the ImageTransfer, whatever the current step.
                        SetImageTransferNull();

                        // Включаем таймер только если 
                        if (!_timerTimeout.Enabled && _transferIsRunning && CurrentStep == (ImageTransferStep)Enum.Parse(typeof(ImageTransferStep), ImageTransferStep.TransferImage.ToString()))
                        {
                            // The Enum.Parse round trip of its own name gives back TransferImage,
                            // so this branch runs only when a transfer is running in that step. In
                            // any other step the ImageTransfer stays discarded and no timer is
                            // started.
                            _timerTimeout.Start();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Read whenever a new ImageTransfer is built, including on automatic resume. It selects
        /// both the completion strategy and the broadcast flag.
        /// </summary>
        public bool IsBroadCast { get; set; }

        /// <summary>
        /// Set by Start. Cleared by CleanUp, the timeout, non-recoverable errors, FinishAfterError
        /// and successful activation.
        /// </summary>
        private bool _transferIsRunning;

        public bool TransferIsRunning
        {
            get
            {
                lock (_syncRoot)
                {
                    return _transferIsRunning;
                }
            }
        }

        /// <summary>
        /// A forced fresh start with no activation time and no stop after activation starts.
        /// </summary>
        public void Start()
        {
            Start(true, null, false);
        }

        public void Start(DateTime? activateDateTime, bool stopAfterStartActivation)
        {
            Start(true, activateDateTime, stopAfterStartActivation);
        }

        /// <summary>
        /// Marks the transfer as running and saves the activation settings in fields, because the
        /// reconnect path in DeviceConnected calls the two-argument Start, which takes them from
        /// there. InProgress is raised before the transfer object is started.
        /// </summary>
        private void Start(bool forceStart, DateTime? activateTime, bool stopAfterStartActivation)
        {
            lock (_syncRoot)
            {
                _transferIsRunning = true;
            }
            _activateDateTime = activateTime;
            _stopAfterStartActivation = stopAfterStartActivation;

            DoOnInProgress();

            Start(forceStart, IsBroadCast);
        }

        /// <summary>
        /// Resets the remaining-time estimate and the step, then starts the existing ImageTransfer
        /// or builds a new one. A reused instance keeps the strategy, broadcast flag and activation
        /// time it was created with, even if they have changed since.
        /// </summary>
        private void Start(bool forceStart, bool isBroadcast)
        {
            _estimatedTime.Reset();

            CurrentStep = ImageTransferStep.Start;

            lock (_syncRoot)
            {
                if (_imageTransfer == null)
                {
                    // A broadcast transfer uses PreventDoubleTransfer. A point-to-point transfer
                    // uses ContinueAfterImageTransfered.
                    var strategy = isBroadcast ? ImageCompletionStrategy.PreventDoubleTransfer 
                                               : ImageCompletionStrategy.ContinueAfterImageTransfered;

                    _imageTransfer = new ImageTransfer(0, CONFIG_HIGH_PRIORITY, 
                                                        _imageReader, _dcWrapper, _dcWrapper, _dcWrapper, _attemptsGetImageStatus,
                                                        _imageStatusTime, _imageBlockSendAttemptsLimit, _activateDateTime, strategy, 
                                                        isBroadcast, _mode, _stopAfterStartActivation);
                    // All three handlers are detached again in SetImageTransferNull before the
                    // object is disposed.
                    _imageTransfer.OnStep += OnStepFinished;
                    _imageTransfer.OnError += OnProgressError;
                    _imageTransfer.OnBlockTransfer += OnProgressBlocksTransfered;
                }

                _imageTransfer.Start(forceStart);
            }
        }

        /// <summary>
        /// Compares the text after the last dot with "zip", ignoring case. For example, "fw.ZIP"
        /// gives true, "archive" gives false because the whole name counts as the extension, and
        /// null or empty input gives false. Split always returns at least one element, so the
        /// length check always passes.
        /// </summary>
        private bool CheckIsZipFile(string fileName)
        {
            var extension = string.Empty;

            if (!string.IsNullOrEmpty(fileName))
            {
                var strs = fileName.Split('.');

                if (strs.Length > 0)
                {
                    extension = strs[strs.Length - 1];
                }
            }

            return extension.ToLower() == "zip";
        }

        /// <summary>
        /// Replaces the current image set with the contents of filePath. A zip file is unpacked to
        /// a directory, and every file in it is read. The images are then classified, checked
        /// against the device type, and either queried against the device or handed straight to the
        /// ImageReader. Each failure is reported through the Message event, followed by an early
        /// return, and most failures clear _imageList. Only a load that runs to the end discards
        /// the current ImageTransfer.
        /// </summary>
        public void LoadImage(string filePath)
        {
            // Проверяем, файл zip
            bool isZipFile = CheckIsZipFile(filePath);

            // Сбрасываем переменные для повторного определения типов образов
            _mode = ImageType.NotFound;
            _imageList.Clear();
            _txtFile = string.Empty;
            _imageIdents = new IdentificationClass.IdentificationAndName[0];
            // Clears the previous image stream. A stream is set again only when an image is
            // finally chosen, either here or in ReceiveImage.
            _imageReader.ImageStream = null;

            if (isZipFile)
            {
                string archivePath;

                try
                {
                    // Any failure while unpacking is shown as a message and leaves _imageList
                    // empty.
                    archivePath = ZipUtil.CreateDirectory(null);
                    ZipUtil.UnZipFiles(filePath, archivePath, string.Empty, false);
                }
                catch (Exception e)
                {
                    DoOnMessage(e.Message); 
                    return;
                }

                // Collects every file at any depth under the unpacked directory. Two files with
                // the same name in different subfolders are both added under that name, and
                // ReceiveImage uses the first one.
                foreach (var filename in Directory.GetFiles(archivePath, @"*.*", SearchOption.AllDirectories))
                {
                    ImageAndName crcimage = default(ImageAndName);

                    // A single file that cannot be fully read discards the whole archive instead
                    // of loading a partial set.
                    if (!ReadFile(filename, out crcimage.Image))
                    {
                        _imageList.Clear();
                        return;
                    }

                    var fileNameArr = filename.Split(Path.DirectorySeparatorChar);
                    
                    crcimage.Name = fileNameArr[fileNameArr.Length - 1];

                    _imageList.Add(crcimage);
                }

                // All images are already held in memory, so the unpacked directory is removed.
                Directory.Delete(archivePath, true);
            }
            else
            {
                try
                {
                    // A non-zip file is loaded whole as a single entry named after the file.
                    var crcimage = new ImageAndName { Name = Path.GetFileName(filePath) };

                    using (Stream stream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                    {
                        crcimage.Image = new byte[stream.Length];
                        stream.Read(crcimage.Image, 0, crcimage.Image.Length);
                    }
                    _imageList.Add(crcimage);
                }
                catch (Exception e)
                {
                    DoOnMessage(e.Message);
                    return;
                }
            }

            // Определяем тип образа
            try
            {
                // Classifies the whole set and fills _imageIdents. An exception clears the list so
                // that HaveImages reports false.
                _mode = ImageClass.GetImageMode(_devType, _imageList.ToArray(), _log, _frameWork, out _imageIdents);
            }
            catch (Exception e)
            {
                DoOnMessage(e.Message);
                _imageList.Clear();
                return;
            }

            //NeedToCheckImage позволяет управлять проверкой загружаемых файлов.
            if (_needToCheckImage == true)
            {
                if (DevType.NullValue.Equals(_devType))
                {
                    DoOnMessage(_frameWork.GetLngString(SUBPARTITION_NAME, SUBPARTITION_NAME, "Device_type_is_null", "Device type is null!"));
                    _imageList.Clear();
                    return;
                }

                // Device type 7004 is accepted only when it is the only identified image.
                if (_imageIdents.Length > 1)
                {
                    if (_imageIdents.Any(ident => ident.Identification.DevType == 7004))
                    {
                        DoOnMessage(_frameWork.GetLngString(SUBPARTITION_NAME, SUBPARTITION_NAME, "Image_type_7004_is_valid_for_single_image_only",
                            "Image type 7004 is valid for single image only"));
                        _imageList.Clear();
                        return;
                    }
                }

                // Every image type except a lone 7004 SOMVersion image needs device data first.
                // These branches send a GET request, and the reply continues in Receive. If the
                // device is disconnected, only a message is shown and the list is kept, but no
                // image stream is set.
                switch (_mode)
                {
                    case ImageType.NotFound:     // Образ не определен
                        DoOnMessage(_frameWork.GetLngString(SUBPARTITION_NAME, SUBPARTITION_NAME, "Validate_Image_Identification_failed", "Validate Image Identification failed!"));
                        _imageList.Clear();
                        break;
                    case ImageType.Passport:
                        _txtFile = Path.GetFileName(filePath);

                        if (DeviceConnected)
                        {
                            DoOnInProgress();
                            // InProgress is raised first; Receive raises the matching
                            // ProgressFinished when the reply arrives.
                            SendGetRequest(PassportObjectLn, 2);
                        }
                        else
                        {
                            DoOnMessage(_frameWork.GetLngString(SUBPARTITION_NAME, SUBPARTITION_NAME, "Get_Passport_failed_device_disconnected", "Get Passport failed: device disconnected!"));
                        }

                        break;
                    case ImageType.SOMVersion:
                        _txtFile = Path.GetFileName(filePath);

                        // A single 7004 image is used directly, without asking the device for its
                        // version.
                        if (_imageIdents.Length == 1 && _imageIdents[0].Identification.DevType == 7004)
                        {
                            try
                            {
                                var ms = new MemoryStream(_imageList[0].Image);
                                _imageReader.ImageStream = ms;
                            }
                            catch (Exception e)
                            {
                                DoOnMessage(e.Message);
                                return;
                            }
                            DoOnTxtFile(_txtFile);
                            break;
                        }

                        if (DeviceConnected)
                            {
                                DoOnInProgress();

                                // Receive makes the same CheckCosemObject test to decide whether
                                // to parse the reply as CoMoInfo or as an ASCII version string.
                                var sendLn = _devTypeRef.CheckCosemObject(_devType, 1, PlmInfoObjectLn) ? PlmInfoObjectLn : PlmVersionObjectLn;

                                SendGetRequest(sendLn, 2);
                            }
                            else
                            {
                                DoOnMessage(_frameWork.GetLngString(SUBPARTITION_NAME, SUBPARTITION_NAME, "Get_Som_version_failed_device_disconnected", "Get Som version failed: device disconnected!"));
                            }

                            break;
                    case ImageType.USBVersion:
                        _txtFile = Path.GetFileName(filePath);

                        if (DeviceConnected)
                        {
                            DoOnInProgress();

                            if (_devTypeRef.CheckCosemObject(_devType, 1, UsbInfoObjectLn))
                            {
                                SendGetRequest(UsbInfoObjectLn, 2);
                            }
                            else
                            {
                                // An unsupported USB info object ends the operation at once:
                                // InProgress was already raised, so ProgressFinished closes it
                                // here.
                                DoOnMessage(_frameWork.GetLngString(SUBPARTITION_NAME, SUBPARTITION_NAME, "Get_USB_version_not_supported", "Get USB version failed: not supported by device type!"));
                                _imageList.Clear();
                                DoOnProgressFinished();
                            }
                        }
                        else
                        {
                            DoOnMessage(_frameWork.GetLngString(SUBPARTITION_NAME, SUBPARTITION_NAME, "Get_USB_version_failed_device_disconnected", "Get USB version failed: device disconnected!"));
                        }

                        break;
                    case ImageType.GPRSVersion:
                        _txtFile = Path.GetFileName(filePath);

                        if (DeviceConnected)
                        {
                            DoOnInProgress();

                            // Uses attribute id -1, unlike the other requests, which use 2.
                            SendGetRequest(GprsModuleFirmwareVersionLn, GPRS_MODULE_FIRMWARE_VERSION_ATTRIBUTE_ID);
                        }
                        else
                        {
                            DoOnMessage(_frameWork.GetLngString(SUBPARTITION_NAME, SUBPARTITION_NAME, "Get_GPRS_modem_version_failed_device_disconnected", "Get GPRS modem version failed: device disconnected!"));
                        }

                        break;
                    default:
                        DoOnMessage(string.Format(_frameWork.GetLngString(SUBPARTITION_NAME, SUBPARTITION_NAME, "Image_type_not_supported", "Image type {0} not supported!"), _mode));
                        break;
                }
            }
            else   //NeedToCheckImage == false
            {
                // Without checks, only a single identified image can be used, and it goes straight
                // to the ImageReader without asking the device.
                if (_imageIdents.Length > 1) // Для больше чем одного образа в IT без CheckImage не поддерживается
                {
                        DoOnMessage(_frameWork.GetLngString(SUBPARTITION_NAME, SUBPARTITION_NAME, "IT_without_CheckImage_is_valid_for_single_image_only", "IT without CheckImage is valid for single image only"));
                        _imageList.Clear();
                        return;
                }
                try
                {
                    // If the list is empty, indexing it throws inside this try, and the exception
                    // is shown as a message.
                    var ms = new MemoryStream(_imageList[0].Image);
                    _imageReader.ImageStream = ms;
                }
                catch (Exception e)
                {
                    DoOnMessage(e.Message);
                    return;
                }
                DoOnTxtFile(_txtFile);
            }      
            lock (_syncRoot)
            {
                // Drops any existing ImageTransfer so the next Start builds a new one with the new
                // _mode.
                SetImageTransferNull();
            }
        }

        // Читает файл, контролируя его полноту
        private bool ReadFile(string filePath, out byte[] image)
        {
            // Returns false after showing a message when the stream cannot be read or when a
            // single Read returns fewer bytes than the file length. Exceptions from File.OpenRead
            // are not caught here or in the zip loop of LoadImage.
            image = null;

            using (var stream = File.OpenRead(filePath))
            {
                if (!stream.CanRead)
                {
                    DoOnMessage(_frameWork.GetLngString(SUBPARTITION_NAME, SUBPARTITION_NAME, "Image_is_empty", "Image is empty!"));
                    return false;
                }

                image = new byte[stream.Length];
                if (stream.Read(image, 0, image.Length) != image.Length)
                {
                    DoOnMessage(_frameWork.GetLngString(SUBPARTITION_NAME, SUBPARTITION_NAME, "Image_not_full", "Image not full!"));                    
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Records each step reported by the ImageTransfer, updates local state for three of them,
        /// and then forwards every step through StepChanged.
        /// </summary>
        private void OnStepFinished(object sender, StepEventArgs e)
        {
            CurrentStep = e.State;

            switch (e.State)
            {
                case ImageTransferStep.FinishAfterError:    // Разработчиком пошивщика предпологалось, что этот сигнал будет посылаться только в конце транспортировки после ошибки.
                    lock (_syncRoot)                        // Но пошивщик не контролирует момент переподключения при микросне ноутбука или прибора, в результате имеем FinishAfterError в начале транспортировки
                        {                                    
                            // With the flag cleared, a later disconnect does not start the timer,
                            // and a reconnect does not resume.
                            _transferIsRunning = false;        
                        }
                        break;

                case ImageTransferStep.TransferImageFinished:
                    // Block timing from the transfer phase is discarded so it does not affect
                    // later estimates.
                    _estimatedTime.Reset();
                    break;

                case ImageTransferStep.ImageTransferAndActivationFinishedSuccesfully:
                    DoOnStatus(_frameWork.GetLngString(LangDecl.LNG_SECTION_IMAGE_TRANSFER, SUBPARTITION_NAME, "ImageTrasfAndActivSucc", "The image was transferred and activated successfully!"));
                    lock (_syncRoot)
                    {
                        // Activation has completed, so later connection changes no longer resume
                        // anything.
                        _transferIsRunning = false;
                    }
                    break;
            }

            DoOnStepChanged(e.State, e.Message);
        }

        /// <summary>
        /// While the step is TransferImage, the exact messages "timeout" and "Request removed" are
        /// treated as link loss: the timer is started and the transfer is kept alive without
        /// raising any event. Any other error ends the transfer and raises ProgressError, Message
        /// and ProgressFinished, in that order.
        /// </summary>
        private void OnProgressError(object sender, Add.Transfering.ErrorEventArgs e)
        {
            _log.WriteWarning(0, 0, "OnProgressError CurrentStep:{0} Message:{1}", CurrentStep, e.Message);
            // Включаем таймер только если error во время пошивки памяти паметра
            if (CurrentStep == (ImageTransferStep)Enum.Parse(typeof(ImageTransferStep), ImageTransferStep.TransferImage.ToString()))
            {
                if (e.Message == "timeout" || e.Message == "Request removed")
                {
                    lock (_syncRoot)
                    {
                        if (!_timerTimeout.Enabled)
                        {
                            _timerTimeout.Start();
                        }
                    }
                    // If the timer is already running, it is not restarted, so the timeout counts
                    // from the first such error.
                    return;
                }
            }

            lock (_syncRoot)
            {
                _transferIsRunning = false;
                SetImageTransferNull();
            }
            // The raw error text serves as the language key, with the text itself as the fallback.
            DoOnProgressError(_frameWork.GetLngString(LangDecl.LNG_SECTION_IMAGE_TRANSFER, SUBPARTITION_NAME, "Error", "Error") + ": " +
                    _frameWork.GetLngString(LangDecl.LNG_SECTION_IMAGE_TRANSFER, SUBPARTITION_NAME, e.Message, e.Message));

            // A resumable error gets a hint about checking the connection and is shown as a
            // warning. Otherwise the text is shown as an error.
            DoOnMessage(e.Message + (e.CanResume ? Environment.NewLine + Environment.NewLine + _frameWork.GetLngString(
                LangDecl.LNG_SECTION_IMAGE_TRANSFER, SUBPARTITION_NAME, "CheckDeviceConnection", "Check the device connection and press the Resume button.") : string.Empty),
                (e.CanResume ? TextType.Warning : TextType.Error));

            DoOnProgressFinished();
        }

        /// <summary>
        /// The estimator is advanced after the status is built, so the estimate shown for block n
        /// is based on timing up to the previous block.
        /// </summary>
        private void OnProgressBlocksTransfered(object sender, BlocksTransferEventArgs e)
        {
            DoOnProgressBlocksTransfered(e.TotalBlocksCount, e.CurrentBlockNumber);

            ProgressNextBlock(e.CurrentBlockNumber, e.TotalBlocksCount);

            _estimatedTime.StartWatchOrIncrementTact();
        }

        /// <summary>
        /// Remaining time is the average time per block multiplied by the number of blocks left.
        /// For example, with 250 ms per block, block 40 of 100 gives 60 × 250 = 15000 ms. Building
        /// the new TimeSpan from days to seconds drops the milliseconds, so it shows 00:00:15.
        /// </summary>
        private void ProgressNextBlock(uint value, uint maximum)
        {
            DoOnProgressChanged((int)maximum, (int)value);

            var estTime = new TimeSpan(0, 0, 0, 0, (int)(_estimatedTime.EstimatedTimeMsec() * (maximum - value)));

            DoOnStatus(string.Format("{0} {1} {2} {3} ({4} {5})", _frameWork.GetLngString(LangDecl.LNG_SECTION_IMAGE_TRANSFER, SUBPARTITION_NAME, "Transfered", "Transfered"),
                value, _frameWork.GetLngString(LangDecl.LNG_SECTION_IMAGE_TRANSFER, SUBPARTITION_NAME, "blocks_from", "block(s) from"), maximum,
                _frameWork.GetLngString(LangDecl.LNG_SECTION_IMAGE_TRANSFER, SUBPARTITION_NAME, "remaining_time", "remaining time:"),
                new TimeSpan(estTime.Days, estTime.Hours, estTime.Minutes, estTime.Seconds)));
        }

        /// <summary>
        /// Raw replies are not supported; only decoded APDUs are handled by the other Receive
        /// overload.
        /// </summary>
        void IDeviceRequestManagerCli.Receive(ulong requestId, byte[] buf)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Handles the reply to a GET request sent by SendGetRequest. A timeout, an error or a
        /// failed data-access result only shows a message. On success, the device data is stored in
        /// _devDataEx according to _mode, and ReceiveImage then chooses the image. CosemException
        /// is reported as a message, while InvalidOperationException still propagates after the
        /// finally block.
        /// </summary>
        public void Receive(ulong reqId, CosemApdu requestApdu, CosemApdu responseApdu, bool priority, bool isBroadcast,
            ResponseCode responseCode, string errorText)
        {
            try
            {
                _log.WriteInfo(0, 0, "Receive.Start requestId={0}", reqId);

                switch (responseCode)
                {
                    case ResponseCode.Timeout:
                        _log.WriteError(0, 0, "Timeout");
                        DoOnMessage(_frameWork.GetLngString(SUBPARTITION_NAME, SUBPARTITION_NAME, "Timeout", "Timeout"));
                        return;

                    case ResponseCode.Error:
                        var text = string.Format("Error{0}{1}", Environment.NewLine, errorText);
                        _log.WriteError(0, 0, text);
                        DoOnMessage(text);
                        return;

                    case ResponseCode.OK:
                        // Only plain GET responses are expected, because SendGetRequest sends only
                        // normal GET requests.
                        var responseNormalApdu = responseApdu as GetResponseNormalApdu;

                        if (responseNormalApdu == null)
                        {
                            text = string.Format("ResponseApdu of type {0} is not expected", responseApdu.GetType());
                            _log.WriteError(0, 0, text);
                            throw new InvalidOperationException(text);
                        }

                        if (responseNormalApdu.Result.Result != DataAccessResult.Success)
                        {
                            text = string.Format("Received result {0}", responseNormalApdu.Result.Result);
                            _log.WriteError(0, 0, text);
                            DoOnMessage(text);
                            return;
                        }

                        switch (_mode)
                        {
                            case ImageType.Passport:
                                _devDataEx.Passport = responseNormalApdu.Result.Value.OctetString.ToArray();
                                ReceiveImage();
                                _log.WriteInfo(0, 0, "Deserialization. Get Passport - Ok");
                                break;
                            case ImageType.SOMVersion:
                                if (_devTypeRef.CheckCosemObject(_devType, 1, PlmInfoObjectLn))
                                {
                                    _devDataEx.CoMoInfo = new CoMoInfo(responseNormalApdu.Result.Value);
                                }
                                else
                                {
                                    var array = responseNormalApdu.Result.Value.OctetString.ToArray();
                                    _devDataEx.SomVersion = Encoding.ASCII.GetString(array, 0, array.Length);
                                }
                                ReceiveImage();
                                _log.WriteInfo(0, 0, "Deserialization. Get Som Version - Ok");
                                break;
                            case ImageType.USBVersion:
                                if (_devTypeRef.CheckCosemObject(_devType, 1, UsbInfoObjectLn))
                                {
                                    _devDataEx.CoMoInfo = new CoMoInfo(responseNormalApdu.Result.Value);
                                }
                                ReceiveImage();
                                _log.WriteInfo(0, 0, "Deserialization. Get USB Version - Ok");
                                break;
                            case ImageType.GPRSVersion:
                                // BitConverter uses host byte order. On a little-endian host,
                                // 0x01020304 gives [04, 03, 02, 01], so vMm[3] is the most
                                // significant byte and is passed first.
                                var vMm = BitConverter.GetBytes(responseNormalApdu.Result.Value.DoubleLongUnsigned);

                                _devDataEx.CoMoInfo = new CoMoInfo(0, 0, vMm[3], vMm[2], vMm[1], vMm[0], 0);

                                ReceiveImage();

                                _log.WriteInfo(0, 0, "Deserialization. Get GPRS Version - Ok");
                                break;
                            default:
                                text = string.Format("ImageType {0} is not expected", _mode);
                                _log.WriteError(0, 0, text);
                                throw new InvalidOperationException(text);
                        }
                        return;

                    default:
                        text = string.Format("ResponseCode {0} is not expected", responseCode);
                        _log.WriteError(0, 0, text);
                        throw new InvalidOperationException(text);
                }
            }
            catch (CosemException e)
            {
                _log.WriteException(0, 0, e, "Receive error");
                DoOnMessage(e.Message); 
            }
            finally
            {
                _log.WriteInfo(0, 0, "Receive.End");
                // Always runs, so every InProgress raised before SendGetRequest is matched by
                // ProgressFinished, whether the reply succeeded or failed.
                DoOnProgressFinished();
            }
        }

        /// <summary>
        /// Asks ImageClass which identification fits the device data, then loads the image with
        /// that name into the ImageReader and reports its name. If no loaded image has the chosen
        /// name, nothing is shown and no stream is set.
        /// </summary>
        private void ReceiveImage()
        {
            IdentificationClass.IdentificationAndName? identificationClass;

            if (ImageClass.TryGetValidImage(_imageIdents, _mode, _devType, _devDataEx, _devTypeRef, _log, out identificationClass))
            {
                foreach (var image in _imageList)
                {
                    if (image.Name != identificationClass.Value.ImageName)
                    {
                        continue;
                    }

                    try
                    {
                        var ms = new MemoryStream(image.Image);
                        _imageReader.ImageStream = ms;
                    }
                    catch (Exception e)
                    {
                        DoOnMessage(e.Message);
                        return;
                    }

                    // For example, archive "pack.zip" with image "a.bin" shows "pack.zip / a.bin",
                    // while a single file shows only its own name.
                    if (_txtFile != image.Name)
                    {
                        DoOnTxtFile(_txtFile + @" / " + image.Name);
                    }
                    else
                    {
                        DoOnTxtFile(_txtFile);
                    }
                    return;
                }
            }
            else
            {
                // A null identification means the device itself was not recognized. Otherwise, the
                // loaded images did not match the device.
                if (identificationClass == null)
                {
                    DoOnMessage(_frameWork.GetLngString(SUBPARTITION_NAME, SUBPARTITION_NAME, "Unknown_Device_Identification", "Unknown device identification!"));
                    return;
                }
                
                if (CheckIsZipFile(_txtFile))
                {
                    DoOnMessage(_frameWork.GetLngString(SUBPARTITION_NAME, SUBPARTITION_NAME, "Inappropriate_image_zip", "Inappropriate images in zip file!"));
                    return;
                }

                DoOnMessage(string.Format(_frameWork.GetLngString(SUBPARTITION_NAME, SUBPARTITION_NAME, "Inappropriate_image", "Inappropriate '{0}' image!"), _txtFile));
            }
        }

        /// <summary>
        /// Stops the timer and discards the transfer without raising any event; Stop also raises
        /// ProgressFinished.
        /// </summary>
        public void CleanUp()
        {
            lock (_syncRoot)
            {
                _timerTimeout.Stop();
                _transferIsRunning = false;
                SetImageTransferNull();
            }
        }

        #region GET requests

        /// <summary>
        /// Builds a normal GET request for class id 1 and the given object and attribute. Because
        /// this instance is passed to Send, the reply arrives at Receive.
        /// </summary>
        private void SendGetRequest(byte[] ln, sbyte attributeId)
        {
            // Starting from 0x80, the first call gives 0x81, which is 0x10 or more, so the id
            // becomes 0. Later calls give 1 through 15, and after 15 the next increment reaches 16
            // and wraps to 0.
            _invokeId = ++_invokeId >= 0x10 ? (byte)0 : _invokeId;
            var invokeIdAndPriority = new InvokeIdAndPriority(_invokeId, true, false);

            var attrDescr = new AttributeDescriptor(1, ln, attributeId);
            
            var attrDescrWithSelection = new AttributeDescriptorWithSelection(attrDescr);
        
            var getRequestNormaApdu = new GetRequestNormalApdu(invokeIdAndPriority, attrDescrWithSelection);
            
            _devRequestMngr.Send(getRequestNormaApdu, true, this);
        }

        #endregion

        /// <summary>
        /// Every caller holds _syncRoot. Afterwards _imageTransfer is null, so the next Start
        /// builds a new instance.
        /// </summary>
        private void SetImageTransferNull()
        {
            // В связи с тем, что пошивщик, при занятом com-порте, шлет сигнал FinishAfterError (приходится запускать его через потребителя
            // ибо USB_CPL- не шьет на новый адрес - добавилось FS-Proxy"а c prior времен), то имеем такую конструкцию:

            if (_imageTransfer != null)
            {
                // The handlers are detached before Stop(true), so any step or error raised while
                // stopping does not reach OnStepFinished or OnProgressError.
                _imageTransfer.OnStep -= OnStepFinished;
                _imageTransfer.OnError -= OnProgressError;
                _imageTransfer.OnBlockTransfer -= OnProgressBlocksTransfered;
                _imageTransfer.Stop(true);
                _imageTransfer.Dispose();
                _imageTransfer = null;
            }
        }

        /// <summary>
        /// Resumes without forcing a restart and replaces the stored activation time with none.
        /// </summary>
        public void Resume()
        {
            Start(false, null, false);
        }

        public void Resume(DateTime? activateTime, bool stopAfterStartActivation)
        {
            Start(false, activateTime, stopAfterStartActivation);
        }

        /// <summary>
        /// Tears everything down through CleanUp and then tells listeners that the operation has
        /// ended.
        /// </summary>
        public void Stop()
        {
            _log.WriteInfo(0, 0, "Stop");
            CleanUp();
            DoOnProgressFinished();
        }

        #region пересылка событий

        public event EventHandler<EventArgs> InProgress;

        public event EventHandler<EventArgs> ProgressFinished;

        public event EventHandler<ImageTransferTextEventArgs> Message;
        private void DoOnMessage(string message)
        {
            DoOnMessage(message, null);
        }

        /// <summary>
        /// When textType is null, the message is sent as Info.
        /// </summary>
        private void DoOnMessage(string message, TextType? textType)
        {
            var handler = Message;
            if (handler != null)
            {
                handler(this, textType != null ? new ImageTransferTextEventArgs(message, (TextType)textType) : new ImageTransferTextEventArgs(message, TextType.Info));
            }
        }

        public event EventHandler<ImageTransferTextEventArgs> Status;

        /// <summary>
        /// StatusText and StatusType are stored first, so a host that polls the properties sees the
        /// same text as the event.
        /// </summary>
        private void DoOnStatus(string status)
        {
            StatusText = status;
            StatusType = TextType.Info;
            var handler = Status;
            if (handler != null)
            {
                handler(this, new ImageTransferTextEventArgs(status, TextType.Info));
            }
        }

        public event EventHandler<ImageTransferTextEventArgs> TxtFile;
        private void DoOnTxtFile(string text)
        {
            var handler = TxtFile;
            if (handler != null)
            {
                handler(this, new ImageTransferTextEventArgs(text, TextType.Info));
            }
        }

        public event EventHandler<StepEventArgs> StepChanged;
        private void DoOnStepChanged(ImageTransferStep imageTransferStep, string message)
        {
            var handler = StepChanged;
            if (handler != null)
            {
                handler(this, new StepEventArgs(imageTransferStep, message));
            }
        }

        private void DoOnProgressFinished()
        {
            var handler = ProgressFinished;
            if (handler != null)
            {
                handler(this, new EventArgs());
            }
        }

        private void DoOnInProgress()
        {
            var handler = InProgress;
            if (handler != null)
            {
                handler(this, new EventArgs());
            }
        }

        public event EventHandler<BlocksTransferEventArgs> ProgressBlocksTransfered;
        private void DoOnProgressBlocksTransfered(uint totalBlocksCount, uint currentBlockNumber)
        {
            var handler = ProgressBlocksTransfered;
            if (handler != null)
            {
                handler(this, new BlocksTransferEventArgs(totalBlocksCount, currentBlockNumber));
            }
        }

        public event EventHandler<Transfering.ErrorEventArgs> ProgressError;
        /// <summary>
        /// Stores the text as an Error status. The event always reports the error as resumable.
        /// </summary>
        private void DoOnProgressError(string message)
        {
            StatusText = message;
            StatusType = TextType.Error;
            var handler = ProgressError;
            if (handler != null)
            {
                handler(this, new Transfering.ErrorEventArgs(message, true));
            }
        }

        public event EventHandler<ProgressEventArgs> ProgressChanged;
        /// <summary>
        /// Takes maximum first, matching ProgressEventArgs. ProgressNextBlock passes the total
        /// block count as maximum and the current block as value.
        /// </summary>
        private void DoOnProgressChanged(int maximum, int value)
        {
            ProgressValue = value;
            ProgressMaxValue = maximum;
            var handler = ProgressChanged;
            if (handler != null)
            {
                handler(this, new ProgressEventArgs(maximum, value));
            }
        }

        public string StatusText { get; set; }

        /// <summary>
        /// Set to Start by Start and by the constructor, and to each reported step by
        /// OnStepFinished. The timer logic arms only when this is TransferImage.
        /// </summary>
        public ImageTransferStep CurrentStep { get; private set; }

        public int ProgressValue { get; private set; }

        public int ProgressMaxValue { get; private set; }

        public TextType StatusType { get; private set; }

        #endregion

        #region instance parameters

        /// <summary>
        /// Kept so that a resume after reconnect uses the same activation settings as the last
        /// Start or Resume.
        /// </summary>
        private DateTime? _activateDateTime;
        private bool _stopAfterStartActivation;

        /// <summary>
        /// Set by LoadImage, where NotFound marks that no image type is known. Receive and every
        /// new ImageTransfer read it.
        /// </summary>
        private ImageType _mode;

        /// <summary>
        /// True once files have been read and have passed the checks that clear the list. It stays
        /// true when a device query could not be sent because the device was disconnected.
        /// </summary>
        public bool HaveImages 
        { 
            get { return _imageList.Any(); }
        }


        
        public string ImageFileName
        {
            get { return _txtFile; }
        }

        /// <summary>
        /// Read only inside LoadImage, so a change applies from the next load onward.
        /// </summary>
        public bool NeedToCheckImage
        {
            get
            {
                return _needToCheckImage;
            }

            set
            {
                _needToCheckImage = value;
            }
        }

        #endregion


    }
}
