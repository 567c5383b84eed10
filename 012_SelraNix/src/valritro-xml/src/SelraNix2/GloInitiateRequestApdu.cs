/*
 * Glo ciphered initiate request made by MakeGloApdu from InitiateRequest: Type is
 * GloInitiateRequest, IsGloCiphered is true, and the given body list is kept uncopied.
 */
using System;
using System.Collections.Generic;

namespace SelraNix
{
    public class GloInitiateRequestApdu : CosemApduCiphered
    {
        public override ApduType Type
        {
            get { return ApduType.GloInitiateRequest; }
        }

        public GloInitiateRequestApdu(List<Byte> cipheredService)
        {
            this.CipheredService = cipheredService;
        }

        public override bool IsGloCiphered()
        {
            return true;
        }
  }
}
