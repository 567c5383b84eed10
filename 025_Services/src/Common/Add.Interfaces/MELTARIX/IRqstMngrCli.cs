using System;
using SelraNix;

namespace Add.MELTARIX
{
	/// <summary>
	/// Interface of the request manager clients.
	/// </summary>
	public interface IRqstMngrCli : IRqstMngrCliBase
	{
		/// <summary>
		/// Called by the Request Manager when an answer to the request is received.
		/// </summary>
		/// <param name="msgId">Id of the request.</param>
		/// <param name="userData">The user data passed to the Request Manager by the client with this request.</param>
		/// <param name="errCode">Problem encountrered while executing the request.</param>
		/// <param name="data">Data returned by the meter.</param>
		void OnReceive( Int32 msgId, Int32 userData, Byte[] errCode, Data[] data );
	}

    /// <summary>
	/// Interface of the request manager clients.
	/// </summary>
    public interface IRqstMngrCli2 : IRqstMngrCliBase
    {
        /// <summary>
        /// Called by the Request Manager when an answer to the request is received.
        /// </summary>
        /// <param name="msgId">Id of the request.</param>
        /// <param name="userData">The user data passed to the Request Manager by the client with this request.</param>
        /// <param name="errCode">Problem encountrered while executing the request.</param>
        /// <param name="requestApdu">Sent command.</param>
        /// <param name="responseApdu">Received response.</param>
        void OnReceive(Int32 msgId, Int32 userData, Byte errCode, CosemApdu requestApdu, CosemApdu responseApdu);
    }

    /// <summary>
	/// Interface of the request manager clients.
	/// </summary>
    public interface IRqstMngrCliBase
    {
        /// <summary>
        /// Called by the Request Manager when the request has timed out.
		/// </summary>
		/// <param name="msgId">Id of the reequest.</param>
		/// <param name="userData">The user data passed to the Request Manager by the client with this request.</param>
        void OnTimeout( Int32 msgId, Int32 userData );
    }
}
