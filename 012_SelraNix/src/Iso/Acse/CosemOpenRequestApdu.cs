/*
 * Builds and parses the association request (aarq) message that opens a session, as a sequence of
 * tagged fields. ToBytes writes the fields in a fixed order: the application context name always,
 * then each optional field only when it is set. FromBytes walks any tag order, fills a new
 * instance field by field, and skips tags it does not know. Encode puts the aarq type byte and a
 * total length in front of ToBytes' output, and the two InternalDecode overloads read that length
 * and the body back. Setting UserInformation also decodes the embedded initiate request, so the
 * raw bytes and InitiateRequestApdu stay in step.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace SelraNix
{
    /// <summary>
    /// COSEM Open Request APDU.
    /// </summary>
    public class CosemOpenRequestApdu : CosemApdu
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
        /// Gets or sets the called AP title.
        /// </summary>
        /// <value>The called AP title.</value>
        public List<byte> CalledAPTitle;
        /// <summary>
        /// Gets or sets the called AE qualifier.
        /// </summary>
        /// <value>The called AE qualifier.</value>
        public List<byte> CalledAEQualifier;
        /// <summary>
        /// Gets or sets the called AP invocation id.
        /// </summary>
        /// <value>The called AP invocation id.</value>
        public sbyte? CalledAPInvocationId;
        /// <summary>
        /// Gets or sets the called AE invocation id.
        /// </summary>
        /// <value>The called AE invocation id.</value>
        public sbyte? CalledAEInvocationId;
        /// <summary>
        /// Gets or sets the calling AP title.
        /// </summary>
        /// <value>The calling AP title.</value>
        public List<byte> CallingAPTitle;
        /// <summary>
        /// Gets or sets the calling AE qualifier.
        /// </summary>
        /// <value>The calling AE qualifier.</value>
        public List<byte> CallingAEQualifier;
        /// <summary>
        /// Gets or sets the calling AP invocation id.
        /// </summary>
        /// <value>The calling AP invocation id.</value>
        public sbyte? CallingAPInvocationId;
        /// <summary>
        /// Gets or sets the calling AE invocation id.
        /// </summary>
        /// <value>The calling AE invocation id.</value>
        public sbyte? CallingAEInvocationId;
        /// <summary>
        /// Gets or sets the sender acse requirements.
        /// </summary>
        /// <value>The sender acse requirements.</value>
        public List<bool> SenderAcseRequirements;
        /// <summary>
        /// Gets or sets the name of the mechanism.
        /// </summary>
        /// <value>The name of the mechanism.</value>
        public ObjectIdentifier? MechanismName;
        /// <summary>
        /// Gets or sets the calling authentication value.
        /// </summary>
        /// <value>The calling authentication value.</value>
        public byte[] CallingAuthenticationValue;
        /// <summary>
        /// Gets or sets the implementation information.
        /// </summary>
        /// <value>The implementation information.</value>
        public string ImplementationInformation;
        /// <summary>
        /// Gets or sets the CosemInitiateRequestApdu data.
        /// </summary>
        /// <value>The CosemInitiateRequestApdu.</value>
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
                // Encode casts this value to the first byte of the message, so it must fit in one
                // byte.
                return ApduType.aarq;
            }
        }

        /// <summary>
        /// User information carrying the encoded initiate request APDU.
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
                // The raw bytes are stored as given, and the embedded APDU is decoded from them
                // straight away, so a later change to InitiateRequestApdu has no path back into
                // these bytes.
                _userInformation = value;
                if (_userInformation != null)
                {
                    // A fresh enumerator starts TryDecode at the first byte of the user
                    // information. Any bytes after the first APDU are ignored.
                    var en = _userInformation.GetEnumerator();
                    // The as cast yields null when TryDecode returns some other APDU type, so
                    // bytes that do not hold an initiate request leave InitiateRequestApdu null,
                    // while UserInformation keeps them.
                    InitiateRequestApdu = CosemApdu.TryDecode(ref en) as CosemInitiateRequestApdu;
                }
                else
                {
                    // Clearing the user information also clears the decoded request, so the pair
                    // never disagree.
                    InitiateRequestApdu = null;
                }
            }
        }

        /// <summary>
        /// Gets the initiate request Apdu.
        /// </summary>
        /// <value>The initiate request Apdu.</value>
        public CosemInitiateRequestApdu InitiateRequestApdu { get; private set; }
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="CosemOpenRequestApdu"/> class.
        /// </summary>
        /// <param name="applicationContextName">The name of the application context.</param>
        public CosemOpenRequestApdu(ObjectIdentifier applicationContextName)
        {
            ApplicationContextName = applicationContextName;
        }
        #endregion

        #region Encoding
        /// <summary>
        /// Encode the APDU instance fields to list of bytes.
        /// </summary>
        private List<byte> ToBytes()
        {
            // Only the body is produced here; the type byte and the overall length are added by
            // Encode. The fields are written in this order: A1, A2, A3, A6, A7, 8A, 8B, AC, BE.
            var aarq = new List<byte>();
            var acn = new List<byte>();
            // The object identifier is encoded into its own list first, because its byte count
            // must be written before it.
            ApplicationContextName.Encode(acn);
            AxdrHelper.EncodeUInt8(0xA1, aarq);
            // The length covers the 0x06 tag byte plus the identifier bytes; an identifier that
            // encodes to 7 bytes gives a length of 8.
            AxdrHelper.EncodeLength(acn.Count + 1, aarq);          // acn.Length + tag
            AxdrHelper.EncodeUInt8(0x06, aarq);       // object-identifier
            aarq.AddRange(acn);

            // A null title leaves out the whole A2 element. An empty list is still written, with
            // an inner length of zero.
            if (CalledAPTitle != null)
            {
                AxdrHelper.EncodeUInt8(0xA2, aarq);
                // The inner octet string (tag 0x04, length, bytes) is built in a scratch list, so
                // its full size is known for the outer length.
                var t = new List<byte>();
                AxdrHelper.EncodeUInt8(0x04, t);
                AxdrHelper.EncodeLength(CalledAPTitle.Count, t);
                t.AddRange(CalledAPTitle);
                AxdrHelper.EncodeLength(t.Count, aarq);
                aarq.AddRange(t);
            }

            if (CalledAEQualifier != null)
            {
                AxdrHelper.EncodeUInt8(0xA3, aarq);
                var t = new List<byte>();
                AxdrHelper.EncodeUInt8(0x04, t);
                AxdrHelper.EncodeLength(CalledAEQualifier.Count, t);
                t.AddRange(CalledAEQualifier);
                AxdrHelper.EncodeLength(t.Count, aarq);
                aarq.AddRange(t);
            }

            // The calling title and qualifier below use the same nested layout as the called ones,
            // under tags A6 and A7.
            if (CallingAPTitle != null)
            {
                AxdrHelper.EncodeUInt8(0xA6, aarq);
                var t = new List<byte>();
                AxdrHelper.EncodeUInt8(0x04, t);
                AxdrHelper.EncodeLength(CallingAPTitle.Count, t);
                t.AddRange(CallingAPTitle);
                AxdrHelper.EncodeLength(t.Count, aarq);
                aarq.AddRange(t);
            }

            if (CallingAEQualifier != null)
            {
                AxdrHelper.EncodeUInt8(0xA7, aarq);
                var t = new List<byte>();
                AxdrHelper.EncodeUInt8(0x04, t);
                AxdrHelper.EncodeLength(CallingAEQualifier.Count, t);
                t.AddRange(CallingAEQualifier);
                AxdrHelper.EncodeLength(t.Count, aarq);
                aarq.AddRange(t);
            }

            // The requirements are written as a bit string only when at least one bit is present;
            // a null or empty list leaves out the 8A element.
            if (SenderAcseRequirements != null && SenderAcseRequirements.Count > 0)
            {
                AxdrHelper.EncodeUInt8(0x8A, aarq);
                // The byte count rounds up to whole bytes. For example, 3 bits give 0 whole bytes
                // with a remainder of 3, so the count becomes 1.
                var length = SenderAcseRequirements.Count / 8;
                var fractional = SenderAcseRequirements.Count % 8;
                if (fractional != 0)
                {
                    length++;
                }
                // The extra 1 counts the unused-bits byte written next. With 3 bits the length is
                // 2.
                AxdrHelper.EncodeLength(length + 1, aarq);
                // This byte holds the number of padding bits in the last byte: 3 bits give 8 - 3 =
                // 5, and a multiple of 8 gives 0.
                AxdrHelper.EncodeUInt8((byte)(fractional == 0 ? 0 : 8 - fractional), aarq);
                var i = 0;
                var value = 0;
                // Bits fill each byte from the most significant end. The list true, false, true
                // sets bit 7 and bit 5, so 0xA0 is written, and the whole element is 8A 02 05 A0.
                foreach (var bit in SenderAcseRequirements)
                {
                    if (bit)
                        value |= (1 << (7 - i));

                    i++;

                    if (i == 8)
                    {
                        AxdrHelper.EncodeUInt8((byte)value, aarq);
                        i = 0;
                        value = 0;
                    }
                }
                // This flush writes the trailing partly filled byte. Without it, any bits past the
                // last multiple of 8 would be lost.
                if (i != 0)
                {   // Encode last partial byte if any bits left over.
                    AxdrHelper.EncodeUInt8((byte)value, aarq);
                }
            }

            if (MechanismName.HasValue)
            {
                // A mechanism equal to MechanismNameLowest is left out of the encoding altogether,
                // so after a round trip through FromBytes, MechanismName comes back null rather
                // than that value.
                if (!MechanismName.Value.Equals(StandardObjects.ObjectIdentifiers.MechanismNameLowest))
                {
                    // Unlike the other elements, no length is written here before the identifier.
                    // ObjectIdentifier.Encode writes whatever follows the 8B tag.
                    AxdrHelper.EncodeUInt8(0x8B, aarq);
                    MechanismName.Value.Encode(aarq);
                }
            }

            if (CallingAuthenticationValue != null)
            {
                AxdrHelper.EncodeUInt8(0xAC, aarq);
                // The outer length adds the value bytes, one byte for the 0x80 tag, and the count
                // GetByteLength returns for the inner length.
                var t = AxdrHelper.GetByteLength((ulong)CallingAuthenticationValue.Length);
                AxdrHelper.EncodeLength(CallingAuthenticationValue.Length + t + 1, aarq);
                AxdrHelper.EncodeUInt8(0x80, aarq);
                AxdrHelper.EncodeLength(CallingAuthenticationValue.Length, aarq);
                aarq.AddRange(CallingAuthenticationValue);
            }

            // The user information is written as an octet string (tag 0x04) inside BE. Its outer
            // length is worked out the same way as for the authentication value.
            if (UserInformation != null)
            {
                AxdrHelper.EncodeUInt8(0xBE, aarq);
                var t = AxdrHelper.GetByteLength((ulong)UserInformation.Count);
                AxdrHelper.EncodeLength(UserInformation.Count + t + 1, aarq);
                AxdrHelper.EncodeUInt8(0x04, aarq);
                AxdrHelper.EncodeLength(UserInformation.Count, aarq);
                aarq.AddRange(UserInformation);
            }

            return aarq;
        }

        private static CosemOpenRequestApdu FromBytes(List<byte> b)
        {
            // The identifier starts at its default and keeps that value if the input has no A1
            // element.
            var apdu = new CosemOpenRequestApdu(default(ObjectIdentifier));

            var en = b.GetEnumerator();
            // Each pass reads one tag from en.Current, and the matching case must consume the
            // whole element. That way the next MoveNext lands on the next tag.
            while (en.MoveNext())
            {
                byte p = en.Current;
                switch (p)
                {
                    case 0xA1:  // aCN
                        // The outer length is read only to step past it. Parsing then relies on
                        // the inner tag and its own length.
                        AxdrHelper.DecodeLength(ref en);
                        if (0x06 != AxdrHelper.DecodeUInt8(ref en))
                            throw new CosemException("Unsupported TAG");
                        apdu.ApplicationContextName = ObjectIdentifier.Decode(ref en);
                        break;
                    case 0xA2:  // CalledAPTitle
                        AxdrHelper.DecodeLength(ref en);

                        if (0x04 != AxdrHelper.DecodeUInt8(ref en))
                            throw new CosemException("Unsupported TAG");
                        var cat = AxdrHelper.DecodeLength(ref en);
                        // The declared length is trusted for the loop count, but the initial
                        // capacity is capped at the input size, so a large length field cannot
                        // reserve more than the buffer could hold.
                        apdu.CalledAPTitle = new List<byte>(Math.Min(cat, b.Count));
                        for (var i = 0; i < cat; i++)
                        {
                            apdu.CalledAPTitle.Add(AxdrHelper.DecodeUInt8(ref en));
                        }
                        break;

                    case 0xA3:  // CalledAEQualifier
                        AxdrHelper.DecodeLength(ref en);

                        if (0x04 != AxdrHelper.DecodeUInt8(ref en))
                            throw new CosemException("Unsupported TAG");
                        var caeq = AxdrHelper.DecodeLength(ref en);
                        apdu.CalledAEQualifier = new List<byte>(Math.Min(caeq, b.Count));
                        for (var i = 0; i < caeq; i++)
                        {
                            apdu.CalledAEQualifier.Add(AxdrHelper.DecodeUInt8(ref en));
                        }
                        break;

                    case 0xA6:  // CallingAPTitle
                        AxdrHelper.DecodeLength(ref en);

                        if (0x04 != AxdrHelper.DecodeUInt8(ref en))
                            throw new CosemException("Unsupported TAG");
                        var cpt = AxdrHelper.DecodeLength(ref en);
                        apdu.CallingAPTitle = new List<byte>(Math.Min(cpt, b.Count));
                        for (var i = 0; i < cpt; i++)
                        {
                            apdu.CallingAPTitle.Add(AxdrHelper.DecodeUInt8(ref en));
                        }
                        break;

                    case 0xA7:  // CallingAEQualifier
                        AxdrHelper.DecodeLength(ref en);

                        if (0x04 != AxdrHelper.DecodeUInt8(ref en))
                            throw new CosemException("Unsupported TAG");
                        var caq = AxdrHelper.DecodeLength(ref en);
                        apdu.CallingAEQualifier = new List<byte>(Math.Min(caq, b.Count));
                        for (var i = 0; i < caq; i++)
                        {
                            apdu.CallingAEQualifier.Add(AxdrHelper.DecodeUInt8(ref en));
                        }
                        break;

                    case 0x8A:
                        // One byte of the declared length is the unused-bits byte. Using the
                        // earlier example, a length of 2 leaves 1 data byte.
                        var len = AxdrHelper.DecodeLength(ref en) - 1;
                        var fractional = AxdrHelper.DecodeUInt8(ref en);
                        // This turns data bytes into a bit count: 1 byte with 5 padding bits gives
                        // 1 * 8 - 5 = 3 bits.
                        len = len * 8 - fractional;
                        apdu.SenderAcseRequirements = new List<bool>(Math.Min(len, b.Count * 8));
                        byte wb = 0;
                        for (var i = 0; i < len; i++)
                        {
                            // A new byte is read at every 8th bit. Bits are then taken from the
                            // most significant end, matching the order used by ToBytes.
                            if (i % 8 == 0)
                            {
                                wb = AxdrHelper.DecodeUInt8(ref en);
                            }
                            apdu.SenderAcseRequirements.Add(((wb >> (7 - (i % 8))) & 1) != 0);
                        }
                        break;

                    case 0x8B:
                        // No length is read for this tag. ObjectIdentifier.Decode consumes the
                        // identifier directly from the current position, which mirrors the way
                        // ToBytes writes it.
                        apdu.MechanismName = ObjectIdentifier.Decode(ref en);
                        break;

                    case 0xAC:
                        AxdrHelper.DecodeLength(ref en);
                        if (0x80 != AxdrHelper.DecodeUInt8(ref en))
                            throw new CosemException("Unsupported TAG");
                        var cat2 = AxdrHelper.DecodeLength(ref en);
                        // The array is allocated at its full declared size, so a length larger
                        // than the whole input is refused before the allocation.
                        if (cat2 > b.Count)
                            throw new CosemException("Invalid length");
                        apdu.CallingAuthenticationValue = new byte[cat2];
                        for (var i = 0; i < cat2; i++)
                        {
                            apdu.CallingAuthenticationValue[i] = AxdrHelper.DecodeUInt8(ref en);
                        }
                        break;

                    case 0xBE:  // UserInformation
                        AxdrHelper.DecodeLength(ref en);

                        if (0x04 != AxdrHelper.DecodeUInt8(ref en))
                            throw new CosemException("Unsupported TAG");
                        var ui = AxdrHelper.DecodeLength(ref en);
                        var _ui = new List<byte>(Math.Min(ui, b.Count));
                        for (var i = 0; i < ui; i++)
                        {
                            _ui.Add(AxdrHelper.DecodeUInt8(ref en));
                        }
                        // Assigning through the property, not the backing field, also decodes
                        // InitiateRequestApdu from these bytes.
                        apdu.UserInformation = _ui;
                        break;

                    default:
                        // An unknown tag is skipped by reading its length and discarding that many
                        // bytes, so parsing continues with the next element.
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
            // The message is laid out as the type byte, then the body length, then the body.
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
            // This is the same layout as the list overload, written to the stream.
            AxdrHelper.EncodeUInt8((byte)Type, stream);
            List<byte> bytes = ToBytes();
            AxdrHelper.EncodeLength(bytes.Count, stream);
            stream.Write(bytes.ToArray(), 0, bytes.Count);
        }
        internal static CosemOpenRequestApdu InternalDecode(ref List<byte>.Enumerator en)
        {
            // Reading starts at the length, so the caller must already have consumed the type
            // byte. Exactly that many bytes are copied before FromBytes parses them.
            var length = AxdrHelper.DecodeLength(ref en);
            var b = new List<byte>();
            for (var i = 0; i < length; i++)
            {
                b.Add(AxdrHelper.DecodeUInt8(ref en));
            }
            // FromBytes sees only this slice, so an element whose lengths run past the declared
            // body cannot read into the bytes that follow.
            return FromBytes(b);
        }
        /// <summary>
        /// Decodes the specified stream.
        /// </summary>
        /// <param name="stream">The stream.</param>
        /// <returns>Returns decoded OpenRequest.</returns>
        internal static CosemOpenRequestApdu InternalDecode(System.IO.Stream stream)
        {
            // This mirrors the enumerator overload: it reads the length and then that many bytes
            // from the stream.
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
        /// Determines whether the specified PDU is confirmed.
        /// </summary>
        /// <returns>True if confirmed, false otherwise.</returns>
        [Obsolete("IsConfirmed is deprecated, please use CosemApduLn.InvokeId.IsConfirmed instead.")]
        public override bool IsConfirmed()
        {
            // It returns true regardless of the instance's contents.
            return true;
        }

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <param name="level">The level of indentation.</param>
        /// <returns>A <see cref="System.String" /> that represents this instance.</returns>
        public override string ToString(int level)
        {
            // Each nesting level adds one tab before every line. Fields that are null are left
            // out.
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
            if (CalledAPTitle != null)
            {
                sb.Append(ind);
                sb.Append("\tCalledAPTitle = ");
                foreach (var b in CalledAPTitle)
                {
                    sb.AppendFormat("{0:X2} ", b);
                }
                sb.AppendLine();
            }
            if (CalledAEQualifier != null)
            {
                sb.Append(ind);
                sb.Append("\tCalledAEQualifier = ");
                foreach (var b in CalledAEQualifier)
                {
                    sb.AppendFormat("{0:X2} ", b);
                }
                sb.AppendLine();
            }
            if (CallingAPTitle != null)
            {
                sb.Append(ind);
                sb.Append("\tCallingAPTitle = ");
                foreach (var b in CallingAPTitle)
                {
                    sb.AppendFormat("{0:X2} ", b);
                }
                sb.AppendLine();
            }
            if (CallingAEQualifier != null)
            {
                sb.Append(ind);
                sb.Append("\tCallingAEQualifier = ");
                foreach (var b in CallingAEQualifier)
                {
                    sb.AppendFormat("{0:X2} ", b);
                }
                sb.AppendLine();
            }
            if (SenderAcseRequirements != null)
            {
                sb.Append(ind);
                sb.Append("\tSenderAcseRequirements = ");
                var _sar = new List<string>();
                foreach (var b in SenderAcseRequirements)
                {
                    _sar.Add(b.ToString());
                }
                sb.AppendLine(string.Join(", ", _sar.ToArray()));
            }
            if (MechanismName.HasValue)
            {
                sb.Append(ind);
                sb.Append("\tMechanismName = ");
                sb.Append(MechanismName.Value);
                sb.AppendLine();
            }
            if (CallingAuthenticationValue != null)
            {
                sb.Append(ind);
                sb.Append("\tCallingAuthenticationValue = ");
                // The authentication value is masked: only its length shows, as one asterisk per
                // byte.
                sb.AppendLine(new string('*', CallingAuthenticationValue.Length));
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
                // The user information is decoded again here, separately from InitiateRequestApdu.
                // Any APDU type TryDecode recognises gets printed.
                var en = UserInformation.GetEnumerator();
                {
                    var apdu = CosemApdu.TryDecode(ref en);
                    if (apdu != null)
                    {
                        // The embedded APDU is indented two levels deeper than this one.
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
