/*
 * Ded ciphered get request made by MakeDedApdu from GetRequest: Type is DedGetRequest,
 * IsDedCiphered is true, and the given body list is kept uncopied.
 */
using System;
using System.Collections.Generic;

namespace SelraNix
{
    public class DedGetRequestApdu : CosemApduCiphered
    {
        public override ApduType Type
        {
            get { return ApduType.DedGetRequest;}
        }

        public DedGetRequestApdu(List<Byte> cipheredService)
        {
            this.CipheredService = cipheredService;
        }

        public override bool IsDedCiphered()
        {
            return true;
        }
    }
}
