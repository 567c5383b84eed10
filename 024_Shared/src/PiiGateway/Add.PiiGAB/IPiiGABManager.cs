/*
 * Declares a manager for gateway devices, each addressed by a UInt32 serial number. It covers
 * discovery, M-Bus discovery and data collection, ping, setting address, port and internal device
 * id, and suspend or release. PiiGabInfo is the per-device snapshot that GetDevParams and
 * GetAllDevParams return. Raw bytes go out through DataToPiiGab and come back through the
 * DataFromPiiGab event.
 */
using System;
using System.Xml.Serialization;
using Add.Common;
using Add.Database;
using Add.Interfaces;
using Add.Common.MTSync;

namespace Add.PiiGAB
{
	//--------------------------------------------------------
	[Serializable]
	public struct PiiGabInfo
	{
		public UInt32 SerialNo;
		public string IPAddress;
		public UInt16 Port;
		/// <summary>
		/// Nullable, unlike the other fields, so a snapshot can carry no device id.
		/// </summary>
		public Int32? DevId;
		public DateTime LastActive;
		public DateTime LastDataReq;
        public DateTime LastDiscovery;
		public Int32 ReqPeriodHour;
		public Boolean IsSuspend;
	}
	//--------------------------------------------------------
	public delegate void PiiGabEvent(object sender, PiiGabEventArgs e);
	//--------------------------------------------------------
	public interface IPiiGABManager:IUniqueService
	{
		void AutoDiscovery();
		void AutoDiscoveryMbus(UInt32 serialNo);
		void CollectMbusData(UInt32 serialNo);
		bool PingDev(UInt32 serialNo);
		void SetDevParams(UInt32 serialNo, string ipAddress, UInt16 port);
		void SetInternalDevId(UInt32 serialNo, int devId);
		PiiGabInfo GetDevParams(UInt32 serialNo);
		PiiGabInfo[] GetAllDevParams();
		//
		event PiiGabEvent DataFromPiiGab;
		void DataToPiiGab(byte[] buf, UInt32 serialNo, UInt32 identificationNo);
        void SuspendDevice(UInt32 serialNo);
        void ReleaseDevice(UInt32 serialNo);
	}
}
