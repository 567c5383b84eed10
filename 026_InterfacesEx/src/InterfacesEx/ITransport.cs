/*
 * Declares the transport contract and its vocabulary: enums for response codes, modes, connection
 * flags and association kinds, the ITransport interface with its extensions, and the
 * event-argument types its events carry. BeginConnect, BeginDisconnect and Send return void, so
 * their results can only come back through the Connected, Disconnected, Received and Error events.
 * Several enums give two or three names to one value, so those names compare equal.
 */
using System;
using System.Threading;

namespace Add.InterfacesEx
{
	#region Enums

	/// <summary>
	/// OK and Ok equal Success (0), Timeout and TransportError equal TimeOut (1), and Failure
	/// equals Error (2), so a switch may list only one name per value.
	/// </summary>
	public enum ResponseCode : byte {
		Success = 0,
		OK = Success,
		Ok = Success,
		TimeOut = 1,
		Timeout = TimeOut,
		TransportError = TimeOut,
		Error = 2,
		Failure = Error
	}

	/// <summary>
	/// Distinct from ResponseCode: OnErrorEventArgs carries this, and its Timeout is 0 where
	/// ResponseCode.Timeout is 1.
	/// </summary>
	public enum TransportError {
		Timeout,
		InternalError
	}

	/// <summary>
	/// Only values 0 to 6 exist; for example ExpectedNonCiphered equals EnabledWithoutCiphering,
	/// which is 6.
	/// </summary>
	public enum AssosiationSupportType
	{
		Enabled,
		Disabled,
		Remote,
		EnabledAuto,
		EnabledSS1,
		EnabledWithSecurityPolicy2,
		EnabledWithoutCiphering,
		// the request manager's names (009 RequestManager.Start) of the same kinds
		ExpectedCiphered = Enabled,
		ExpectedCipheredDatetimeFirmwareDeviceId = EnabledWithSecurityPolicy2,
		ExpectedCipheredHls7 = EnabledSS1,
		ExpectedNonCiphered = EnabledWithoutCiphering
	}

	/// <summary>
	/// Three distinct values: Client 0, ListenerOnlyEvents 1 (also Server and ReadOnly), and
	/// Listener 2 (also Client_NiceLayer).
	/// </summary>
	public enum TransportMode
	{
		Client,
		ListenerOnlyEvents,
		Server = ListenerOnlyEvents,	// listens for the device's event notifications only
		ReadOnly = ListenerOnlyEvents,
		Listener,
		Client_NiceLayer = Listener		// waits for the device to call in, then works as a client
	}

	/// <summary>
	/// Powers of two meant to be combined: OpticHead | Ciphered is 10, each bit is tested on its
	/// own, and Empty (0) means none set.
	/// </summary>
	[Flags]
	public enum TransportFlags
	{
		Empty = 0,
		ApplicationAssociationSupport = 1,
		OpticHead = 2,
		NoIec21Wrapping = 4,
		Ciphered = 8
	}

	public delegate string FindPassword(byte clientId, string deviceID);

	#endregion enums

	#region Interfaces

	public interface ITransport {
		string Name { get; }
		Object Config { get; set; }

		void BeginConnect(TransportFlags flags);
		void BeginDisconnect();
		void Send(byte[] data, bool priority);
		int GetTimeout();

		event EventHandler<OnConnectedEventArgs> Connected;
		event EventHandler<OnDisconnectedEventArgs> Disconnected;
		event EventHandler<OnReceivedEventArgs> Received;
		event EventHandler<OnErrorEventArgs> Error;
		event EventHandler<OnMessageEventArgs> Message;
		/// <summary>
		/// The id arrives as the Message string of OnMessageEventArgs, while
		/// IDeviceRequestManager.DeviceId uses OnDeviceIdEventArgs.
		/// </summary>
		event EventHandler<OnMessageEventArgs> DeviceId;
		event EventHandler<EventArgs> ConfigChanged;

		ulong? DeviceSerialFilter { get; }
	}

	public interface ITransportEx : ITransport {
		/// <summary>
		/// Adds broadcast and confirmed flags to the base two-argument Send.
		/// </summary>
		void Send(byte[] data, bool priority, bool isBroadcast, bool isConfirmed); 
	}

	public interface ITransportEx2 : ITransport
	{
		void BeginConnect(TransportFlags flags, WaitHandle stopEvent);
	}

	public interface IMultiClientTransport {
		int ClientId { get; set; }
	}

	#endregion Interfaces

	#region Event defs

	/// <summary>
	/// Notification has the same value as AutoData, so both names test equal.
	/// </summary>
	public enum DataKind {
		Response,
		AutoData,
		Notification = AutoData
	}

	/// <summary>
	/// The device-type constructor leaves Mode at its default, Client (0); the mode constructor
	/// sets DevType to NullValue, so each constructor fills only one side.
	/// </summary>
	public class OnConnectedEventArgs : EventArgs {
		public DevTypeRef.DevType DevType;
		public TransportMode Mode;

		public OnConnectedEventArgs(DevTypeRef.DevType devType) {
			DevType = devType;
		}

		public OnConnectedEventArgs(TransportMode mode) {
			DevType = DevTypeRef.DevType.NullValue;
			Mode = mode;
		}
	}

	public class OnDisconnectedEventArgs : EventArgs {
		public OnDisconnectedEventArgs() {}
	}

	public class OnReceivedEventArgs : EventArgs {
		public byte[] Data;
		public bool Priority;
		public DataKind Kind;

		public OnReceivedEventArgs(byte[] data, bool priority, DataKind kind) {
			Data = data;
			Priority = priority;
			Kind = kind;
		}
	}

	public class OnErrorEventArgs : EventArgs {
		public TransportError Error;
		public bool Priority;

		public OnErrorEventArgs(TransportError error, bool priority) {
			Error = error;
			Priority = priority;
		}
	}

	public class OnDeviceIdEventArgs : EventArgs {
		public string DeviceId;

		public OnDeviceIdEventArgs(string deviceId) {
			DeviceId = deviceId;
		}
	}

	public class OnMessageEventArgs : EventArgs {
		public string Message;

		public OnMessageEventArgs(string message) {
			Message = message;
		}
	}
	#endregion Event defs
} // Namespace Add.InterfacesEx
