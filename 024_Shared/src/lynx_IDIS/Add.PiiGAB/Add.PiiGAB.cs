/*
 * Event payload holding a raw byte buffer with a serial number and an identification number, all
 * set by the constructor.
 */
using System;
using AXDR2;

namespace Add.PiiGAB
{
    public class PiiGabEventArgs : EventArgs
    {
        public byte[] Buf;
        public uint IdentificationNo;
        public uint SerialNo;

        public PiiGabEventArgs(byte[] buf, uint serialNo, uint identificationNo)
        {
            Buf = buf;
            SerialNo = serialNo;
            IdentificationNo = identificationNo;
        }
    }
}
