/*
 * Holds one received item: its DataKind, the byte buffer and the data-link DataIndicationResult,
 * in readonly fields set once by the constructor.
 */
using Add.HDLC.DLLayerCore;
using Add.InterfacesEx;

namespace SoldeMex.Iec6205646Transport
{
    class ReceivedData
    {
        public readonly DataKind Kind;
        public readonly byte[] Buffer;
        public readonly DataIndicationResult Result;

        public ReceivedData(DataKind kind, byte[] buffer, DataIndicationResult result)
        {
            Kind = kind;
            Buffer = buffer;
            Result = result;
        }
    }
}
