/*
 * Ded ciphered read response made by MakeDedApdu from ReadResponse: Type is DedReadResponse,
 * IsDedCiphered is true, and the body list is stored as given.
 */
using System;
using System.Collections.Generic;

namespace SelraNix
{
    public class DedReadResponseApdu : CosemApduCiphered
    {
        public override ApduType Type
        {
            get { return ApduType.DedReadResponse; }
        }

        public DedReadResponseApdu(List<Byte> cipheredService)
        {
            this.CipheredService = cipheredService;
        }

        public override bool IsDedCiphered()
        {
            return true;
        }
 }
}
