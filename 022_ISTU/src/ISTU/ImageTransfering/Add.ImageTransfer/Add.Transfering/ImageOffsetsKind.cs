/*
 * Two kinds of image offsets, Body and FileName, used by ImageOffsets.
 */
namespace Add.Transfering
{
    public enum ImageOffsetsKind
    {
        Body,
        FileName
    }
}
