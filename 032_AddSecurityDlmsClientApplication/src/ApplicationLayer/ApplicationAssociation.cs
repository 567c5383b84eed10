/*
 * Drives the client side of a DLMS/COSEM application association with one server. It opens the
 * association with an AARQ, followed for high-level authentication by a challenge-response round,
 * and closes it with an RLRQ. OpenAssociation and ReleaseAssociation feed events into a finite
 * state machine, and StateMashineNextState performs the send or check tied to each state it
 * enters. Replies come from the data transfer channel's Response and Error events and are routed
 * by APDU type and current state back into the same machine. A completed exchange raises
 * AssociationOpened, AssociationReleased, AssociationRejected or Error. A working-state flag, set
 * when an operation starts and cleared when one of those events is raised, keeps a second open or
 * release from starting while one is in flight.
 */
namespace Add.Security.Dlms.ClientApplicationLayer
{
    using System;
    using System.Linq;

    using SelraNix;
    using SelraNix.Attributes;
    using SelraNix.CosemClasses;
    using Add.Patterns.Generic;

    /// <summary>
    /// Server Application Association
    /// </summary>
    public class ApplicationAssociation<TServerReference> : IApplicationAssociation<TServerReference>, IDisposable
    {
        /// <summary>
        /// Logger for that class
        /// </summary>
        private class ApplicationAssociationLogger : ILogger
        {
            /// <summary>
            /// Receives every message after the prefix is added; it is not null-checked here
            /// because the outer constructor rejects a null logger before wrapping it.
            /// </summary>
            private readonly ILogger _logger;

            public ApplicationAssociationLogger(ILogger logger)
            {
                _logger = logger;
            }

            public void WriteInfo(string format, params object[] args)
            {
                // Only the format string is prefixed and args pass through unchanged, so
                // placeholders such as {0} keep their indices.
                _logger.WriteInfo("ApplicationAssociation: " + format, args);
            }

            public void WriteError(string format, params object[] args)
            {
                _logger.WriteError("ApplicationAssociation: " + format, args);
            }

            public void WriteException(Exception exc, string format, params object[] args)
            {
                _logger.WriteException(exc, "ApplicationAssociation: " + format, args);
            }
        }

        /// <summary>
        /// Stamped on the args of every event this class raises, and compared with each response's
        /// ServerReference, where a mismatch raises Error.
        /// </summary>
        private readonly TServerReference _serverReference;
        /// <summary>
        /// Read for the authentication level, policy and client id. Written with the AARQ user
        /// information, the accepted AARE and the negotiated DLMS context; the last two are cleared
        /// again by ProcessRLRE.
        /// </summary>
        private readonly ISecurityContext _securityContext;
        private readonly ILogger _logger;
        /// <summary>
        /// True from the start of OpenAssociation or ReleaseAssociation until an Opened, Released,
        /// Rejected or Error event is raised or Reset is called; accessed only through the locked
        /// property.
        /// </summary>
        private bool _isInWorkingState;
        private readonly Object _isInWorkingStateSyncRoot = new Object();

        /// <summary>
        /// Holds the current AssociationState; its NextState can throw FiniteStateMachineException,
        /// which StateMashineNextState turns into InvalidOperationException.
        /// </summary>
        private readonly FiniteStateMachine<AssociationState, AssociationEvent> _stateMashine;
        /// <summary>
        /// The constructor subscribes to its Response and Error events and Cleanup unsubscribes, so
        /// replies reach this instance only in between.
        /// </summary>
        private readonly IDataTransferChannel<TServerReference> _dataTransferChannel;
        /// <summary>
        /// Chooses how the AARQ's application context name is built; only Auto enables the fallback
        /// from the ciphered to the unciphered context name in ProcessAARE.
        /// </summary>
        private readonly ApplicationContextNameMode _applicationContextNameMode;
        /// <summary>
        /// Context name of the last AARQ sent. After a fallback retry it holds the unciphered name,
        /// so a second rejection is not retried.
        /// </summary>
        private ObjectIdentifier _sentApplicationContextName;

        /// <summary>
        /// Ctor.
        /// Creates instance of Application Association with default AutoAnswerAppContextMode.
        /// </summary>
        public ApplicationAssociation(TServerReference serverReference, ISecurityContext securityContext, 
            ILogger logger, IDataTransferChannel<TServerReference> dataTransferChannel, AssociationState initialState)
            : this(serverReference, securityContext, logger, dataTransferChannel, initialState, ApplicationContextNameMode.Auto)
        {
        }

        /// <summary>
        /// Ctor.
        /// Creates instance of Application Association.
        /// </summary>
        public ApplicationAssociation(TServerReference serverReference, ISecurityContext securityContext, 
            ILogger logger, IDataTransferChannel<TServerReference> dataTransferChannel, AssociationState initialState, 
            ApplicationContextNameMode applicationContextNameMode)
        {
            // The null check applies only to reference types, since a value-type argument can
            // never be null.
            if (!typeof(TServerReference).IsValueType && (serverReference == null))
            {
                throw new ArgumentNullException("serverReference");
            }
            if (securityContext == null)
            {
                throw new ArgumentNullException("securityContext");
            }
            if (logger == null)
            {
                throw new ArgumentNullException("logger");
            }
            if (dataTransferChannel == null)
            {
                throw new ArgumentNullException("dataTransferChannel");
            }
            // Runs before any field is set or handler attached, so if the check throws, nothing
            // has been subscribed to the channel.
            SecurityContextHelper.CheckIntegrity(securityContext);

            _serverReference = serverReference;
            _securityContext = securityContext;
            _logger = new ApplicationAssociationLogger(logger);

            _dataTransferChannel = dataTransferChannel;
            // From here on, replies and errors from the channel reach this instance; Dispose or
            // Cleanup detaches it, otherwise the channel keeps referencing it through these
            // delegates.
            _dataTransferChannel.Response += DataTransferChannelOnResponse;
            _dataTransferChannel.Error += DataTransferChannelOnError;

            // Starts in the caller-supplied state, so an association can be created already Opened
            // or Released.
            _stateMashine = MakeFiniteStateMachine(initialState);
            _applicationContextNameMode = applicationContextNameMode;
        }

        /// <summary>
        /// true - waiting for answer.
        /// false - not waiting for answer.
        /// </summary>
        public bool IsInWorkingState
        {
            get
            {
                // Takes the same lock as the check-and-set blocks in OpenAssociation and
                // ReleaseAssociation, so a read never interleaves with them.
                lock (_isInWorkingStateSyncRoot)
                {
                    return _isInWorkingState;
                }
            }
            // Private, so only this class starts and ends an operation; calling it from inside
            // those lock blocks re-enters the same Monitor lock, which is allowed.
            private set
            {
                lock (_isInWorkingStateSyncRoot)
                {
                    _isInWorkingState = value;
                }
            }
        }

        /// <summary>
        /// Resets Association to State.Released.  
        /// </summary>
        public void Reset()
        {
            _logger.WriteInfo("Reset: ({0}, {1}, Client {2})", 
                _securityContext.SecurityPolicy, _securityContext.AuthenticationLevel, _securityContext.ClientId);

            // Resets the machine locally without sending anything to the server, and clears the
            // flag so a new open or release is accepted at once.
            _stateMashine.Reset();
            IsInWorkingState = false;
        }

        /// <summary>
        /// Sends AARQ(with segmentation as required)
        /// </summary>
        public void OpenAssociation()
        {
            _logger.WriteInfo("Open: ({0}, {1}, Client {2})",
                _securityContext.SecurityPolicy, _securityContext.AuthenticationLevel, _securityContext.ClientId);

            // Check and set happen under one lock, so two callers on different threads cannot both
            // pass the test and start parallel exchanges.
            lock (_isInWorkingStateSyncRoot)
            {
                if (IsInWorkingState)
                {
                    _logger.WriteError("Can not open Application Association because is in working state.");
                    throw new ApplicationAssociationException("Application Association is in working state.")
                    {
                        State = ApplicationAssociationStatus.Working
                    };
                }
                IsInWorkingState = true;
            }

            if (_stateMashine.CurrentState == AssociationState.Opened)
            {
                // The flag is cleared before throwing so this refused call does not block later
                // ones.
                IsInWorkingState = false;
                _logger.WriteError("Application Association already opened.");
                throw new ApplicationAssociationException("Application Association already opened.")
                {
                    State = ApplicationAssociationStatus.Opened
                };
            }

            AuthenticationLevel authenticationLevel = _securityContext.AuthenticationLevel;
            switch (authenticationLevel)
            {
                case AuthenticationLevel.NoAuthenticationNoCiphering:
                    // No AARQ is sent. The AssociationOpened event, registered with a target state
                    // only, leads to Opened, so the AssociationOpened event fires synchronously
                    // inside this call with a null APDU.
                    StateMashineNextState(AssociationEvent.AssociationOpened, null);
                    break;
                default:
                    // The range test relies on enum order: each level above
                    // NoAuthenticationNoCiphering up to
                    // HighLevelSecurityAuthenticationAndEncryption starts the AARQ exchange, and
                    // any value outside that range throws ArgumentException.
                    if ((authenticationLevel > AuthenticationLevel.NoAuthenticationNoCiphering)
                        && (authenticationLevel <= AuthenticationLevel.HighLevelSecurityAuthenticationAndEncryption))
                    {
                        // Open moves the machine to WaitingForAARE, whose handler builds and sends
                        // the AARQ; the AARE arrives later through DataTransferChannelOnResponse.
                        StateMashineNextState(AssociationEvent.Open, null);
                        break;
                    }
                    throw new ArgumentException(string.Format(
                        "AuthenticationLevel {0} is not supported", _securityContext.AuthenticationLevel));
            }
        }

        /// <summary>
        ///  Sends RLRQ (with segmentation as required)
        /// </summary>
        public void ReleaseAssociation()
        {
            _logger.WriteInfo("Release: ({0}, {1}, Client {2})", 
                _securityContext.SecurityPolicy, _securityContext.AuthenticationLevel, _securityContext.ClientId);

            // Same atomic check-and-set as in OpenAssociation.
            lock (_isInWorkingStateSyncRoot)
            {
                if (IsInWorkingState)
                {
                    _logger.WriteInfo("Can not release Application Association because is in working state.");
                    throw new ApplicationAssociationException("Application Association is in working state.")
                    {
                        State = ApplicationAssociationStatus.Working
                    };
                }
                IsInWorkingState = true;
            }

            // Only Released is refused here. A release from any other state is handed to the
            // machine, and because Release has a transition only from Opened, other states surface
            // as InvalidOperationException.
            if (_stateMashine.CurrentState == AssociationState.Released)
            {
                IsInWorkingState = false;
                _logger.WriteError("Application Association already released.");
                throw new ApplicationAssociationException("Application Association already released.")
                {
                    State = ApplicationAssociationStatus.Released
                };
            }

            // Without authentication nothing is sent: AssociationReleased jumps to Released and
            // raises the event with a null APDU. Every other level sends an RLRQ and waits in
            // WaitingForRLRE.
            StateMashineNextState(_securityContext.AuthenticationLevel == AuthenticationLevel.NoAuthenticationNoCiphering
                              ? AssociationEvent.AssociationReleased : AssociationEvent.Release, null);
        }

        /// <summary>
        /// Clears Link used to send and/or receive Cosem Messages
        /// </summary>
        public void Cleanup()
        {
            _logger.WriteInfo("Cleanup: ({0}, {1}, Client {2})", 
                _securityContext.SecurityPolicy, _securityContext.AuthenticationLevel, _securityContext.ClientId);

            // Only the channel handlers are removed; the state machine and working flag stay as
            // they are, so a pending exchange no longer receives its reply.
            _dataTransferChannel.Response -= DataTransferChannelOnResponse;
            _dataTransferChannel.Error -= DataTransferChannelOnError;
        }

        /// <summary>
        /// AARE received from server.
        /// ApplicationAssociation raise event ApplicationAssociationOpened with Response = Aarq
        /// </summary>
        public event Action<AssociationOpenedArgs<TServerReference>> AssociationOpened;

        /// <summary>
        /// RLRE received from server.
        /// ApplicationAssociation raise event AssociationReleased with Response = Rlre
        /// </summary>
        public event Action<AssociationRelisedArgs<TServerReference>> AssociationReleased;

        /// <summary>
        /// Raised when the AARE reports a result other than Accepted and the fallback retry does
        /// not apply; the machine is reset before handlers run.
        /// </summary>
        public event Action<AssociationRejectedArgs<TServerReference>> AssociationRejected;

        /// <summary>
        /// Errors occured
        /// </summary>
        public event Action<ErrorArgs<TServerReference>> Error;

        /// <summary>
        /// AddMultidirectional entries name the event, source state and target state, while
        /// AddUnidirectional entries name only the event and target. The HLS path runs Ready to
        /// WaitingForAARE to AAREReceived to WaitingForFCtoS to FCtoSReceived, with an optional
        /// WaitingForFCtoS2 to FCtoSReceived2 round, and ends in Opened. Release runs Opened to
        /// WaitingForRLRE to RLREReceived to Released.
        /// </summary>
        private FiniteStateMachine<AssociationState, AssociationEvent> MakeFiniteStateMachine(AssociationState initialState)
        {
            TransitionMap<AssociationEvent, AssociationState> transitions = new TransitionMap<AssociationEvent, AssociationState>();

            // ready.Open -> WaitingForAARE.SendAARQ -> AAREReceived.WhateverWeNeedToSend.Open -> WaitingFor*CtoS.SendHash* -> fromServerReceived.CheckFromServer.Opened

            // Transitions from State.Ready
            transitions.AddMultidirectional(AssociationEvent.Open, AssociationState.Ready, AssociationState.WaitingForAARE);

            // Transitions from State.WaitingForAARE
            transitions.AddMultidirectional(AssociationEvent.AssociationAlreadyOpened, AssociationState.WaitingForAARE, AssociationState.Opened);
            // Every accepted or rejected AARE lands in AAREReceived first; ProcessAARE then
            // chooses between the challenge round, direct opening, a retry or a rejection.
            transitions.AddMultidirectional(AssociationEvent.AAREReceived, AssociationState.WaitingForAARE, AssociationState.AAREReceived);

            // Transitions from State.AAREReceived.
            transitions.AddMultidirectional(AssociationEvent.SendFStoC, AssociationState.AAREReceived, AssociationState.WaitingForFCtoS);

            // Transitions from State.WaitingForFCtoS
            transitions.AddMultidirectional(AssociationEvent.FCtoSReceived, AssociationState.WaitingForFCtoS, AssociationState.FCtoSReceived);

            // Transitions from State.FCtoSReceived
            transitions.AddMultidirectional(AssociationEvent.SendFStoC2, AssociationState.FCtoSReceived, AssociationState.WaitingForFCtoS2);

            // Transitions from State.WaitingForFCtoS2
            transitions.AddMultidirectional(AssociationEvent.FCtoSReceived2, AssociationState.WaitingForFCtoS2, AssociationState.FCtoSReceived2);

            // Target-only entry used by the no-authentication open, by ProcessAARE for levels that
            // are not high, and after a verified FCtoS.
            transitions.AddUnidirectional(AssociationEvent.AssociationOpened, AssociationState.Opened);

            // Transitions from State.Opened
            transitions.AddMultidirectional(AssociationEvent.Release, AssociationState.Opened, AssociationState.WaitingForRLRE);

            // Transitions from State.WaitingForRLRE
            transitions.AddMultidirectional(AssociationEvent.RLREReceived, AssociationState.WaitingForRLRE, AssociationState.RLREReceived);

            // Target-only entry used by the no-authentication release, after an RLRE, and when an
            // exception response or confirmed service error arrives while waiting for the RLRE.
            transitions.AddUnidirectional(AssociationEvent.AssociationReleased, AssociationState.Released);

            // Repeated AARQ after rejection
            transitions.AddMultidirectional(AssociationEvent.Open, AssociationState.AAREReceived, AssociationState.WaitingForAARE);

            FiniteStateMachine<AssociationState, AssociationEvent> stateMachine =
                new FiniteStateMachine<AssociationState, AssociationEvent>(initialState, transitions);

            return stateMachine;
        }

        /// <summary>
        /// Applies one event, then performs the work of the state entered, so a single call may
        /// send a message, process a received APDU or raise a final event. Processing can call back
        /// into this method: an accepted AARE for high authentication goes AAREReceived, then
        /// SendFStoC to WaitingForFCtoS, and sends the challenge reply within the same call chain.
        /// </summary>
        private void StateMashineNextState(AssociationEvent associationEvent, CosemApdu apdu)
        {
            AssociationState currentState, nextState;
            try
            {
                currentState = _stateMashine.CurrentState;
                // An event with no transition from the current state reaches the caller as
                // InvalidOperationException, with the original exception inside.
                nextState = _stateMashine.NextState(associationEvent);
            }
            catch (FiniteStateMachineException ex)
            {
                _logger.WriteException(ex, "Internal ApplicationAssociation error");
                throw new InvalidOperationException("Internal ApplicationAssociation error", ex);
            }
            _logger.WriteInfo("Event ({0}): state changed from ({1}) to ({2})", associationEvent, currentState, nextState);

            try
            {
                switch (nextState)
                {
                    case AssociationState.Released:
                        RaiseAssociationReleased(new AssociationRelisedArgs<TServerReference>(_serverReference, apdu));
                        break;

                    case AssociationState.WaitingForAARE:
                        SendAARQ();
                        break;
                    case AssociationState.AAREReceived:
                    {
                        // States entered on receipt need the APDU that triggered them; the
                        // ArgumentNullException thrown here is not caught by the
                        // EncryptionException handler below.
                        if (apdu == null)
                        {
                            throw new ArgumentNullException(string.Format("For state {0} apdu can not be null", nextState));
                        }

                        ProcessAARE(apdu);
                        break;
                    }
                    case AssociationState.WaitingForFCtoS:
                        // Entering WaitingForFCtoS sends the action that answers the server's
                        // high-level authentication challenge.
                        SendDataToServer(CosemHelper.CreateActionReplyToHlsAuthentication());
                        break;
                    case AssociationState.FCtoSReceived:
                    {
                        if (apdu == null)
                        {
                            throw new ArgumentNullException(string.Format("For state {0} apdu can not be null", nextState));
                        }
                        // An ActionResponseNormalApdu whose result is OtherReason triggers a
                        // second attempt with the older form of the reply instead of an FCtoS
                        // check; any other APDU, including action responses of another class, goes
                        // straight to verification.
                        var actionResponse = apdu as ActionResponseNormalApdu;
                        if (actionResponse != null && actionResponse.Response.Result == ActionResult.OtherReason)
                        {
                            // Moves from FCtoSReceived to WaitingForFCtoS2, whose handler sends
                            // the reply built by CreateActionReplyToHlsAuthenticationOld; no
                            // further fallback exists after this round.
                            StateMashineNextState(AssociationEvent.SendFStoC2, null);
                        }
                        else
                        {
                            ProcessActionResponseAssociationLn(apdu);
                        }
                        break;
                    }
                    case AssociationState.WaitingForFCtoS2:
                        SendDataToServer(CosemHelper.CreateActionReplyToHlsAuthenticationOld());
                        break;
                    case AssociationState.FCtoSReceived2:
                    {
                        if (apdu == null)
                        {
                            throw new ArgumentNullException(string.Format("For state {0} apdu can not be null", nextState));
                        }
                        // Unlike FCtoSReceived, the result code is not inspected here; VerifyFCtoS
                        // alone decides between Opened and Error.
                        ProcessActionResponseAssociationLn(apdu);
                        break;
                    }
                    case AssociationState.WaitingForRLRE:
                        // The matching RLRE is handled later by ProcessReleaseResponseApdu.
                        SendRLRQ();
                        break;
                    case AssociationState.RLREReceived:
                        if (apdu == null)
                        {
                            throw new ArgumentNullException(string.Format("For state {0} apdu can not be null", nextState));
                        }
                        ProcessRLRE(apdu);
                        break;

                    case AssociationState.Opened:
                        // The event carries whatever APDU led here: the final action response, the
                        // AARE for levels that are not high, an exception or error APDU when the
                        // association was already open, or null without authentication.
                        RaiseAssociationOpened(new AssociationOpenedArgs<TServerReference>(_serverReference, apdu));
                        break;

                    default:
                        _logger.WriteError("Unexpected state {0} of {1} associationEvent", nextState, associationEvent);
                        break;
                }
            }
            catch (EncryptionException ex)
            {
                // Ciphering failures in any step are reported through Error, which resets the
                // machine, instead of being thrown to the caller.
                _logger.WriteException(ex, "Ciphering error");
                RaiseError(new ErrorArgs<TServerReference>(_serverReference, apdu, "Ciphering error"));
            }
        }

        private void SendAARQ()
        {
            // A fresh client-to-server challenge is generated for every AARQ built here, before
            // the request is encoded.
            SecurityContextHelper.GenerateCtoS(_securityContext);

            CosemOpenRequestApdu aarqApdu =
                CosemHelper.CreateAARQ(_securityContext, CosemHelper.CreateInitiateRequest(_securityContext),
                    _applicationContextNameMode);
            // Kept so ProcessAARE can tell whether the rejected request used the ciphered context
            // name.
            _sentApplicationContextName = aarqApdu.ApplicationContextName;
            SendDataToServer(aarqApdu);

            // For these levels the encoded user information is also reused later by SendRLRQ,
            // which puts it into the RLRQ.
            if ((_securityContext.AuthenticationLevel == AuthenticationLevel.HighLevelSecurityAuthenticationGMac) 
              || (_securityContext.AuthenticationLevel == AuthenticationLevel.HighLevelSecurityAuthentication) 
              || (_securityContext.AuthenticationLevel == AuthenticationLevel.HighLevelSecurityAuthenticationAndEncryption)
              || (_securityContext.AuthenticationLevel == AuthenticationLevel.HighLevelSecurityAuthenticationGMacCiphering)
              || (_securityContext.AuthenticationLevel == AuthenticationLevel.LowLevelSecurityAuthenticationCiphering))
            {
                // to calculate CtoSSignature, used client system title, server system title and client tag
                _securityContext.AarqInitiateRequestEncoded = aarqApdu.UserInformation;
            }
        }

        /// <summary>
        /// A rejection may lead to one retry or to AssociationRejected. An acceptance has its user
        /// information decoded and checked, then leads to the challenge round or straight to
        /// Opened. Decoding and check failures raise Error.
        /// </summary>
        private void ProcessAARE(CosemApdu apdu)
        {
            if (!(apdu is CosemOpenResponseApdu))
            {
                throw new InvalidOperationException("apdu must be of CosemOpenResponseApdu type");
            }
            CosemOpenResponseApdu aare = (CosemOpenResponseApdu)apdu;
            string errorText;
            if (aare.AssociationResult != AssociationResult.Accepted)
            {
                errorText = string.Format("Application Association was rejected with AssociationResult = {0} and ResultSourceDiagnostic = {1}", 
                    aare.AssociationResult, aare.ResultSourceDiagnostic);

                _logger.WriteError(errorText);
                // Retry only when Auto mode sent the ciphered logical-name context and the server
                // answered Rejected while proposing the unciphered one. Example: the first AARQ
                // ends in LnCiphered and the AARE returns Rejected with LnNoCiphering, so a new
                // AARQ with LnNoCiphering goes out. A second rejection no longer matches, because
                // the sent name is now LnNoCiphering.
                if ((aare.AssociationResult == AssociationResult.Rejected) 
                    && (_applicationContextNameMode == ApplicationContextNameMode.Auto)
                    && (_sentApplicationContextName.LastValue == ApplicationContextName.LnCiphered) 
                    && (aare.ApplicationContextName.LastValue == ApplicationContextName.LnNoCiphering))
                {
                    _logger.WriteInfo("Try again with ApplicationContextName = {0}", aare.ApplicationContextName);
                    // Built and sent here rather than through SendAARQ, so no new CtoS challenge
                    // is generated and AarqInitiateRequestEncoded keeps the value from the first
                    // request.
                    var aarqApdu =
                        CosemHelper.CreateAARQ(_securityContext, CosemHelper.CreateInitiateRequest(_securityContext), 
                            ApplicationContextNameMode.LnNoCiphering);
                    _sentApplicationContextName = aarqApdu.ApplicationContextName;
                    // The machine is moved directly, not through StateMashineNextState, so
                    // entering WaitingForAARE does not send a second AARQ alongside the one below.
                    _stateMashine.NextState(AssociationEvent.Open);
                    SendDataToServer(aarqApdu);
                    return;
                }

                RaiseAssociationRejected(new AssociationRejectedArgs<TServerReference>(_serverReference, apdu, errorText));
                return;
            }

            CosemApdu dataApdu;
            try
            {
                // The AARE's user information carries an embedded APDU, expected to be the
                // InitiateResponse; only a CosemException from decoding is turned into Error here.
                dataApdu = CosemApdu.Decode(aare.UserInformation.ToArray());
            }
            catch (CosemException ex)
            {
                errorText = "Can not decode received UserInformation";

                _logger.WriteException(ex, errorText);
                RaiseError(new ErrorArgs<TServerReference>(_serverReference, apdu, errorText));
                return;
            }

            switch (dataApdu.Type)
            {
                case ApduType.ConfirmedServiceError:
                    errorText = string.Format("Received CosemConfirmedServiceErrorApdu: {0}", dataApdu);

                    _logger.WriteError(errorText);
                    RaiseError(new ErrorArgs<TServerReference>(_serverReference, apdu, errorText));
                    break;

                case ApduType.ExceptionResponse:
                    errorText = string.Format("Received ExceptionResponseApdu in AARE: {0}", dataApdu);

                    _logger.WriteError(errorText);
                    RaiseError(new ErrorArgs<TServerReference>(_serverReference, apdu, errorText));
                    break;

                case ApduType.InitiateResponse:
                    // On success CheckAare may still return text, which is then logged as
                    // information rather than treated as an error.
                    if (!SecurityContextHelper.CheckAare(aare, _securityContext, out errorText))
                    {
                        _logger.WriteError(errorText);
                        RaiseError(new ErrorArgs<TServerReference>(_serverReference, apdu, errorText));
                        return;
                    }

                    if (!string.IsNullOrEmpty(errorText))
                    {
                        _logger.WriteInfo(errorText);
                    }

                    // Stored before the next step runs and kept until ProcessRLRE clears them.
                    _securityContext.ApplicationContext = aare;
                    _securityContext.DlmsContext = (CosemInitiateResponseApdu)dataApdu;
                    // High authentication levels continue with the challenge round; all other
                    // levels are opened now, with the AARE as the event's APDU.
                    StateMashineNextState(
                        SecurityContextHelper.IsAuthenticationLevelHigh(_securityContext.AuthenticationLevel)
                            ? AssociationEvent.SendFStoC
                            : AssociationEvent.AssociationOpened,
                        apdu);
                    break;

                default:
                    errorText = string.Format("Unexpected apdu received in AARE.UserInformation field: {0}",
                        dataApdu.GetType());
                    _logger.WriteError(errorText);
                    RaiseError(new ErrorArgs<TServerReference>(_serverReference, apdu, errorText));
                    break;
            }
        }

        /// <summary>
        /// Checks the server's FCtoS answer from either challenge round; failure raises Error,
        /// which resets the machine, and success moves to Opened.
        /// </summary>
        private void ProcessActionResponseAssociationLn(CosemApdu actionResponseAssociationLn)
        {
            string errorText;
            if (!SecurityContextHelper.VerifyFCtoS(actionResponseAssociationLn, _securityContext, out errorText))
            {
                // VerifyFCtoS may fail without a message, so a default text is supplied for the
                // log and the Error args.
                if (string.IsNullOrEmpty(errorText))
                {
                    errorText = "FCtoS not verified";
                }
                _logger.WriteError(errorText);
                RaiseError(new ErrorArgs<TServerReference>(_serverReference, actionResponseAssociationLn, errorText));
                return;
            }
            StateMashineNextState(AssociationEvent.AssociationOpened, actionResponseAssociationLn);
        }

        private void SendRLRQ()
        {
            // Starts with a freshly built InitiateRequest, which is replaced below only when the
            // stored AARQ user information is present and not empty; otherwise the fresh one is
            // sent.
            CosemReleaseRequestApdu rlrqApdu = CosemHelper.CreateRLRQ(CosemHelper.CreateInitiateRequest(_securityContext));

            if ((_securityContext.AuthenticationLevel == AuthenticationLevel.HighLevelSecurityAuthenticationGMac)
              || (_securityContext.AuthenticationLevel == AuthenticationLevel.HighLevelSecurityAuthentication)
              || (_securityContext.AuthenticationLevel == AuthenticationLevel.HighLevelSecurityAuthenticationAndEncryption)
              || (_securityContext.AuthenticationLevel == AuthenticationLevel.HighLevelSecurityAuthenticationGMacCiphering)
              || (_securityContext.AuthenticationLevel == AuthenticationLevel.LowLevelSecurityAuthenticationCiphering))
            {
                if ((_securityContext.AarqInitiateRequestEncoded != null)
                  && _securityContext.AarqInitiateRequestEncoded.Any())
                {
                    // Закодированная InitiateRequest, переданная в AARQ, должна быть передана и в RLRQ при HighLevelAuthentication
                    rlrqApdu.UserInformation = _securityContext.AarqInitiateRequestEncoded;
                }
            }

            SendDataToServer(rlrqApdu);
        }

        /// <summary>
        /// Accepts only a release response, logs its optional reason, clears the stored association
        /// data and then moves to Released, which raises AssociationReleased with the RLRE.
        /// </summary>
        private void ProcessRLRE(CosemApdu apdu)
        {
            if (!(apdu is CosemReleaseResponseApdu))
            {
                throw new InvalidOperationException("apdu must be of CosemReleaseResponseApdu type");
            }
            CosemReleaseResponseApdu rlre = (CosemReleaseResponseApdu)apdu;

            var sb = new System.Text.StringBuilder("Application Association was closed");
            if (rlre.Reason.HasValue)
            {
                sb.AppendFormat(" (Reason = {0})", rlre.Reason.Value);
            }
            _logger.WriteInfo(sb.ToString());

            // Cleared before the transition, so AssociationReleased handlers already see no open
            // context.
            _securityContext.ApplicationContext = null;
            _securityContext.DlmsContext = null;
            StateMashineNextState(AssociationEvent.AssociationReleased, apdu);
        }

        /// <summary>
        /// A DataTransferChannelException does not reach the caller. It raises Error instead, which
        /// resets the machine and clears the flag, so callers of OpenAssociation or
        /// ReleaseAssociation learn of it only through the event.
        /// </summary>
        private void SendDataToServer(CosemApdu apdu)
        {
            try
            {
                _logger.WriteInfo("Sending <{0}> apdu to server {1}", apdu.Type, _serverReference);

                _dataTransferChannel.SendRequest(apdu, null);
            }
            catch (DataTransferChannelException ex)
            {
                var errorText = string.Format("Can not send <{0}> apdu to server", apdu.Type);

                _logger.WriteException(ex, errorText);
                RaiseError(new ErrorArgs<TServerReference>(_serverReference, apdu, errorText));
            }
        }

        private void ProcessOpenResponseApdu(CosemApdu apdu)
        {
            // An AARE is handled only while one is awaited; a late or duplicate AARE raises Error,
            // which also resets the machine and so aborts whatever exchange was in progress.
            if (_stateMashine.CurrentState != AssociationState.WaitingForAARE)
            {
                RaiseError(new ErrorArgs<TServerReference>(_serverReference, apdu, "Received unexpected AARE"));
                return;
            }

            StateMashineNextState(AssociationEvent.AAREReceived, apdu);
        }

        private void ProcessReleaseResponseApdu(CosemApdu apdu)
        {
            // Same guard for the RLRE: outside WaitingForRLRE it becomes an Error.
            if (_stateMashine.CurrentState != AssociationState.WaitingForRLRE)
            {
                RaiseError(new ErrorArgs<TServerReference>(_serverReference, apdu, "Received unexpected RLRE"));
                return;
            }

            StateMashineNextState(AssociationEvent.RLREReceived, apdu);
        }

        private void ProcessAssosiationLnResponse(CosemApdu apdu)
        {
            // Plain and ciphered action responses both land here. The current state picks the
            // first or second challenge round, and an action response in any other state raises
            // Error.
            switch (_stateMashine.CurrentState)
            {
                case AssociationState.WaitingForFCtoS:
                    StateMashineNextState(AssociationEvent.FCtoSReceived, apdu);
                    break;
                case AssociationState.WaitingForFCtoS2:
                    StateMashineNextState(AssociationEvent.FCtoSReceived2, apdu);
                    break;
                default:
                    RaiseError(new ErrorArgs<TServerReference>(_serverReference, apdu, "Received unexpected response"));
                    break;
            }
        }

        /// <summary>
        /// Interpreted by state. While waiting for the AARE, the response counts as an association
        /// that is already open, but only for levels that use neither a dedicated key nor high
        /// authentication; for those levels it is logged and then falls through to Error. While
        /// waiting for the RLRE it counts as released, and in any other state it raises Error.
        /// </summary>
        private void ProcessExceptionResponse(ExceptionResponseApdu exceptionResponse)
        {
            switch (_stateMashine.CurrentState)
            {
                case AssociationState.WaitingForAARE:
                    if (SecurityContextHelper.IsUsedDedicatedKey(_securityContext.AuthenticationLevel))
                    {
                        _logger.WriteError("Application association with DedicatedKey already " 
                            + "opened. Response ignored.");
                    }
                    else if (SecurityContextHelper.IsAuthenticationLevelHigh(_securityContext.AuthenticationLevel))
                    {
                        _logger.WriteError("Application association with AuthenticationLevelHigh already " 
                            + "opened. Response ignored.");
                    }
                    else
                    {
                        _logger.WriteInfo("Application association already opened");
                        // Moves WaitingForAARE to Opened, raising AssociationOpened with the
                        // exception response as its APDU.
                        StateMashineNextState(AssociationEvent.AssociationAlreadyOpened, exceptionResponse);
                        return;
                    }
                    break;
                case AssociationState.WaitingForRLRE:
                    _logger.WriteInfo("Application association close error");
                    // Treated as released without an RLRE, so AssociationReleased fires with the
                    // exception response as its APDU; ApplicationContext and DlmsContext in the
                    // security context are cleared only by ProcessRLRE, not on this path.
                    StateMashineNextState(AssociationEvent.AssociationReleased, exceptionResponse);
                    return;
            }

            var errorText = string.Format("Received ExceptionResponse: ({0}, {1})",
                exceptionResponse.AStateError, exceptionResponse.AServiceError);
            RaiseError(new ErrorArgs<TServerReference>(_serverReference, exceptionResponse, errorText));
        }

        /// <summary>
        /// Same state-based reading as ProcessExceptionResponse, except that the already-open case
        /// checks only for high authentication, not for dedicated keys.
        /// </summary>
        private void ProcessConfirmedServiceError(CosemConfirmedServiceErrorApdu confirmedServiceError)
        {
            if ((_stateMashine.CurrentState == AssociationState.WaitingForAARE) 
                && !SecurityContextHelper.IsAuthenticationLevelHigh(_securityContext.AuthenticationLevel))
            {
                _logger.WriteInfo("Application association already opened");
                StateMashineNextState(AssociationEvent.AssociationAlreadyOpened, confirmedServiceError);
                return;
            }
            if (_stateMashine.CurrentState == AssociationState.WaitingForRLRE)
            {
                _logger.WriteInfo("Application association close error");
                StateMashineNextState(AssociationEvent.AssociationReleased, confirmedServiceError);
                return;
            }

            var errorText = string.Format("Received ConfirmedServiceError: ({0}, {1}, {2})",
                confirmedServiceError.ErrorReason, confirmedServiceError.ErrorType, confirmedServiceError.Value);
            RaiseError(new ErrorArgs<TServerReference>(_serverReference, confirmedServiceError, errorText));
        }


        /// <summary>
        /// The flag is cleared before handlers run, so a handler may start the next release at
        /// once; the machine stays in Opened.
        /// </summary>
        private void RaiseAssociationOpened(AssociationOpenedArgs<TServerReference> args)
        {
            IsInWorkingState = false;

            if (AssociationOpened == null)
            {
                _logger.WriteInfo("RaiseAssociationOpened called, but handlers not found for OnAssociated");
                return;
            }

            _logger.WriteInfo("Raising AssociationOpened: Apdu <{0}>",
                args.ResponseApdu != null ? args.ResponseApdu.Type.ToString() : "null");

            AssociationOpened(args);
        }

        /// <summary>
        /// Leaves the machine in Released and clears the flag first, so a handler may open again.
        /// </summary>
        private void RaiseAssociationReleased(AssociationRelisedArgs<TServerReference> args)
        {
            IsInWorkingState = false;

            if (AssociationReleased == null)
            {
                _logger.WriteInfo("RaiseAssociationRelised called, but handlers not found for AssociationReleased");
                return;
            }

            _logger.WriteInfo("Raising AssociationReleased: Apdu <{0}>",
                args.ResponseApdu != null ? args.ResponseApdu.Type.ToString() : "null");

            AssociationReleased(args);
        }

        private void RaiseAssociationRejected(AssociationRejectedArgs<TServerReference> args)
        {
            // A rejection also resets the machine, so the next OpenAssociation does not start from
            // AAREReceived.
            _stateMashine.Reset();
            IsInWorkingState = false;

            if (AssociationRejected == null)
            {
                _logger.WriteInfo("RaiseAssociationRejected called, but handlers not found for AssociationRejected");
                return;
            }

            _logger.WriteInfo("Raising AssociationRejected: Apdu <{0}>",
                args.ResponseApdu != null ? args.ResponseApdu.Type.ToString() : "null");

            AssociationRejected(args);
        }

        private void RaiseError(ErrorArgs<TServerReference> args)
        {
            // Failure paths that reach this method reset the machine and clear the flag even when
            // nobody handles Error, so a reported error does not leave the association in a
            // waiting state.
            _stateMashine.Reset();
            IsInWorkingState = false;

            if (Error == null)
            {
                _logger.WriteInfo("RaiseError called, but handlers not found for Error");
                return;
            }

            _logger.WriteInfo("Raising Error: Apdu <{0}>, Message {1}",
                args.ResponseApdu != null ? args.ResponseApdu.Type.ToString() : "null",
                args.Message);

            Error(args);
        }

        private void DataTransferChannelOnResponse(ResponseArgs<TServerReference> args)
        {
            // A reply tagged with another server reference raises Error on this association and
            // passes the channel's tag on; replies are then routed by APDU type.
            if (!args.ServerReference.Equals(_serverReference))
            {
                var errorText = string.Format("ServerReference ({0}) do not equals with base ({1}) on response", 
                    args.ServerReference, _serverReference);

                _logger.WriteError(errorText);
                RaiseError(new ErrorArgs<TServerReference>(_serverReference, args.Response, errorText, args.Tag));
                return;
            }

            if (args.Response == null)
            {
                // A null response cannot be routed by type, so it aborts the exchange through
                // Error.
                var errorText = string.Format("Received empty response from server {0}", args.ServerReference);
                _logger.WriteError(errorText);
                RaiseError(new ErrorArgs<TServerReference>(args.ServerReference, args.Response, errorText));
                return;
            }

            _logger.WriteInfo("Received <{0}> apdu from server {1}", args.Response.Type, args.ServerReference);
            switch (args.Response.Type)
            {
                case ApduType.OpenResponse:
                    ProcessOpenResponseApdu(args.Response);
                    break;
                case ApduType.ReleaseResponse:
                    ProcessReleaseResponseApdu(args.Response);
                    break;
                case ApduType.ActionResponse:
                case ApduType.GloActionResponse:
                    ProcessAssosiationLnResponse(args.Response);
                    break;
                case ApduType.ExceptionResponse:
                    ProcessExceptionResponse((ExceptionResponseApdu)args.Response);
                    break;
                case ApduType.ConfirmedServiceError:
                    ProcessConfirmedServiceError((CosemConfirmedServiceErrorApdu)args.Response);
                    break;
                // Notifications are logged and dropped without touching the machine or the flag,
                // so an exchange in progress continues.
                case ApduType.DataNotification:
                case ApduType.EventNotificationRequest:
                case ApduType.GloEventNotificationRequest:
                case ApduType.DedEventNotificationRequest:
                    // Unexpected notofications
                    _logger.WriteError("Received unexpected notofication. Notification is ignored");
                    break;
                default:
                    // Any other APDU type aborts the exchange through Error.
                    var errorText = string.Format("Received unexpected response: {0}", args.Response.GetType());
                    _logger.WriteError(errorText);
                    RaiseError(new ErrorArgs<TServerReference>(args.ServerReference, args.Response, errorText));
                    break;
            }
        }

        private void DataTransferChannelOnError(ErrorArgs<TServerReference> args)
        {
            // The channel's own args are passed on unchanged, after RaiseError resets the machine.
            _logger.WriteError("Received error from server: {0}", args.Message);
            RaiseError(args);
        }

        #region IDisposable

        public void Dispose()
        {
            // Disposing only detaches from the channel; the association's state and working flag
            // are not reset.
            Cleanup();
        }

        #endregion
    }
}
