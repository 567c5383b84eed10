/*
 * Pairs a COSEM APDU with a one-byte client identifier; both fields are fixed at construction.
 */
using SelraNix;

namespace Add.Security.Dlms.ClientApplicationLayer
{
    public class ApduWrap
    {
        public readonly CosemApdu Apdu;
        public readonly byte ClientId;

        public ApduWrap(CosemApdu apdu, byte clientId)
        {
            Apdu = apdu;
            ClientId = clientId;
        }
    }
}
