/*
 * Glo ciphered confirmed service error made by MakeGloApdu from ConfirmedServiceError: Type is
 * GloConfirmedServiceError, IsGloCiphered is true, and the body list is stored uncopied.
 */
using System;
using System.Collections.Generic;

namespace SelraNix
{
    public class GloConfirmedServiceErrorApdu : CosemApduCiphered
    {
        public override ApduType Type
        {
            get { return ApduType.GloConfirmedServiceError; }
        }

        public GloConfirmedServiceErrorApdu(List<Byte> cipheredService)
        {
            this.CipheredService = cipheredService;
        }

        public override bool IsGloCiphered()
        {
            return true;
        }

   }
}
