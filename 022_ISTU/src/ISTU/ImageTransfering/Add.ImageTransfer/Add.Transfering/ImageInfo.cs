/*
 * Holds an image's identification and signature bytes along with the offsets where they sit. The
 * public constructor rejects null or empty arrays and keeps its own copies, so later changes to
 * the caller's arrays do not reach this object. The protected constructor lets a subclass fill the
 * properties itself.
 */
using System;
namespace Add.Transfering
{
    public class ImageInfo
    {
        public uint IdentificationOffset { get; protected set; }
        public byte[] Identification { get; protected set; }
        public uint SignatureOffset { get; protected set; }
        public byte[] Signature { get; protected set; }

        /// <summary>
        /// Leaves every property unset, so a derived type must assign them through the protected
        /// setters.
        /// </summary>
        protected ImageInfo()
        {
        }

        /// <summary>
        /// конструктор
        /// </summary>
        public ImageInfo(uint identificationOffset, byte[] identification,
                              uint signatureOffset, byte[] signature)
        {
            if (identification == null) throw new ArgumentNullException("identification");
            if (identification.Length == 0) throw new ArgumentException("Identification is empty");
            if (signature == null) throw new ArgumentNullException("signature");
            if (signature.Length == 0) throw new ArgumentException("Signature is empty");

            IdentificationOffset = identificationOffset;
            Identification = new byte[identification.Length];
            Array.Copy(identification, Identification, identification.Length);
            SignatureOffset = signatureOffset;
            Signature = new byte[signature.Length];
            Array.Copy(signature, Signature, signature.Length);
        }
    }
}
