/*
 * Adapts a general block transfer engine to the IDataTransferChannel<int> interface on top of a
 * TransportWrapper, with no ciphering. Outgoing APDUs go from SendRequest into the inherited
 * engine, whose OnSendRequest override writes them to the transport. Transport Response and Error
 * events are fed back into the engine, and its OnReceivedResponse and OnReceivedError overrides
 * raise this class's Response and Error with server reference 0. The unicast context is read only
 * to size APDUs and is swapped under a lock; Cleanup detaches the transport handlers added in the
 * constructor.
 */
using System;
using SelraNix;

using Add.BlockTransferCore;
using Add.BlockTransferCore.GBT;
using Add.Security.Dlms.ClientApplicationLayer;

namespace SoldeMex.RequestManager
{
	using TransportWrapperError = ErrorArgs<int>;

	internal class GeneralBlockTransfer : GeneralBlockTransferBase<int>, IDataTransferChannel<int>
	{
		private readonly TransportWrapper _transport;
		private readonly ILogger _logger;
		/// <summary>
		/// Used only by GetMaxApduSize; swapped through ChangeUnicastContext, which ignores null.
		/// </summary>
		private ISecurityContext _scUnicast;
		private readonly bool _useMaxBlockSizeFromAa;
		private readonly int _defaultMaxBlockSize;

		public event Action<ResponseArgs<int>> Response;
		public event Action<ErrorArgs<int>> Error;

		private readonly object _securityContextLock = new object();

		public GeneralBlockTransfer(TransportWrapper transport, ILogger logger,
			bool useMaxBlockSizeFromAa, int defaultMaxBlockSize, ISecurityContext scUnicast, 
			byte maxWindowSize)
			: base(maxWindowSize, new GbtRamStorage<int>(), true)
		{
			_transport = transport;
			_logger = logger;
			_useMaxBlockSizeFromAa = useMaxBlockSizeFromAa;
			_defaultMaxBlockSize = defaultMaxBlockSize;
			_scUnicast = scUnicast;

			_transport.Response += OnTransportResponse;
			_transport.Error += OnTransportError;
		}

		public void Cleanup()
		{
			_transport.Response -= OnTransportResponse;
			_transport.Error -= OnTransportError;
		}

		protected override int GetMaxApduSize(int deviceId)
		{
			lock ( _securityContextLock )
			{
				// The association's server max receive PDU size is used only when
				// _useMaxBlockSizeFromAa is set and a DLMS context exists; otherwise the
				// configured default.
				return !_useMaxBlockSizeFromAa || _scUnicast == null || _scUnicast.DlmsContext == null ?
					_defaultMaxBlockSize :
					_scUnicast.DlmsContext.ServerMaxReceivePduSize;
			}
		}

		public void ChangeUnicastContext(ISecurityContext securityContext)
		{
			if ( securityContext != null )
			{
				lock ( _securityContextLock )
				{
					_scUnicast = securityContext;
				}
			}
		}

		protected override void OnSendRequest(int deviceId, CosemApdu apdu, object cliTag)
		{
			_logger.WriteInfo("GBT: APDU to send: {0}", apdu);

			try
			{
				_transport.SendRequest(apdu, cliTag);
			}
			catch ( DataTransferChannelException ex )
			{
				_logger.WriteException(ex, "GBT: DataTransferChannelException");
				// Transport failures become BlockTransferException for the engine; SendRequest
				// maps any that reach it back to DataTransferChannelException.
				throw new BlockTransferException(ex.Message, ex);
			}
		}

		private void OnTransportResponse(ResponseArgs<int> e)
		{
			_logger.WriteInfo("GBT: Received from Transport: {0}", e.Response);

			// The transport's server reference and tag are passed through unchanged.
			ReceivedResponse(e.ServerReference, e.Response, e.Tag);
		}

		private void OnTransportError(TransportWrapperError e)
		{
			_logger.WriteError("GBT: Received error from Transport: {0}", e.Message);

			// Every transport error becomes OsIsNotWorking; the message is only logged.
			ReceivedError(e.ServerReference, BlockTransferErrors.OsIsNotWorking, e.Tag);
		}

		// IDataTransferChannel<int> Members

		public void SendRequest(CosemApdu apdu, object tag)
		{
			_logger.WriteInfo("GBT: SendToDevice {0} ClientId = {1}, {2}", apdu, _transport.ClientId, tag);

			try
			{
				// Calls the inherited three-argument overload with device 0, not this method
				// again.
				SendRequest(0, apdu, tag);
			}
			catch ( BlockTransferException ex )
			{
				_logger.WriteException(ex, "GBT: BlockTransferException");
				throw new DataTransferChannelException(ex.Message, ex);
			}
		}

		protected override void OnReceivedError(int deviceId, Enum errorCode, object srvTag)
		{
			Action<ErrorArgs<int>> error = Error;
			if ( error != null )
			{
				error(new ErrorArgs<int>(0, errorCode.ToString(), srvTag));
			}
		}

		protected override void OnReceivedResponse(int deviceId, CosemApdu apdu, object srvTag)
		{
			Action<ResponseArgs<int>> response = Response;
			if ( response != null )
			{
				response(new ResponseArgs<int>(0, apdu, srvTag));
			}
		}
	}
}
