/*
 * Implements an abstract HDLC-framed transport that sits between a client, which hands it request
 * bytes and gets responses and notifications back through events, a link-layer object that frames
 * traffic and calls back into this class, and a physical layer that subclasses supply through
 * abstract methods. BeginConnect starts one worker thread per session. In client modes the thread
 * connects the physical link, builds and connects the link layer, then loops on wait handles for
 * send, ping, notification and client-ID change requests. In server mode it runs a polling
 * listener loop instead. Caller threads and link-layer callbacks share state under one lock and
 * wake the worker through events. Teardown runs in a fixed order: link disconnect and
 * confirmation, link-layer cleanup, physical disconnect, a final empty response if a request is
 * still open, then the Disconnected event.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using SelraNix;
using SelraNix.Model;
using Add.CsdModem;
using Add.DevTypeRef;
using Add.HDLC.DLLayerCore;
using Add.InterfacesEx;
using Add.Utilities;

namespace SoldeMex.Iec6205646Transport
{
	/// <summary>
	/// Протокол IEC 62056-46 (HDLC framing mechanism)
	/// </summary>
	public abstract partial class Iec6205646TransportBase : MarshalByRefObject, ITransportEx, ITransportEx2, IMultiClientTransport
	{
		/// <summary>
		/// Pause of 2.5 seconds that ChangeClientId sleeps between releasing the old link and
		/// building a new one.
		/// </summary>
		private readonly TimeSpan _changeClientPause = new TimeSpan(0, 0, 0, 2, 500);

		protected Iec6205646TransportBase(TransportConfigBase transportConfiguration)
		{
			TransportConfiguration = transportConfiguration;
		}
		
		/// <summary>
		/// Returns null before ConnectShort has built a link layer and after Disconnect or
		/// ListenerThread has released it, so every caller checks for null.
		/// </summary>
		internal DlLayer GetDlLayer()
		{
			lock (_lock)
			{
				return _dlLayer;
			}
		}

		public virtual string Name
		{
			get { return "IEC 62056-46"; }
		}

		public object Config
		{
			get { return TransportConfiguration; }
			set { TransportConfiguration = (TransportConfigBase) value; }
		}

		/// <summary>
		/// Начать подключение к устройству
		/// </summary>
		public void BeginConnect(TransportFlags flags, WaitHandle stopEvent)
		{
			_stopClientEvt = stopEvent;
			BeginConnect(flags);
		}

		/// <summary>
		/// Начать подключение к устройству
		/// </summary>
		public void BeginConnect(TransportFlags flags)
		{
			// A new session may start only from Disconnected; calling this while a worker thread
			// is still running throws.
			lock (_lock)
			{
				if (_state != State.Disconnected)
				{
					throw new InvalidOperationException("Not disconnected");
				}
				// Clears any open-request flag left from an earlier session, so Disconnect does
				// not send that session's client a spurious empty response.
				_clientRequestIsPresent = false;
				LogInfo("BeginConnect");
				Flags = flags;
				// Resets every event, including the manual-reset _disconnectEvt, so a disconnect
				// signalled in the previous session does not end the new thread at once.
				ClearEvents();
			}

			// Client and Client_NiceLayer both use ThreadProc; only Server uses the listener loop,
			// and any other mode throws before a thread is created.
			switch (TransportConfiguration._mode)
			{
				case TransportMode.Client:
				case TransportMode.Client_NiceLayer:		// async mode
					_thread = new Thread(ThreadProc);
					break;

				case TransportMode.Server:					// server
					_thread = new Thread(ListenerThread);
					break;

				default:
					throw new NotSupportedException(String.Format("Mode {0} not supported", TransportConfiguration._mode));
			}

			_thread.Start();
		}

		/// <summary>
		/// Resets all eight events; every shown caller holds _lock while calling it.
		/// </summary>
		private void ClearEvents()
		{
			LogDebug("ClearEvents");
			_stopWaitEvt.Reset();
			_sendEvt.Reset();
			_receiveEvt.Reset();
			_disconnectEvt.Reset();
			_pingNeedEvt.Reset();
			_pingCompleteEvt.Reset();
			_notificationEvt.Reset();
			_clientIdChangedEvt.Reset();
		}

		/// <summary>
		/// Отключиться от устройства
		/// </summary>
		public void BeginDisconnect()
		{
			LogInfo("BeginDisconnect");

			lock (_lock)
			{
				// Dropping pending send, ping and notification signals before setting disconnect
				// means the worker's next wait wakes only for the disconnect. A send that is
				// cleared this way is answered with an empty response after the loop ends.
				ClearEvents();
				_disconnectEvt.Set();
			}
		}

		/// <summary>
		/// Only one request slot exists, so a second call made before the worker takes the buffer
		/// replaces the first. Each call defaults to a confirmed send and cancels a pending ping,
		/// because client traffic takes the ping's place.
		/// </summary>
		public void Send(byte[] data, bool priority)
		{
			LogInfo("Received from client {0}", BitConverter.ToString(data));
			lock (_lock)
			{
				_sendBuffer = data;
				_sendPriority = priority;
				_sendConfirmed = true;
				_clientRequestIsPresent = true;
				_pingNeedEvt.Reset();
				_sendEvt.Set();
			}
		}

		/// <summary>
		/// Отправить данные; неподтверждаемые уходят UI-кадром без ожидания ответа
		/// </summary>
		public void Send(byte[] data, bool priority, bool isBroadcast, bool isConfirmed)
		{
			// The lock is re-entrant, so the nested Send runs inside it and the worker cannot read
			// the default confirmed flag before this call overrides it.
			lock (_lock)
			{
				Send(data, priority);
				_sendConfirmed = isConfirmed;
			}
		}

		/// <summary>
		/// Отправить данные на устройство и дождаться от него ответа
		/// </summary>
		protected byte[] SendAndWait(byte[] buffer)
		{
			// Synchronous path that bypasses the worker loop. It returns null when no link exists,
			// on disconnect, or on a non-Ok result, and it throws TransportException when the
			// buffer exceeds the link's maximum message size.
			LogInfo("Send to deice {0}", BitConverter.ToString(buffer));

			DlLayer dlLayer = GetDlLayer();
			if (dlLayer == null)
			{
				return null;
			}

			int maxSize = dlLayer.GetMaxMessageSize();

			if (buffer.Length > maxSize)
			{
				string text = String.Format("Data to long. Max block size is {0} bytes", maxSize);

				LogWarning(text);
				throw new TransportException(text);
			}

			dlLayer.DataRequest(buffer);

			// WaitAny reports the lowest signalled index, so a disconnect wins even if a response
			// arrived at the same moment.
			if (WaitHandle.WaitAny(new WaitHandle[] {_disconnectEvt, _receiveEvt}) == 0)
			{
				return null;
			}

			byte[] data = null;
			DataIndicationResult result = DataIndicationResult.ResultIsInvalid;

			lock (_lock)
			{
				// Takes only the first non-notification entry and leaves queued notifications for
				// ProcessReceived.
				for (int i = 0; i < _received.Count; i++)
				{
					if (_received[i].Kind != DataKind.Notification)
					{
						data = _received[i].Buffer;
						result = _received[i].Result;
						_received.RemoveAt(i);
						break;
					}
				}
			}

			if (result != DataIndicationResult.Ok)
			{
				LogError("Set mode error {0}", result);
				return null;
			}

			return data;
		}

		public int GetTimeout()
		{
			// Truncates to whole seconds: the default one-minute application timeout gives 60.
			return (int)DlApplicationTimeout.TotalSeconds;
		}

		/// <summary>
		/// Установлено соединение со счетчиком
		/// </summary>
		public event EventHandler<OnConnectedEventArgs> Connected;

		/// <summary>
		/// Разорвано соединение с устройством
		/// </summary>
		public event EventHandler<OnDisconnectedEventArgs> Disconnected;

		/// <summary>
		/// Получено уведомление от устройства
		/// </summary>
		public event EventHandler<OnReceivedEventArgs> Received;

		public event EventHandler<OnErrorEventArgs> Error;

		public event EventHandler<OnMessageEventArgs> Message;

		public event EventHandler<EventArgs> ConfigChanged;

		public event EventHandler<OnMessageEventArgs> DeviceId;
		
		public ulong? DeviceSerialFilter
		{
			get { return TransportConfiguration.DeviceSerialFilter; }
		}

		/// <summary>
		/// ClientId клиента.
		/// </summary>
		public int ClientId
		{
			get
			{
				lock (_lock)
				{
					return _currentClientId;
				}
			}
			set
			{
				lock (_lock)
				{
					// The value is cast to a byte, so 0x110 is stored as 0x10. The event fires
					// only when the byte actually changes, but the 100 ms sleep below runs on
					// every set.
					LogDebug("ClientId changed {0} -> {1}", _currentClientId, (byte)value);
					if (_currentClientId != (byte)value)
					{
						_currentClientId = (byte)value;
						_clientIdChangedEvt.Set();
					}
				}
				Thread.Sleep(100);
			}
		}
		
		protected virtual void OnConnected()
		{
			// The default passes DevType.NullValue; subclasses may override this to supply a real
			// device type.
			DoOnConnected(new OnConnectedEventArgs(DevType.NullValue));
		}

		/// <summary>
		/// Установление соединения
		/// </summary>
		protected void DoOnConnected(OnConnectedEventArgs args)
		{
			// A handler exception is logged and rethrown. Inside Connect it reaches ThreadProc's
			// general catch and ends the worker thread.
			if (Connected != null)
			{
				try
				{
					Connected(this, args);
				}
				catch (Exception ex)
				{
					LogException(ex, "Do OnConnected Error");
					throw;
				}
			}
		}

		private void OnDisconnected()
		{
			if (Disconnected != null)
			{
				Disconnected(this, new OnDisconnectedEventArgs());
			}
		}

		private void OnReceived(byte[] data, bool priority, DataKind kind)
		{
			// A response closes the open client request, so Disconnect and the end of ThreadProc
			// do not send a second empty response for it.
			lock (_lock)
			{
				if (kind == DataKind.Response)
				{
					_clientRequestIsPresent = false;
				}
			}

			if (Received != null)
			{
				LogInfo("Send to client {0} {1}", kind, BitConverter.ToString(data));

				// Unlike connect handlers, exceptions from receive handlers are logged and
				// swallowed, so the worker keeps running.
				try
				{
					Received(this, new OnReceivedEventArgs(data, priority, kind));
				}
				catch (Exception ex)
				{
					LogException(ex, "Client receive exception");
				}
			}
		}

		protected void OnMessage(string format, params object[] args)
		{
			if (Message != null)
			{
				Message(this, new OnMessageEventArgs(string.Format(format, args)));
			}
		}


		#region Логгирование -------------------------------------------------------------

		protected internal virtual void LogDebug(string format, params object[] args)
		{
		}

		protected internal virtual void LogInfo(string format, params object[] args)
		{
		}

		protected internal virtual void LogWarning(string format, params object[] args)
		{
		}

		protected internal virtual void LogError(string format, params object[] args)
		{
		}

		protected internal virtual void LogException(Exception ex, string format, params object[] args)
		{
		}

		protected internal virtual void DlLogDebug(string format, params object[] args)
		{
		}

		protected internal virtual void DlLogInfo(string format, params object[] args)
		{
		}

		protected internal virtual void DlLogWarning(string format, params object[] args)
		{
		}

		protected internal virtual void DlLogError(string format, params object[] args)
		{
		}

		protected internal virtual void DlLogException(Exception ex, string format, params object[] args)
		{
		}

		#endregion

		#region VDlListener ---------------------------------------------------------------
		
		/// <summary>
		/// Сработал неактивный таймаут
		/// </summary>
		public void DlInactivity()
		{
			// Sets the manual-reset disconnect event without the lock; the worker loop sees it at
			// index 0 and tears the session down.
			LogWarning("DL inactivity. Disconnect");
			_disconnectEvt.Set();
		}

		/// <summary>
		/// Сработал активный таймаут
		/// </summary>
		public void DlTransferInactivity()
		{
			LogWarning("DL transfer inactivity");
			// Wakes the worker loop at index 2 so it pings the device.
			_pingNeedEvt.Set();
		}

		/// <summary>
		/// Обработка результатов соединения с устройством
		/// </summary>
		public void DlConnectConfirm(ConnectResult result)
		{
			// Records the outcome before signalling _stopWaitEvt, which ConnectShort waits on and
			// then reads _state.
			lock (_lock)
			{
				if (result != ConnectResult.Ok)
				{
					LogError("Dl connect error {0}.", result);
					_state = State.Disconnected;
				}
				else
				{
					LogInfo("DL connect ok");
					_state = State.Connected;
				}
				_stopWaitEvt.Set();
			}
		}

		/// <summary>
		/// Установление/восстановление соединения
		/// </summary>
		public void DlDisconnectConfirm(DisconnectResult result)
		{
			// The state becomes Disconnected whatever the result, so the unbounded wait in
			// Disconnect always returns.
			lock (_lock)
			{
				if (result != DisconnectResult.Ok)
				{
					LogError("DL disconnect error {0}", result);
				}
				else
				{
					LogInfo("DL disconnect ok");
				}
				_state = State.Disconnected;
				_stopWaitEvt.Set();
			}
		}

		public void DlDisconnectIndication(DisconnectIndicationReason reason)
		{
			// Sets both events so whichever wait is pending, a connect, disconnect, send or ping
			// wait, returns.
			lock (_lock)
			{
				LogError("DL disconnect: {0}", reason);
				_state = State.Disconnected;
				_disconnectEvt.Set();
				_stopWaitEvt.Set();
			}
		}

		public void DlDataIndication(DataIndicationResult result, DataIndicationReason reason, byte[] data)
		{
			try
			{
				LogInfo(
					"Receive from device {0} {1} {2}",
					reason, result, data == null ? String.Empty : BitConverter.ToString(data));

				// Notifications with a failed result or no data are dropped. Responses are queued
				// even when failed or null so the waiter still learns the result. Exceptions are
				// logged here and never passed back into the link layer.
				switch (reason)
				{
					case DataIndicationReason.Ping:
						lock (_lock)
						{
							_pingResult = result;
						}
						_pingCompleteEvt.Set();
						break;

					case DataIndicationReason.Notification:
						if (result == DataIndicationResult.Ok && data != null)
						{
							lock (_lock)
							{
								_received.Add(new ReceivedData(DataKind.Notification, data, result));
							}
							_notificationEvt.Set();
						}
						break;

					case DataIndicationReason.Response:
						lock (_lock)
						{
							_received.Add(new ReceivedData(DataKind.Response, data, result));
						}
						_receiveEvt.Set();
						break;
				}
			} 
			catch (Exception ex)
			{
				LogException(ex, "DlDataIndication exception");
			}
		}

		#endregion

		#region VPhListener ---------------------------------------------------------------

		public void DlPhDataRequest(IList<byte> data)
		{
			try
			{
				// Timeout, invalid-operation, IO and access write faults are reported to the link
				// layer as a physical abort. Any other exception is logged and rethrown, and a
				// NullReferenceException rethrown this way is then swallowed by the outer catch.
				try
				{
					PhDataRequest(data);
				}
				catch (TimeoutException tex)
				{
					LogException(tex, "Serial port write timeout");
					DlLayer dlLayer = GetDlLayer();
					if (dlLayer != null)
					{
						dlLayer.PhAbortIndication();
					}
				}
				catch (InvalidOperationException ioex)
				{
					LogException(ioex, "Serial port write exception");
					DlLayer dlLayer = GetDlLayer();
					if (dlLayer != null)
					{
						dlLayer.PhAbortIndication();
					}
				}
				catch (IOException ioex)
				{
					LogException(ioex, "Serial port write exception");
					DlLayer dlLayer = GetDlLayer();
					if (dlLayer != null)
					{
						dlLayer.PhAbortIndication();
					}
				}
				catch (UnauthorizedAccessException ex)
				{
					LogException(ex, "Serial port write exception");
					DlLayer dlLayer = GetDlLayer();
					if (dlLayer != null)
					{
						dlLayer.PhAbortIndication();
					}
				}
				catch (Exception ex)
				{
					LogException(ex, "Serial port write unhandled exception");
					throw;
				}
			}
			catch (NullReferenceException)
			{
				// DlPhDataRequest вызван после рассоединения.
				// При этом PhAbortIndication не вызывается. (уже смысла нет)
			}
		}

		public void PhDataIndication(byte[] data)
		{
			// Incoming bytes are discarded when no link layer exists.
			DlLayer dlLayer = GetDlLayer();
			if (dlLayer != null)
			{
				dlLayer.PhDataIndication(data);
			}
		} 
		#endregion

		#region Thread --------------------------------------------------------------------

		private void ThreadProc()
		{
			// Each session starts with an empty send slot and a fresh receive queue.
			lock (_lock)
			{
				_sendBuffer = null;
				_received = new List<ReceivedData>();
			}

			try
			{
				if (!Connect())
				{
					Disconnect();
					return;
				}

				while (true)
				{
					// Index order sets priority: disconnect first, then send, ping, notification
					// and client-ID change. Any exit path falls through to Disconnect below.
					int evt = WaitHandle.WaitAny(new WaitHandle[]
					{
						_disconnectEvt, 
						_sendEvt,
						_pingNeedEvt, 
						_notificationEvt, 
						_clientIdChangedEvt,
					});

					bool bExit = false;
					switch (evt)
					{
						case 1:
							Send();
							break;

						case 2:
							Ping();
							break;

						case 3:
							// The end-of-notifications result is ignored here; only ReadEvents
							// acts on it.
							ProcessReceived(false);
							break;

						case 4:
							if (!ChangeClientId())
							{
								bExit = true;
							}
							break;

						default:
							bExit = true;
							break;
					}

					if (bExit)
					{
						break;
					}
				}

				bool sendResponse = false;
				bool responsePriority;

				// A request stored but never taken by Send, for example one cleared by
				// BeginDisconnect, is answered with an empty response. That clears the
				// open-request flag, so Disconnect does not answer it again.
				lock (_lock)
				{
					responsePriority = _sendPriority;
					if (_sendBuffer != null)
					{
						sendResponse = true;
					}
				}

				if(sendResponse)
				{
					OnReceived(new byte[0], responsePriority, DataKind.Response);
				}

				Disconnect();
			}
			catch (ThreadInterruptedException)
			{
				// останов потока !!!
			}
			catch (Exception ex)
			{
				LogException(ex, "Unhandled exception");
				throw;
			}
			finally
			{
				// Leaves no stale buffer, queue entry or signal for the next BeginConnect.
				lock (_lock)
				{
					_sendBuffer = null;
					_received = new List<ReceivedData>();
					ClearEvents();
				}

				LogDebug("Thread stopped");
			}
		}

		private bool ConnectShort()
		{
			LogInfo("Start ConnectShort.");
			// PrepareConnect runs on every link build, including each client-ID change, not only
			// once per session.
			if (!PrepareConnect())
			{
				return false;
			}

			lock (_lock)
			{
				byte[] deviceAddress;

				// The configured device address is used when wrapping is disabled or the
				// optic-head flag is set; otherwise the fixed two-byte address is used. The client
				// address is the single byte _currentClientId, read under the lock.
				if (Iec21Wrapping == Iec21WrappingMode.Disabled || (Flags & TransportFlags.OpticHead) != 0)
				{
					deviceAddress = TransportConfiguration.MakeDeviceAddress();
				}
				else
				{
					deviceAddress = new byte[] { 0x01, 0x01 };
				}

				_dlLayer = new DlLayer(
					deviceAddress,
					new byte[] { _currentClientId },
					this)
					{
						TxMaxInfoLength = DlTxMaxInfoLength,
						RxMaxInfoLength = DlRxMaxInfoLength,
						TxWindowSize = DlTxWindowSize,
						RxWindowSize = DlRxWindowSize,
						MaxNumberOfRetries = DlMaxNumberOfRetries,
						TimeoutWaitResponse = DlTimeoutWaitResponse,
						TimeoutInactivity = DlTimeoutInactivity,
						TimeoutTransferInactivity = DlTimeoutTransferInactivity,
						DataNotReadyPause = DlDataNotReadyPause,
						ApplicationTimeout = DlApplicationTimeout
					};

				_dlLayer.Initialize();
			}

			// Non-blocking check, so a disconnect requested during setup stops before the link
			// connect starts.
			if (_disconnectEvt.WaitOne(TimeSpan.Zero, false))
			{
				LogInfo("Fault Connection.");
				return false;
			}

			OnMessage(MsgDlConnect);

			DlLayer dlLayer = GetDlLayer();
			if (dlLayer != null)
			{
				// Forces three retries for the connect attempt regardless of DlMaxNumberOfRetries.
				dlLayer.MaxNumberOfRetries = 3;
				dlLayer.Connect();
			}

			int evt = WaitHandle.WaitAny(new WaitHandle[] { _stopWaitEvt, _disconnectEvt});

			lock (_lock)
			{
				// Index 1 is the disconnect event, so a disconnect fails the attempt even if
				// DlConnectConfirm had already reported Ok.
				if (_state != State.Connected || 1 == evt)
				{
					LogInfo("Fault Connection.");
					return false;
				}
			}

			LogInfo("Connection succes.");

			return true;
		}

		private bool Connect()
		{
			// Order matters: the physical link comes first, then the link layer, then subclass
			// steps. Connected is set and reported only after all of them succeed.
			if (!PhConnect())
			{
				return false;
			}

			_stopWaitEvt.Reset();

			if (!ConnectShort())
			{
				Disconnect();
				return false;
			}

			if(!AdvConnectSteps())
			{
				Disconnect();
				return false;
			}

			lock (_lock)
			{
				_state = State.Connected;
			}
			OnConnected();

			return true;
		}

		private void Disconnect()
		{
			_stopWaitEvt.Reset();

			bool dlConnected;
			lock (_lock)
			{
				// Relies on the State ordering; only a session that reached Connected gets a
				// link-level disconnect.
				dlConnected = (_state >= State.Connected);
			}

			if (dlConnected)
			{
				LogInfo("DL disconnect");
				OnMessage(MsgDlDisconnect);
				DlLayer dlLayer = GetDlLayer();
				if (dlLayer != null)
				{
					dlLayer.Disconnect();
				}

				// Waits without a timeout for DlDisconnectConfirm or DlDisconnectIndication to
				// signal.
				_stopWaitEvt.WaitOne();
			}

			LogInfo("Release");
			OnMessage(MsgDlRelease);

			DlLayer oldDlLayer;
			lock (_lock)
			{
				oldDlLayer = _dlLayer;
				_dlLayer = null;
			}
			if (oldDlLayer != null)
			{
				oldDlLayer.Cleanup();	// вне _lock: поток очереди DL ждет _lock, держа блокировку очереди
			}

			// IO and invalid-operation faults from the physical disconnect are logged so teardown
			// continues; any other exception is logged and rethrown, which skips the Disconnected
			// event.
			try
			{
				LogInfo("PhDisconnect start");
				PhDisconnect();
				LogInfo("PhDisconnect complete");
			}
			catch (IOException ex)
			{
				LogError("PhDisconnect Exception: {0}", ex);
			}
			catch (InvalidOperationException ex)
			{
				LogError("PhDisconnect Exception: {0}", ex);
			}
			catch (Exception ex)
			{
				LogError("PhDisconnect Exception: {0}", ex);
				throw;
			}

			bool sendResponse;
			bool responsePriority;

			// The state is set before the final callbacks, so handlers of Disconnected may call
			// BeginConnect again.
			lock (_lock)
			{
				_state = State.Disconnected;
				responsePriority = _sendPriority;
				sendResponse = _clientRequestIsPresent;
			}

			if (sendResponse)
			{
				LogInfo("OnReceived start");
				OnReceived(new byte[0], responsePriority, DataKind.Response);
				LogInfo("OnReceived complete");
			}

			LogInfo("OnDisconnected start");
			OnDisconnected();
			LogInfo("OnDisconnected complete");
		}

		protected virtual bool AdvConnectSteps()
		{
			return true;
		}

		/// <summary>
		/// Переустановка DL-соединения для смены client-ID
		/// </summary>
		private bool ChangeClientId()
		{
			// Tears down only the link layer and keeps the physical connection. ConnectShort then
			// rebuilds the link with the new client byte; false ends the worker loop.
			LogDebug("Reconnect DL for change client-ID");
			LogInfo("DL disconnect");
			OnMessage(MsgDlDisconnect);

			DlLayer dlLayer = GetDlLayer();
			if (dlLayer != null)
			{
				dlLayer.Disconnect();
			}

			if (WaitHandle.WaitAny(new WaitHandle[] { _stopWaitEvt, _disconnectEvt }) == 1)
			{
				return false;
			}

			dlLayer = GetDlLayer();
			if (dlLayer != null)
			{
				// Cleanup runs without clearing _dlLayer; ConnectShort overwrites the field with
				// the new link.
				dlLayer.Cleanup();
			}

			TimeSpan pause = _changeClientPause;
			Thread.Sleep((int) pause.TotalMilliseconds);

			if (!ConnectShort())
			{
				return false;
			}

			lock (_lock)
			{
				_state = State.Connected;
			}

			return true;
		}

		private void Send()
		{
			LogInfo("Send to device {0}", BitConverter.ToString(_sendBuffer));

			bool priority;
			bool confirmed;
			byte[] buffer;
			DlLayer dlLayer;

			// Takes the request out of the single slot, so a later Send can fill it while this one
			// is in flight.
			lock (_lock)
			{
				dlLayer = GetDlLayer();
				priority = _sendPriority;
				confirmed = _sendConfirmed;
				buffer = _sendBuffer;
				_sendBuffer = null;
			}

			if (dlLayer != null)
			{
				int maxSize = dlLayer.GetMaxMessageSize();

				// Unlike SendAndWait, an oversize request does not throw; the client gets an empty
				// response instead.
				if (buffer.Length > maxSize)
				{
					string text = String.Format("Data to long. Max block size is {0} bytes", maxSize);

					LogError(text);
					OnReceived(new byte[0], priority, DataKind.Response);
					return;
				}
				// An unconfirmed request goes out as a UI frame and is answered at once with an
				// empty response, without waiting for the device.
				if (!confirmed)
				{
					dlLayer.UDataRequest(buffer);
					OnReceived(new byte[0], priority, DataKind.Response);
					return;
				}
				dlLayer.DataRequest(buffer);
			}

			while (true)
			{
				// адаптер может прислать пакет Notification до прихода отклика
				int evt = WaitHandle.WaitAny(new WaitHandle[] { _disconnectEvt, _receiveEvt, _notificationEvt });

				// A response delivers everything queued, notifications included, and ends the
				// send. A notification is delivered and the wait continues. A disconnect breaks
				// out to the empty response below.
				if (evt == 1)
				{
					ProcessReceived(priority);
					return;
				}

				if (evt == 2)
				{
					ProcessReceived(priority);
					continue;
				}

				break;
			}

			OnReceived(new byte[0], priority, DataKind.Response);
		}

		private void Ping()
		{
			LogInfo("Ping device");

			DlLayer dlLayer = GetDlLayer();
			if (dlLayer != null)
			{
				dlLayer.Ping();
			}

			while (true)
			{
				// Notifications arriving before the ping result are passed to the client and the
				// wait continues; a disconnect ends it with a warning.
				int evt = WaitHandle.WaitAny(new WaitHandle[] { _disconnectEvt, _pingCompleteEvt, _notificationEvt });

				switch (evt)
				{
					case 1: // Ping complete
						lock (_lock)
						{
							if (_pingResult == DataIndicationResult.Ok)
							{
								LogInfo("Ping complete");
							}
							else
							{
								LogWarning("Ping error");
							}
						}
						return;

					case 2: // Notification - продолжить ожидание
						ProcessReceived(false);
						continue;
				}

				break;
			}

			// пинг не выполнен
			LogWarning("Ping error");
		}

		//
		// return false, если получено пустое оповещение или оповещение General Information
		//
		private bool ProcessReceived(bool responsePriority)
		{
			List<ReceivedData> received;
			lock (_lock)
			{
				// Swapping the list under the lock lets link callbacks keep queueing while
				// handlers run outside it.
				received = _received;
				_received = new List<ReceivedData>();
			}

			bool moreNotifications = true;
			foreach (ReceivedData data in received)
			{

				if (data.Kind == DataKind.Notification)
				{
					// An empty notification, or one whose first byte is 0xD8, is not forwarded; it
					// only makes the method return false.
					if (data.Buffer == null || data.Buffer.Length == 0 || data.Buffer[0] == 0xD8)
					{
						moreNotifications = false;
						continue;
					}

					OnReceived(data.Buffer, false, DataKind.Notification);
				}
				else if (data.Result != DataIndicationResult.Ok)
				{
					OnReceived(new byte[0], responsePriority, DataKind.Response);
				}
				else if (data.Buffer != null)
				{
					OnReceived(data.Buffer, responsePriority, DataKind.Response);
				}
			}

			return moreNotifications;
		}
		#endregion

		protected virtual void ListenerStart()
		{
		}

		protected virtual void ListenerStop()
		{
		}

		protected virtual void ListenerTick()
		{
		}

		private void ListenerThread()
		{
			// The server loop polls ListenerTick every 100 ms until disconnect. Only
			// InvalidOperationException is turned into a message; other exceptions propagate after
			// the finally block has stopped the listener and raised Disconnected.
			try
			{
				try
				{
					ListenerStart();

					lock (_lock)
					{
						_state = State.Connected;
					}
					OnConnected();

					while (!_disconnectEvt.WaitOne(0))
					{
						ListenerTick();
						Thread.Sleep(100);
					}
				}
				catch (InvalidOperationException)
				{
					OnMessage(MsgListeningError);
				}
				finally
				{
					try
					{
						ListenerStop();
					}
					catch(Exception)
					{
						OnMessage(MsgListeningError);
					}

					lock (_lock)
					{
						_state = State.Disconnected;
					}
					OnDisconnected();
				}

				// Reached only when the loop ended without a propagating exception, so the link
				// layer is released only on that path.
				DlLayer oldDlLayer;
				lock (_lock)
				{
					oldDlLayer = _dlLayer;
					_dlLayer = null;
				}
				if (oldDlLayer != null)
				{
					oldDlLayer.Cleanup();	// вне _lock: поток очереди DL ждет _lock, держа блокировку очереди
				}
			}
			catch (ThreadInterruptedException)
			{
				// останов потока !!!
			}
			catch (ThreadAbortException)
			{
				LogWarning("Listener thread was aborted");
				// Cancels the abort so the thread ends quietly instead of rethrowing it at the end
				// of the catch block.
				Thread.ResetAbort();
			}
		}

		/// <summary>
		/// Announce event notifications
		/// </summary>
		protected void ReadEvents()
		{
			// Assigns the link layer directly without the lock. Both inactivity timeouts are set
			// to int.MaxValue milliseconds, about 24.8 days, so they do not trigger during
			// polling.
			_dlLayer =
				new DlLayer(
					new[] { (byte)TransportConfiguration.LogicalDeviceAddress, (byte)0x7F },
					new[] { _currentClientId },
					this)
					{
						TxMaxInfoLength = DlTxMaxInfoLength,
						RxMaxInfoLength = DlRxMaxInfoLength,
						TxWindowSize = DlTxWindowSize,
						RxWindowSize = DlRxWindowSize,
						MaxNumberOfRetries = DlMaxNumberOfRetries,
						TimeoutWaitResponse = DlTimeoutWaitResponse,
						TimeoutInactivity = TimeSpan.FromMilliseconds(int.MaxValue),
						TimeoutTransferInactivity = TimeSpan.FromMilliseconds(int.MaxValue),
						DataNotReadyPause = DlDataNotReadyPause,
						ApplicationTimeout = DlApplicationTimeout
					};

			_dlLayer.Initialize();
			// Each empty UI frame requests the next notification. The loop stops on disconnect or
			// when ProcessReceived reports an empty or 0xD8 notification.
			_dlLayer.UDataRequest(new byte[] { });

			while (WaitHandle.WaitAny(new WaitHandle[] { _disconnectEvt, _notificationEvt }) != 0)
			{
				if (!ProcessReceived(false))
				{
					LogWarning("No more notifications");
					return;
				}
				_dlLayer.UDataRequest(new byte[] { });
			}
		}

		protected TransportConfigBase TransportConfiguration = null;
	
		protected TimeSpan PortTimeout = new TimeSpan(0, 0, 0, 10);

		/// <summary>
		/// Default link parameters, which subclasses may change before connecting: 128-byte
		/// information fields, window size 1, 3 retries, a 10 s response wait, 65 s inactivity, 30
		/// s transfer inactivity, a 5 s not-ready pause and a 60 s application timeout.
		/// </summary>
		protected ushort DlTxMaxInfoLength = 128;
		protected ushort DlRxMaxInfoLength = 128;
		protected uint DlTxWindowSize = 1;
		protected uint DlRxWindowSize = 1;
		protected uint DlMaxNumberOfRetries = 3;
		protected TimeSpan DlTimeoutWaitResponse = new TimeSpan(0, 0, 0, 10);
		protected TimeSpan DlTimeoutInactivity = new TimeSpan(0, 0, 1, 5);
		protected TimeSpan DlTimeoutTransferInactivity = new TimeSpan(0, 0, 0, 30);
		protected TimeSpan DlDataNotReadyPause = new TimeSpan(0, 0, 0, 5);
		protected TimeSpan DlApplicationTimeout = new TimeSpan(0, 0, 1, 0);
		protected string MsgDlConnect = "DL connect";
		protected string MsgDlDisconnect = "DL disconnect";
		protected string MsgDlRelease = "Release";
		protected string MsgListeningError = "Listening Error";

		private readonly object _lock = new object();
		/// <summary>
		/// Default client address byte, used when a link is built until ClientId changes it.
		/// </summary>
		private byte _currentClientId = 0x10;

		private List<ReceivedData> _received = new List<ReceivedData>();

		/// <summary>
		/// Auto-reset events wake a single wait and then clear. _disconnectEvt is manual-reset and
		/// stays set until ClearEvents, so every later wait that includes it returns at once.
		/// </summary>
		private readonly AutoResetEvent _stopWaitEvt = new AutoResetEvent(false);
		private readonly AutoResetEvent _sendEvt = new AutoResetEvent(false);
		private readonly AutoResetEvent _receiveEvt = new AutoResetEvent(false);
		protected readonly ManualResetEvent _disconnectEvt = new ManualResetEvent(false);
		private readonly AutoResetEvent _pingNeedEvt = new AutoResetEvent(false);
		private readonly AutoResetEvent _pingCompleteEvt = new AutoResetEvent(false);
		private readonly AutoResetEvent _notificationEvt = new AutoResetEvent(false);
		private readonly AutoResetEvent _clientIdChangedEvt = new AutoResetEvent(false);

		protected TransportFlags Flags;
		protected Iec21WrappingMode Iec21Wrapping;
		
		private DlLayer _dlLayer;
		private State _state;
		/// <summary>
		/// True from Send until a response reaches the client; Disconnect uses it to answer a
		/// request left open.
		/// </summary>
		private bool _clientRequestIsPresent;

		private Thread _thread;

		private byte[] _sendBuffer;
		private bool _sendPriority;
		/// <summary>
		/// Starts true so a request is confirmed unless the four-argument Send says otherwise.
		/// </summary>
		private bool _sendConfirmed = true;

		private DataIndicationResult _pingResult;

		protected WaitHandle _stopClientEvt;

		/// <summary>
		/// Called at the start of every link build, before the link layer is created.
		/// </summary>
		protected abstract bool PrepareConnect();

		protected abstract bool PhConnect();

		/// <summary>
		/// Called by DlPhDataRequest. Write faults of the types it catches abort the link instead
		/// of ending the thread.
		/// </summary>
		protected abstract void PhDataRequest(IList<byte> data);

		protected abstract void PhDisconnect();		
	}
}
