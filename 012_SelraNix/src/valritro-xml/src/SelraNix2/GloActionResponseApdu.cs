/*
 * Glo ciphered action response made by MakeGloApdu from ActionResponse: Type is GloActionResponse,
 * IsGloCiphered is true, and the body list is stored as given.
 */
using System;
using System.Collections.Generic;

namespace SelraNix
{
    public class GloActionResponseApdu : CosemApduCiphered
    {
        public override ApduType Type
        {
            get { return ApduType.GloActionResponse; }
        }

        public GloActionResponseApdu(List<Byte> cipheredService)
        {
            this.CipheredService = cipheredService;
        }

        public override bool IsGloCiphered()
        {
            return true;
        }

    }
}
