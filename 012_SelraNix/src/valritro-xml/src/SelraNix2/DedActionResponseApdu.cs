/*
 * Ded ciphered action response made by MakeDedApdu from ActionResponse: Type is DedActionResponse,
 * IsDedCiphered is true, and the body list is stored as given.
 */
using System;
using System.Collections.Generic;

namespace SelraNix
{
    public class DedActionResponseApdu : CosemApduCiphered
    {
        public override ApduType Type
        {
            get { return ApduType.DedActionResponse; }
        }

        public DedActionResponseApdu(List<Byte> cipheredService)
        {
            this.CipheredService = cipheredService;
        }

        public override bool IsDedCiphered()
        {
            return true;
        }

    }
}
