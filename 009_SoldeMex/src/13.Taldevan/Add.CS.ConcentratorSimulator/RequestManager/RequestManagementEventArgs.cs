/*
 * Event-argument types that carry data to request-manager event handlers: a connection state, a
 * device type with its passport byte list, and a text message flagged as an error or not.
 */
using System;

using Add.DevTypeRef;

namespace SoldeMex.RequestManager
{
	public class ConnectionStateChangedEventArgs : EventArgs
	{
		public ConnectionState State;

		public ConnectionStateChangedEventArgs(ConnectionState state)
		{
			State = state;
		}
	}

	public class PassportEventArgs : EventArgs
	{
		public DevType DeviceType;
		public System.Collections.Generic.List<byte> Passport;

		public PassportEventArgs(DevType deviceType, System.Collections.Generic.List<byte> passport)
		{
			DeviceType = deviceType;
			Passport = passport;
		}
	}

	public class MessageEventArgs : EventArgs
	{
		public string Message;
		public readonly bool IsErrorMessage;

		/// <summary>
		/// Chains to the two-argument constructor, so messages built this way have IsErrorMessage
		/// false.
		/// </summary>
		public MessageEventArgs(string message) : this(message, false)
		{}

		public MessageEventArgs(string message, bool isErrorMessage)
		{
			Message = message;
			IsErrorMessage = isErrorMessage;
		}
	}
}
