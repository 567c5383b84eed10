/*
 * Ded ciphered set request made by MakeDedApdu from SetRequest: Type is DedSetRequest,
 * IsDedCiphered is true, and the given body list is kept uncopied.
 */
using System;
using System.Collections.Generic;

namespace SelraNix
{
    public class DedSetRequestApdu : CosemApduCiphered
    {
        public override ApduType Type
        {
            get { return ApduType.DedSetRequest; }
        }

        public DedSetRequestApdu(List<Byte> cipheredService)
        {
            this.CipheredService = cipheredService;
        }

        public override bool IsDedCiphered()
        {
            return true;
        }

    }
}
