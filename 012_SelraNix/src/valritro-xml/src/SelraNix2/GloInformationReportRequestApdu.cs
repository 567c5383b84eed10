/*
 * Glo ciphered information report request made by MakeGloApdu from InformationReportRequest: Type
 * is GloInformationReportRequest, IsGloCiphered is true, and the body list is kept uncopied.
 */
using System;
using System.Collections.Generic;

namespace SelraNix
{
    public class GloInformationReportRequestApdu : CosemApduCiphered
    {
        public override ApduType Type
        {
            get { return ApduType.GloInformationReportRequest; }
        }

        public GloInformationReportRequestApdu(List<Byte> cipheredService)
        {
            this.CipheredService = cipheredService;
        }

        public override bool IsGloCiphered()
        {
            return true;
        }
  }
}
