/*
 * Holds a system title and a ciphered content as two opaque byte lists and writes them as one
 * APDU. The output is the type byte, a length prefix and the title bytes, then a length prefix and
 * the content bytes. DecodeOctetString reads one length-prefixed field, and the Ded and Glo
 * subclasses call it twice, title first, to mirror Encode. ToString prints both fields as hex.
 * IsCiphered and IsGeneral return true for every subclass.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace SelraNix
{
    public abstract class GeneralCipheringApdu : CosemApdu
    {
        /// <summary>
        /// Title bytes, encoded before the content. The subclasses' two-argument constructors
        /// replace this empty list with the caller's own list.
        /// </summary>
        public List<Byte> SystemTitle = new List<byte>();
        /// <summary>
        /// Ciphered bytes, encoded after the title with their own length prefix.
        /// </summary>
        public List<Byte> CipheredContent = new List<byte>();

        /// <summary>
        /// Each field carries its own length prefix. With an 8-byte title and 20-byte content, the
        /// output is the type byte, the prefix for 8, the 8 bytes, the prefix for 20, then the 20
        /// bytes.
        /// </summary>
        public override void Encode(List<Byte> buf)
        {
            // Type.
            AxdrHelper.EncodeUInt8((byte)this.Type, buf);
            
            // title Length.
            AxdrHelper.EncodeLength(this.SystemTitle.Count, buf);

            // title. Just add to the buffer the characters.
            foreach (Byte b in this.SystemTitle)
                AxdrHelper.EncodeUInt8(b, buf);

            // cipheredApdu Length.
            AxdrHelper.EncodeLength(this.CipheredContent.Count, buf);

            // cipheredApdu. Just add to the buffer the characters.
            foreach (Byte b in this.CipheredContent)
                AxdrHelper.EncodeUInt8(b, buf);
        }

        /// <summary>
        /// Stream mirror of the buffer overload. Both must write the fields in the order the
        /// subclasses read them back through DecodeOctetString.
        /// </summary>
        public override void Encode(Stream stream)
        {
            // Type.
            AxdrHelper.EncodeUInt8((byte)this.Type, stream);
            
            // title Length.
            AxdrHelper.EncodeLength(this.SystemTitle.Count, stream);

            // title. Just add to the buffer the characters.
            foreach (Byte b in this.SystemTitle)
                AxdrHelper.EncodeUInt8(b, stream);

            // cipheredApdu Length.
            AxdrHelper.EncodeLength(this.CipheredContent.Count, stream);

            // cipheredApdu. Just add to the buffer the characters.
            foreach (Byte b in this.CipheredContent)
                AxdrHelper.EncodeUInt8(b, stream);
      }

        /// <summary>
        /// Reads a length, then that many bytes, advancing the shared enumerator. A zero length
        /// returns an empty list.
        /// </summary>
        protected static List<Byte> DecodeOctetString(ref List<Byte>.Enumerator en)
        {
            // Pick up a length.
            int length = AxdrHelper.DecodeLength(ref en);

            // Pick up the octets.
            List<Byte> octetString = new List<Byte>();
            for (int i = 0; i < length; ++i)
            {
                octetString.Add(AxdrHelper.DecodeUInt8(ref en));
            }
            return octetString;
        }

        /// <summary>
        /// Stream form, reading one length-prefixed field from the current position.
        /// </summary>
        protected static List<Byte> DecodeOctetString(Stream stream)
        {
            // Pick up a length.
            int length = AxdrHelper.DecodeLength(stream);

            // Pick up the octets.
            List<Byte> octetString = new List<Byte>();
            for (int i = 0; i < length; ++i)
            {
                octetString.Add(AxdrHelper.DecodeUInt8(stream));
            }
            return octetString;
        }

        /// <summary>
        /// Same hex layout as the single-body ciphered APDU, with a length line and bracketed bytes
        /// for SystemTitle, then the same for CipheredContent.
        /// </summary>
        public override string ToString(int level)
        {
            string prefix = new string('\t', level);
            StringBuilder s = new StringBuilder();
            s.Append(prefix);
            s.Append(this.Type);
            s.AppendLine();
            s.Append(prefix);
            s.AppendLine("{");
            s.Append(prefix);
            s.Append("\tSystemTitle length = ");
            s.Append(this.SystemTitle.Count);
            s.AppendLine();
            s.Append(prefix);
            s.Append("\t[ ");

            foreach (byte b in this.SystemTitle)
            {
                s.AppendFormat("{0:X2} ", b);
            }
            s.AppendLine("]");
            s.Append(prefix);
            s.Append("\tCipheredContent length = ");
            s.Append(this.CipheredContent.Count);
            s.AppendLine();
            s.Append(prefix);
            s.Append("\t[ ");
            foreach (byte b in this.CipheredContent)
            {
                s.AppendFormat("{0:X2} ", b);
            }
            s.AppendLine("]");
            s.Append(prefix);
            s.Append("}");
            return s.ToString();
        }
      
		public override bool IsCiphered()
		{
			return true;
		}

        public override bool IsGeneral()
        {
            return true;
        }

	}
}
