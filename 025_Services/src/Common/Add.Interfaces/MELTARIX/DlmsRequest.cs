using System;

namespace Add.MELTARIX
{
    /// <summary>
    /// A request of the request manager (IRqstMngr.GetRequests).
    /// </summary>
    [Serializable]
    public struct DlmsRequest
    {
    }

    /// <summary>
    /// State of a request of the request manager (IRqstMngr.GetRequestsAsync).
    /// </summary>
    public enum RequestState
    {
    }
}
