/*
 * Ded ciphered set response made by MakeDedApdu from SetResponse: Type is DedSetResponse,
 * IsDedCiphered is true, and the body list is stored as given.
 */
using System;
using System.Collections.Generic;

namespace SelraNix
{
    public class DedSetResponseApdu : CosemApduCiphered
    {
        public override ApduType Type
        {
            get { return ApduType.DedSetResponse; }
        }

        public DedSetResponseApdu (List<Byte> cipheredService)
        {
            this.CipheredService = cipheredService;
        }

        public override bool IsDedCiphered()
        {
            return true;
        }

    }
}
