using System;
using Add.Interfaces;
using SelraNix;
using Add.Interfaces.Windows;

namespace Add.MELTARIX
{
	/// <summary>
	/// Interface of the request manager (a process).
	/// </summary>
	public interface IRqstMngr : IUniqueService
	{
        /// <summary>
        /// Deprecated: This overload of Send is deprecated.
        /// </summary>
        [Obsolete("This Send is deprecated, please use Send with SelraNix.", false)]
        Int32 Send( int devId, PduType type, bool priority, DateTime timeToDie, Int32 userData, String senderName, Cosem_Attribute_Descriptor_With_Selection[] attributeDescriptors, Cosem_Method_Descriptor[] methodDescriptors, Data[] data, string comment );

        /// <summary>
        /// Deprecated: This overload of Send is deprecated.
        /// </summary>
        [Obsolete("This Send is deprecated, please use Send with SelraNix.", false)]
        Int32 Send( int devId, PduType type, byte priority, DateTime timeToDie, Int32 userData, String senderName, Cosem_Attribute_Descriptor_With_Selection[] attributeDescriptors, Cosem_Method_Descriptor[] methodDescriptors, Data[] data, string comment );

        /// <summary>
        /// Deprecated: This overload of Send is deprecated.
        /// </summary>
        [Obsolete("This Send is deprecated, please use Send with SelraNix.", false)]
        Int32[] Send( int[] devId, PduType type, bool priority, DateTime timeToDie, Int32[] userData, string senderName, Cosem_Attribute_Descriptor_With_Selection[] attributeDescriptors, Cosem_Method_Descriptor[] methodDescriptors, Data[] data, string comment );

        /// <summary>
        /// Deprecated: This overload of Send is deprecated.
        /// </summary>
        [Obsolete("This Send is deprecated, please use Send with SelraNix.", false)]
        Int32[] Send( Int32[] devId, PduType type, byte priority, DateTime timeToDie, Int32[] userData, String senderName, Cosem_Attribute_Descriptor_With_Selection[] attributeDescriptors, Cosem_Method_Descriptor[] methodDescriptors, Data[] data, string comment );

        /// <summary>
        /// Sends a new request to the specified device.
        /// </summary>
        /// <param name="devId">Device id.</param>
        /// <param name="apdu">The sent command.</param>
        /// <param name="priority">Command priority.</param>
        /// <param name="timeToDie">Command time to live.</param>
        /// <param name="userData">User defined data.</param>
        /// <param name="senderName">The name of the command sender.</param>
        /// <param name="comment">A comment to be attached to the command.</param>
        /// <returns>Command id.</returns>
        Int32 Send(Int32 devId, CosemApdu apdu, byte priority, DateTime timeToDie, Int32 userData, String senderName, string comment);

        /// <summary>
        /// Sends new requests to the specified devices.
        /// </summary>
        /// <param name="devId">Array of device ids to send the commands to.</param>
        /// <param name="apdu">The sent command.</param>
        /// <param name="priority">Command priority.</param>
        /// <param name="timeToDie">Command time to live.</param>
        /// <param name="userData">User defined data.</param>
        /// <param name="senderName">The name of the command sender.</param>
        /// <param name="comment">A comment to be attached to the command.</param>
        /// <returns>Command ids.</returns>
        Int32[] Send(Int32[] devId, CosemApdu apdu, byte priority, DateTime timeToDie, Int32[] userData, String senderName, string comment);

        /// <summary>
        /// Returns every match at once; GetRequestsAsync returns a PageDataReader instead.
        /// </summary>
        DlmsRequest[] GetRequests(String where, params Object[] pars);

        PageDataReader<DlmsRequest> GetRequestsAsync(int? groupId, RequestState rs);

		/// <summary>
		/// Clients receive raw Data[] with error bytes, while Clients2 receive the request and
		/// response APDUs with a single error byte.
		/// </summary>
		IRqstMngrCli[] Clients { get; }

        IRqstMngrCli2[] Clients2 { get; }

        /// <summary>
        /// Both values come back through out parameters: a 32-bit address and a 16-bit port.
        /// </summary>
        void GetAutoDataCfg(out UInt32 ourAddress, out UInt16 autodataPort);

        void ResetProfileEntryId(int deviceId, ushort classId, byte[] ln);

		void CancelRequest( Int32 reqId );

        /// <summary>
        /// Takes request ids. CancelRequests below takes device ids with the same parameter type,
        /// so calling the wrong one still compiles.
        /// </summary>
        void CancelRequest(Int32[] reqId);

        void CancelRequests(Int32[] devicesIds);

        /// <summary>
        /// Takes device ids, like CancelRequests.
        /// </summary>
        void CancelDcuRequests(Int32[] devicesIds);

		/// <summary>
		/// Cancel a request previously made by some client.
		/// </summary>
		/// <param name="userData">The user defined data passed in the request to cancel.</param>
		/// <param name="senderName">The name of the sender passed in the request to cancel.</param>
		void CancelRequest( Int32 userData, String senderName );

		/// <summary>
		/// Cancel a request previously made by some client.
		/// </summary>
		/// <param name="senderName">The name of the sender passed in the request to cancel.</param>
		void CancelRequest( String senderName );

        void DeleteDataRequests(int deviceId, UInt16 profileClassId, byte[] profileLn, DateTime toDateTime);
	}
}
