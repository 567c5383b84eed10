/*
 * Models an information-report request: an optional current time plus a list of variable access
 * specifications and a list of data values. Encode writes the APDU type byte, then a presence flag
 * for the time, then the time as a VisibleString Data item when it is present. It then writes each
 * list prefixed by its own length, passing CodeOptions down to every element. InternalDecode reads
 * the same sequence back, parses the time text into a DateTime, and chooses the constructor that
 * leaves CurrentTime null when no time was sent. The list and stream overloads share one layout
 * and must be changed together.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace SelraNix
{
    /// <summary>
    /// Represents an information-report-request
    /// </summary>
    public class InformationReportRequestApdu : CosemApduSn
    {
        /// <summary>
        /// Null means no time is sent; Encode then writes only a false flag and no timestamp.
        /// </summary>
        public DateTime? CurrentTime;
        /// <summary>
        /// Sent as its own length-prefixed list, separate from Values. Entries pair with Values by
        /// position, and this class does not check that the two counts agree.
        /// </summary>
        public List<VariableAccessSpecification> Specification;
        public List<Data> Values;
        /// <summary>
        /// Returns the type of the apdu
        /// </summary>
        public override ApduType Type
        {
            get { return ApduType.InformationReportRequest; }
        }

        /// <summary>
        /// New instance of InformationReportRequest
        /// </summary>
        public InformationReportRequestApdu(List<VariableAccessSpecification> specification,
                                            List<Data> values)
        {
            this.CurrentTime = null;
            this.Specification = specification;
            this.Values = values;
        }
        /// <summary>
        /// New instance of InformationReportRequest
        /// </summary>
        public InformationReportRequestApdu(DateTime currentTime,
            List<VariableAccessSpecification> specification, List<Data> values)
        {
            // Stores the given time, so Encode will send a true flag followed by the timestamp
            // text.
            this.CurrentTime = currentTime;
            this.Specification = specification;
            this.Values = values;
        }
        public override void Encode(List<byte> buf)
        {
            // encode the type
            AxdrHelper.EncodeUInt8((byte)this.Type, buf);
            // encode current time
            AxdrHelper.EncodeBool(this.CurrentTime.HasValue, buf);
            // The timestamp follows the flag only when it is present, so the decoder must read the
            // flag first to know whether a Data item comes next.
            if (this.CurrentTime.HasValue)
            {
                // encode date
                string dt = this.CurrentTime.Value.ToString("yyyyMMddHHmmss.")
                    + this.CurrentTime.Value.Millisecond.ToString("D3");

                // The text is yyyyMMddHHmmss, then a dot, then the milliseconds padded to three
                // digits. For example, 250 ms becomes a 14-digit stamp followed by '.250', which
                // InternalDecode turns back into 0.25 s.
                Data d = new Data(Data.Tag.VisibleString, dt);
                d.Encode(buf, this.CodeOptions);
            }
            // Each list carries its own length prefix, written before its elements.
            AxdrHelper.EncodeLength(this.Specification.Count, buf);
            foreach (VariableAccessSpecification cur in this.Specification)
            {
                cur.Encode(buf, this.CodeOptions);
            }

            AxdrHelper.EncodeLength(this.Values.Count, buf);
            foreach (Data cur in this.Values)
            {
                cur.Encode(buf, this.CodeOptions);
            }
        }
        /// <summary>
        /// Stream twin of the list encode, with the identical field order.
        /// </summary>
        public override void Encode(Stream stream)
        {
            // encode the type
            AxdrHelper.EncodeUInt8((byte)this.Type, stream);
            // encode current time
            AxdrHelper.EncodeBool(this.CurrentTime.HasValue, stream);
            if (this.CurrentTime.HasValue)
            {
                // encode date
                string dt = this.CurrentTime.Value.ToString("yyyyMMddHHmmss.")
                    + this.CurrentTime.Value.Millisecond.ToString("D3");
                Data d = new Data(Data.Tag.VisibleString, dt);
                d.Encode(stream, this.CodeOptions);
            }
            AxdrHelper.EncodeLength(this.Specification.Count, stream);
            foreach (VariableAccessSpecification cur in this.Specification)
            {
                cur.Encode(stream, this.CodeOptions);
            }

            AxdrHelper.EncodeLength(this.Values.Count, stream);
            foreach (Data cur in this.Values)
            {
                cur.Encode(stream, this.CodeOptions);
            }
        }
        /// <summary>
        /// Reads, in order, the presence flag, the optional timestamp, the specification list and
        /// the value list. The enumerator must already be past the type byte. It is passed by ref
        /// because it is a struct and the caller keeps its position.
        /// </summary>
        internal static InformationReportRequestApdu InternalDecode(ref List<byte>.Enumerator en)
        {
            bool hasTime = AxdrHelper.DecodeBool(ref en);
            // Placeholder that is only handed to a constructor when hasTime is true.
            DateTime ct = new DateTime();
            if (hasTime)
            {
                // decode the value
                string t = Data.Decode(ref en).VisibleString;

                // A trailing Z in either case is dropped, so the remaining text is digits with an
                // optional fraction.
                if (t.EndsWith("Z", StringComparison.OrdinalIgnoreCase))
                {
                    t = t.TrimEnd('z', 'Z');
                }

                // Splitting on the dot separates the whole part from the fraction. More than one
                // dot is rejected, and no dot leaves the fraction empty.
                string[] strParts = t.Split('.');
                string millisecondsPart = string.Empty;
                if (strParts.Length > 2)
                {
                    throw new CosemException("Decode error: Invalid DateTime");
                }
                else if (strParts.Length == 2)
                {
                    t = strParts[0];
                    millisecondsPart = strParts[1].Trim();
                }
                // convert it to datetime
                // 19990102051516 Means 1999. January 2. 05:15:16
                try
                {
                    double milliseconds = 0;
                    if (!string.IsNullOrEmpty(millisecondsPart))
                    {
                        // The fraction is scaled by its own digit count, so '.5' gives 0.5 and
                        // '.250' gives 0.25. The result is a fraction of the last unit present in
                        // the stamp, not a fixed millisecond count.
                        milliseconds = int.Parse(millisecondsPart);
                        milliseconds /= Math.Pow(10, millisecondsPart.Length);
                    }
                    // The digit count sets the precision: 8 digits end at the day, 10 at the hour,
                    // 12 at the minute and 14 at the second. The fraction is then added in that
                    // same unit. For example, an 8-digit date with '.5' is moved forward half a
                    // day, which is 12 hours.
                    switch (t.Length)
                    {
                        case 8:
                            // yyyyMMdd
                            ct = new DateTime(
                                int.Parse(t.Substring(0, 4)),
                                int.Parse(t.Substring(4, 2)),
                                int.Parse(t.Substring(6, 2)));
                            ct = ct.AddDays(milliseconds);
                            break;
                        case 10:
                            // yyyyMMddHH
                            ct = new DateTime(
                                int.Parse(t.Substring(0, 4)),
                                int.Parse(t.Substring(4, 2)),
                                int.Parse(t.Substring(6, 2)),
                                int.Parse(t.Substring(8, 2)), 0, 0);
                            ct = ct.AddHours(milliseconds);
                            break;
                        case 12:
                            // yyyyMMddHHmm
                            ct = new DateTime(
                                int.Parse(t.Substring(0, 4)),
                                int.Parse(t.Substring(4, 2)),
                                int.Parse(t.Substring(6, 2)),
                                int.Parse(t.Substring(8, 2)),
                                int.Parse(t.Substring(10, 2)), 0);
                            ct = ct.AddMinutes(milliseconds);
                            break;
                        case 14:
                            // yyyyMMddHHmmss
                            ct = new DateTime(
                              int.Parse(t.Substring(0, 4)),
                              int.Parse(t.Substring(4, 2)),
                              int.Parse(t.Substring(6, 2)),
                              int.Parse(t.Substring(8, 2)),
                              int.Parse(t.Substring(10, 2)),
                              int.Parse(t.Substring(12, 2)));
                            ct = ct.AddSeconds(milliseconds);
                            break;
                        default:
                            // Thrown inside the try, so it reaches the caller wrapped in the outer
                            // decode-error CosemException, like parse and range failures.
                            throw new CosemException("Invalid DateTimeLength");
                    }
                }
                catch (Exception ex)
                {
                    // Any failure becomes one CosemException, with the original kept as the inner
                    // exception. This covers a non-numeric field, an out-of-range month or day,
                    // and a fraction too large for int.Parse.
                    throw new CosemException("Decode error: Invalid DateTime", ex);
                }
            }
            // The specification count is read only after the optional time, matching the byte
            // order Encode writes.
            int count = AxdrHelper.DecodeLength(ref en);

            List<VariableAccessSpecification> specification =
                new List<VariableAccessSpecification>();
            for (int i = 0; i < count; i++)
            {
                specification.Add(VariableAccessSpecification.Decode(ref en));
            }

            count = AxdrHelper.DecodeLength(ref en);

            List<Data> values = new List<Data>();
            for (int i = 0; i < count; i++)
            {
                values.Add(Data.Decode(ref en));
            }
            // Choosing the constructor here keeps CurrentTime null when no time was sent, instead
            // of storing the placeholder.
            if (hasTime)
            {
                return new InformationReportRequestApdu(ct, specification, values);
            }

            return new InformationReportRequestApdu(specification, values);
        }

        /// <summary>
        /// Stream version of the decode above, with the same parsing rules; any change to the date
        /// handling must be made in both.
        /// </summary>
        internal static InformationReportRequestApdu InternalDecode(Stream stream)
        {
            bool hasTime = AxdrHelper.DecodeBool(stream);
            DateTime ct = new DateTime();
            if (hasTime)
            {
                // decode the value
                string t = Data.Decode(stream).VisibleString;

                if (t.EndsWith("Z", StringComparison.OrdinalIgnoreCase))
                {
                    t = t.TrimEnd('z', 'Z');
                }

                string[] strParts = t.Split('.');
                string millisecondsPart = string.Empty;
                if (strParts.Length > 2)
                {
                    throw new CosemException("Decode error: Invalid DateTime");
                }
                else if (strParts.Length == 2)
                {
                    t = strParts[0];
                    millisecondsPart = strParts[1].Trim();
                }
                // convert it to datetime
                // 19990102051516 Means 1999. January 2. 05:15:16
                try
                {
                    double milliseconds = 0;
                    if (!string.IsNullOrEmpty(millisecondsPart))
                    {
                        milliseconds = int.Parse(millisecondsPart);
                        milliseconds /= Math.Pow(10, millisecondsPart.Length);
                    }
                    switch (t.Length)
                    {
                        case 8:
                            // yyyyMMdd
                            ct = new DateTime(
                                int.Parse(t.Substring(0, 4)),
                                int.Parse(t.Substring(4, 2)),
                                int.Parse(t.Substring(6, 2)));
                            ct = ct.AddDays(milliseconds);
                            break;
                        case 10:
                            // yyyyMMddHH
                            ct = new DateTime(
                                int.Parse(t.Substring(0, 4)),
                                int.Parse(t.Substring(4, 2)),
                                int.Parse(t.Substring(6, 2)),
                                int.Parse(t.Substring(8, 2)), 0, 0);
                            ct = ct.AddHours(milliseconds);
                            break;
                        case 12:
                            // yyyyMMddHHmm
                            ct = new DateTime(
                                int.Parse(t.Substring(0, 4)),
                                int.Parse(t.Substring(4, 2)),
                                int.Parse(t.Substring(6, 2)),
                                int.Parse(t.Substring(8, 2)),
                                int.Parse(t.Substring(10, 2)), 0);
                            ct = ct.AddMinutes(milliseconds);
                            break;
                        case 14:
                            // yyyyMMddHHmmss
                            ct = new DateTime(
                              int.Parse(t.Substring(0, 4)),
                              int.Parse(t.Substring(4, 2)),
                              int.Parse(t.Substring(6, 2)),
                              int.Parse(t.Substring(8, 2)),
                              int.Parse(t.Substring(10, 2)),
                              int.Parse(t.Substring(12, 2)));
                            ct = ct.AddSeconds(milliseconds);
                            break;
                        default:
                            throw new CosemException("Invalid DateTimeLength");
                    }
                }
                catch (Exception ex)
                {
                    throw new CosemException("Decode error: Invalid DateTime", ex);
                }
            }
            int count = AxdrHelper.DecodeLength(stream);

            List<VariableAccessSpecification> specification =
                new List<VariableAccessSpecification>();
            for (int i = 0; i < count; i++)
            {
                specification.Add(VariableAccessSpecification.Decode(stream));
            }

            count = AxdrHelper.DecodeLength(stream);

            List<Data> values = new List<Data>();
            for (int i = 0; i < count; i++)
            {
                values.Add(Data.Decode(stream));
            }
            if (hasTime)
            {
                return new InformationReportRequestApdu(ct, specification, values);
            }

            return new InformationReportRequestApdu(specification, values);
        }

        /// <summary>
        /// Prints the time only when it is present, then each list with its count, with element
        /// output nested two levels deeper than the header.
        /// </summary>
        public override string ToString(int level)
        {
            string t = new string('\t', level);
            StringBuilder sb = new StringBuilder();
            sb.Append(t);
            sb.Append(Type);
            sb.AppendLine();
            sb.Append(t);
            sb.AppendLine("{");
            if (CurrentTime.HasValue)
            {
                sb.Append(t);
                sb.Append("\tCurrentTime = ");
                sb.Append(CurrentTime.Value);
                sb.AppendLine();
            }
            sb.Append(t);
            sb.Append("\tVariableAccessSpecification (count = ");
            sb.Append(Specification.Count);
            sb.AppendLine(")");
            sb.Append(t);
            sb.AppendLine("\t{");
            foreach (VariableAccessSpecification cur in Specification)
            {
                sb.AppendLine(cur.ToString(level + 2));
            }

            sb.Append(t);
            sb.AppendLine("\t}");

            sb.Append(t);
            sb.Append("\tValues (count = ");
            sb.Append(Values.Count);
            sb.AppendLine(")");
            sb.Append(t);
            sb.AppendLine("\t{");
            foreach (Data cur in Values)
            {
                sb.AppendLine(cur.ToString(level + 2));
            }

            sb.Append(t);
            sb.AppendLine("\t}");

            sb.Append(t);
            sb.Append("}");
            return sb.ToString();
        }
    }
}
