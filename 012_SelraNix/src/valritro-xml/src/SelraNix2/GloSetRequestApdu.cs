/*
 * Glo ciphered set request made by MakeGloApdu from SetRequest: Type is GloSetRequest,
 * IsGloCiphered is true, and the given body list is kept uncopied.
 */
using System;
using System.Collections.Generic;

namespace SelraNix
{
    public class GloSetRequestApdu : CosemApduCiphered
    {
        public override ApduType Type
        {
            get { return ApduType.GloSetRequest; }
        }

        public GloSetRequestApdu(List<Byte> cipheredService)
        {
            this.CipheredService = cipheredService;
        }

        public override bool IsGloCiphered()
        {
            return true;
        }

    }
}
