/*
 * Ded ciphered get response made by MakeDedApdu from GetResponse: Type is DedGetResponse,
 * IsDedCiphered is true, and the body list is stored as given.
 */
using System;
using System.Collections.Generic;

namespace SelraNix
{
    public class DedGetResponseApdu : CosemApduCiphered
    {
        public override ApduType Type
        {
            get { return ApduType.DedGetResponse; }
        }

        public DedGetResponseApdu(List<Byte> cipheredService)
        {
            this.CipheredService = cipheredService;
        }

        public override bool IsDedCiphered()
        {
            return true;
        }
    }
}
