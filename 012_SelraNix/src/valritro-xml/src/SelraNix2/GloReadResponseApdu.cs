/*
 * Glo ciphered read response made by MakeGloApdu from ReadResponse: Type is GloReadResponse,
 * IsGloCiphered is true, and the given body list is kept uncopied.
 */
using System;
using System.Collections.Generic;

namespace SelraNix
{
    public class GloReadResponseApdu : CosemApduCiphered
    {
        public override ApduType Type
        {
            get { return ApduType.GloReadResponse; }
        }

        public GloReadResponseApdu(List<Byte> cipheredService)
        {
            this.CipheredService = cipheredService;
        }

        public override bool IsGloCiphered()
        {
            return true;
        }
  }
}
