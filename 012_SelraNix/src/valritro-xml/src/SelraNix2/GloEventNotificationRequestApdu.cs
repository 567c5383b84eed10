/*
 * Glo ciphered event notification request made by MakeGloApdu from EventNotificationRequest: Type
 * is GloEventNotificationRequest, IsGloCiphered is true, and the body list is kept uncopied.
 */
using System;
using System.Collections.Generic;

namespace SelraNix
{
    public class GloEventNotificationRequestApdu : CosemApduCiphered
    {
        public override ApduType Type
        {
            get { return ApduType.GloEventNotificationRequest; }
        }

        public GloEventNotificationRequestApdu(List<Byte> cipheredService)
        {
            this.CipheredService = cipheredService;
        }

        public override bool IsGloCiphered()
        {
            return true;
        }
}
}
