/*
 * Declares an online request service. OnlineSendRequest submits extended register requests for one
 * device within an optional time window and returns a nullable int; failures are described through
 * ref errDescription. A request is then polled by requestId with OnlineGetRequest, which gives out
 * user data, error code and responses, and is released with OnlineDeleteRequest. OnReceive and
 * OnTimeout take in the replies.
 */
namespace Add.IDevCfg
{
    #region using

    using System;

    using Add.MELTARIX;
    using Add.DevTypeRef;
    using Add.Interfaces;

    #endregion

    /// <summary>
    /// The ServiceOnlineRequest interface.
    /// </summary>
    public interface IServiceOnlineRequest : IUniqueService
    {
        void OnTimeout(int MsgId, int UserData);

        void OnReceive(int MsgId, int UserData, byte[] ErrCode, Data[] Data);
                
        int? OnlineSendRequest(
            int clientId, int devId, DevType devType, extended_register_request[] newRequests, 
            extended_register_request[] requested, ref string errDescription, TimeSpan timeout, bool timeNeeded, 
            DateTime? fromTime, DateTime? toTime, TLogName profile);

        bool OnlineGetRequest(int requestId, out int userData, out byte[] errCode, out extended_register_responces[] responces);

        void OnlineDeleteRequest(int requestId);
    }
}
