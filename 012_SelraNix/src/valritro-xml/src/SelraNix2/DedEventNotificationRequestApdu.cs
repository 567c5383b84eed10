/*
 * Ded ciphered event notification request made by MakeDedApdu from EventNotificationRequest: Type
 * is DedEventNotificationRequest, IsDedCiphered is true, and the body list is kept uncopied.
 */
using System;
using System.Collections.Generic;

namespace SelraNix
{
    public class DedEventNotificationRequestApdu : CosemApduCiphered
    {
        public override ApduType Type
        {
            get { return ApduType.DedEventNotificationRequest; }
        }

        public DedEventNotificationRequestApdu(List<Byte> cipheredService)
        {
            this.CipheredService = cipheredService;
        }

        public override bool IsDedCiphered()
        {
            return true;
        }
    }
}
