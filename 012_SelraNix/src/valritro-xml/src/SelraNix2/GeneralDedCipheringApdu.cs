/*
 * Ded variant of the general ciphering APDU: it reports GeneralDedCiphering and IsDedCiphered. It
 * decodes itself from a buffer enumerator or a stream once the caller has read the type byte.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace SelraNix
{
    public class GeneralDedCipheringApdu : GeneralCipheringApdu
    {
        /// <summary>
        /// Leaves SystemTitle and CipheredContent as the empty lists from the base field
        /// initializers.
        /// </summary>
        public GeneralDedCipheringApdu()
        {
        }

        /// <summary>
        /// Rejects null lists up front, so encoding and printing can always read Count. The lists
        /// are stored, not copied.
        /// </summary>
        public GeneralDedCipheringApdu(List<Byte> systemTitle, List<Byte> cipheredContent)
        {
            if (systemTitle == null)
                throw new ArgumentNullException("systemTitle");
            if (cipheredContent == null)
                throw new ArgumentNullException("cipheredContent");

            this.SystemTitle = systemTitle;
            this.CipheredContent = cipheredContent;
        }

        public override ApduType Type
		{
			get { return ApduType.GeneralDedCiphering; }
		}

        /// <summary>
        /// Hides the base InternalDecode. It reads the title, then the content, which is the order
        /// Encode writes them; swapping the two calls would swap the fields.
        /// </summary>
        internal new static GeneralDedCipheringApdu InternalDecode(ref List<Byte>.Enumerator en)
        {
            List<Byte> title = DecodeOctetString(ref en);

            // Pick up the ciphered content.
            List<Byte> cipheredContent = DecodeOctetString(ref en);
            return new GeneralDedCipheringApdu(title, cipheredContent);
        }

       /// <summary>
       /// Stream form of the decode above, using the same title-then-content order.
       /// </summary>
       internal new static GeneralDedCipheringApdu InternalDecode(Stream stream)
        {
            List<Byte> title = DecodeOctetString(stream);

            // Pick up the ciphered content.
            List<Byte> cipheredContent = DecodeOctetString(stream);
            return new GeneralDedCipheringApdu(title, cipheredContent);
        }

        public override bool IsDedCiphered()
        {
            return true;
        }

    }
}
