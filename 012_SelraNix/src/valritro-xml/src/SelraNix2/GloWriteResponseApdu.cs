/*
 * Glo ciphered write response made by MakeGloApdu from WriteResponse: Type is GloWriteResponse,
 * IsGloCiphered is true, and the given body list is kept uncopied.
 */
using System;
using System.Collections.Generic;

namespace SelraNix
{
    public class GloWriteResponseApdu : CosemApduCiphered
    {
        public override ApduType Type
        {
            get { return ApduType.GloWriteResponse; }
        }

        public GloWriteResponseApdu(List<Byte> cipheredService)
        {
            this.CipheredService = cipheredService;
        }

        public override bool IsGloCiphered()
        {
            return true;
        }
   }
}
