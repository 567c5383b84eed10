/*
 * Adapts image-transfer requests to a device request manager and routes the replies back as
 * events. Send encodes an APDU with a rotating invoke id and passes it, along with this object, to
 * the manager. If the manager accepts it, the returned request id is mapped to the caller's tag.
 * Receive looks up and removes that tag, then raises OnResponse or OnError. The id-to-tag map is
 * guarded by a lock, but the invoke id and the broadcast flag are plain fields that hold only the
 * most recent request's values.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using SelraNix;
using DorlaNex.Common.Types;
using Add.InterfacesEx;
using Add.Interfaces.Windows;
using Add.Transfering;

namespace DorlaNex.Wrapper
{
    public class DCWrapper : IImageTransferLogger, IImageTransferRequestManager, IImageTransferDeviceManager, IDeviceRequestManagerCliEx, IDeviceRequestManagerCli
    {
        /// <summary>
        /// A priority at or above this value is sent as high priority: 160 gives high, 159 gives
        /// normal.
        /// </summary>
        public const byte CONFIG_HIGH_PRIORITY = 160;
        /// <summary>
        /// The manager returns this id when it did not accept a request, and no tag is stored for
        /// it.
        /// </summary>
        private const ulong NOT_PROCESSED_REQUEST_ID = 0;
        private readonly IDeviceRequestManager _devReqMngr;
        private readonly ILog _log;
        private readonly object _syncRoot = new object();
        /// <summary>
        /// Links each accepted request id to the caller's tag so Receive can report it. An entry is
        /// removed when its response arrives or when Cleanup runs. Adding an id that is already
        /// present would throw.
        /// </summary>
        private readonly Dictionary<ulong, int> _requestToTagMap = new Dictionary<ulong, int>();
        /// <summary>
        /// Set by the public send methods before each send. Receive uses it to decide whether a
        /// broadcast response is expected.
        /// </summary>
        private bool _lastRequestWasBroadcast;
        /// <summary>
        /// Starts at 15 so that the first Send wraps it to 0.
        /// </summary>
        private byte _invokeId = 15;

        public DCWrapper(IDeviceRequestManager devReqMngr, ILog log)
        {
            _devReqMngr = devReqMngr;
            _log = log;
        }

        private void Send(CosemApduLn apdu, byte priority, bool isBroadCast, int tag)
        {
            var reqData = new List<byte>();

            // The invoke id cycles through 0..15: at 15 it increments to 16 and resets to 0.
            // Receive compares each response only against this latest value, so a reply to an
            // older request that arrives after a newer send is reported as an error.
            _invokeId++;
            if (_invokeId >= 16)
                _invokeId = 0;

            var iaap = new InvokeIdAndPriority(_invokeId, apdu.IsConfirmed(), false);

            apdu.InvokeIdAndPriority = iaap;

            apdu.Encode(reqData);

            bool highPriority = priority >= CONFIG_HIGH_PRIORITY;

            ulong reqId;
            // Sending and recording the id happen under the same lock that Receive takes, so a
            // fast response cannot look up its id before the id is stored.
            lock (_syncRoot)
            {
                reqId = _devReqMngr.Send(reqData.ToArray(), highPriority, isBroadCast, this);

                if (reqId != 0)
                    _requestToTagMap.Add(reqId, tag);
            }

            // The error is raised outside the lock, so event handlers run without holding it.
            if (reqId == NOT_PROCESSED_REQUEST_ID)
                RaiseOnError("Request is not processed: device is not connected");
        }

        private void RaiseOnResponse(CosemApdu apdu, int tag)
        {
            // Copying the handler to a local first means an unsubscribe between the null check and
            // the call cannot cause a null reference.
            var tmp = OnResponse;
            if (tmp != null)
                tmp(this, new ResponseEventArgs(apdu, tag));
        }

        private void RaiseOnError(string errorText)
        {
            var tmp = OnError;
            if (tmp != null)
                tmp(this, new ErrorEventArgs(errorText, true));
        }

        #region IImageTransferLogger members

        public void WriteError(string errorformat, params object[] args)
        {
            _log.WriteError(0, (ulong)(0), errorformat, args);
        }

        public void WriteInfo(string infoformat, params object[] args)
        {
            _log.WriteInfo(0, (ulong)(0), infoformat, args);
        }

        public void WriteWarning(string warnformat, params object[] args)
        {
            _log.WriteWarning(0, (ulong)(0), warnformat, args);
        }
        #endregion

        #region IImageTransferRequestManager members

        public event EventHandler<ErrorEventArgs> OnError;

        public event EventHandler<ResponseEventArgs> OnResponse;

        public void Send(InternalDeviceId device, CosemApduLn apdu, byte priority, byte clientId, int tag)
        {
            // The device and clientId arguments are ignored, and every request goes to the one
            // manager.
            _lastRequestWasBroadcast = false;
            Send(apdu, priority, false, tag);
        }

        public void SendBroadcast(CosemApduLn apdu, byte priority, int tag)
        {
            _lastRequestWasBroadcast = true;
            Send(apdu, priority, true, tag);
        }
        #endregion

        #region IImageTransferDeviceManager members

        public void Init()
        {
        }

        public void Cleanup()
        {
            // After clearing, responses to requests still pending are logged as unknown and
            // ignored.
            lock (_syncRoot)
            _requestToTagMap.Clear();
        }


        #endregion

        #region IDeviceRequestManagerCliEx region

        /// <summary>
        /// resetLastSuccessfullReceiveTime is ignored, and the call goes through the ordinary send
        /// path.
        /// </summary>
        public void Send(InternalDeviceId device, CosemApduLn apdu, byte priority, byte clientId, int tag, bool resetLastSuccessfullReceiveTime)
        {
            Send(device, apdu, priority, clientId, tag);
        }

        /// <summary>
        /// The attribute methods below do nothing, and the passport and PLM getters return null.
        /// </summary>
        public void ResetDeviceAttributes(ushort device)
        {
            return;
        }

        public void RequestDeviceAttributes(ushort device)
        {
            return;
        }

        public void RequestDeviceAttributesScheduled(ushort device, DateTime requestTime)
        {
            return;
        }

        /// <summary>
        /// Device passport. Passport is a data structure designed to determine device characteristics and answer if it is possible to maintain functioning of certain software module
        /// </summary>
        public byte[] GetPassport(ushort device)
        {
            return null;
        }

        public byte[] GetPlm(ushort device)
        {
            return null;
        }
        #endregion

        #region IDeviceRequestManagerCli region

        public void Receive(ulong reqId, byte[] buf)
        {
            // Only the decoded-APDU overload below handles responses.
            throw new NotSupportedException();
        }

        public void Receive(ulong reqId, CosemApdu requestApdu, CosemApdu responseApdu, bool priority, bool isBroadcast, ResponseCode responseCode, string errorText)
        {
            int tag;


            lock (_syncRoot)
            {
                if (!_requestToTagMap.TryGetValue(reqId, out tag))
                {
                    WriteWarning("Unknown response id {0} - ignoring", reqId);
                    return;
                }

                // Removing the entry inside the lock makes each request id resolve only once. A
                // second response with the same id is treated as unknown.
                _requestToTagMap.Remove(reqId);
            }

            switch (responseCode)
            {
                case ResponseCode.OK:
                    break;
                case ResponseCode.Timeout:
                    RaiseOnError("timeout");
                    return;
                default:
                    // A null or empty errorText falls back to the response code's name.
                    string errtext = String.IsNullOrEmpty(errorText) ? responseCode.ToString() : errorText;
                    RaiseOnError(errtext);
                    return;
            }

            // At this point request was processed successfully
            if (isBroadcast == false)
            {
                var ln = responseApdu as CosemApduLn;
                if (ln == null)
                {
                    RaiseOnError(String.Format("Response APDU is of type {0} but expected type is CosemApduLn", responseApdu.GetType()));
                    return;
                }

                // A non-broadcast response must carry the invoke id of the latest request sent.
                if (ln.InvokeIdAndPriority.InvokeId != _invokeId)
                {
                    RaiseOnError(String.Format("InvokeID is {0} but expected {1}", ln.InvokeIdAndPriority.InvokeId, _invokeId));
                    return;
                }

                RaiseOnResponse(ln, tag);
            }
            else if (_lastRequestWasBroadcast)
                RaiseOnResponse(null, tag);
            else
                RaiseOnError("Broadcast response was received for non-broadcast request");
        }

        #endregion
    }
}
