/*
 * Glo ciphered get request made by MakeGloApdu from GetRequest: Type is GloGetRequest,
 * IsGloCiphered is true, and the given body list is kept uncopied.
 */
using System;
using System.Collections.Generic;

namespace SelraNix
{
    public class GloGetRequestApdu : CosemApduCiphered
    {
        public override ApduType Type
        {
            get { return ApduType.GloGetRequest; }
        }

        public GloGetRequestApdu(List<Byte> cipheredService)
        {
            this.CipheredService = cipheredService;
        }

        public override bool IsGloCiphered()
        {
            return true;
        }
    }
}
