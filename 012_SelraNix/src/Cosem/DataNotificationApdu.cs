/*
 * Models a COSEM data-notification APDU and converts it to and from A-XDR bytes, through either a
 * byte list or a stream with the same layout. Encode writes the APDU tag, the 32-bit
 * invoke-id-and-priority, a date-time length byte (12 when a date-time is present, 0 when absent),
 * the optional date-time, and then the body using the base class code options. The InternalDecode
 * pair reads the same sequence except the tag, so the caller must consume and dispatch on the tag
 * first. ToString renders an indented tree for logging.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace SelraNix
{
    /// <summary>
    /// ASN definition (Green book 7th):
    /// DataNotification ::= [APPLICATION 15] SEQUENCE
    /// {
    ///     long-invoke-id-and-priority LongInvokeIdAndPriority,
    ///     date-time CHOICE
    ///     {
    ///         octet-string OCTET STRING,
    ///         NULL-DATA [0] IMPLICIT NULL
    ///     },
    ///     notification-body DataNotification-Body
    /// }
    ///
    /// DataNotification-Body ::= COMPLETE-CHOICE
    /// {
    ///     data-value Data,
    ///     void-value VoidData
    /// }
    /// </summary>
    public class DataNotificationApdu : CosemApdu
    {
        /// <summary>
        /// Gets long invoke id and priority parameter.
        /// </summary>
        public LongInvokeIdAndPriority LongInvokeIdAndPriority;

        /// <summary>
        /// Optional timestamp; null is encoded as a single zero length byte with no date-time after
        /// it.
        /// </summary>
        public CosemDateTime? DateTime;

        /// <summary>
        /// Defaults to an empty Data, so the constructors that take no body still leave Body
        /// non-null.
        /// </summary>
        public Data Body = new Data();

        public override ApduType Type
        {
            get { return ApduType.DataNotification; }
        }

        /// <summary>
        /// Create data notification apdu.
        /// </summary>
        public DataNotificationApdu(LongInvokeIdAndPriority longInvokeIdAndPriority)
        {
            this.LongInvokeIdAndPriority = longInvokeIdAndPriority;
        }

        /// <summary>
        /// Create data notification apdu.
        /// </summary>
        public DataNotificationApdu(LongInvokeIdAndPriority longInvokeIdAndPriority, Data value)
        {
            this.LongInvokeIdAndPriority = longInvokeIdAndPriority;
            this.Body = value;
        }

        /// <summary>
        /// Create data notification apdu.
        /// </summary>
        public DataNotificationApdu(CosemDateTime dateTime, LongInvokeIdAndPriority longInvokeIdAndPriority)
        {
            this.DateTime = dateTime;
            this.LongInvokeIdAndPriority = longInvokeIdAndPriority;
        }

        /// <summary>
        /// Create data notification apdu.
        /// </summary>
        public DataNotificationApdu(CosemDateTime dateTime, LongInvokeIdAndPriority longInvokeIdAndPriority, Data body)
        {
            this.LongInvokeIdAndPriority = longInvokeIdAndPriority;
            this.DateTime = dateTime;
            this.Body = body;
        }

        /// <summary>
        /// Create data notification apdu.
        /// </summary>
        public DataNotificationApdu(CosemDateTime? dateTime, LongInvokeIdAndPriority longInvokeIdAndPriority)
        {
            // The nullable overloads let the decoders pass an absent date-time straight through;
            // null here gives the same wire form as the constructors without a date-time.
            this.DateTime = dateTime;
            this.LongInvokeIdAndPriority = longInvokeIdAndPriority;
        }

        /// <summary>
        /// Create data notification apdu.
        /// </summary>
        public DataNotificationApdu(CosemDateTime? dateTime, LongInvokeIdAndPriority longInvokeIdAndPriority, Data body)
        {
            this.DateTime = dateTime;
            this.LongInvokeIdAndPriority = longInvokeIdAndPriority;
            this.Body = body;
        }

        public override void Encode(List<byte> buf)
        {
            // The APDU tag comes first; InternalDecode does not read it back, so decoding starts
            // right after this byte.
            AxdrHelper.EncodeUInt8((byte)Type, buf);
            AxdrHelper.EncodeUInt32(LongInvokeIdAndPriority.Value, buf);
            // Length byte for the date-time CHOICE: 12 marks a present date-time whose encoding
            // follows, and 0 marks NULL-DATA; InternalDecode accepts only these two values.
            AxdrHelper.EncodeUInt8(this.DateTime != null ? (byte)12 : (byte)0, buf);
            if (this.DateTime != null) 
                this.DateTime.Value.Encode(buf);
            // The body is encoded with the code options inherited from CosemApdu.
            Body.Encode(buf, CodeOptions);
        }

        public override void Encode(Stream stream)
        {
            // Same byte layout as the list overload, written directly to the stream.
            AxdrHelper.EncodeUInt8((byte)Type, stream);
            AxdrHelper.EncodeUInt32(LongInvokeIdAndPriority.Value, stream);
            AxdrHelper.EncodeUInt8(this.DateTime != null ? (byte)12 : (byte)0, stream);
            if (this.DateTime != null)
                this.DateTime.Value.Encode(stream);
            Body.Encode(stream, CodeOptions);
        }

        #region Decoding static methods

        internal static DataNotificationApdu InternalDecode(ref List<byte>.Enumerator en)
        {
            // Starts with the invoke id because the caller has already consumed the tag byte.
            var paramInvokeId = AxdrHelper.DecodeUInt32(ref en);
            CosemDateTime? dateTime = null;
            // The length byte selects the date-time branch: 0 leaves it null, 12 decodes a
            // CosemDateTime, and any other value throws a CosemException before the body is read.
            switch (AxdrHelper.DecodeUInt8(ref en))
            {
                case 0:
                    break;

                case 12:
                    dateTime = CosemDateTime.Decode(ref en);
                    break;

                default:
                    throw new CosemException("Invalid DateTime length");
            }
            Data data = Data.Decode(ref en);
            // Uses the nullable constructor so that a missing date-time stays null.
            return new DataNotificationApdu(dateTime, new LongInvokeIdAndPriority(paramInvokeId), data);
        }

        internal static DataNotificationApdu InternalDecode(Stream stream)
        {
            // Stream twin of the enumerator decoder; both must change together to keep the two
            // formats in step.
            var paramInvokeId = AxdrHelper.DecodeUInt32(stream);
            CosemDateTime? dateTime = null;
            switch (AxdrHelper.DecodeUInt8(stream))
            {
                case 0:
                    break;

                case 12:
                    dateTime = CosemDateTime.Decode(stream);
                    break;

                default:
                    throw new CosemException("Invalid DateTime length");
            }
            Data data = Data.Decode(stream);
            return new DataNotificationApdu(dateTime, new LongInvokeIdAndPriority(paramInvokeId), data);
        }
        
        #endregion

        public override string ToString(int level)
        {
            // Indentation depth is level tabs; fields get one extra tab and the body is rendered
            // at level + 1, so nested output lines up.
            string tabs = new string('\t', level);
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.Append(tabs);
            sb.Append(Type);
            sb.AppendLine();
            sb.Append(tabs);
            sb.AppendLine("{");

                sb.Append(tabs);
                sb.Append("\tLongInvoke id = ");
                sb.Append(LongInvokeIdAndPriority);
                sb.AppendLine();

                // The date-time line is left out when none is set, matching the optional wire
                // field.
                if (this.DateTime != null)
                {
                    sb.Append(tabs);
                    sb.Append("\tDateTime = ");
                    sb.Append(DateTime);
                    sb.AppendLine();
                }

                sb.Append(Body.ToString(level + 1));
                sb.AppendLine();

            sb.Append(tabs);
            sb.Append("}");
            return sb.ToString();
        }

        public override int GetHashCode()
        {
            // Combines the base hash with the invoke id and priority; the date-time and body do
            // not take part.
            return base.GetHashCode() ^ LongInvokeIdAndPriority.GetHashCode();
        }
    }
}
