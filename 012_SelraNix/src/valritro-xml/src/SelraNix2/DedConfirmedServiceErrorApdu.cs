/*
 * Ded ciphered confirmed service error made by MakeDedApdu from ConfirmedServiceError: Type is
 * DedConfirmedServiceError, IsDedCiphered is true, and the body list is stored uncopied.
 */
using System;
using System.Collections.Generic;

namespace SelraNix
{
    public class DedConfirmedServiceErrorApdu : CosemApduCiphered
    {
        public override ApduType Type
        {
            get { return ApduType.DedConfirmedServiceError; }
        }

        public DedConfirmedServiceErrorApdu(List<Byte> cipheredService)
        {
            this.CipheredService = cipheredService;
        }

        public override bool IsDedCiphered()
        {
            return true;
        }
    }
}
