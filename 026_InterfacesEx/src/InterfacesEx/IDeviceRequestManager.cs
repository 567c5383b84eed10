/*
 * Declares the request-manager contract: connect or disconnect within a timeout, send raw bytes or
 * CosemApdu objects, and read the device type, identification, info and COSEM context. Each Send
 * takes a client whose Receive gets a ulong request id, the same type Send returns, while state
 * and device news arrive through the four events.
 */
using System;
using System.Collections.Generic;
using SelraNix;
using Add.DevTypeRef;

namespace Add.InterfacesEx
{
	public interface IDeviceRequestManager {
		event EventHandler<StateChangedEventArgs> StateChanged;
		event EventHandler<OnDevTypeEventArgs> DevType;
		event EventHandler<OnAutoDataEventArgs> AutoData;
		event EventHandler<OnDeviceIdEventArgs> DeviceId;

		ulong Send(byte[] data, bool priority, IDeviceRequestManagerCli client);
		ulong Send(byte[] data, bool priority, bool isBroadcast, IDeviceRequestManagerCli client);
		ulong Send(CosemApdu data, bool priority, IDeviceRequestManagerCli client);
		ulong Send(CosemApdu data, bool priority, bool isBroadcast, IDeviceRequestManagerCli client);

		bool Connect(TimeSpan timeout);
		bool Disconnect(TimeSpan timeout);

		bool IsConnected { get; }

		DevType DeviceType { get; }
		string DeviceIdentification { get; }
		Dictionary<string, object> DeviceInfo { get; }

		CosemOpenResponseApdu GetCosemApplicationContext();
	}

	public interface IDeviceRequestManagerCli {
		void Receive(ulong reqId, byte[] buf);
	}

	/// <summary>
	/// Richer callback carrying the request and response APDUs, priority, broadcast flag,
	/// ResponseCode and error text alongside the id.
	/// </summary>
	public interface IDeviceRequestManagerCliEx : IDeviceRequestManagerCli {
		void Receive(ulong reqId, CosemApdu requestApdu, CosemApdu responseApdu,
			bool priority, bool isBroadcast, ResponseCode responseCode, string errorText);
	}
} // Add.InterfacesEx
