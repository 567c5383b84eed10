/*
 * Glo ciphered set response made by MakeGloApdu from SetResponse: Type is GloSetResponse,
 * IsGloCiphered is true, and the body list is stored as given.
 */
using System;
using System.Collections.Generic;

namespace SelraNix
{
    public class GloSetResponseApdu : CosemApduCiphered
    {
        public override ApduType Type
        {
            get { return ApduType.GloSetResponse;}
        }

        public GloSetResponseApdu(List<Byte> cipheredService)
        {
            this.CipheredService = cipheredService;
        }

        public override bool IsGloCiphered()
        {
            return true;
        }
   }
}
