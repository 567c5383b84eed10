/*
 * Carries an APDU whose service body is already ciphered, kept as an opaque byte list, and maps a
 * plain APDU type to the matching Glo or Ded wrapper class. Encode writes the subclass's Type
 * byte, then a length prefix and the raw CipheredService bytes. InternalDecodeMessage reads back
 * only the length and the bytes, so the caller must already have consumed the type byte and chosen
 * the class. The subclasses differ only in the Type they report and the IsGloCiphered or
 * IsDedCiphered flag they raise.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace SelraNix
{
    /// <summary>
    /// Base class for ciphered CosemApdu messages.
    /// </summary>
    public abstract class CosemApduCiphered : CosemApdu
    {
        /// <summary>
        /// Ciphered body, written verbatim after the length prefix. Subclass constructors replace
        /// this empty list with the caller's list, so the caller and the APDU share one instance.
        /// </summary>
        public List<Byte> CipheredService = new List<byte>();

        /// <summary>
        /// Layout is type, length, value. A 3-byte body gives the type byte, the length prefix for
        /// 3, then the 3 bytes in list order. An empty body gives just the type byte and a length
        /// of 0.
        /// </summary>
        public override void Encode(List<Byte> buf)
        {
            // TYPE.
            AxdrHelper.EncodeUInt8((byte)this.Type, buf);

            // LENGTH.
            AxdrHelper.EncodeLength(this.CipheredService.Count, buf);

            // VALUE. Just add to the buffer the characters.
            foreach (Byte b in this.CipheredService)
                AxdrHelper.EncodeUInt8(b, buf);
       }

        /// <summary>
        /// Same layout as the buffer overload, written straight to the stream. The two overloads
        /// must stay in step when the format changes.
        /// </summary>
        public override void Encode(Stream stream)
        {
            // TYPE.
            AxdrHelper.EncodeUInt8((byte)this.Type, stream);

            // LENGTH.
            AxdrHelper.EncodeLength(this.CipheredService.Count, stream);

            // VALUE. Just add to the buffer the characters.
            foreach (Byte b in this.CipheredService)
                AxdrHelper.EncodeUInt8(b, stream);
        }

        /// <summary>
        /// Reads a length prefix, then that many single bytes. The enumerator is passed by ref, so
        /// the caller's position ends just past the message. The type byte is not read here, and a
        /// length of 0 returns an empty list.
        /// </summary>
        internal static List<byte> InternalDecodeMessage(ref List<Byte>.Enumerator en)
        {
            // Pick up a length.
            int length = AxdrHelper.DecodeLength(ref en);
            List<byte> message = new List<byte>();
            for (int i = 0; i < length; ++i)
            {
                // Pick up a byte.
                message.Add(AxdrHelper.DecodeUInt8(ref en));
            }
            return message;
        }

        /// <summary>
        /// Stream counterpart of the enumerator overload, reading the same length-then-bytes layout
        /// from the stream's current position.
        /// </summary>
        internal static List<byte> InternalDecodeMessage(Stream stream)
        {
            // Pick up a length.
            int length = AxdrHelper.DecodeLength(stream);
            List<byte> message = new List<byte>();
            for (int i = 0; i < length; ++i)
            {
                // Pick up a byte.
                message.Add(AxdrHelper.DecodeUInt8(stream));
            }
            return message;
        }

       /// <summary>
        /// Factory to make a CosemApdu from a type.
        /// Caller becomes owner
        /// </summary>
        public static CosemApduCiphered MakeGloApdu(ApduType apduType, List<byte> cipheredService)
        {
            // Maps each of the sixteen plain types to its Glo subclass and hands the list over
            // uncopied. For example, ApduType.GetRequest yields a GloGetRequestApdu whose Type is
            // GloGetRequest.
            switch (apduType)
            {
                case ApduType.InitiateRequest:
                    return new GloInitiateRequestApdu(cipheredService);
                case ApduType.ReadRequest:
                    return new GloReadRequestApdu(cipheredService);
                case ApduType.WriteRequest:
                    return new GloWriteRequestApdu(cipheredService);
                case ApduType.InitiateResponse:
                    return new GloInitiateResponseApdu(cipheredService);
                case ApduType.ReadResponse:
                    return new GloReadResponseApdu(cipheredService);
                case ApduType.WriteResponse:
                    return new GloWriteResponseApdu(cipheredService);
                case ApduType.ConfirmedServiceError:
                    return new GloConfirmedServiceErrorApdu(cipheredService);
                case ApduType.UnconfirmedWriteRequest:
                    return new GloUnconfirmedWriteRequestApdu(cipheredService);
                case ApduType.InformationReportRequest:
                    return new GloInformationReportRequestApdu(cipheredService); 
                case ApduType.GetRequest:
                    return new GloGetRequestApdu(cipheredService);
                case ApduType.SetRequest:
                    return new GloSetRequestApdu(cipheredService);
                case ApduType.EventNotificationRequest:
                    return new GloEventNotificationRequestApdu(cipheredService);
                case ApduType.ActionRequest:
                    return new GloActionRequestApdu(cipheredService);
                case ApduType.GetResponse:
                    return new GloGetResponseApdu(cipheredService);
                case ApduType.SetResponse:
                    return new GloSetResponseApdu(cipheredService);
                case ApduType.ActionResponse:
                    return new GloActionResponseApdu(cipheredService);
                // Any type not listed, including one that is already a Glo or Ded type, throws
                // CosemException.
                default:
                    throw new CosemException(string.Format("Can not make glo ciphered apdu from apduType {0}", apduType));
            }
        }


        public static CosemApduCiphered MakeDedApdu(ApduType apduType, List<byte> cipheredService)
        {
            // Same sixteen plain types as MakeGloApdu, mapped to the Ded subclasses instead.
            // Keeping the two switches alike keeps Glo and Ded support symmetric.
            switch (apduType)
            {
                case ApduType.InitiateRequest:
                    return new DedInitiateRequestApdu(cipheredService);
                case ApduType.ReadRequest:
                    return new DedReadRequestApdu(cipheredService);
                case ApduType.WriteRequest:
                    return new DedWriteRequestApdu(cipheredService);
                case ApduType.InitiateResponse:
                    return new DedInitiateResponseApdu(cipheredService);
                case ApduType.ReadResponse:
                    return new DedReadResponseApdu(cipheredService);
                case ApduType.WriteResponse:
                    return new DedWriteResponseApdu(cipheredService);
                case ApduType.ConfirmedServiceError:
                    return new DedConfirmedServiceErrorApdu(cipheredService);
                case ApduType.UnconfirmedWriteRequest:
                    return new DedUnconfirmedWriteRequestApdu(cipheredService);
                case ApduType.InformationReportRequest:
                    return new DedInformationReportRequestApdu(cipheredService);
                case ApduType.GetRequest:
                    return new DedGetRequestApdu(cipheredService);
                case ApduType.SetRequest:
                    return new DedSetRequestApdu(cipheredService);
                case ApduType.EventNotificationRequest:
                    return new DedEventNotificationRequestApdu(cipheredService);
                case ApduType.ActionRequest:
                    return new DedActionRequestApdu(cipheredService);
                case ApduType.GetResponse:
                    return new DedGetResponseApdu(cipheredService);
                case ApduType.SetResponse:
                    return new DedSetResponseApdu(cipheredService);
                case ApduType.ActionResponse:
                    return new DedActionResponseApdu(cipheredService);
                default:
                    throw new CosemException(string.Format("Can not make ded ciphered apdu from apduType {0}", apduType));
            }
        }


        /// <summary>
        /// Prints the type name, the body length and the body as two-digit hex bytes, indented by
        /// level tabs. At level 1 with body 0A FF, the output is the tabbed type name and an
        /// opening brace, then "Data length = 2" and "[ 0A FF ]" one tab deeper, then a closing
        /// brace with no trailing newline.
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
            s.Append("\tData length = ");
            s.Append(this.CipheredService.Count);
            s.AppendLine();
            s.Append(prefix);
            s.Append("\t[ ");
            foreach (byte b in this.CipheredService)
            {
                s.AppendFormat("{0:X2} ", b);
            }
            s.AppendLine("]");
            s.Append(prefix);
            s.Append("}");
            return s.ToString();
        }
        
		/// <summary>
		/// Shared by every subclass. The Glo or Ded distinction comes from the subclass's own
		/// IsGloCiphered or IsDedCiphered.
		/// </summary>
		public override bool IsCiphered()
		{
			return true;
		}

	}
}
