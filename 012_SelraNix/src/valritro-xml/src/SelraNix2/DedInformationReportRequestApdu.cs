/*
 * Ded ciphered information report request made by MakeDedApdu from InformationReportRequest: Type
 * is DedInformationReportRequest, IsDedCiphered is true, and the body list is kept uncopied.
 */
using System;
using System.Collections.Generic;

namespace SelraNix
{
    public class DedInformationReportRequestApdu : CosemApduCiphered
    {
        public override ApduType Type
        {
            get { return ApduType.DedInformationReportRequest; }
        }

        public DedInformationReportRequestApdu(List<Byte> cipheredService)
        {
            this.CipheredService = cipheredService;
        }

       public override bool IsDedCiphered()
        {
            return true;
        }
 }
}
