/*
 * Sits between the block-transfer base class and a lower data channel, ciphering outgoing APDUs
 * with the unicast or broadcast security context and deciphering incoming ones with the unicast
 * context. Outgoing, SendRequest passes the APDU to the inherited Send, and the DoSend override
 * ciphers each APDU the base hands it and writes it to the channel. Incoming, channel Response and
 * Error events go through OnChannelResponse and OnChannelError into the base ReceivedData and
 * ReceivedError, and the DoReceived and DoError overrides raise this object's own AutoData,
 * Response and Error events. Both contexts and the ciphering state share one lock, and Cleanup
 * detaches the handlers the constructor attached.
 */
using System;
using SelraNix;

using Add.BlockTransferCore;
using Add.BlockTransferCore.SSBT;
using Add.Security.Dlms.ClientApplicationLayer;
using Conformance = SelraNix.CosemInitiateConformanceFlags;

namespace SoldeMex.RequestManager
{
	internal class CipheringBlockTransfer : BlockTransferBase, IDataTransferChannel<int>
	{

		/// <summary>
		/// Unicast context: ciphers non-broadcast requests, deciphers every response and sizes
		/// blocks; replaced only through ChangeUnicastContext.
		/// </summary>
		private ISecurityContext _scUnicast;
		/// <summary>
		/// Broadcast context, fixed at construction and used only for requests whose RequestParams
		/// has IsBroadcast set.
		/// </summary>
		private ISecurityContext _scBroadcast;
		/// <summary>
		/// Serialises ciphering, deciphering and block sizing against a context swap in
		/// ChangeUnicastContext.
		/// </summary>
		private readonly object _securityContextLock = new object();
		private readonly TransportWrapper _transport;
		private readonly IDataTransferChannel<int> _channel;
		private readonly ILogger _logger;
		private ApduEncryptor _apduEncryptor;
		private readonly bool _useMaxBlockSizeFromAa;
		private readonly int _defaultMaxBlockSize;
		private readonly BlockTransferMode _howToSendLongData;
		/// <summary>
		/// Incremented before each SendRequest, so the first request id is 1.
		/// </summary>
		private uint _requestId;

		public CipheringBlockTransfer(ISecurityContext scUnicast, ISecurityContext scBroadcast,
			TransportWrapper transport, IDataTransferChannel<int> channel, ILogger logger,
			bool useMaxBlockSizeFromAa, int defaultMaxBlockSize, BlockTransferMode howToSendLongData)
			: base( new BlockTransferRamStorage(false) )
		{
			_transport = transport;
			_channel = channel;
			_logger = logger;
			_useMaxBlockSizeFromAa = useMaxBlockSizeFromAa;
			_defaultMaxBlockSize = defaultMaxBlockSize;

			_scUnicast = scUnicast;
			_scBroadcast = scBroadcast;
			_apduEncryptor = new ApduEncryptor();
			_howToSendLongData = howToSendLongData;

			_channel.Response += OnChannelResponse;
			_channel.Error += OnChannelError;
		}

		public void Cleanup()
		{
			_channel.Response -= OnChannelResponse;
			_channel.Error -= OnChannelError;
		}

		protected override void DoSend(int device, int client, InvokeIdAndPriority invokeId, CosemApdu apdu, object tag)
		{
			// A missing or non-RequestParams tag is replaced by RequestParams(false, false, true);
			// incoming responses get the same default.
			RequestParams reqParams = tag as RequestParams ?? new RequestParams(false, false, true);

			_logger.WriteInfo("BT: Plain APDU to send: {0}", apdu);

			// Ciphering runs under the lock so the context cannot change mid-operation; a null
			// context for the chosen kind sends the APDU unciphered.
			lock ( _securityContextLock )
			{
				ISecurityContext sec = reqParams.IsBroadcast ? _scBroadcast : _scUnicast;
				if ( sec != null )
				{
					try
					{
						apdu = _apduEncryptor.Encrypt(apdu, sec, reqParams.IsBroadcast);
					}
					catch ( EncryptionException ex )
					{
						_logger.WriteException(ex, "BT: EncryptionException");
						// Cipher and channel failures are rethrown as BlockTransferException;
						// SendRequest converts any that reach it back to
						// DataTransferChannelException.
						throw new BlockTransferException(ex.Message, ex);
					}
				}
			}

			_logger.WriteInfo("BT: Encrypted APDU to send: {0}", apdu);

			try
			{
				_channel.SendRequest(apdu, reqParams);
			}
			catch ( DataTransferChannelException ex )
			{
				_logger.WriteException(ex, "BT: DataTransferChannelException");
				throw new BlockTransferException(ex.Message, ex);
			}
		}

		private void OnChannelResponse(ResponseArgs<int> obj)
		{
			_logger.WriteInfo("BT: Received from Transport: {0}", obj.Response);

			// Responses are always deciphered with the unicast context, even for broadcast
			// requests; with no unicast context or a null APDU the response passes through
			// unchanged.
			RequestParams reqParams = obj.Tag as RequestParams ?? new RequestParams(false, false, true);
			CosemApdu apdu = obj.Response;
			lock ( _securityContextLock )
			{
				if ( ( _scUnicast != null ) && ( apdu != null ) )
				{
					if ( apdu.Type == ApduType.GloEventNotificationRequest )
					{
						// Ciphered event notifications are dropped unless the unicast context's
						// client id is 1.
						if ( _scUnicast.ClientId != 1 )
						{
							_logger.WriteInfo("BT: GloEventNotificationRequest ignored");
							return;
						}
					}

					try
					{
						apdu = _apduEncryptor.Decrypt(apdu, _scUnicast, null);
						_logger.WriteInfo("BT: Plain APDU: {0}", apdu);
					}
					catch ( EncryptionException ex )
					{
						_logger.WriteException(ex, "BT: EncryptionException");
						// A decipher failure is reported as a channel error, without the request
						// tag, and no data is delivered.
						OnChannelError(new ErrorArgs<int>(0, ex.Message));
						return;
					}
				}
			}
			// Device is always 0 and the client id comes from the transport.
			ReceivedData(0, _transport.ClientId, apdu, DateTime.UtcNow, reqParams);
		}

		private void OnChannelError(ErrorArgs<int> obj)
		{
			_logger.WriteError("BT: Received error from Transport: {0}", obj.Message);
			// Every channel error is mapped to BlockTransferErrors.OsIsNotWorking; the original
			// message is only logged.
			ReceivedError(0, _transport.ClientId, BlockTransferErrors.OsIsNotWorking, DateTime.UtcNow, obj.Tag);
		}

		#region IDataTransferChannel<int> Members

		public event Action<ResponseArgs<int>> AutoData;
		public event Action<ResponseArgs<int>> Response;
		public event Action<ErrorArgs<int>> Error;

		public void SendRequest(CosemApdu apdu, object tag)
		{
			_logger.WriteInfo("BT: SendToDevice {0} ClientId = {1}, {2}", apdu, _transport.ClientId, tag);

			try
			{
				// Uses the same device 0 and transport client id that OnChannelResponse reports.
				Send(0, _transport.ClientId, apdu, ++_requestId, false, tag);
			}
			catch ( BlockTransferException ex )
			{
				_logger.WriteException(ex, "BT: BlockTransferException");
				throw new DataTransferChannelException(ex.Message, ex);
			}
		}

		protected override void DoReceived(int device, int client, CosemApdu apdu, DateTime? responseTime, object tag)
		{
			// Is it an auto data?
			if ( apdu != null && ( apdu.Type == ApduType.EventNotificationRequest || apdu.Type == ApduType.DataNotification ) )
			{
				// Event notifications and data notifications go to AutoData with fresh
				// RequestParams(false, false, false), dropping the received tag; everything else,
				// including a null APDU, goes to Response with the tag.
				Action<ResponseArgs<int>> autoData = AutoData;
				if ( autoData != null )
				{
					autoData(new ResponseArgs<int>(0, apdu, new RequestParams(false, false, false)));
				}
			}
			else
			{
				Action<ResponseArgs<int>> response = Response;
				if ( response != null )
				{
					response(new ResponseArgs<int>(0, apdu, tag));
				}
			}
		}

		protected override void DoError(int device, int client, Enum errorCode, DateTime? responseTime, object tag)
		{
			Action<ErrorArgs<int>> error = Error;
			if ( error != null )
			{
				// The error code enum is passed on as its name string.
				error(new ErrorArgs<int>(0, errorCode.ToString(), tag));
			}
		}

		#endregion

		protected override int GetMaxBlockSizeForDevice(int device, int client, CosemApdu apdu, object tag)
		{
			lock ( _securityContextLock )
			{
				int maxBlockSize;
				switch ( _howToSendLongData )
				{
					// Limited size when there is no DLMS context, when any service-specific block
					// transfer bit was negotiated, or when general block transfer was not; only
					// general without service-specific gives int.MaxValue.
					case BlockTransferMode.DefaultServiceSpecificBlockTransfer:
						if ( ( _scUnicast == null ) || ( _scUnicast.DlmsContext == null ) ||
						     ( _scUnicast.DlmsContext.NegotiatedConformance & ( Conformance.BlockTransferWithGetOrRead | Conformance.BlockTransferWithSetOrWrite | Conformance.BlockTransferWithAction ) ) != Conformance.None ||
						     ( _scUnicast.DlmsContext.NegotiatedConformance & Conformance.GeneralBlockTransfer ) == Conformance.None )
						{
							// The limited size is the association's server max receive PDU size
							// when _useMaxBlockSizeFromAa is set and a DLMS context exists,
							// otherwise the configured default.
							maxBlockSize = !_useMaxBlockSizeFromAa || _scUnicast == null || _scUnicast.DlmsContext == null ? _defaultMaxBlockSize : _scUnicast.DlmsContext.ServerMaxReceivePduSize;
						}
						else
						{
							maxBlockSize = int.MaxValue;
						}
						break;
					// Mirror of the case above: int.MaxValue unless service-specific block
					// transfer was negotiated without general block transfer, which selects the
					// limited size.
					case BlockTransferMode.DefaultGeneralBlockTransfer:
						if ( ( _scUnicast == null ) || ( _scUnicast.DlmsContext == null ) ||
						     ( _scUnicast.DlmsContext.NegotiatedConformance & Conformance.GeneralBlockTransfer ) != Conformance.None ||
						     ( _scUnicast.DlmsContext.NegotiatedConformance & ( Conformance.BlockTransferWithGetOrRead | Conformance.BlockTransferWithSetOrWrite | Conformance.BlockTransferWithAction ) ) == Conformance.None )
						{
							maxBlockSize = int.MaxValue;
						}
						else
						{
							maxBlockSize = !_useMaxBlockSizeFromAa || _scUnicast == null || _scUnicast.DlmsContext == null ? _defaultMaxBlockSize : _scUnicast.DlmsContext.ServerMaxReceivePduSize;
						}
						break;
					case BlockTransferMode.ForceServiceSpecificBlockTransfer:
						maxBlockSize = !_useMaxBlockSizeFromAa || _scUnicast == null || _scUnicast.DlmsContext == null ? _defaultMaxBlockSize : _scUnicast.DlmsContext.ServerMaxReceivePduSize;
						break;
					case BlockTransferMode.ForceGeneralBlockTransfer:
						maxBlockSize = int.MaxValue;
						break;
					default:
					// An undefined enum value throws; every defined mode assigns maxBlockSize.
					throw new InvalidOperationException("Invalid BlockTransferMode");
				}
				// Security overhead is deducted only from a limited size with a unicast context;
				// int.MaxValue is returned as is.
				if ( ( _scUnicast != null ) && ( maxBlockSize != int.MaxValue ) )
				{
					if ( (_scUnicast.SecurityPolicy & ( SecurityPolicy.DigitallySignedRequest | SecurityPolicy.DigitallySignedResponse )) != SecurityPolicy.None )
					{
						throw new NotImplementedException("SecurityPolicy.DigitallySigned not supported");
					}

					if ( ( _scUnicast.SecurityPolicy & ( SecurityPolicy.Authenticated | SecurityPolicy.AuthenticatedRequest ) ) != SecurityPolicy.None ||
						( _scUnicast.SecurityPolicy & ( SecurityPolicy.Encrypted | SecurityPolicy.EncryptedRequest ) ) != SecurityPolicy.None )
					{
						// Authenticated or encrypted: 2 bytes are removed, plus the byte count
						// AxdrHelper.GetByteLength gives for sizes of 128 or more.
						maxBlockSize -= 2;
						if ( maxBlockSize >= 128 )
						{
							maxBlockSize -= AxdrHelper.GetByteLength((ulong)maxBlockSize);
						}
					}
					if ( ( _scUnicast.SecurityPolicy & ( SecurityPolicy.Authenticated | SecurityPolicy.AuthenticatedRequest ) ) != SecurityPolicy.None )
					{
						// Authentication costs 17 more bytes, encryption alone 5. Example: 100
						// gives 100-2=98, under 128 so no length bytes, then 98-17=81
						// authenticated or 98-5=93 encrypted only.
						maxBlockSize -= 17;
					}
					else if ( ( _scUnicast.SecurityPolicy & ( SecurityPolicy.Encrypted | SecurityPolicy.EncryptedRequest ) ) != SecurityPolicy.None )
					{
						maxBlockSize -= 5;
					}

					if ( maxBlockSize < 0 )
					{
						// Clamped so a very small limit never yields a negative size.
						maxBlockSize = 0;
					}
				}

				return maxBlockSize;
			}
		}

		public void ChangeUnicastContext(ISecurityContext securityContext)
		{
			// A null context is ignored, so the current one stays in place.
			if ( securityContext != null )
			{
				lock ( _securityContextLock )
				{
					_scUnicast = securityContext;
				}
			}
		}
	}
}
