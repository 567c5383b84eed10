/*
 * Delivers a response APDU and an integer tag to event handlers as readonly public fields set
 * once.
 */
using System;
using SelraNix;


namespace Add.Transfering
{

    public class ResponseEventArgs : EventArgs
    {
        public readonly CosemApdu ResponseApdu;
        public readonly int Tag;
        public ResponseEventArgs(CosemApdu responseApdu, int tag)
        {
            ResponseApdu = responseApdu;
            Tag = tag;
        }
    }

}
