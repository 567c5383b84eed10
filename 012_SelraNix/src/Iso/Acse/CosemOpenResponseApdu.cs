/*
 * Builds and parses the association response (aare) message, as tagged fields carrying the result
 * of an association attempt. ToBytes always writes the application context name, the association
 * result and the source diagnostic, then each optional field that is set. FromBytes accepts any
 * tag order and starts from an Accepted result and a default diagnostic, which remain when those
 * tags are absent. Encode adds the aare type byte and the total length, and InternalDecode reads
 * them back from a list enumerator or a stream. Setting UserInformation also decodes the embedded
 * initiate response, so the raw bytes and InitiateResponseApdu stay in step.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace SelraNix
{
    /// <summary>
    /// DLMS Open Response APDU.
    /// </summary>
    [Serializable]
    public class CosemOpenResponseApdu : CosemApdu
    {
        #region Fields

        /// <summary>
        /// Gets or sets the protocol version.
        /// </summary>
        /// <value>The protocol version.</value>
        public List<byte> ProtocolVersion;
        /// <summary>
        /// Gets or sets the name of the application context.
        /// </summary>
        /// <value>The name of the application context.</value>
        public ObjectIdentifier ApplicationContextName;
        /// <summary>
        /// ACSE ASSOCIATION RESULT.
        /// </summary>
        public AssociationResult AssociationResult;
        /// <summary>
        /// ACSE ASSOCIATION RESULT SOURCE DIAGNOSTIC.
        /// </summary>
        public AssociateSourceDiagnostic ResultSourceDiagnostic;
        /// <summary>
        /// Gets or sets the responding AP title.
        /// </summary>
        /// <value>The responding AP title.</value>
        public List<byte> RespondingAPTitle;
        /// <summary>
        /// Gets or sets the responding AE qualifier.
        /// </summary>
        /// <value>The responding AE qualifier.</value>
        public List<byte> RespondingAEQualifier;
        /// <summary>
        /// Gets or sets the responding AP invocation id.
        /// </summary>
        /// <value>The responding AP invocation id.</value>
        public sbyte? RespondingAPInvocationId;
        /// <summary>
        /// Gets or sets the responding AE invocation id.
        /// </summary>
        /// <value>The responding AE invocation id.</value>
        public sbyte? RespondingAEInvocationId;
        /// <summary>
        /// Gets or sets the responder acse requirements.
        /// </summary>
        /// <value>The responder acse requirements.</value>
        public List<bool> ResponderAcseRequirements;
        /// <summary>
        /// Gets or sets the name of the mechanism.
        /// </summary>
        /// <value>The name of the mechanism.</value>
        public ObjectIdentifier? MechanismName;
        /// <summary>
        /// Gets or sets the responding authentication value.
        /// </summary>
        /// <value>The responding authentication value.</value>
        public byte[] RespondingAuthenticationValue;
        /// <summary>
        /// Gets or sets the implementation information.
        /// </summary>
        /// <value>The implementation information.</value>
        public string ImplementationInformation;
        /// <summary>
        /// Gets or sets the CosemInitiateResponseApdu data.
        /// </summary>
        /// <value>The CosemInitiateResponseApdu.</value>
        private List<byte> _userInformation;
        #endregion
        #region Properties
        /// <summary>
        /// Gets the type of APDU.
        /// </summary>
        /// <value>The type of APDU.</value>
        public override ApduType Type
        {
            get
            {
                // Encode writes this value as the first byte of the message.
                return ApduType.aare;
            }
        }

        /// <summary>
        /// User information carrying the encoded initiate response APDU.
        /// Encoded as A-XDR binary octet string.
        /// </summary>
        public List<byte> UserInformation
        {
            get
            {
                return _userInformation;
            }
            set
            {
                // The raw bytes are kept exactly as given, and the embedded response is decoded
                // from them at once.
                _userInformation = value;
                if (_userInformation != null)
                {
                    var en = _userInformation.GetEnumerator();
                    // The as cast leaves InitiateResponseApdu null when the bytes decode to
                    // anything other than an initiate response.
                    InitiateResponseApdu = CosemApdu.TryDecode(ref en) as CosemInitiateResponseApdu;
                }
                else
                {
                    // Clearing the bytes also clears the decoded response.
                    InitiateResponseApdu = null;
                }
            }
        }

        /// <summary>
        /// Gets the initiate response Apdu.
        /// </summary>
        /// <value>The initiate response Apdu.</value>
        public CosemInitiateResponseApdu InitiateResponseApdu { get; private set; }

        #endregion
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="CosemOpenResponseApdu"/> class positive result.
        /// </summary>
        /// <param name="applicationContextName">The name of the application context.</param>
        /// <param name="associationResult">The association result.</param>
        /// <param name="resultSourceDiagnostic">The ACSE ASSOCIATION RESULT diagnostic.</param>
        public CosemOpenResponseApdu(ObjectIdentifier applicationContextName, AssociationResult associationResult, AssociateSourceDiagnostic resultSourceDiagnostic)
        {
            // The association result and its diagnostic are stored exactly as passed; no check
            // ties one to the other.
            ApplicationContextName = applicationContextName;
            AssociationResult = associationResult;
            ResultSourceDiagnostic = resultSourceDiagnostic;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CosemOpenResponseApdu"/> class negative result.
        /// </summary>
        /// <param name="applicationContextName">The name of the application context.</param>
        /// <param name="associationResult">The association result.</param>
        /// <param name="acseServiceUser">ASSOCIATION RESULT SERVICE-USER diagnostic.</param>
        public CosemOpenResponseApdu(ObjectIdentifier applicationContextName, AssociationResult associationResult, AcseServiceUser acseServiceUser)
        {
            ApplicationContextName = applicationContextName;
            AssociationResult = associationResult;
            // The service-user diagnostic is wrapped in an AssociateSourceDiagnostic, so ToBytes
            // handles every constructor the same way.
            ResultSourceDiagnostic = new AssociateSourceDiagnostic(acseServiceUser);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CosemOpenResponseApdu"/> class negative result.
        /// </summary>
        /// <param name="applicationContextName">The name of the application context.</param>
        /// <param name="associationResult">The association result.</param>
        /// <param name="acseServiceProvider">ACSE ASSOCIATION RESULT SERVICE-PROVIDER diagnostic.</param>
        public CosemOpenResponseApdu(
            ObjectIdentifier applicationContextName,
            AssociationResult associationResult,
            AcseServiceProvider acseServiceProvider)
        {
            ApplicationContextName = applicationContextName;
            AssociationResult = associationResult;
            // The service-provider diagnostic is wrapped in the same way as the service-user one.
            ResultSourceDiagnostic = new AssociateSourceDiagnostic(acseServiceProvider);
        }
        #endregion

        #region Encoding
        /// <summary>
        /// Encode the APDU instance fields to list of bytes.
        /// </summary>
        private List<byte> ToBytes()
        {
            // Only the body is built here. A1, A2 and A3 are always written, followed by the
            // optional A4, A5, 88, 89, AA and BE elements.
            var aare = new List<byte>();
            var acn = new List<byte>();
            ApplicationContextName.Encode(acn);
            AxdrHelper.EncodeUInt8(0xA1, aare);
            // The length counts the 0x06 tag byte plus the encoded identifier bytes.
            AxdrHelper.EncodeLength(acn.Count + 1, aare);          // acn.Length + tag
            AxdrHelper.EncodeUInt8(0x06, aare);       // object-identifier
            aare.AddRange(acn);

            // The result element has a fixed layout: length 3, an integer tag 0x02 of length 1,
            // and the result as one signed byte. FromBytes checks each of these bytes.
            AxdrHelper.EncodeUInt8(0xA2, aare);
            AxdrHelper.EncodeUInt8(0x03, aare);
            AxdrHelper.EncodeUInt8(0x02, aare);
            AxdrHelper.EncodeUInt8(0x01, aare);
            AxdrHelper.EncodeInt8((sbyte)AssociationResult, aare);

            AxdrHelper.EncodeUInt8(0xA3, aare);
            // A fixed length of 5 is written before the diagnostic, so
            // ResultSourceDiagnostic.Encode must produce exactly that many bytes. FromBytes
            // rejects any other length.
            AxdrHelper.EncodeUInt8(0x05, aare);
            ResultSourceDiagnostic.Encode(aare);

            if (RespondingAPTitle != null)
            {
                AxdrHelper.EncodeUInt8(0xA4, aare);
                // The inner octet string is built first, so its size can be written as the outer
                // length.
                var t = new List<byte>();
                AxdrHelper.EncodeUInt8(0x04, t);
                AxdrHelper.EncodeLength(RespondingAPTitle.Count, t);
                t.AddRange(RespondingAPTitle);
                AxdrHelper.EncodeLength(t.Count, aare);
                aare.AddRange(t);
            }

            if (RespondingAEQualifier != null)
            {
                AxdrHelper.EncodeUInt8(0xA5, aare);
                var t = new List<byte>();
                AxdrHelper.EncodeUInt8(0x04, t);
                AxdrHelper.EncodeLength(RespondingAEQualifier.Count, t);
                t.AddRange(RespondingAEQualifier);
                AxdrHelper.EncodeLength(t.Count, aare);
                aare.AddRange(t);
            }

            // Unlike the request side, an empty list is still written: tag 88, length 1, and an
            // unused-bits byte of 0, with no data bytes.
            if (ResponderAcseRequirements != null)
            {
                AxdrHelper.EncodeUInt8(0x88, aare);
                // Bits round up to whole bytes. For example, 10 bits give 1 whole byte with a
                // remainder of 2, so the count becomes 2.
                var length = ResponderAcseRequirements.Count / 8;
                var fractional = ResponderAcseRequirements.Count % 8;
                if (fractional != 0)
                {
                    length++;
                }
                // The extra 1 counts the unused-bits byte; with 10 bits the length is 3.
                AxdrHelper.EncodeLength(length + 1, aare);
                // With 10 bits, the last byte carries 8 - 2 = 6 unused bits.
                AxdrHelper.EncodeUInt8((byte)(fractional == 0 ? 0 : 8 - fractional), aare);
                var i = 0;
                var value = 0;
                // Each byte is packed from its most significant bit down, and a byte is written
                // each time 8 bits have been collected.
                foreach (var bit in ResponderAcseRequirements)
                {
                    if (bit)
                        value |= (1 << (7 - i));

                    i++;

                    if (i == 8)
                    {
                        AxdrHelper.EncodeUInt8((byte)value, aare);
                        i = 0;
                        value = 0;
                    }
                }
                // This flush writes the last partly filled byte; with 10 bits, it holds bits 9 and
                // 10 in positions 7 and 6.
                if (i != 0)
                {   // Encode last partial byte if any bits left over.
                    AxdrHelper.EncodeUInt8((byte)value, aare);
                }
            }

            if (MechanismName.HasValue)
            {
                // Any mechanism name that is set is written, with no value left out. As with the
                // request, no length precedes the identifier.
                AxdrHelper.EncodeUInt8(0x89, aare);
                MechanismName.Value.Encode(aare);
            }

            if (RespondingAuthenticationValue != null)
            {
                AxdrHelper.EncodeUInt8(0xAA, aare);
                // The outer length is the value byte count, plus one for the 0x80 tag, plus the
                // count GetByteLength returns for the inner length.
                var t = AxdrHelper.GetByteLength((ulong)RespondingAuthenticationValue.Length);
                AxdrHelper.EncodeLength(RespondingAuthenticationValue.Length + t + 1, aare);
                AxdrHelper.EncodeUInt8(0x80, aare);
                AxdrHelper.EncodeLength(RespondingAuthenticationValue.Length, aare);
                aare.AddRange(RespondingAuthenticationValue);
            }

            // The raw user-information bytes are wrapped as an octet string (tag 0x04) inside BE,
            // with the outer length worked out as for the authentication value.
            if (UserInformation != null)
            {
                AxdrHelper.EncodeUInt8(0xBE, aare);
                var t = AxdrHelper.GetByteLength((ulong)UserInformation.Count);
                AxdrHelper.EncodeLength(UserInformation.Count + t + 1, aare);
                AxdrHelper.EncodeUInt8(0x04, aare);
                AxdrHelper.EncodeLength(UserInformation.Count, aare);
                aare.AddRange(UserInformation);
            }

            return aare;
        }

        private static CosemOpenResponseApdu FromBytes(List<byte> b)
        {
            // These defaults remain whenever the input lacks the matching tag, so a body without
            // A2 decodes as Accepted.
            var apdu = new CosemOpenResponseApdu(default(ObjectIdentifier), AssociationResult.Accepted, default(AssociateSourceDiagnostic));

            var en = b.GetEnumerator();
            // Each case must consume its whole element, so that the next MoveNext lands on the
            // next tag byte.
            while (en.MoveNext())
            {
                byte p = en.Current;
                switch (p)
                {
                    case 0xA1:  // aCN
                        AxdrHelper.DecodeLength(ref en);
                        if (0x06 != AxdrHelper.DecodeUInt8(ref en))
                            throw new CosemException("Unsupported ApplicationContextName TAG");
                        apdu.ApplicationContextName = ObjectIdentifier.Decode(ref en);
                        break;

                    case 0xA2:  // AssociationResult
                        // No general length decode is done here. The exact bytes ToBytes writes
                        // (03 02 01) are required, and any other value throws.
                        if (0x03 != AxdrHelper.DecodeUInt8(ref en))
                            throw new CosemException("Invalid AssociationResult length");
                        if (0x02 != AxdrHelper.DecodeUInt8(ref en))
                            throw new CosemException("Invalid AssociationResult tag");
                        if (0x01 != AxdrHelper.DecodeUInt8(ref en))
                            throw new CosemException("Invalid AssociationResult length");
                        // The signed byte is cast directly to the enum, so values with no named
                        // member still get through.
                        apdu.AssociationResult = (AssociationResult)AxdrHelper.DecodeInt8(ref en);
                        break;

                    case 0xA3:  // ResultSourceDiagnostic
                        // The fixed length byte 0x05 is checked, and
                        // AssociateSourceDiagnostic.Decode then reads the rest of the element.
                        if (0x05 != AxdrHelper.DecodeUInt8(ref en))
                            throw new CosemException("Invalid ResultSourceDiagnostic length");
                        apdu.ResultSourceDiagnostic = AssociateSourceDiagnostic.Decode(ref en);
                        break;

                    case 0xA4:  // RespondingAPTitle
                        // The outer length is skipped, and the inner octet-string length controls
                        // how many bytes are read.
                        AxdrHelper.DecodeLength(ref en);

                        if (0x04 != AxdrHelper.DecodeUInt8(ref en))
                            throw new CosemException("Unsupported TAG");
                        var cat = AxdrHelper.DecodeLength(ref en);
                        // The initial capacity is capped at the input size, so a huge declared
                        // length does not reserve a matching amount up front.
                        apdu.RespondingAPTitle = new List<byte>(Math.Min(cat, b.Count));
                        for (var i = 0; i < cat; i++)
                        {
                            apdu.RespondingAPTitle.Add(AxdrHelper.DecodeUInt8(ref en));
                        }
                        break;

                    case 0xA5:  // RespondingAEQualifier
                        AxdrHelper.DecodeLength(ref en);

                        if (0x04 != AxdrHelper.DecodeUInt8(ref en))
                            throw new CosemException("Unsupported TAG");
                        var caq = AxdrHelper.DecodeLength(ref en);
                        apdu.RespondingAEQualifier = new List<byte>(Math.Min(caq, b.Count));
                        for (var i = 0; i < caq; i++)
                        {
                            apdu.RespondingAEQualifier.Add(AxdrHelper.DecodeUInt8(ref en));
                        }
                        break;

                    case 0x88:
                        // One byte of the declared length is the unused-bits byte. Using the
                        // earlier example, a length of 3 leaves 2 data bytes.
                        var len = AxdrHelper.DecodeLength(ref en) - 1;
                        var fractional = AxdrHelper.DecodeUInt8(ref en);
                        // 2 data bytes with 6 unused bits give 2 * 8 - 6 = 10 bits.
                        len = len * 8 - fractional;
                        apdu.ResponderAcseRequirements = new List<bool>(Math.Min(len, b.Count * 8));
                        byte wb = 0;
                        for (var i = 0; i < len; i++)
                        {
                            // A new byte is read every 8 bits, and bits are taken from the high
                            // end, matching the encoder.
                            if (i % 8 == 0)
                            {
                                wb = AxdrHelper.DecodeUInt8(ref en);
                            }
                            apdu.ResponderAcseRequirements.Add(((wb >> (7 - (i % 8))) & 1) != 0);
                        }
                        break;

                    case 0x89:
                        // ObjectIdentifier.Decode reads straight after the tag, because ToBytes
                        // writes no length here.
                        apdu.MechanismName = ObjectIdentifier.Decode(ref en);
                        break;

                    case 0xAA:
                        AxdrHelper.DecodeLength(ref en);
                        if (0x80 != AxdrHelper.DecodeUInt8(ref en))
                            throw new CosemException("Unsupported TAG");
                        var cat2 = AxdrHelper.DecodeLength(ref en);
                        // The array is allocated at its declared size, so any length beyond the
                        // whole input is rejected first.
                        if (cat2 > b.Count)
                            throw new CosemException("Invalid length");
                        apdu.RespondingAuthenticationValue = new byte[cat2];
                        for (var i = 0; i < cat2; i++)
                        {
                            apdu.RespondingAuthenticationValue[i] = AxdrHelper.DecodeUInt8(ref en);
                        }
                        break;

                    case 0xBE:  // UserInformation
                        AxdrHelper.DecodeLength(ref en);

                        if (0x04 != AxdrHelper.DecodeUInt8(ref en))
                            throw new CosemException("Unsupported TAG");
                        var _ui = AxdrHelper.DecodeLength(ref en);
                        var ui = new List<byte>(Math.Min(_ui, b.Count));
                        for (var i = 0; i < _ui; i++)
                        {
                            ui.Add(AxdrHelper.DecodeUInt8(ref en));
                        }
                        // Assigning through the property also fills InitiateResponseApdu.
                        apdu.UserInformation = ui;
                        break;

                    default:
                        // Unknown tags are skipped by their declared length, so fields this code
                        // does not model do not stop parsing.
                        var l = AxdrHelper.DecodeLength(ref en);
                        for (var i = 0; i < l; i++)
                        {
                            AxdrHelper.DecodeUInt8(ref en);
                        }

                        break;
                }
            }

            return apdu;
        }

        /// <summary>
        /// Encodes to list of bytes.
        /// </summary>
        /// <param name="buf">The buffer.</param>
        public override void Encode(List<byte> buf)
        {
            // The output is the type byte, then the body length, then the body.
            AxdrHelper.EncodeUInt8((byte)Type, buf);
            // The body is built once, and its count gives the length prefix written before it.
            var bytes = ToBytes();
            AxdrHelper.EncodeLength(bytes.Count, buf);
            buf.AddRange(bytes);
        }

        /// <summary>
        /// Encodes the to stream.
        /// </summary>
        /// <param name="stream">The stream.</param>
        public override void Encode(System.IO.Stream stream)
        {
            // This writes the same layout as the list overload, to the stream.
            AxdrHelper.EncodeUInt8((byte)Type, stream);
            List<byte> bytes = ToBytes();
            AxdrHelper.EncodeLength(bytes.Count, stream);
            stream.Write(bytes.ToArray(), 0, bytes.Count);
        }

        internal static CosemOpenResponseApdu InternalDecode(ref List<byte>.Enumerator en)
        {
            // Reading starts at the length, so the type byte must already have been consumed. The
            // body is copied into its own list before parsing.
            var length = AxdrHelper.DecodeLength(ref en);
            var b = new List<byte>();
            for (var i = 0; i < length; i++)
            {
                b.Add(AxdrHelper.DecodeUInt8(ref en));
            }
            // FromBytes is confined to the copied body, so tags are read only within the declared
            // length.
            return FromBytes(b);
        }

        /// <summary>
        /// Decodes the specified stream.
        /// </summary>
        /// <param name="stream">The stream.</param>
        /// <returns>Returns decoded OpenResponse.</returns>
        internal static CosemOpenResponseApdu InternalDecode(System.IO.Stream stream)
        {
            // This follows the enumerator overload, reading the length and then exactly that many
            // bytes from the stream.
            var length = AxdrHelper.DecodeLength(stream);
            var b = new List<byte>();
            for (var i = 0; i < length; i++)
            {
                b.Add(AxdrHelper.DecodeUInt8(stream));
            }
            return FromBytes(b);
        }
        #endregion

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <param name="level">The level of indentation.</param>
        /// <returns>A <see cref="System.String" /> that represents this instance.</returns>
        public override string ToString(int level)
        {
            // Each level adds one leading tab. The result and diagnostic are always printed, while
            // null optional fields are skipped.
            string ind = new string('\t', level);
            StringBuilder sb = new StringBuilder();
            sb.Append(ind);
            sb.Append(Type);
            sb.Append(ind);
            sb.AppendLine("{");
            sb.Append(ind);
            sb.Append("\tApplicationContextName = ");
            sb.Append(ApplicationContextName);
            sb.AppendLine();
            sb.Append(ind);
            sb.Append("\tAssociationResult = ");
            sb.Append(AssociationResult);
            sb.AppendLine();
            sb.Append(ind);
            sb.Append("\tResultSourceDiagnostic = ");
            sb.Append(ResultSourceDiagnostic);
            sb.AppendLine();
            if (RespondingAPTitle != null)
            {
                sb.Append(ind);
                sb.Append("\tRespondingAPTitle = ");
                foreach (var b in RespondingAPTitle)
                {
                    sb.AppendFormat("{0:X2} ", b);
                }
                sb.AppendLine();
            }
            if (RespondingAEQualifier != null)
            {
                sb.Append(ind);
                sb.Append("\tRespondingAEQualifier = ");
                foreach (var b in RespondingAEQualifier)
                {
                    sb.AppendFormat("{0:X2} ", b);
                }
                sb.AppendLine();
            }
            if (MechanismName.HasValue)
            {
                sb.Append(ind);
                sb.Append("\tMechanismName = ");
                sb.Append(MechanismName.Value);
                sb.AppendLine();
            }
            if (RespondingAuthenticationValue != null)
            {
                sb.Append(ind);
                sb.Append("\tRespondingAuthenticationValue = ");
                // The authentication value is shown only as asterisks, one per byte.
                sb.AppendLine(new string('*', RespondingAuthenticationValue.Length));
            }
            if (UserInformation != null)
            {
                sb.Append(ind);
                sb.Append("\tUserInformation = ");
                foreach (var b in UserInformation)
                {
                    sb.AppendFormat("{0:X2} ", b);
                }
                sb.AppendLine();
                // The user information is decoded again for display. Any APDU that TryDecode
                // recognises is printed, not only an initiate response.
                var en = UserInformation.GetEnumerator();
                {
                    var apdu = CosemApdu.TryDecode(ref en);
                    if (apdu != null)
                    {
                        // The nested APDU is indented two levels deeper.
                        sb.AppendLine(apdu.ToString(level + 2));
                    }
                }
            }
            sb.Append(ind);
            sb.Append("}");
            return sb.ToString();
        }
    }
}
