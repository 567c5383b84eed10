/*
 * Runs one DLMS/COSEM client session on a dedicated thread. Start builds unicast and broadcast
 * security contexts from the supplied keys and certificates, stacks a ciphering block-transfer
 * layer over a general block-transfer layer over the transport, and launches MainThread. That
 * thread connects the transport and, when needed, opens a public-client association to read frame
 * counters, the server system title and firmware data. It then opens the working association and
 * reads a 30-byte passport to resolve the device type. SendRequest passes one APDU and tag to the
 * thread through shared fields and an auto-reset event, and results come back through the Response
 * or Error event. Stop and transport loss set two manual-reset events that end the loop, after
 * which the association is closed, the transport disconnected and Finished raised.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using SelraNix;
using Add.DevTypeRef;
using Add.Interfaces;
using Add.InterfacesEx;
using Add.Security.Dlms.ClientApplicationLayer;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.X509;
using Add.CCService;
using DorlaNex.Common.Types;
using Add.SIMS.WebApi.Client;
using ILogger = Add.Security.Dlms.ClientApplicationLayer.ILogger;
using Conformance = SelraNix.CosemInitiateConformanceFlags;

namespace SoldeMex.RequestManager
{
    /// <summary>
    /// Every ResponseArgs and ErrorArgs built here carries channel number 0. After Start,
    /// connection, association and request traffic all run on the single thread Start creates;
    /// SendRequest and Stop only store data and signal that thread.
    /// </summary>
    public class RequestManager : IDataTransferChannel<int>
    {
        /// <summary>
        /// Client addresses compared with the work context's ClientId to decide which security
        /// values to read before the working association and which invocation-counter objects to
        /// address.
        /// </summary>
        private const int MANAGEMENT_CLIENT_ID = 0x01;
        private const int READING_CLIENT_ID = 0x02;
        private const int FIRMWAREUPDATE_CLIENT_ID = 0x03;
        /// <summary>
        /// HAN_CLIENT_ID only selects a DEO unicast counter; it is not in the device-ID client list
        /// of IsAaRequiredPublicClient.
        /// </summary>
        private const int HAN_CLIENT_ID = 0x04;
        /// <summary>
        /// Used only by _scPublic, the context for the pre-association that reads security data.
        /// </summary>
        private const int PUBLIC_CLIENT_ID = 0x10;
        /// <summary>
        /// Serves as the broadcast context's client and as the transport address for broadcast
        /// requests when a pre-established broadcast client is enabled. It also keeps a broadcast
        /// work client from reading a unicast counter.
        /// </summary>
        private const int BROADCAST_CLIENT_ID = 0x66;
        private const int TECHNOLOGY_CLIENT_ID = 0x78;
        private const int READER_CLIENT_ID = 0x20;
        private const int CONFIGURATOR_CLIENT_ID = 0x30;
        private const int PUSH_CLIENT_ID = 0x40;
        private const int FIRMWAREUPGRADE_CLIENT_ID = 0x50;
        private const int IHD_CLIENT_ID = 0x60;

        /// <summary>
        /// When true, the broadcast frame counter is read for any work client, not only the
        /// broadcast one, provided IsAaRequiredPublicClient finds raised security.
        /// </summary>
        private readonly bool _broadcastSupport;
        /// <summary>
        /// When true, ProcessRequests switches the transport address per request between the work
        /// client and BROADCAST_CLIENT_ID. The firmware-update client then reads its broadcast
        /// counter from instance 3 instead of 4.
        /// </summary>
        private readonly bool _usePreestablishedClientForBroadcast;
        private readonly ILogger _logger;
        private readonly IDevTypeRef _devTypeRef;
        /// <summary>
        /// May be null; ProcessKeyProvider then keeps the unicast key passed to Start.
        /// </summary>
        private readonly IKeyProvider _keyProvider;

        private TransportWrapper _transportWrapper;
        private GeneralBlockTransfer _generalBlockTransfer;
        private CipheringBlockTransfer _cipheringBlockTransfer;
        private Thread _mainThread;
        /// <summary>
        /// Holds the configured client's context and is assigned only in the ciphered branches of
        /// Start. For unknown association types Start sets it to null, which makes the session
        /// connect as the public client without any association.
        /// </summary>
        private ISecurityContext _scWork;
        /// <summary>
        /// Broadcast-client context built next to _scWork; its GlobalBroadcastKey entry receives
        /// the broadcast counter read during the public-client step.
        /// </summary>
        private ISecurityContext _scBroadcast;
        /// <summary>
        /// Names the context whose association is being opened or is open, and is null otherwise;
        /// GetCosemApplicationContext reads it.
        /// </summary>
        private ISecurityContext _scCurrent;
        private bool _useKeyProvider;
        /// <summary>
        /// Configured client address from Start; ProcessRequests restores the transport to it after
        /// a broadcast request.
        /// </summary>
        private byte _clientId;
        /// <summary>
        /// Single request slot written by SendRequest and read by ProcessRequests after _evtRequest
        /// fires; a second SendRequest before the loop wakes replaces the first APDU and tag.
        /// </summary>
        private CosemApdu _apduRequest;
        private object _tagRequest;
        /// <summary>
        /// Set once the transport connects and cleared by Disconnect and Cleanup; Stop reads it to
        /// decide whether the immediate stop event must also be set.
        /// </summary>
        private bool _transportConnected;
        /// <summary>
        /// True only after SetupApplicationAssociation succeeds. Disconnect closes an association
        /// only while it is set, and a transport drop clears it.
        /// </summary>
        private bool _associationEstablieshed;
        private AssosiationSupportType _assosiationSupportType;
        /// <summary>
        /// Start sets or clears only the Ciphered bit before passing the flags to the transport's
        /// Connect.
        /// </summary>
        private TransportFlags _transportFlags { get; set; }
        /// <summary>
        /// Written by the transport's Connect. ReadOnly skips the association, the passport read
        /// and the request loop.
        /// </summary>
        private TransportMode _transportMode;

        /// <summary>
        /// Invoked when the indicated channel receives a request from the peer to encode and decode blocks of user information.
        /// </summary>
        public event Action<ResponseArgs<int>> Response;

        /// <summary>
        /// Invoked when the indicated channel receives an error in response channel.
        /// </summary>
        public event Action<ErrorArgs<int>> Error;

        /// <summary>
        /// Notification about received device SystemTitle
        /// </summary>
        public event Action<SystemTitle> OnDeviceSystemTitle;

        /// <summary>
        /// Notification about finished.
        /// </summary>
        public event EventHandler<EventArgs> Finished;

        /// <summary>
        /// Raised by Translate at most once per distinct message text; the handler may replace
        /// MessageEventArgs.Message, and the result is cached.
        /// </summary>
        public event Action<MessageEventArgs> NeedTranslate;

        /// <summary>
        /// Raised on a thread-pool thread for unsolicited data delivered by the ciphering layer.
        /// </summary>
        public event Action<ResponseArgs<int>> AutoData;

        /// <summary>
        /// Raised from the session thread in the order ConnectPending, Connected,
        /// DisconnectPending, Disconnected; the middle two are skipped when connection setup fails.
        /// </summary>
        public event Action<ConnectionStateChangedEventArgs> StateChanged;

        /// <summary>
        /// Raised once a setup reaches the end of the passport read, even when no passport was
        /// read, in which case the device type is DevType.NullValue.
        /// </summary>
        public event Action<PassportEventArgs> PassportReceived;

        public event Action<MessageEventArgs> MessageReceived;

        /// <summary>
        /// Raised after the public-client security read. It carries LogicalDeviceName, Nameplate
        /// and FirmwareVersion when they are non-empty, and always DisplayInfo.
        /// </summary>
        public event Action<Dictionary<string, object>> OnDeviceInfo;

        /// <summary>
        /// Chains to the main constructor, which validates the other arguments before the web API
        /// client is stored.
        /// </summary>
        public RequestManager(bool broadcastSupport, bool usePreestablishedClientForBroadcast, ILogger logger, IDevTypeRef devTypeRef, IKeyProvider keyProvider, 
            IWebApiServiceClient webApiServiceClient) : this(broadcastSupport, usePreestablishedClientForBroadcast, logger, devTypeRef, keyProvider)
        {
            _webApiServiceClient = webApiServiceClient;
        }

        /// <summary>
        /// logger and devTypeRef are required; keyProvider may be null and is then reported by
        /// IsKeyProviderPresent.
        /// </summary>
        public RequestManager(bool broadcastSupport, bool usePreestablishedClientForBroadcast, ILogger logger, IDevTypeRef devTypeRef, IKeyProvider keyProvider)
        {
            if (logger == null)
                throw new ArgumentNullException("logger");
            if (devTypeRef == null)
                throw new ArgumentNullException("devTypeRef");

            _broadcastSupport = broadcastSupport;

            _logger = logger;
            _devTypeRef = devTypeRef;
            _keyProvider = keyProvider;
            _usePreestablishedClientForBroadcast = usePreestablishedClientForBroadcast;
        }

        /// <summary>
        /// Only logs; all session setup happens in Start.
        /// </summary>
        public void Initialize()
        {
            _logger.WriteInfo("Initialize");
            _logger.WriteInfo("Initialize complete");
        }

        /// <summary>
        /// Returns the negotiated context of the association that is open or being opened, or null
        /// when none is active.
        /// </summary>
        public CosemOpenResponseApdu GetCosemApplicationContext()
        {
            if (_scCurrent == null)
                return null;
            return _scCurrent.ApplicationContext;
        }

        public bool IsKeyProviderPresent()
        {
            return _keyProvider != null;
        }

        public bool IsSecurityContextProviderPresent()
        {
            return false;
        }

        /// <summary>
        /// Configures security for the chosen association type, builds the transport and
        /// block-transfer chain and starts the session thread. It returns at once, and progress is
        /// reported through StateChanged and MessageReceived. When a certificate-based level lacks
        /// its key pair, it throws ArgumentNullException before any component or thread is created.
        /// </summary>
        public void Start(
            ITransport transport, AssosiationSupportType assosiationSupportType,
            AuthenticationLevel authenticationLevel, SecurityPolicy securityPolicy, byte clientId,
            ICollection<byte> clientSystemTitle, ICollection<byte> serverSystemTitle,
            IEnumerable<byte> globalUnicastKey, IEnumerable<byte> dedicatedUnicastKey,
            IEnumerable<byte> globalBroadcastKey, IEnumerable<byte> authenticationKey, string password,
            bool useMaxBlockSizeFromAa, int defaultBlockTransferMaxSize, bool useKeyProvider,
            byte maxGbtWindowSize, BlockTransferMode howToSendLongData, Org.BouncyCastle.X509.X509Certificate pubKeyCert, ECPrivateKeyParameters privKeyCert)
        {
            _assosiationSupportType = assosiationSupportType;
            _clientId = clientId;
            _useKeyProvider = useKeyProvider;

            // The three ciphered types build work and broadcast contexts. ExpectedNonCiphered only
            // clears the ciphered transport flag, and every other type also sets both contexts to
            // null so SetupConnection skips the association.
            switch (_assosiationSupportType)
            {
                case AssosiationSupportType.ExpectedCiphered:
                case AssosiationSupportType.ExpectedCipheredDatetimeFirmwareDeviceId:
                case AssosiationSupportType.ExpectedCipheredHls7:
                    KeySet ksWork = new KeySet();
                    KeySet ksBroadcast = new KeySet();
                    // The dedicated key is added only together with a global unicast key, so
                    // without a global unicast key the work set gets neither.
                    if (globalUnicastKey != null)
                    {
                        ksWork.Add(SecurityKeyInfo.GlobalUnicastKey, globalUnicastKey);
                        if (dedicatedUnicastKey != null)
                            ksWork.Add(SecurityKeyInfo.DedicatedUnicastKey, dedicatedUnicastKey);
                    }
                    if (globalBroadcastKey != null)
                        ksBroadcast.Add(SecurityKeyInfo.GlobalBroadcastKey, globalBroadcastKey);

                    // The same authentication key array is added to both key sets.
                    if (authenticationKey != null)
                    {
                        byte[] AKBytes = authenticationKey.ToArray();

                        ksWork.Add(SecurityKeyInfo.GlobalAuthenticationKey, AKBytes);
                        ksBroadcast.Add(SecurityKeyInfo.GlobalAuthenticationKey, AKBytes);
                    }
                    EcDsaEngineBase engineEcDsa = null;
                    // Only HighTls and HighECDSA build the ECDSA engine, and both then require the
                    // client certificate and its private key.
                    if (authenticationLevel == AuthenticationLevel.HighTls || authenticationLevel == AuthenticationLevel.HighECDSA)
                    {
                        if (pubKeyCert != null && privKeyCert != null)
                        {
                            // The callback validates the server's DER-encoded certificate. It
                            // accepts the certificate only if a key-usage extension includes
                            // DigitalSignature and the chain then builds with revocation checking
                            // off. A certificate without any key-usage extension is rejected
                            // because the flag stays false.
                            engineEcDsa = new EcDsaEngineBase(
                                derEncodedX509 =>
                                {
                                    var chain = new X509Chain();

                                    chain.ChainPolicy = new X509ChainPolicy
                                    {
                                        RevocationMode = X509RevocationMode.NoCheck,
                                        RevocationFlag = X509RevocationFlag.EntireChain
                                    };
                                    var serverCert = new X509Certificate2(derEncodedX509);


                                    bool isDigitalSignatureFlagEnabled = false;
                                    foreach (X509KeyUsageExtension ext in serverCert.Extensions.OfType<X509KeyUsageExtension>())
                                    {
                                        if ((ext.KeyUsages & X509KeyUsageFlags.DigitalSignature) == X509KeyUsageFlags.DigitalSignature)
                                        { isDigitalSignatureFlagEnabled = true; break; }
                                    }

                                    if (!isDigitalSignatureFlagEnabled)
                                    {
                                        return false;
                                    }

                                    // Chain building runs only after the key-usage test has
                                    // passed, so a certificate lacking DigitalSignature is
                                    // rejected without building a chain.
                                    if (!chain.Build(serverCert))
                                    {
                                        return false;
                                    }

                                    return true;
                                });
                            // Registers the supplied certificate and private key as the client's
                            // digital-signature pair.
                            engineEcDsa.AddAsymmKeyPair(CertificateEntity.Client, CertificateType.DigitalSignature, pubKeyCert, privKeyCert);
                        }
                        else
                        {
                            throw new ArgumentNullException("pubKeyCert, privKeyCert", "HLS7 is selected: private and/or public keys are empty");
                        }
                    }

                    _scWork = new SecurityContext(
                        clientId, authenticationLevel, securityPolicy, ksWork,
                        _assosiationSupportType == AssosiationSupportType.ExpectedCipheredHls7 ? SecuritySuiteId.II :
                                                    SecuritySuiteId.I)
                    {
                        ClientSystemTitle = clientSystemTitle,
                        ServerSystemTitle = serverSystemTitle,
                        Password = password,
                        EngineEcDsa = engineEcDsa
                    };
                    _scBroadcast = new SecurityContext(BROADCAST_CLIENT_ID, authenticationLevel, securityPolicy, ksBroadcast, SecuritySuiteId.I);

                    // The flag goes to the transport's Connect so it knows the session is
                    // ciphered.
                    _transportFlags |= TransportFlags.Ciphered;
                    break;
                case AssosiationSupportType.ExpectedNonCiphered:
                    _transportFlags &= ~TransportFlags.Ciphered;
                    break;
                default:
                    _scWork = null;
                    _scBroadcast = null;
                    _transportFlags &= ~TransportFlags.Ciphered;
                    break;
            }

            // Both stop events are manual-reset, so a Stop left over from an earlier session would
            // otherwise end the new thread at its first check.
            _stopWithWaitResponseEvent.Reset();
            _stopImmediatelyEvent.Reset();

            // All three layers share one TransportWrapper, and the ciphering layer sends through
            // the general block-transfer layer. Both start with the work context, which
            // SetupApplicationAssociation may swap for the public one and back.
            _transportWrapper = new TransportWrapper(transport, _logger);
            _generalBlockTransfer = new GeneralBlockTransfer(_transportWrapper, _logger, useMaxBlockSizeFromAa, defaultBlockTransferMaxSize, _scWork, maxGbtWindowSize);
            _cipheringBlockTransfer = new CipheringBlockTransfer(_scWork, _scBroadcast, _transportWrapper, _generalBlockTransfer, _logger, useMaxBlockSizeFromAa, defaultBlockTransferMaxSize, howToSendLongData);
            // These subscriptions are removed again in Cleanup, so each session holds exactly one
            // set of handlers.
            _cipheringBlockTransfer.AutoData += TransportOnAutoData;
            _transportWrapper.Disconnected += TransportOnDisconnected;
            _transportWrapper.Message += TransportOnMessage;
            // A new Thread is a foreground thread unless IsBackground is set, so the process stays
            // alive until the session ends.
            _mainThread = new Thread(MainThread) { Name = "RequestManagerThread" };
            _mainThread.Start();
        }

        /// <summary>
        /// Asks for a graceful stop: the request loop still sends a request already signalled,
        /// because WaitAny reports the lowest signalled index first. While the transport is not yet
        /// connected, the immediate event is also set; Connect receives that event, so a pending
        /// connection attempt can give up.
        /// </summary>
        public void Stop()
        {
            _stopWithWaitResponseEvent.Set();
            if (!_transportConnected)
                _stopImmediatelyEvent.Set();
        }

        /// <summary>
        /// Checks the cache first. On a miss it asks NeedTranslate subscribers, falls back to the
        /// original text and caches the result. Example: a first call with "Connected" and no
        /// subscriber caches "Connected" for itself, so a handler added later never sees that text.
        /// </summary>
        private string Translate(string message)
        {
            string translated;
            if (!_translateDictionary.TryGetValue(message, out translated))
            {
                Action<MessageEventArgs> handler = NeedTranslate;

                if (handler != null)
                {
                    var args = new MessageEventArgs(message);
                    handler(args);
                    translated = args.Message;
                }
                else
                    translated = message;
                _translateDictionary.Add(message, translated);
            }
            return translated;
        }

        /// <summary>
        /// Session body on the dedicated thread: connect, then serve requests, or for a read-only
        /// transport just wait for a stop, then disconnect. The finally block cleans up and reports
        /// Disconnected before any exception leaves the thread.
        /// </summary>
        private void MainThread()
        {
            try
            {
                DoStateChanged(ConnectionState.ConnectPending);
                if (SetupConnection())
                {
                    DoStateChanged(ConnectionState.Connected);
                    if (_transportMode != TransportMode.ReadOnly) //if mode is not ReadOnly
                    {
                        ProcessRequests();
                    }
                    else
                    {
                        // Read-only transports get no request loop; the thread idles until either
                        // stop event is set.
                        WaitHandle.WaitAny(new WaitHandle[] { _stopImmediatelyEvent, _stopWithWaitResponseEvent });
                    }
                    DoStateChanged(ConnectionState.DisconnectPending);
                }
                // Runs after a failed setup too, so a transport or association that did open is
                // closed.
                Disconnect();
            }
            catch (Exception ex)
            {
                _logger.WriteException(ex, "MainThread exception");
                // Rethrows with the original stack trace after logging; the finally block still
                // runs as the exception leaves the method.
                throw;
            }
            finally
            {
                Cleanup();
                DoStateChanged(ConnectionState.Disconnected);
            }
        }

        /// <summary>
        /// Returns false when the transport fails to connect, a stop is signalled, the association
        /// fails or TryGetDeviceType sees a stop. A missing or unrecognized passport alone does not
        /// fail it.
        /// </summary>
        private bool SetupConnection()
        {
            // Resets the per-session flags so nothing from an earlier run carries over.
            _scCurrent = null;
            _transportConnected = false;
            _associationEstablieshed = false;

            _logger.WriteInfo("Prepare connection");
            DoMessageReceived(Translate("Try connect"));

            bool getUnicast, getBroadcast, getDeviceId;

            _logger.WriteInfo("Try connect transport {0}", _transportWrapper.Name);
            // With no work context the || short-circuits, so IsAaRequiredPublicClient, which
            // dereferences _scWork, is not called. The transport starts on the public address
            // whenever the public-client pre-association will be needed, and otherwise on the
            // configured client.
            _transportWrapper.ClientId = _scWork == null || IsAaRequiredPublicClient(out getUnicast, out getBroadcast, out getDeviceId) ? _scPublic.ClientId : _clientId;
            if (!_transportWrapper.Connect(_stopImmediatelyEvent, _transportFlags, out _transportMode))
            {
                return false;
            }
            _transportConnected = true;
            _logger.WriteInfo("Transport connected");
            DoMessageReceived(Translate("Transport connected"));

            // A WaitOne with zero timeout polls the events without blocking; setup repeats this
            // check between network steps so a Stop takes effect promptly.
            if (_stopImmediatelyEvent.WaitOne(0, false) || _stopWithWaitResponseEvent.WaitOne(0, false))
                return false;

            if (_transportMode != TransportMode.ReadOnly) //if mode is not ReadOnly
            {
                if (_assosiationSupportType == AssosiationSupportType.ExpectedCiphered ||
                    _assosiationSupportType == AssosiationSupportType.ExpectedCipheredHls7 ||
                    _assosiationSupportType == AssosiationSupportType.ExpectedCipheredDatetimeFirmwareDeviceId)
                {
                    // An association is opened only when authentication or a security policy is
                    // set or the device-ID variant is chosen. With AuthenticationLevel.None and
                    // SecurityPolicy.Nothing the session goes straight to the passport read.
                    if (_scWork != null)
                    {
                        if (_scWork.AuthenticationLevel != AuthenticationLevel.None ||
                            _scWork.SecurityPolicy != SecurityPolicy.Nothing ||
                            _assosiationSupportType == AssosiationSupportType.ExpectedCipheredDatetimeFirmwareDeviceId)
                        {
                            if (!SetupApplicationAssociation())
                                return false;
                            _associationEstablieshed = true;
                        }
                    }
                }
                // Runs in every non-read-only mode, whether or not an association was opened.
                if (!TryGetDeviceType())
                    return false;
            }
            _logger.WriteInfo("Connected");
            DoMessageReceived(Translate("Connected"));
            return true;
        }

        /// <summary>
        /// Clears _scCurrent before closing so GetCosemApplicationContext stops returning the
        /// closing association's context; the close goes through the work context.
        /// </summary>
        private void CloseApplicationAssociation()
        {
            _logger.WriteInfo("Close application association");
            DoMessageReceived(Translate("Close application association"));
            _scCurrent = null;
            Helpers.CloseAssociation(_scWork, _cipheringBlockTransfer, _logger, _stopImmediatelyEvent);
        }

        /// <summary>
        /// Passes when the name is empty or the transport has no serial filter. Otherwise the
        /// serial parsed from the logical device name must equal the filter, and a mismatch is
        /// logged and sent as an error message.
        /// </summary>
        private bool IsExpectedDeviceIdentifier(string cosemLogicalDeviceName)
        {
            if (!string.IsNullOrEmpty(cosemLogicalDeviceName))
            {
                if (_transportWrapper.DeviceSerialFilter.HasValue)
                {
                    var systemTitleLdn = SystemTitle.FromLDN(cosemLogicalDeviceName).GetSerialNumber();
                    var filter = _transportWrapper.DeviceSerialFilter.Value;
                    if (systemTitleLdn != filter)
                    {
                        _logger.WriteError("Device mismatch: expected {0}, actual {1}", filter, systemTitleLdn);
                        DoMessageReceived(string.Format(Translate("Device mismatch: expected {0}, actual {1}"), filter, systemTitleLdn), true);
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// When IsAaRequiredPublicClient asks for security data, a public-client association is
        /// opened first. It reads counters, system title and firmware data, verifies the device,
        /// fetches a provider key if one is used and stores the counters. That association is kept
        /// if it matches the work context; otherwise it is closed and every layer returns to the
        /// work client. OpenWorkAssociation then runs, or runs directly when no public step is
        /// needed.
        /// </summary>
        private bool SetupApplicationAssociation()
        {
            _logger.WriteInfo("Try open AA");
            DoMessageReceived(Translate("Try open AA"));

            bool getUnicast, getBroadcast, getDeviceId;

            //check for public client AA
            if (IsAaRequiredPublicClient(out getUnicast, out getBroadcast, out getDeviceId))
            {
                _transportWrapper.ClientId = _scPublic.ClientId;
                // _scCurrent is set before the open so GetCosemApplicationContext reflects the
                // association in progress, and it is cleared again on failure.
                _scCurrent = _scPublic;
                if (!Helpers.OpenAssociation(_scPublic, _cipheringBlockTransfer, _logger, _stopImmediatelyEvent))
                {
                    _scCurrent = null;
                    _logger.WriteError("Open AA error");
                    DoMessageReceived(Translate("Open AA error"));
                    return false;
                }

                if (_stopImmediatelyEvent.WaitOne(0, false) || _stopWithWaitResponseEvent.WaitOne(0, false))
                    return false;

                // The get-with-list form is used only when the public association negotiated
                // general ciphering; otherwise TryGetSecurityInfo sends one normal get per
                // attribute.
                bool isHls5Gmac = _scPublic.DlmsContext != null && (_scPublic.DlmsContext.NegotiatedConformance & Conformance.General_Ciphering) != 0;

                // Both block-transfer layers must use the public context while talking as the
                // public client; they are pointed back at the work context below.
                _generalBlockTransfer.ChangeUnicastContext(_scPublic);
                _cipheringBlockTransfer.ChangeUnicastContext(_scPublic);

                uint invocationCounterUnicast, invocationCounterBroadcast;
                string serverSystemTitle, firmwareVersion, nameplate;
                if (!TryGetSecurityInfo(getUnicast, getBroadcast, isHls5Gmac, out invocationCounterUnicast, out invocationCounterBroadcast, out serverSystemTitle, out firmwareVersion, out nameplate))
                {
                    _logger.WriteError("Security info error");
                    DoMessageReceived(Translate("Security info error"), true);
                    return false;
                }

                // Device info is published before the serial check, so subscribers receive it even
                // when the device is then rejected.
                DoOnDeviceInfo(MakeDeviceInfo(serverSystemTitle, nameplate, firmwareVersion));

                if (!IsExpectedDeviceIdentifier(serverSystemTitle))
                {
                    return false;
                }

                _logger.WriteInfo("Security info received");
                DoMessageReceived(String.Format("{0} ({1}, {2}, {3})", Translate("Security info received"), invocationCounterUnicast, invocationCounterBroadcast, serverSystemTitle));
                if (_stopImmediatelyEvent.WaitOne(0, false) || _stopWithWaitResponseEvent.WaitOne(0, false))
                    return false;

                // An empty device ID skips the system-title handling, so the work context keeps
                // the server system title given to Start and the key provider is not consulted.
                if (!String.IsNullOrEmpty(serverSystemTitle))
                {
                    SystemTitle systemTitle = null;
                    try
                    {
                        // FromLDN rejects a malformed name with ArgumentException, which this
                        // catch turns into an error message and a failed setup.
                        systemTitle = SystemTitle.FromLDN(serverSystemTitle);
                    }
                    catch (ArgumentException ex)
                    {
                        _logger.WriteException(ex, "Error on parsing system title from device Id : {0}", serverSystemTitle);
                        DoMessageReceived(Translate("Open AA error - Received incorrect system title"), true);
                        return false;
                    }

                    DoOnDeviceSystemTitle(systemTitle);

                    // The device's system title replaces the one given to Start in the work
                    // context; GetAutoPasswords later uses it to look up passwords.
                    if (_scWork != null)
                    {
                        ((SecurityContext)_scWork).ServerSystemTitle = systemTitle.GetBytes();

                        if (!ProcessKeyProvider(serverSystemTitle))
                        {
                            return false;
                        }
                    }
                }

                // The counters read over the public association seed the encrypt frame counters of
                // the matching key entries. When a counter read failed,
                // TryParseSecurityInfoResponses left it at 0, and 0 is stored.
                if (_scWork.KeySet.ContainsKey(SecurityKeyInfo.GlobalUnicastKey))
                    _scWork.KeySet[SecurityKeyInfo.GlobalUnicastKey].EncryptFrameCounter = invocationCounterUnicast;
                if (_scBroadcast.KeySet.ContainsKey(SecurityKeyInfo.GlobalBroadcastKey))
                    _scBroadcast.KeySet[SecurityKeyInfo.GlobalBroadcastKey].EncryptFrameCounter = invocationCounterBroadcast;

                // Example: under ExpectedCipheredDatetimeFirmwareDeviceId, a work context with
                // client 0x10, AuthenticationLevel.Lowest and SecurityPolicy.Nothing matches
                // _scPublic in all three fields, so the public association serves as the working
                // one. Any difference closes it, checks both stop events and points both
                // block-transfer layers and the transport at the work client.
                if (_scWork.ClientId == _scPublic.ClientId && _scWork.AuthenticationLevel == _scPublic.AuthenticationLevel && _scWork.SecurityPolicy == _scPublic.SecurityPolicy)
                {
                    _logger.WriteInfo("AA Opened");
                    DoMessageReceived(Translate("AA Opened"));
                    return true;
                }
                else
                {
                    _scCurrent = null;
                    Helpers.CloseAssociation(_scPublic, _cipheringBlockTransfer, _logger, _stopImmediatelyEvent);
                    if (_stopImmediatelyEvent.WaitOne(0, false))
                        return false;
                    if (_stopWithWaitResponseEvent.WaitOne(0, false))
                        return false;
                    _generalBlockTransfer.ChangeUnicastContext(_scWork);
                    _cipheringBlockTransfer.ChangeUnicastContext(_scWork);
                    _transportWrapper.ClientId = _scWork.ClientId;
                }
            }

            // Reached directly, or after the public association was closed and all layers were
            // pointed at the work client.
            var isWorkAAOpened = OpenWorkAssociation();
            if (isWorkAAOpened)
            {
                _logger.WriteInfo("AA Opened");
                DoMessageReceived(Translate("AA Opened"));
            }
            else
            {
                _logger.WriteError("Open AA error");
                DoMessageReceived(Translate("Open AA error"), true);
            }

            return isWorkAAOpened;
        }

        /// <summary>
        /// Decides what the public-client pre-association must read; it requires a non-null
        /// _scWork. Security counts as raised for HighMd5, HighGmac, HighTls and HighECDSA, for any
        /// policy other than Nothing, or for the device-ID association type. Example: client 0x01
        /// with AuthenticationLevel.Low and no policy yields only getDeviceId, so the
        /// pre-association still runs, while client 0x04 with the same settings returns false.
        /// </summary>
        private bool IsAaRequiredPublicClient(out bool getUnicast, out bool getBroadcast, out bool getDeviceId)
        {
            var isAuthLevelHigher = _scWork.AuthenticationLevel == AuthenticationLevel.HighMd5 || _scWork.AuthenticationLevel == AuthenticationLevel.HighGmac ||
                              _scWork.AuthenticationLevel == AuthenticationLevel.HighTls || _scWork.AuthenticationLevel == AuthenticationLevel.HighECDSA ||
                              _scWork.SecurityPolicy != SecurityPolicy.Nothing ||
                              _assosiationSupportType == AssosiationSupportType.ExpectedCipheredDatetimeFirmwareDeviceId;

            // The broadcast client never reads a unicast counter. The broadcast counter is read
            // for that client, and also for any other client when _broadcastSupport is set.
            getUnicast = (_scWork.ClientId != BROADCAST_CLIENT_ID) && isAuthLevelHigher;
            getBroadcast = (_scWork.ClientId == BROADCAST_CLIENT_ID || _broadcastSupport) && isAuthLevelHigher;
            getDeviceId = _scWork.ClientId == MANAGEMENT_CLIENT_ID || _scWork.ClientId == FIRMWAREUPDATE_CLIENT_ID ||
                          _scWork.ClientId == READING_CLIENT_ID || _scWork.ClientId == READER_CLIENT_ID ||
                          _scWork.ClientId == CONFIGURATOR_CLIENT_ID || _scWork.ClientId == PUSH_CLIENT_ID ||
                          _scWork.ClientId == FIRMWAREUPGRADE_CLIENT_ID || _scWork.ClientId == IHD_CLIENT_ID ||
                          _scWork.ClientId == TECHNOLOGY_CLIENT_ID ||
                          isAuthLevelHigher;

            return getUnicast || getBroadcast || getDeviceId;
        }

        /// <summary>
        /// DisplayInfo joins the logical device name and firmware version with a comma, holds
        /// whichever one is present, or is empty. Example: name "X" and firmware "1.2" give "X,
        /// 1.2", while firmware alone gives "1.2".
        /// </summary>
        private static Dictionary<string, object> MakeDeviceInfo(string cosemLogicalDeviceName, string nameplate, string firmwareVersion)
        {
            var deviceInfo = new Dictionary<string, object>();
            var displayInfo = string.Empty;

            if (!string.IsNullOrEmpty(cosemLogicalDeviceName))
            {
                deviceInfo.Add("LogicalDeviceName", cosemLogicalDeviceName);
                displayInfo = cosemLogicalDeviceName;
            }
            if (!String.IsNullOrEmpty(nameplate))
            {
                deviceInfo.Add("Nameplate", nameplate);
            }
            if (!string.IsNullOrEmpty(firmwareVersion))
            {
                deviceInfo.Add("FirmwareVersion", firmwareVersion);
                displayInfo = string.IsNullOrEmpty(displayInfo) ? firmwareVersion : (displayInfo + ", " + firmwareVersion);
            }

            deviceInfo.Add("DisplayInfo", displayInfo);

            return deviceInfo;
        }

        /// <summary>
        /// Replaces the value of the work context's GlobalUnicastKey entry with the provider's key
        /// for this device and client. This happens only when a provider is configured and enabled
        /// and the level is HighGmac or a policy is set. A missing key or another provider error
        /// ends the association attempt with an error message.
        /// </summary>
        private bool ProcessKeyProvider(string cosemLogicalDeviceName)
        {
            if (_useKeyProvider && _keyProvider != null)
            {
                if (_scWork.AuthenticationLevel == AuthenticationLevel.HighGmac || _scWork.SecurityPolicy != SecurityPolicy.Nothing)
                {
                    while (true)
                    {
                        try
                        {
                            ((KeyEntry)_scWork.KeySet[SecurityKeyInfo.GlobalUnicastKey]).Value = _keyProvider.GetKey(cosemLogicalDeviceName, _scWork.ClientId);
                        }
                        catch (KeyProviderNotLoadedException)
                        {
                            // A provider that is not yet loaded is asked again after one second.
                            // The loop ends only on a key, a missing key or another provider
                            // error.
                            Thread.Sleep(1000);
                            continue;
                        }
                        catch (KeyProviderKeyNotFoundException)
                        {
                            _logger.WriteError("Open AA error - Key not found");
                            DoMessageReceived(Translate("Open AA error - Key not found"), true);
                            return false;
                        }
                        catch (KeyProviderException ex)
                        {
                            _logger.WriteError("Open AA error - {0}", ex.Message);
                            DoMessageReceived(Translate("Open AA error - Key provider error"), true);
                            return false;
                        }
                        break;
                    }
                }
            }
            return true;
        }

        public void ImportSecurityMaterials(string fileName)
        {
            throw new NotSupportedException("ImportSecurityMaterials not supported");
        }

        /// <summary>
        /// Looks up passwords for the work client and the current server system title through
        /// CcService.Lls; a null result becomes an empty list, so callers can use Any() without a
        /// null check.
        /// </summary>
        private List<string> GetAutoPasswords()
        {
            var passwords = CcService.Lls(_scWork.ClientId, new SystemTitle(_scWork.ServerSystemTitle.ToArray()));

            return passwords == null ? new List<string>() : passwords.ToList();
        }

        /// <summary>
        /// Opens the working association, filling in a missing password first. For Low and LowGmac
        /// every password found is tried in order until one succeeds; if all fail it returns false
        /// with no further attempt, and if none is found an empty password is used. A password
        /// already set, or any other level, leads to a single open attempt.
        /// </summary>
        private bool OpenWorkAssociation()
        {
            if (_scWork.AuthenticationLevel == AuthenticationLevel.Low || _scWork.AuthenticationLevel == AuthenticationLevel.LowGmac)
            {
                if (_scWork.Password == null)
                {
                    var passwords = GetAutoPasswords();
                    if (passwords.Any())
                    {
                        foreach (var password in passwords)
                        {
                            ((SecurityContext)_scWork).Password = password;
                            // _scCurrent follows each attempt and is reset after a failed one.
                            _scCurrent = _scWork;
                            if (Helpers.OpenAssociation(_scWork, _cipheringBlockTransfer, _logger, _stopImmediatelyEvent))
                            {
                                return true;
                            }
                            _scCurrent = null;
                        }

                        return false;
                    }
                    ((SecurityContext)_scWork).Password = string.Empty;
                }
            }
            else if (_scWork.AuthenticationLevel == AuthenticationLevel.LowMD5 && _scWork.Password == null)
            {
                // LowMD5 uses only the first password found, or an empty one, and then makes the
                // single attempt below.
                var passwords = GetAutoPasswords();
                ((SecurityContext)_scWork).Password = passwords.Any() ? passwords.First() : string.Empty;
            }

            _scCurrent = _scWork;
            var result = Helpers.OpenAssociation(_scWork, _cipheringBlockTransfer, _logger, _stopImmediatelyEvent);
            if (!result)
                _scCurrent = null;
            return result;
        }

        /// <summary>
        /// Copies the delegate into a local before the null test, so an unsubscribe between test
        /// and call cannot cause a null invocation; the other Do* helpers follow the same pattern.
        /// </summary>
        private void DoOnDeviceSystemTitle(SystemTitle systemTitle)
        {
            Action<SystemTitle> aa = OnDeviceSystemTitle;
            if (aa != null)
                aa(systemTitle);
        }

        private void DoOnDeviceInfo(Dictionary<string, object> deviceInfo)
        {
            Action<Dictionary<string, object>> aa = OnDeviceInfo;
            if (aa != null)
                aa(deviceInfo);
        }

        /// <summary>
        /// DEO unicast counters exist for clients 0x01, 0x02, 0x03 and 0x04, and the only broadcast
        /// one is for 0x03. GetDeoInvocationCounterDescriptor must accept exactly these pairs, and
        /// TryParseSecurityInfoResponses calls this method again to step through the results in the
        /// same order.
        /// </summary>
        private bool IsDeoInvocationCounterNeeded(byte client, UseScope scope)
        {
            switch (scope)
            {
                case UseScope.Unicast:
                    switch (client)
                    {
                        case MANAGEMENT_CLIENT_ID:
                        case FIRMWAREUPDATE_CLIENT_ID:
                        case READING_CLIENT_ID:
                        case HAN_CLIENT_ID:
                            return true;
                    }
                    break;
                case UseScope.Broadcast:
                    if (client == FIRMWAREUPDATE_CLIENT_ID)
                        return true;
                    break;
            }
            return false;
        }

        /// <summary>
        /// Maps a client and scope to its DEO counter descriptor. Callers check
        /// IsDeoInvocationCounterNeeded first, so the exception is reached only if the two methods
        /// disagree.
        /// </summary>
        private AttributeDescriptor GetDeoInvocationCounterDescriptor(byte client, UseScope scope)
        {
            switch (scope)
            {
                case UseScope.Unicast:
                    switch (client)
                    {
                        case MANAGEMENT_CLIENT_ID:
                            return _invocationCounterMCUnicastDeo;
                        case FIRMWAREUPDATE_CLIENT_ID:
                            return _invocationCounterFCUnicastDeo;
                        case READING_CLIENT_ID:
                            return _invocationCounterRCUnicastDeo;
                        case HAN_CLIENT_ID:
                            return _invocationCounterHCUnicastDeo;
                    }
                    break;
                case UseScope.Broadcast:
                    if (client == FIRMWAREUPDATE_CLIENT_ID)
                        return _invocationCounterFCBroadcastDeo;
                    break;
            }
            throw new InvalidOperationException(String.Format("Invalid DEO UseScope {0} and client {1}", scope, client));
        }

        /// <summary>
        /// Builds the ordered read list that TryParseSecurityInfoResponses walks by index: standard
        /// unicast counter, optional DEO unicast counter, standard broadcast counter, optional DEO
        /// broadcast counter, then the three identity entries. Example: client 0x01 with HighGmac
        /// and no broadcast support gives five entries, the standard and DEO unicast counters plus
        /// the identity entries.
        /// </summary>
        private List<AttributeDescriptor> GetSecurityInfoAttributes(bool getUnicastCounter, bool getBroadcastCounter)
        {
            var attributes = new List<AttributeDescriptor>();

            if (getUnicastCounter)
            {
                // The fifth logical-name byte comes from the work context's
                // AssociationInstanceNumber.
                var invocationCounterUnicast = new AttributeDescriptor(1, new byte[] { 0, 1, 0x2b, 1, _scWork.AssociationInstanceNumber, 255 }, 2);
                attributes.Add(invocationCounterUnicast);

                if (IsDeoInvocationCounterNeeded(_scWork.ClientId, UseScope.Unicast))
                {
                    attributes.Add(GetDeoInvocationCounterDescriptor(_scWork.ClientId, UseScope.Unicast));
                }
            }

            if (getBroadcastCounter)
            {
                // Example: client 0x03 with _usePreestablishedClientForBroadcast false reads
                // 0.2.43.1.4.255; every other case uses instance 3.
                byte instanceId = FIRMWAREUPDATE_CLIENT_ID;
                if (_scWork.ClientId == FIRMWAREUPDATE_CLIENT_ID && !_usePreestablishedClientForBroadcast)
                    instanceId = 4;
                var invocationCounterBroadcast = new AttributeDescriptor(1, new byte[] { 0, 2, 43, 1, instanceId, 255 }, 2);
                attributes.Add(invocationCounterBroadcast);

                if (IsDeoInvocationCounterNeeded(_scWork.ClientId, UseScope.Broadcast))
                {
                    attributes.Add(GetDeoInvocationCounterDescriptor(_scWork.ClientId, UseScope.Broadcast));
                }
            }
                
            // The three identity reads are always appended, in the order the parser expects:
            // system title, firmware version, nameplate.
            AttributeDescriptor serverSystemTitle = new AttributeDescriptor(1, new byte[] { 0, 0, 42, 0, 0, 255 }, 2);
            attributes.Add(serverSystemTitle);
            AttributeDescriptor firmwareVersion = new AttributeDescriptor(1, new byte[] { 1, 0, 0, 2, 0, 255 }, 2);
            attributes.Add(firmwareVersion);
            AttributeDescriptor nameplate = new AttributeDescriptor(1, new byte[] { 0, 0, 0, 2, 0, 255 }, 2);
            attributes.Add(nameplate);

            return attributes;
        }

        /// <summary>
        /// With list support one GetRequest carries every attribute, and its response must return
        /// every result. Otherwise each attribute gets its own normal get; all requests use invoke
        /// ID 0.
        /// </summary>
        private List<CosemApdu> GetSecurityInfoRequests(List<AttributeDescriptor> attributes, bool allowWithList)
        {
            var requests = new List<CosemApdu>();
            if (allowWithList)
            {
                requests.Add(GetRequestApdu.MakeApdu(new InvokeIdAndPriority(0, true, true), attributes));
            }
            else
            {
                foreach (var attribute in attributes)
                {
                    requests.Add(new GetRequestNormalApdu(new InvokeIdAndPriority(0, true, true), new AttributeDescriptorWithSelection(attribute)));
                }
            }
            return requests;
        }

        /// <summary>
        /// Walks the results in the order GetSecurityInfoAttributes used. A failed counter read is
        /// only logged and leaves that counter at 0 unless a DEO read then succeeds. A failed
        /// device-ID read returns true with the later outputs empty. The only false return comes
        /// from the CosemException catch.
        /// </summary>
        private bool TryParseSecurityInfoResponses(bool getUnicastCounter, bool getBroadcastCounter, List<GetDataResult> results, out uint unicastCounter, out uint broadcastCounter, out string deviceId, out string firmwareVersion, out string nameplate)
        {
            unicastCounter = 0;
            broadcastCounter = 0;
            deviceId = string.Empty;
            firmwareVersion = string.Empty;
            nameplate = string.Empty;

            // Trimmed characters: NUL, tab, line feed, vertical tab, form feed, carriage return,
            // space, next-line and no-break space, so padding around the device's text is removed.
            char[] trimSymbols = new[] { '\u0000', '\u0009', '\u000A', '\u000B', '\u000C', '\u000D', '\u0020', '\u0085', '\u00A0' };

            try
            {
                // Starts at -1 and is incremented before each read, so it always points at the
                // entry just consumed.
                int i = -1;

                if (getUnicastCounter)
                {
                    i++;
                    if (results[i].Result == DataAccessResult.Success)
                    {
                        unicastCounter = results[i].Value.DoubleLongUnsigned;
                        _logger.WriteInfo("Get STD unicast frame counter success: {0}", unicastCounter);
                    }
                    else { _logger.WriteError("Get STD unicast frame counter error {0}", results[i].Result.ToString()); }


                    // A successful DEO read replaces the standard counter value just read.
                    if (IsDeoInvocationCounterNeeded(_scWork.ClientId, UseScope.Unicast))
                    {
                        i++;
                        if (results[i].Result == DataAccessResult.Success)
                        {
                            unicastCounter = results[i].Value.DoubleLongUnsigned;
                            _logger.WriteInfo("Get DEO unicast frame counter success: {0}", unicastCounter);
                        }
                        else { _logger.WriteError("Get DEO unicast frame counter error {0}", results[i].Result.ToString()); }
                    }
                }



                if (getBroadcastCounter)
                {
                    i++;
                    if (results[i].Result == DataAccessResult.Success)
                    {
                        broadcastCounter = results[i].Value.DoubleLongUnsigned;
                        _logger.WriteInfo("Get STD broadcast frame counter success: {0}", broadcastCounter);
                    }
                    else { _logger.WriteError("Get STD broadcast frame counter error {0}", results[i].Result.ToString()); }

                    if (IsDeoInvocationCounterNeeded(_scWork.ClientId, UseScope.Broadcast))
                    {
                        i++;
                        if (results[i].Result == DataAccessResult.Success)
                        {
                            broadcastCounter = results[i].Value.DoubleLongUnsigned;
                            _logger.WriteInfo("Get DEO broadcast frame counter success: {0}", broadcastCounter);
                        }
                        else { _logger.WriteError("Get DEO broadcast frame counter error {0}", results[i].Result.ToString()); }
                    }
                }


                // The device ID is the ASCII text of the octet string after trimming.
                i++; if (results[i].Result != DataAccessResult.Success) { _logger.WriteError("Get device ID error {0}", results[i].Result.ToString()); return true; }
                var dataArray = results[i].Value.OctetString.ToArray();
                deviceId = Encoding.ASCII.GetString(dataArray, 0, dataArray.Length).Trim(trimSymbols);

                // If the entry after the device ID failed, the next entry is read as the firmware
                // version instead. Both paths then decode results[i], so firmwareVersion comes
                // from whichever of the two entries was used.
                i++;
                if (results[i].Result != DataAccessResult.Success)
                {
                    i++;
                    if (results[i].Result != DataAccessResult.Success)
                    {
                        _logger.WriteError("Get firmware version error {0}", results[i].Result.ToString()); return true;
                    }

                    dataArray = results[i].Value.OctetString.ToArray();
                    firmwareVersion = Encoding.ASCII.GetString(dataArray, 0, dataArray.Length).Trim(trimSymbols);
                }

                dataArray = results[i].Value.OctetString.ToArray();
                firmwareVersion = Encoding.ASCII.GetString(dataArray, 0, dataArray.Length).Trim(trimSymbols);
                i++;

                return true;
            }
            catch (CosemException ex)
            {
                _logger.WriteException(ex, "Get frame counter error Invalid APDU");
                return false;
            }
        }

        /// <summary>
        /// Sends the security reads through the ciphering layer and collects results from each
        /// GetResponseApdu. Any other response type adds nothing, so the count check then fails. It
        /// returns false on a send error, a null response or a count mismatch, with all outputs
        /// left at their defaults.
        /// </summary>
        private bool TryGetSecurityInfo(bool getUnicastCounter, bool getBroadcastCounter, bool allowWithList, out uint unicastCounter, out uint broadcastCounter, out string deviceId, out string firmwareVersion, out string nameplate)
        {
            unicastCounter = 0;
            broadcastCounter = 0;
            deviceId = string.Empty;
            firmwareVersion = string.Empty;
            nameplate = string.Empty;

            var attributes = GetSecurityInfoAttributes(getUnicastCounter, getBroadcastCounter);
            if (!attributes.Any())
                return true;

            var requests = GetSecurityInfoRequests(attributes, allowWithList);
            var results = new List<GetDataResult>();
            foreach (var request in requests)
            {
                string error;
                CosemApdu response = Helpers.Send(_cipheringBlockTransfer, request, new RequestParams(false, false, true), out error, _logger, _stopImmediatelyEvent);
                if (error != null)
                {
                    _logger.WriteError("Get security info error {0}", error);
                    return false;
                }
                if (response == null)
                {
                    _logger.WriteError("Get security info error Response is NULL");
                    return false;
                }
                if (response is GetResponseApdu)
                {
                    results.AddRange(((GetResponseApdu)response).GetResults());
                }
            }

            // Index-based parsing needs exactly one result for each requested attribute.
            if (results.Count != attributes.Count)
            {
                _logger.WriteError("Get security info error Response is invalid");
                return false;
            }

            return TryParseSecurityInfoResponses(getUnicastCounter, getBroadcastCounter, results, out unicastCounter, out broadcastCounter, out deviceId, out firmwareVersion, out nameplate);
        }

        /// <summary>
        /// Each wake of _evtRequest sends the stored APDU and reports Response or Error with the
        /// stored tag. A pending request is served before a stop ends the loop, since index 0 wins
        /// when several events are set. An ExceptionResponseApdu sets the immediate stop event and
        /// leaves the loop, after which MainThread disconnects.
        /// </summary>
        private void ProcessRequests()
        {
            _logger.WriteInfo("Loop started");
            while (true)
            {
                var waitResult = WaitHandle.WaitAny(new WaitHandle[] { _evtRequest, _stopImmediatelyEvent, _stopWithWaitResponseEvent });
                // Index 0 is the request event; 1 and 2 are the stop events.
                if (waitResult > 0)
                    break;

                //Set broadcast client ID if request is broadcast
                if (_usePreestablishedClientForBroadcast)
                {
                    // A tag that is not a RequestParams is replaced by a default RequestParams for
                    // the broadcast test. The address changes only when it differs, so consecutive
                    // requests of the same kind leave the transport as it is.
                    var isBroadcast = ((_tagRequest as RequestParams) ?? new RequestParams(false, false, true)).IsBroadcast;
                    if (isBroadcast)
                    {
                        if (_transportWrapper.ClientId != BROADCAST_CLIENT_ID)
                        {
                            _logger.WriteInfo("Set BroadcastClientId ({0})", BROADCAST_CLIENT_ID);
                            _transportWrapper.ClientId = BROADCAST_CLIENT_ID;
                        }
                    }
                    else
                    {
                        if (_transportWrapper.ClientId == BROADCAST_CLIENT_ID)
                        {
                            _logger.WriteInfo("Set WorkClientId ({0})", _clientId);
                            _transportWrapper.ClientId = _clientId;
                        }
                    }
                }

                string error;
                // A send error goes to the Error event and the loop continues; only an exception
                // response ends the session.
                CosemApdu response = Helpers.Send(_cipheringBlockTransfer, _apduRequest, _tagRequest, out error, _logger, _stopImmediatelyEvent);
                if (error != null)
                    DoError(error, _tagRequest);
                else if (response is ExceptionResponseApdu)
                {
                    _logger.WriteError("ExceptionResponse received. Disconnect");
                    DoMessageReceived(Translate("ExceptionResponse"));
                    _stopImmediatelyEvent.Set();
                    break;
                }
                else
                    DoResponse(response, _tagRequest);
            }
            _logger.WriteInfo("Loop finished");
        }

        /// <summary>
        /// Closes the association only while it is believed open, then disconnects the transport
        /// and clears the connection state.
        /// </summary>
        private void Disconnect()
        {
            if (_associationEstablieshed)
            {
                CloseApplicationAssociation();
                _associationEstablieshed = false;
            }
            _logger.WriteInfo("Try disconnect transport");
            DoMessageReceived(Translate("Finish"));
            _transportWrapper.Disconnect();
            _transportConnected = false;
            _scCurrent = null;
        }

        /// <summary>
        /// Runs from MainThread's finally on every exit path. It removes the handlers Start
        /// attached, cleans up the transport and both block-transfer layers, and then raises
        /// Finished and a final message. Finished therefore fires before MainThread reports
        /// Disconnected.
        /// </summary>
        private void Cleanup()
        {
            _scCurrent = null;
            _transportConnected = false;
            _associationEstablieshed = false;
            _cipheringBlockTransfer.AutoData -= TransportOnAutoData;
            _transportWrapper.Disconnected -= TransportOnDisconnected;
            _transportWrapper.Message -= TransportOnMessage;
            _transportWrapper.Cleanup();
            _cipheringBlockTransfer.Cleanup();
            _generalBlockTransfer.Cleanup();
            var handler = Finished;
            if (handler != null)
                handler(this, EventArgs.Empty);
            _logger.WriteInfo("Disconnected");
            DoMessageReceived(Translate("Disconnected"));
        }

        /// <summary>
        /// Reads the passport and resolves a device type through the reference. The type is built
        /// with one producer code and, if the reference rejects it, checked once more with the
        /// alternate code. A type still unsupported leaves DevType.NullValue. Returns false only
        /// when a stop was signalled during the read, including the immediate stop GetPassport sets
        /// on an exception response.
        /// </summary>
        private bool TryGetDeviceType()
        {
            _logger.WriteInfo("Try get passport");
            DoMessageReceived(Translate("Try get passport"));

            var deviceType = DevType.NullValue;
            
            var passport = GetPassport();
            if (_stopImmediatelyEvent.WaitOne(0, false))
                return false;
            if (_stopWithWaitResponseEvent.WaitOne(0, false))
                return false;

            if (passport != null)
            {
                _logger.WriteInfo("Passport received");
                DoMessageReceived(Translate("Passport received"));

                var devType = DevType.MakeV7DevTypeFromPassport("ADD", passport.ToArray());

                if (!_devTypeRef.CheckDevType(devType))
                    devType.Producer = "ADX";

                if (_devTypeRef.CheckDevType(devType))
                {
                    deviceType = _devTypeRef.FillDevType(devType);
                    _logger.WriteInfo("Device type is {0}", deviceType);
                }
                else
                {
                    _logger.WriteError("Type {0} not supported", devType);
                }
            }

            // Raised even with a null passport and DevType.NullValue, so subscribers always learn
            // that the read finished.
            DoPassportReceived(deviceType, passport);

            return true;
        }

        /// <summary>
        /// Returns the octet string only when the response is a successful GetResponseNormalApdu
        /// holding exactly 30 bytes; every other outcome is logged and returns null. An exception
        /// response also sets the immediate stop event, which makes TryGetDeviceType end the setup.
        /// </summary>
        private List<byte> GetPassport()
        {
            var getRequest = new GetRequestNormalApdu(new InvokeIdAndPriority(15, true, false), new AttributeDescriptorWithSelection(_passportAttributeDescriptor));
            string error;
            CosemApdu response = Helpers.Send(_cipheringBlockTransfer, getRequest, new RequestParams(false, false, true), out error, _logger, _stopImmediatelyEvent);
            if (error != null)
            {
                _logger.WriteError("Get passport error {0}", error);
                return null;
            }
            if (response == null)
            {
                _logger.WriteError("Get passport received NULL");
                return null;
            }
            if (response is ExceptionResponseApdu)
            {
                _logger.WriteError("ExceptionResponse on passport. Disconnect");
                DoMessageReceived(Translate("ExceptionResponse"));
                _stopImmediatelyEvent.Set();
                return null;
            }

            var getResponse = response as GetResponseNormalApdu;
            if (getResponse == null)
            {
                _logger.WriteError("Get passport - Invalid response");
                return null;
            }
            if (getResponse.Result.Result != DataAccessResult.Success)
            {
                _logger.WriteError("Get passport received error {0}", getResponse.Result.Result);
                return null;
            }

            try
            {
                if (getResponse.Result.Value.OctetString.Count != 30)
                {
                    _logger.WriteError("Get passport - Invalid length");
                    return null;
                }
                return getResponse.Result.Value.OctetString;
            }
            catch (CosemException ex)
            {
                _logger.WriteException(ex, "Get passport error {0}", ex.Message);
            }

            return null;
        }

        /// <summary>
        /// Thread-pool callback queued by TransportOnAutoData; it reads AutoData again because
        /// subscribers may have changed since the item was queued.
        /// </summary>
        private void DoAutoDataReceivedAsync(object obj)
        {
            var handler = AutoData;
            if (handler != null)
                handler(obj as ResponseArgs<int>);
        }

        private void DoPassportReceived(DevType deviceType, List<byte> passport)
        {
            var handler = PassportReceived;
            if (handler != null)
                handler(new PassportEventArgs(deviceType, passport));
        }

        /// <summary>
        /// The channel number is fixed at 0; the tag supplied with the request goes back unchanged
        /// so callers can match responses.
        /// </summary>
        private void DoResponse(CosemApdu apduResponse, object tag)
        {
            var handler = Response;
            if (handler != null)
                handler(new ResponseArgs<int>(0, apduResponse, tag));
        }

        private void DoError(string errorMessage, object tag)
        {
            var handler = Error;
            if (handler != null)
                handler(new ErrorArgs<int>(0, errorMessage, tag));
        }

        private void DoStateChanged(ConnectionState state)
        {
            var handler = StateChanged;
            if (handler != null)
                handler(new ConnectionStateChangedEventArgs(state));
        }

        private void DoMessageReceived(string message)
        {
            DoMessageReceived(message, false);
        }

        /// <summary>
        /// isError marks messages shown as errors, such as a device mismatch or a key-provider
        /// failure.
        /// </summary>
        private void DoMessageReceived(string message, bool isError)
        {
            var handler = MessageReceived;
            if (handler != null)
                handler(new MessageEventArgs(message, isError));
        }

        /// <summary>
        /// A dropped link clears the association flag so Disconnect does not try to close an
        /// association over a dead transport. It also sets the immediate stop event, which ends any
        /// wait in setup or the request loop.
        /// </summary>
        private void TransportOnDisconnected(object sender, OnDisconnectedEventArgs e)
        {
            _associationEstablieshed = false;
            _stopImmediatelyEvent.Set();
        }

        /// <summary>
        /// Prefixes the transport's message with the translated transport name.
        /// </summary>
        private void TransportOnMessage(object sender, OnMessageEventArgs e)
        {
            DoMessageReceived(Translate(_transportWrapper.Name) + ": " + e.Message);
        }

        /// <summary>
        /// Wraps the data again with channel 0 and queues it to the thread pool, so subscribers run
        /// off the thread that delivered it. Nothing is queued while no one is subscribed.
        /// </summary>
        private void TransportOnAutoData(ResponseArgs<int> obj)
        {
            if (AutoData != null)
            {
                var args = new ResponseArgs<int>(0, obj.Response, obj.Tag);
                ThreadPool.QueueUserWorkItem(DoAutoDataReceivedAsync, args);
            }
        }

        /// <summary>
        /// Logical name of the passport attribute read by GetPassport, with the same class and
        /// attribute numbers as the other descriptors.
        /// </summary>
        private readonly AttributeDescriptor _passportAttributeDescriptor = new AttributeDescriptor(1, new byte[] { 0x00, 0x00, 0x81, 0x00, 0x00, 0x00 }, 2);
        
        #region GetInvocationCounter related

        /// <summary>
        /// In each DEO counter descriptor the fifth logical-name byte is the client address. The
        /// one exception is the firmware-update broadcast counter, which uses 0x03 + 2 = 0x05.
        /// </summary>
        private readonly AttributeDescriptor _invocationCounterMCUnicastDeo = new AttributeDescriptor(1, new byte[] { 0x00, 0x00, 0x2B, 0x01, MANAGEMENT_CLIENT_ID, 0xff }, 2);
        private readonly AttributeDescriptor _invocationCounterFCUnicastDeo = new AttributeDescriptor(1, new byte[] { 0x00, 0x00, 0x2B, 0x01, FIRMWAREUPDATE_CLIENT_ID, 0xff }, 2);
        private readonly AttributeDescriptor _invocationCounterFCBroadcastDeo = new AttributeDescriptor(1, new byte[] { 0x00, 0x00, 0x2B, 0x01, (byte)(FIRMWAREUPDATE_CLIENT_ID + 2), 0xff }, 2);
        private readonly AttributeDescriptor _invocationCounterRCUnicastDeo = new AttributeDescriptor(1, new byte[] { 0x00, 0x00, 0x2B, 0x01, READING_CLIENT_ID, 0xff }, 2);
        private readonly AttributeDescriptor _invocationCounterHCUnicastDeo = new AttributeDescriptor(1, new byte[] { 0x00, 0x00, 0x2B, 0x01, HAN_CLIENT_ID, 0xff }, 2);
        #endregion

        /// <summary>
        /// Public security context
        /// </summary>
        private readonly SecurityContext _scPublic = new SecurityContext(PUBLIC_CLIENT_ID, AuthenticationLevel.Lowest, SecurityPolicy.Nothing, new KeySet(), SecuritySuiteId.I);

        /// <summary>
        /// Request loop control event. If set -> stop thread.
        /// </summary>
        private readonly ManualResetEvent _stopWithWaitResponseEvent = new ManualResetEvent(false);

        /// <summary>
        /// Transport control event. If set -> immediately stop thread.
        /// </summary>
        private readonly ManualResetEvent _stopImmediatelyEvent = new ManualResetEvent(false);

        /// <summary>
        /// Wait incoming user request in main thread. If set_and_not_empty -> did request.
        /// </summary>
        private readonly AutoResetEvent _evtRequest = new AutoResetEvent(false);

        /// <summary>
        /// Cache for Translate; it gains one entry per distinct message text and is never cleared.
        /// </summary>
        private readonly Dictionary<string, string> _translateDictionary = new Dictionary<string, string>();
        private readonly IWebApiServiceClient _webApiServiceClient;

        /// <summary>
        /// Fills the fields before setting the event, so the loop reads the new pair when it wakes.
        /// The auto-reset event holds a signal sent during setup until the loop first waits. A
        /// request sent after the loop has ended is never processed.
        /// </summary>
        public void SendRequest(CosemApdu apdu, object tag)
        {
            _apduRequest = apdu;
            _tagRequest = tag;
            _evtRequest.Set();
        }
    }
}
