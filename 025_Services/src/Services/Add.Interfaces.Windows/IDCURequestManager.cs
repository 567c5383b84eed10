/*
 * Declares a DCU request manager. An APDU, given as raw bytes or as a CosemApdu, is sent to
 * devices or broadcast to DCUs by system title, with a priority, an expiry time, user data and a
 * sender name. Each send returns an int array. Results arrive through receive, timeout and error
 * events, with separate ones for broadcasts.
 */
namespace Add.DCUSup.DCURM
{
    #region using

    using System;
    using System.Collections.Generic;

    using SelraNix;

    #endregion

    public interface IDCUReqMan
    {
        int[] Send(
            int[] devices, byte priority, DateTime timeToDie, int[] userData, string senderName, 
            IEnumerable<byte> apdu, string comment);

        int[] Send(int[] devices, byte priority, DateTime timeToDie, int[] userData, string senderName, CosemApdu apdu, string comment);

        int[] SendBroadcast(
            string[] dcuSystemTitles, byte priority, DateTime timeToDie, int[] userData, string senderName, 
            IEnumerable<byte> apdu, string comment);

        int[] SendBroadcast(string[] dcuSystemTitles, byte priority, DateTime timeToDie, int[] userData, string senderName, CosemApdu apdu, string comment);

        bool IsDcuDevice(int device);

        bool IsDcuDeviceRevoked(int device);

        /// <summary>
        /// Cancels by request IDs. Cancelling by devices, by user data plus sender, or by sender
        /// alone uses the overloads below.
        /// </summary>
        void CancelRequests(IEnumerable<int> reqId);

        /// <summary>
        /// Passing an int[] binds to this device-ID overload, not to the IEnumerable&lt;int&gt;
        /// request-ID one. To cancel by request IDs held in an array, pass them as an
        /// IEnumerable&lt;int&gt;.
        /// </summary>
        void CancelRequests(int[] devicesIds);

        void CancelRequests(int userData, string senderName);

        void CancelRequests(string senderName);

        #region Events

        event EventHandler<OnReceiveBinEventArgs> OnReceiveBin;
        
        event EventHandler<OnReceiveApduEventArgs> OnReceiveApdu;

        event EventHandler<OnTimeoutEventArgs> OnTimeout;

        event EventHandler<OnErrorEventArgs> OnError;

        event EventHandler<OnReceiveBroadcastEventArgs> OnReceiveBroadcast;

        event EventHandler<OnTimeoutEventArgs> OnTimeoutBroadcast;

        event EventHandler<OnErrorEventArgs> OnErrorBroadcast;

        #endregion

    }
}
