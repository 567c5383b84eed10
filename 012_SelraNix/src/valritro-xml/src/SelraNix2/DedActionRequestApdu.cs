/*
 * Ded ciphered action request made by MakeDedApdu from ActionRequest: Type is DedActionRequest,
 * IsDedCiphered is true, and the given body list is kept uncopied.
 */
using System;
using System.Collections.Generic;

namespace SelraNix
{
    public class DedActionRequestApdu : CosemApduCiphered
    {
        public override ApduType Type
        {
            get { return ApduType.DedActionRequest; }
        }

        public DedActionRequestApdu(List<Byte> cipheredService)
        {
            this.CipheredService = cipheredService;
        }

        public override bool IsDedCiphered()
        {
            return true;
        }

    }
}
