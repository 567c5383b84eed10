/*
 * Ded ciphered write response made by MakeDedApdu from WriteResponse: Type is DedWriteResponse,
 * IsDedCiphered is true, and the given body list is kept uncopied.
 */
using System;
using System.Collections.Generic;

namespace SelraNix
{
    public class DedWriteResponseApdu : CosemApduCiphered
    {
        public override ApduType Type
        {
            get { return ApduType.DedWriteResponse; }
        }

        public DedWriteResponseApdu(List<Byte> cipheredService)
        {
            this.CipheredService = cipheredService;
        }

        public override bool IsDedCiphered()
        {
            return true;
        }
 }
}
