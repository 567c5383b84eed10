/*
 * Ded ciphered initiate response made by MakeDedApdu from InitiateResponse: Type is
 * DedInitiateResponse, IsDedCiphered is true, and the body list is stored as given.
 */
using System;
using System.Collections.Generic;

namespace SelraNix
{
    public class DedInitiateResponseApdu : CosemApduCiphered
    {
        public override ApduType Type
        {
            get { return ApduType.DedInitiateResponse; }
        }

        public DedInitiateResponseApdu(List<Byte> cipheredService)
        {
            this.CipheredService = cipheredService;
        }

        public override bool IsDedCiphered()
        {
            return true;
        }
  }
}
