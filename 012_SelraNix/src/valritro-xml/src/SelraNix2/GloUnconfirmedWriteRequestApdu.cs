/*
 * Glo ciphered unconfirmed write request made by MakeGloApdu from UnconfirmedWriteRequest: Type is
 * GloUnconfirmedWriteRequest, IsGloCiphered is true, and the body list is kept uncopied.
 */
using System;
using System.Collections.Generic;

namespace SelraNix
{
    public class GloUnconfirmedWriteRequestApdu : CosemApduCiphered
    {
        public override ApduType Type
        {
            get { return ApduType.GloUnconfirmedWriteRequest; }
        }

        public GloUnconfirmedWriteRequestApdu(List<Byte> cipheredService)
        {
            this.CipheredService = cipheredService;
        }

        public override bool IsGloCiphered()
        {
            return true;
        }

   }
}
