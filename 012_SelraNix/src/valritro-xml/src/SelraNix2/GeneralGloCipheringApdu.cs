/*
 * Glo variant of the general ciphering APDU: it reports GeneralGloCiphering and IsGloCiphered. It
 * decodes itself from a buffer enumerator or a stream once the caller has read the type byte.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace SelraNix
{
    public class GeneralGloCipheringApdu : GeneralCipheringApdu
    {
        /// <summary>
        /// Leaves both byte lists as the empty ones created by the base field initializers.
        /// </summary>
        public GeneralGloCipheringApdu()
        {
        }

        /// <summary>
        /// Rejects null lists before storing them, so Encode and ToString can read Count. The
        /// caller's lists are kept, not copied.
        /// </summary>
        public GeneralGloCipheringApdu(List<Byte> systemTitle, List<Byte> cipheredContent)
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
			get { return ApduType.GeneralGloCiphering; }
		}

        /// <summary>
        /// Hides the base InternalDecode. It reads the title first, then the content, matching the
        /// order in which Encode writes them.
        /// </summary>
        internal new static GeneralGloCipheringApdu InternalDecode(ref List<Byte>.Enumerator en)
        {
            List<Byte> title = DecodeOctetString(ref en);

            // Pick up the ciphered content.
            List<Byte> cipheredContent = DecodeOctetString(ref en);
            return new GeneralGloCipheringApdu(title, cipheredContent);
        }

       /// <summary>
       /// Stream form of the decode above, with the same field order.
       /// </summary>
       internal new static GeneralGloCipheringApdu InternalDecode(Stream stream)
        {
            List<Byte> title = DecodeOctetString(stream);

            // Pick up the ciphered content.
            List<Byte> cipheredContent = DecodeOctetString(stream);
            return new GeneralGloCipheringApdu(title, cipheredContent);
        }

        public override bool IsGloCiphered()
        {
            return true;
        }
 
    }
}
