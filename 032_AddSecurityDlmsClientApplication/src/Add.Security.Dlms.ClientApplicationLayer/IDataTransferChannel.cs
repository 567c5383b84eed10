/*
 * Contract for sending a COSEM APDU along with a caller tag; replies and failures come back
 * through events.
 */
using System;
using SelraNix;

namespace Add.Security.Dlms.ClientApplicationLayer
{
    public interface IDataTransferChannel<TServerReference>
    {
        event Action<ResponseArgs<TServerReference>> Response;
        event Action<ErrorArgs<TServerReference>> Error;

        void SendRequest(CosemApdu apdu, object tag);
    }
}
