/*
 * Builds image info by cutting the identification and signature out of a full image body. It keeps
 * the body itself for later use and for the readable dump in ToString.
 */
using System;
using System.Text;
namespace Add.Transfering
{
    public class ImageInfoAndBody : ImageInfo
    {
        public readonly byte[] Body;

        /// <summary>
        /// Runs the empty protected base constructor, so the null, length and range checks here
        /// take the place of the base ones.
        /// </summary>
        public ImageInfoAndBody(uint identificationOffset, uint identificationLength,
              uint signatureOffset, uint signatureLength, byte[] body)
        {
            if (body == null) throw new ArgumentNullException("imageBody");
            if (identificationLength == 0) throw new ArgumentException("IdentificationLength is invalid");
            // Offset 10 with length 4 passes only if the body holds at least 14 bytes.
            if (identificationOffset + identificationLength > body.Length) throw new ArgumentException("Identification bytes are out of range");
            if (signatureLength == 0) throw new ArgumentException("SignatureLength is invalid");
            if (signatureOffset + signatureLength > body.Length) throw new ArgumentException("Signature bytes are out of range");

            // Identification and signature are copied out, but Body keeps a reference to the
            // caller's array, so later changes to that array show through Body.
            Identification = new byte[(int)identificationLength];
            Array.Copy(body, (int)identificationOffset, Identification, 0, (int)identificationLength);
            Signature = new byte[(int)signatureLength];
            Array.Copy(body, (int)signatureOffset, Signature, 0, (int)signatureLength);

            IdentificationOffset = identificationOffset;
            SignatureOffset = signatureOffset;
            Body = body;
        }

        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("ImageInfo: ");
            // Byte arrays print as hyphen-separated hex through BitConverter, for example 0A-1B.
            builder.Append("imageSize=").Append(Body.Length);
            builder.Append(" identificationOffset=").Append(IdentificationOffset);
            builder.Append(" identification=").Append(BitConverter.ToString(Identification));
            builder.Append(" signatureOffset=").Append(SignatureOffset);
            builder.Append(" signature=").Append(BitConverter.ToString(Signature));
            return builder.ToString();
        }
    }
}
