/*
 * Glo ciphered initiate response made by MakeGloApdu from InitiateResponse: Type is
 * GloInitiateResponse, IsGloCiphered is true, and the body list is stored as given.
 */
using System;
using System.Collections.Generic;

namespace SelraNix
{
    public class GloInitiateResponseApdu : CosemApduCiphered
    {
        public override ApduType Type
        {
            get { return ApduType.GloInitiateResponse; }
        }

        public GloInitiateResponseApdu(List<Byte> cipheredService)
        {
            this.CipheredService = cipheredService;
        }

        public override bool IsGloCiphered()
        {
            return true;
        }

}
}
