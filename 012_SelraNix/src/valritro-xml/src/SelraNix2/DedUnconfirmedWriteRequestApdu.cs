/*
 * Ded ciphered unconfirmed write request made by MakeDedApdu from UnconfirmedWriteRequest: Type is
 * DedUnconfirmedWriteRequest, IsDedCiphered is true, and the body list is kept uncopied.
 */
using System;
using System.Collections.Generic;

namespace SelraNix
{
    public class DedUnconfirmedWriteRequestApdu : CosemApduCiphered
    {
        public override ApduType Type
        {
            get { return ApduType.DedUnconfirmedWriteRequest; }
        }

        public DedUnconfirmedWriteRequestApdu(List<Byte> cipheredService)
        {
            this.CipheredService = cipheredService;
        }

        public override bool IsDedCiphered()
        {
            return true;
        }
   }
}
