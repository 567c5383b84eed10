/*
 * Queues outgoing device requests and tracks the single request that is in flight, delivering each
 * outcome back to the client that submitted it. RequestsList holds two bounded FIFO lists,
 * priority and normal. GetRequest moves the head of one of them into the current slot.
 * SetResponse, SetError and UpdateTtd act only on that current request, and GetResponse or
 * GetTimeout releases it so the next one can be dispatched. Finished or removed requests reach
 * their client through Request.ResponseToClient, as raw bytes or as decoded CosemApdu objects
 * depending on the client type.
 */
using System;
using System.Collections.Generic;
using SelraNix;
using Add.InterfacesEx;
using Add.Interfaces.Windows;

namespace SoldeMex.ConsoleRequestManager
{
    /// <summary>
    /// One queued exchange: the request bytes, the response bytes once they are set, the priority
    /// and broadcast flags, the submitting client and a deadline.
    /// </summary>
    internal class Request
    {
        public ulong Ident;
        public byte[] ReqData;
        public byte[] RespData;
        public bool Priority;
        public bool IsBroadcast;
        public IDeviceRequestManagerCli Client;
        /// <summary>
        /// Starts at DateTime.MaxValue, so GetTimeout never selects the request until UpdateTtd
        /// gives it a real deadline.
        /// </summary>
        public DateTime TimeToDie;

        public Request(byte[] reqData, bool priority, ulong ident, bool isBroadcast, IDeviceRequestManagerCli client)
        {
            ReqData = reqData;
            Priority = priority;
            Ident = ident;
            IsBroadcast = isBroadcast;
            Client = client;
            TimeToDie = DateTime.MaxValue;
        }

        /// <summary>
        /// A plain client gets only the ident and the raw response, with responseCode and errorText
        /// dropped. An empty response, such as the one SetError stores, arrives as null. An
        /// extended client also gets the decoded APDUs, the flags, the status and the error text.
        /// </summary>
        public void ResponseToClient(ResponseCode responseCode, string errorText)
        {
            if (!(Client is IDeviceRequestManagerCliEx))
            {
                if (RespData == null || RespData.Length == 0)
                {
                    Client.Receive(Ident, null);
                }
                else
                {
                    Client.Receive(Ident, RespData);
                }
            }
            else
            {
                CosemApdu cosemApduReq = null;
                CosemApdu cosemApduResp = null;
                // On success both buffers are decoded, and a decode error downgrades the result to
                // Failure with the exception text. Otherwise only the request is decoded, and the
                // response APDU stays null.
                if (responseCode == ResponseCode.Success)
                {
                    try
                    {
                        cosemApduReq = BytesToApdu(ReqData);
                        cosemApduResp = BytesToApdu(RespData);
                    }
                    catch (CosemException exception)
                    {
                        errorText = exception.ToString();
                        responseCode = ResponseCode.Failure;
                    }
                }
                else
                {
                    try
                    {
                        cosemApduReq = BytesToApdu(ReqData);
                    }
                    catch (CosemException exception2)
                    {
                        errorText = exception2.ToString();
                        responseCode = ResponseCode.Failure;
                    }
                }
                ((IDeviceRequestManagerCliEx)Client).Receive(Ident, cosemApduReq, cosemApduResp, Priority, IsBroadcast, responseCode, errorText);
            }
        }

        /// <summary>
        /// A null or zero-length buffer yields null instead of being decoded, which covers a
        /// request that has no answer yet and the empty array written by SetError.
        /// </summary>
        private CosemApdu BytesToApdu(byte[] buf)
        {
            if ((buf == null) || (buf.Length == 0))
            {
                return null;
            }
            return CosemApdu.Decode(buf);
        }
    }

    /// <summary>
    /// Two bounded FIFO queues plus one in-flight slot. Every member except IsRequested takes _lock
    /// before touching this state.
    /// </summary>
    internal class RequestsList
    {
        private readonly int _maxPriorCount;
        private readonly int _maxNormalCount;
        private readonly List<Request> _priReqList = new List<Request>();
        private readonly List<Request> _normReqList = new List<Request>();
        private Request _currentRequest;
        private readonly UniqueId _unique = new UniqueId();
        private readonly object _lock = new object();

        public RequestsList(int maxPriorCount, int maxNormalCount)
        {
            _maxPriorCount = maxPriorCount;
            _maxNormalCount = maxNormalCount;

        }

        public void Clear()
        {
            // Requests are gathered under the lock but notified after it is released, so client
            // callbacks run without holding _lock. The in-flight request fails along with the
            // queued ones.
            var fails = new List<Request>();
            lock (_lock)
            {
                if (_currentRequest != null)
                {
                    fails.Add(_currentRequest);
                    _currentRequest = null;
                }
                fails.AddRange(_priReqList);
                fails.AddRange(_normReqList);
                _priReqList.Clear();
                _normReqList.Clear();
            }
            foreach (var req in fails)
            {
                req.ResponseToClient(ResponseCode.Failure, "Request removed");
            }
        }

        /// <summary>
        /// Постановка запроса
        /// </summary>
        /// <returns> 0 - if queue is full</returns>
        public ulong Add(byte[] data, bool priority, bool isBroadcast, IDeviceRequestManagerCli client)
        {
            lock (_lock)
            {
                // An id is drawn before the capacity check, so a rejected request still uses one
                // up.
                ulong ident = _unique.Get();

                if (priority)
                {
                    // With _maxPriorCount = 2 and two priority requests already queued, a third
                    // returns 0 and nothing is added.
                    if (_priReqList.Count >= _maxPriorCount)
                    {
                        return 0;
                    }
                    _priReqList.Add(new Request(data, true, ident, isBroadcast, client));
                }
                else
                {
                    if (_normReqList.Count >= _maxNormalCount)
                    {
                        return 0;
                    }
                    _normReqList.Add(new Request(data, false, ident, isBroadcast, client));
                }

                return ident;
            }
        }

        public bool SetResponse(byte[] data)
        {
            lock (_lock)
            {
                if (_currentRequest == null)
                {
                    return false;
                }

                // Для запросов длиной 3 и более байт сравниваем invocation-id в NSDU запроса и ответа
                if (_currentRequest.ReqData.Length > 2 && data.Length > 2 && (_currentRequest.ReqData[2] & 0x0F) != (data[2] & 0x0F))
                {
                    return false;
                }

                _currentRequest.RespData = data;
                // Resetting the deadline keeps GetTimeout from taking an answered request before
                // GetResponse collects it.
                _currentRequest.TimeToDie = DateTime.MaxValue;

                return true;
            }
        }

        public bool SetError()
        {
            lock (_lock)
            {
                if (_currentRequest == null)
                {
                    return false;
                }

                // Stores a non-null empty array, so GetResponse treats the request as finished
                // while ResponseToClient reports it as having no response data.
                _currentRequest.RespData = new byte[0];
                _currentRequest.TimeToDie = DateTime.MaxValue;

                return true;
            }
        }

        public bool UpdateTtd(DateTime timeToDie)
        {
            lock (_lock)
            {
                if (_currentRequest == null)
                {
                    return false;
                }

                // Affects only the in-flight request, and a later SetResponse or SetError puts the
                // deadline back to MaxValue.
                _currentRequest.TimeToDie = timeToDie;

                return true;
            }
        }

        public Request GetResponse()
        {
            lock (_lock)
            {
                // Если нет текущего запроса, то возвращаем null
                if (_currentRequest == null)
                {
                    return null;
                }

                // Если есть текущий запрос, но еще нет ответа, то возвращаем null
                if (_currentRequest.RespData == null)
                {
                    return null;
                }

                Request req = _currentRequest;
                _currentRequest = null;

                return req;
            }
        }

        public Request GetRequest()
        {
            lock (_lock)
            {
                // Если текущий запрос еще не получен клиентом, то возвращаем null
                if (_currentRequest != null)
                {
                    return null;
                }

                // Если есть запросы с высоким приоритетом, то берем его
                if (_priReqList.Count > 0)
                {
                    _currentRequest = _priReqList[0];
                    _priReqList.RemoveAt(0);

                    return _currentRequest;
                }

                // Если есть запросы с низким приоритетом, то берем его
                if (_normReqList.Count > 0)
                {
                    _currentRequest = _normReqList[0];
                    _normReqList.RemoveAt(0);

                    return _currentRequest;
                }

                return null;
            }
        }

        public Request GetTimeout()
        {
            lock (_lock)
            {
                // The in-flight request is checked first, then the priority list, then the normal
                // list. One request is removed per call, so a caller has to repeat the call to
                // drain every expired entry. Deadlines are compared with DateTime.Now, so values
                // passed to UpdateTtd must be in local time.
                if (_currentRequest != null && _currentRequest.TimeToDie <= DateTime.Now)
                {
                    Request req = _currentRequest;
                    _currentRequest = null;

                    return req;
                }

                for (int i = 0; i < _priReqList.Count; i++)
                {
                    if (_priReqList[i].TimeToDie <= DateTime.Now)
                    {
                        Request req = _priReqList[i];
                        _priReqList.RemoveAt(i);

                        return req;
                    }
                }

                for (int i = 0; i < _normReqList.Count; i++)
                {
                    if (_normReqList[i].TimeToDie <= DateTime.Now)
                    {
                        Request req = _normReqList[i];
                        _normReqList.RemoveAt(i);

                        return req;
                    }
                }
            }

            return null;
        }

        public int GetCount()
        {
            lock (_lock)
            {
                // Counts queued requests only, and the in-flight request is not included.
                return _priReqList.Count + _normReqList.Count;
            }
        }

        public bool IsRequested
        {
            get
            {
                // Reads the current slot without taking _lock.
                return (_currentRequest != null);
            }
        }

        public CosemApdu GetCurrentRequestApdu()
        {
            lock (_lock)
            {
                if (_currentRequest == null)
                {
                    return null;
                }

                // The request bytes are decoded again on every call while the lock is held. Any
                // exception from Decode goes to the caller, because nothing here catches it.
                return CosemApdu.Decode(_currentRequest.ReqData);
            }
        }
    }
}
