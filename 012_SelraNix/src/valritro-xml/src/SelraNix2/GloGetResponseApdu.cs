/*
 * Glo ciphered get response made by MakeGloApdu from GetResponse: Type is GloGetResponse,
 * IsGloCiphered is true, and the body list is stored as given.
 */
using System;
using System.Collections.Generic;

namespace SelraNix
{
    public class GloGetResponseApdu : CosemApduCiphered
    {
        public override ApduType Type
        {
            get { return ApduType.GloGetResponse; }
        }

        public GloGetResponseApdu(List<Byte> cipheredService)
        {
            this.CipheredService = cipheredService;
        }

        public override bool IsGloCiphered()
        {
            return true;
        }
}
}
