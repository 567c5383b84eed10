/*
 * Holds one of two enum values, an ACSE service user value or an ACSE service provider value, and
 * converts it to and from a fixed five-byte form. Each constructor fills exactly one of the two
 * nullable fields. The encoders take the user branch when that field is set and otherwise the
 * provider branch, writing an outer tag, an outer length of 3, an inner tag 0x02, an inner length
 * 0x01 and the value as a signed byte. The decoders read the same five bytes in order, check the
 * three fixed framing bytes, and let the outer tag choose which constructor receives the value.
 * The List and Stream overloads do the same work over the two kinds of buffer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace SelraNix
{
    /// <summary>
    /// A tagged choice: at most one field is meant to hold a value, and which one is set decides
    /// the outer tag written on the wire.
    /// </summary>
    [Serializable]
    public struct AssociateSourceDiagnostic
    {
        // ACSE-service-user
        public AcseServiceUser? AcseServiceUser;
        // ACSE-service-provider
        public AcseServiceProvider? AcseServiceProvider;

        /// <summary>
        /// Selects the user alternative; the provider field is cleared so Encode takes its 0xA1
        /// branch.
        /// </summary>
        public AssociateSourceDiagnostic(
            AcseServiceUser acseServiceUser)
        {
            AcseServiceUser = acseServiceUser;
            AcseServiceProvider = null;
        }
        /// <summary>
        /// Selects the provider alternative; with the user field null, Encode falls through to its
        /// 0xA2 branch.
        /// </summary>
        public AssociateSourceDiagnostic(
            AcseServiceProvider acseServiceProvider)
        {
            AcseServiceUser = null;
            AcseServiceProvider = acseServiceProvider;
        }

        public override string ToString()
        {
            return ToString(0);
        }
        /// <summary>
        /// Each set field is written after its own indent of level tabs, using the enum's own text;
        /// with one field set, the result is a single indented name.
        /// </summary>
        public string ToString(int level)
        {
            string indent = new string('\t', level);
            StringBuilder sb = new StringBuilder();


            if (AcseServiceUser.HasValue)
            {
                sb.Append(indent);
                sb.Append(AcseServiceUser.Value);
            }
            if (AcseServiceProvider.HasValue)
            {
                sb.Append(indent);
                sb.Append(AcseServiceProvider.Value);
            }


            return sb.ToString();
        }

        /// <summary>
        /// Writes five bytes; for example, a user value of 1 becomes A1 03 02 01 01. The outer
        /// length 3 counts the inner tag, inner length and value bytes. The enum is narrowed to
        /// sbyte, so only values from -128 to 127 fit.
        /// </summary>
        public void Encode(List<byte> buf)
        {
            if (AcseServiceUser.HasValue)
            {
                // tag
                AxdrHelper.EncodeUInt8(0xA1, buf);
                // total length
                AxdrHelper.EncodeUInt8(0x03, buf);
                // tag
                AxdrHelper.EncodeUInt8(0x02, buf);
                // length
                AxdrHelper.EncodeUInt8(0x01, buf);
                // value
                AxdrHelper.EncodeInt8((sbyte)AcseServiceUser.Value, buf);
            }
            else
            {
                // tag
                AxdrHelper.EncodeUInt8(0xA2, buf);
                // total length
                AxdrHelper.EncodeUInt8(0x03, buf);
                // tag
                AxdrHelper.EncodeUInt8(0x02, buf);
                // length
                AxdrHelper.EncodeUInt8(0x01, buf);
                // value
                AxdrHelper.EncodeInt8((sbyte)AcseServiceProvider.Value, buf);
            }
        }
        /// <summary>
        /// Writes the same byte sequence as the list overload, straight to the stream.
        /// </summary>
        public void Encode(Stream stream)
        {
            if (AcseServiceUser.HasValue)
            {
                // tag
                AxdrHelper.EncodeUInt8(0xA1, stream);
                // total length
                AxdrHelper.EncodeUInt8(0x03, stream);
                // tag
                AxdrHelper.EncodeUInt8(0x02, stream);
                // length
                AxdrHelper.EncodeUInt8(0x01, stream);
                // value
                AxdrHelper.EncodeInt8((sbyte)AcseServiceUser.Value, stream);
            }
            else
            {
                // tag
                AxdrHelper.EncodeUInt8(0xA2, stream);
                // total length
                AxdrHelper.EncodeUInt8(0x03, stream);
                // tag
                AxdrHelper.EncodeUInt8(0x02, stream);
                // length
                AxdrHelper.EncodeUInt8(0x01, stream);
                // value
                AxdrHelper.EncodeInt8((sbyte)AcseServiceProvider.Value, stream);
            }
        }

        /// <summary>
        /// The outer tag is read first but only checked after the three framing bytes, so a bad tag
        /// is reported once the framing has been consumed. The value is then read as a signed byte
        /// and cast to the enum chosen by that tag.
        /// </summary>
        public static AssociateSourceDiagnostic Decode(
            ref List<byte>.Enumerator en)
        {
            byte tag = AxdrHelper.DecodeUInt8(ref en);
            if (0x03 != AxdrHelper.DecodeUInt8(ref en))
            {
                throw new CosemException("Invalid AssociateSourceDiagnostic length");
            }

            if (0x02 != AxdrHelper.DecodeUInt8(ref en))
            {
                throw new CosemException("Invalid AssociateSourceDiagnostic tag");
            }

            if (0x01 != AxdrHelper.DecodeUInt8(ref en))
            {
                throw new CosemException("Invalid AssociateSourceDiagnostic length");
            }


            switch (tag)
            {
                case 0xA1:
                    return new AssociateSourceDiagnostic(
                        (AcseServiceUser)AxdrHelper.DecodeInt8(ref en));
                case 0xA2:
                    return new AssociateSourceDiagnostic(
                        (AcseServiceProvider)AxdrHelper.DecodeInt8(ref en));
                default:
                    throw new CosemException("Invalid AssociateSourceDiagnostic tag");
            }
        }
        /// <summary>
        /// Mirrors the enumerator overload, consuming the same five bytes from the stream.
        /// </summary>
        public static AssociateSourceDiagnostic Decode(
            Stream stream)
        {
            byte tag = AxdrHelper.DecodeUInt8(stream);
            if (0x03 != AxdrHelper.DecodeUInt8(stream))
            {
                throw new CosemException("Invalid AssociateSourceDiagnostic length");
            }

            if (0x02 != AxdrHelper.DecodeUInt8(stream))
            {
                throw new CosemException("Invalid AssociateSourceDiagnostic tag");
            }

            if (0x01 != AxdrHelper.DecodeUInt8(stream))
            {
                throw new CosemException("Invalid AssociateSourceDiagnostic length");
            }


            switch (tag)
            {
                case 0xA1:
                    return new AssociateSourceDiagnostic(
                        (AcseServiceUser)AxdrHelper.DecodeInt8(stream));
                case 0xA2:
                    return new AssociateSourceDiagnostic(
                        (AcseServiceProvider)AxdrHelper.DecodeInt8(stream));
                default:
                    throw new CosemException("Invalid AssociateSourceDiagnostic tag");
            }
        }
    }
}
