/*
 * Ded ciphered write request made by MakeDedApdu from WriteRequest: Type is DedWriteRequest,
 * IsDedCiphered is true, and the body list is kept uncopied. The obsolete IsConfirmed returns true
 * for every instance, and its message points to the InvokeId check.
 */
using System;
using System.Collections.Generic;

namespace SelraNix
{
    public class DedWriteRequestApdu : CosemApduCiphered
    {
        public override ApduType Type
        {
            get { return ApduType.DedWriteRequest; }
        }

        public DedWriteRequestApdu(List<Byte> cipheredService)
        {
            this.CipheredService = cipheredService;
        }

        [Obsolete("IsConfirmed is deprecated, please use CosemApduLn.InvokeId.IsConfirmed instead.")]
        public override bool IsConfirmed()
        {
            return true;
        }

        public override bool IsDedCiphered()
        {
            return true;
        }
   }
}
