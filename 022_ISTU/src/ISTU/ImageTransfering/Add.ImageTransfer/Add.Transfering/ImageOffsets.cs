/*
 * Holds where identification and signature lie in an image, and which kind of offsets they are.
 */
namespace Add.Transfering
{
    public struct ImageOffsets
    {
        public ImageOffsetsKind Kind;
        public uint IdentificationOffset;
        public uint IdentificationLength;
        public uint SignatureOffset;
        public uint SignatureLength;
    }
}
