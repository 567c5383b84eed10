/*
 * Ded ciphered initiate request made by MakeDedApdu from InitiateRequest: Type is
 * DedInitiateRequest, IsDedCiphered is true, and the given body list is kept uncopied.
 */
using System;
using System.Collections.Generic;

namespace SelraNix
{
    public class DedInitiateRequestApdu : CosemApduCiphered
    {
        public override ApduType Type
        {
            get { return ApduType.DedInitiateRequest; }
        }

        public DedInitiateRequestApdu(List<Byte> cipheredService)
        {
            this.CipheredService = cipheredService;
        }

        public override bool IsDedCiphered()
        {
            return true;
        }
   }
}
