/*
 * Event-argument holders for connection state, base-connection flag, detected device type and
 * incoming data with a priority flag; IDeviceRequestManager's StateChanged, DevType and AutoData
 * events use three of them.
 */
using System;
using SelraNix;
namespace Add.InterfacesEx
{
	public class StateChangedEventArgs : EventArgs {
		public bool IsConnected;

		public StateChangedEventArgs(bool isConnected) {
			IsConnected = isConnected;
		}
	}

	public class ConnectedEventArgs : EventArgs {
		/// <summary>
		/// Unlike the public fields of the other classes here, this can be set only by the
		/// constructor.
		/// </summary>
		public bool IsBaseConnection { get; private set; }

		public ConnectedEventArgs(bool isBaseConnection) {
			IsBaseConnection = isBaseConnection;
		}
	}

	public class OnDevTypeEventArgs : EventArgs {
		public DevTypeRef.DevType DevType;

		public OnDevTypeEventArgs(DevTypeRef.DevType devType) {
			DevType = devType;
		}
	}

	public class OnAutoDataEventArgs : EventArgs {
		public byte[] Data;
		public bool Priority;

		public OnAutoDataEventArgs(byte[] data, bool priority) {
			Data = data;
			Priority = priority;
		}
	}
} // Add.InterfacesEx
