/*
 * Glo ciphered action request made by MakeGloApdu from ActionRequest: Type is GloActionRequest,
 * IsGloCiphered is true, and the given body list is kept uncopied.
 */
using System;
using System.Collections.Generic;

namespace SelraNix
{
    public class GloActionRequestApdu : CosemApduCiphered
    {
        public override ApduType Type
        {
            get { return ApduType.GloActionRequest; }
        }

        public GloActionRequestApdu(List<Byte> cipheredService)
        {
            this.CipheredService = cipheredService;
        }

        public override bool IsGloCiphered()
        {
            return true;
        }
   }
}
