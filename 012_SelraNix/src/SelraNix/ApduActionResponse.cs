/*
 * Models four action-response message forms: a single result, a data block, a list of results, and
 * a request for the next block by number. Every form writes type, subtype and the
 * invoke-id-and-priority byte first, then its own body, with matching list and stream encoders
 * that write the same content. The InternalDecode methods start at the invoke-id byte, so the
 * caller must already have read type and subtype to pick the class. Results are encoded with
 * CodeOptions but decoded without options, and ToString builds a tab-indented, brace-delimited
 * dump whose depth grows by one or two tabs per nesting level.
 */
using System.Collections.Generic;

namespace SelraNix
{
    public class ActionResponseNormalApdu : ActionResponseApdu
    {
        /// <summary>
        /// Holds the single result; the one-argument constructor fills it with a new
        /// ActionResponseWithOptionalData instead of leaving it null, so Encode and ToString can
        /// run on a freshly built instance.
        /// </summary>
        public ActionResponseWithOptionalData Response;

        public override SubType ASubType
        {
            get { return SubType.Normal; }
        }

        public ActionResponseNormalApdu(InvokeIdAndPriority invokeIdPriority)
        {
            InvokeIdAndPriority = invokeIdPriority;
            Response = new ActionResponseWithOptionalData();
        }

        public ActionResponseNormalApdu(InvokeIdAndPriority invokeIdPriority,
                                        ActionResponseWithOptionalData response)
        {
            InvokeIdAndPriority = invokeIdPriority;
            Response = response;
        }

        public override void Encode(List<byte> buf)
        {
            AxdrHelper.EncodeUInt8((byte)Type, buf);
            AxdrHelper.EncodeUInt8((byte)ASubType, buf);
            AxdrHelper.EncodeUInt8(InvokeIdAndPriority.Value, buf);

            // CodeOptions is passed down so the result body is encoded under the same options as
            // the enclosing message.
            Response.Encode(buf, CodeOptions);
        }

        public override void Encode(System.IO.Stream stream)
        {
            AxdrHelper.EncodeUInt8((byte)Type, stream);
            AxdrHelper.EncodeUInt8((byte)ASubType, stream);
            AxdrHelper.EncodeUInt8(InvokeIdAndPriority.Value, stream);

            Response.Encode(stream, CodeOptions);
        }

        /// <summary>
        /// Reads the invoke byte and then the result, in the order Encode writes them, after the
        /// caller has taken type and subtype.
        /// </summary>
        internal static ActionResponseNormalApdu InternalDecode(ref List<byte>.Enumerator en)
        {
            var idAndPriority = AxdrHelper.DecodeUInt8(ref en);
            var response = ActionResponseWithOptionalData.Decode(ref en);
            return new ActionResponseNormalApdu(new InvokeIdAndPriority(idAndPriority), response);
        }

        internal static ActionResponseNormalApdu InternalDecode(System.IO.Stream stream)
        {
            var idAndPriority = AxdrHelper.DecodeUInt8(stream);
            var response = ActionResponseWithOptionalData.Decode(stream);
            return new ActionResponseNormalApdu(new InvokeIdAndPriority(idAndPriority), response);
        }

        /// <summary>
        /// The result prints itself at level + 1, one tab deeper than the header and braces.
        /// </summary>
        public override string ToString(int level)
        {
            var spc = new string('\t', level);
            var sb = new System.Text.StringBuilder();
            sb.Append(spc); sb.Append(Type); sb.Append(" ("); sb.Append(ASubType); sb.AppendLine(")");
            sb.Append(spc); sb.AppendLine("{");
            sb.Append(spc); sb.Append("\tInvoke id = "); sb.Append(InvokeIdAndPriority); sb.AppendLine();

            sb.AppendLine(Response.ToString(level + 1));

            sb.Append(spc);
            sb.Append("}");
            return sb.ToString();
        }
    }

    public class ActionResponseWithPblockApdu : ActionResponseApdu
    {
        /// <summary>
        /// Block payload, created empty by the one-argument constructor and stored by reference by
        /// the two-argument one.
        /// </summary>
        public DatablockSA Datablock;

        public override SubType ASubType
        {
            get { return SubType.WithPblock; }
        }

        public ActionResponseWithPblockApdu(InvokeIdAndPriority invokeIdPriority)
        {
            InvokeIdAndPriority = invokeIdPriority;
            Datablock = new DatablockSA();
        }

        public ActionResponseWithPblockApdu(InvokeIdAndPriority invokeIdPriority, DatablockSA datablock)
        {
            InvokeIdAndPriority = invokeIdPriority;
            Datablock = datablock;
        }

        /// <summary>
        /// Same layout as the request-side block message: three header bytes, then the block, with
        /// nothing in between.
        /// </summary>
        public override void Encode(List<byte> buf)
        {
            AxdrHelper.EncodeUInt8((byte)Type, buf);
            AxdrHelper.EncodeUInt8((byte)ASubType, buf);
            AxdrHelper.EncodeUInt8(InvokeIdAndPriority.Value, buf);

            Datablock.Encode(buf);
        }

        public override void Encode(System.IO.Stream stream)
        {
            AxdrHelper.EncodeUInt8((byte)Type, stream);
            AxdrHelper.EncodeUInt8((byte)ASubType, stream);
            AxdrHelper.EncodeUInt8(InvokeIdAndPriority.Value, stream);

            Datablock.Encode(stream);
        }

        /// <summary>
        /// Inverse of Encode without the type and subtype bytes: invoke byte first, then the block.
        /// </summary>
        internal static ActionResponseWithPblockApdu InternalDecode(ref List<byte>.Enumerator en)
        {
            var idAndPriority = AxdrHelper.DecodeUInt8(ref en);
            var datablock = DatablockSA.Decode(ref en);

            return new ActionResponseWithPblockApdu(new InvokeIdAndPriority(idAndPriority), datablock);
        }

        internal static ActionResponseWithPblockApdu InternalDecode(System.IO.Stream stream)
        {
            var idAndPriority = AxdrHelper.DecodeUInt8(stream);
            var datablock = DatablockSA.Decode(stream);

            return new ActionResponseWithPblockApdu(new InvokeIdAndPriority(idAndPriority), datablock);
        }

        public override string ToString(int level)
        {
            var spc = new string('\t', level);
            var sb = new System.Text.StringBuilder();
            sb.Append(spc); sb.Append(Type); sb.Append(" ("); sb.Append(ASubType); sb.AppendLine(")");
            sb.Append(spc); sb.AppendLine("{");
            sb.Append(spc); sb.Append("\tInvoke id = "); sb.Append(InvokeIdAndPriority); sb.AppendLine();

            sb.AppendLine(Datablock.ToString(level + 1));

            sb.Append(spc);
            sb.Append("}");
            return sb.ToString();
        }

        /// <summary>
        /// Marks this form as a block message; the normal and list forms in this file do not
        /// override this method.
        /// </summary>
        public override bool IsBlockApdu()
        {
            return true;
        }
    }

    public class ActionResponseWithListApdu : ActionResponseApdu
    {
        /// <summary>
        /// Results in wire order; the list passed to the constructor is kept as is, not copied.
        /// </summary>
        public List<ActionResponseWithOptionalData> Responses;

        public override SubType ASubType
        {
            get { return SubType.WithList; }
        }

        public ActionResponseWithListApdu(InvokeIdAndPriority invokeIdPriority)
        {
            InvokeIdAndPriority = invokeIdPriority;
            Responses = new List<ActionResponseWithOptionalData>();
        }

        public ActionResponseWithListApdu(InvokeIdAndPriority invokeIdPriority,
                                          List<ActionResponseWithOptionalData> responses)
        {
            InvokeIdAndPriority = invokeIdPriority;
            Responses = responses;
        }

        public override void Encode(List<byte> buf)
        {
            AxdrHelper.EncodeUInt8((byte)Type, buf);
            AxdrHelper.EncodeUInt8((byte)ASubType, buf);
            AxdrHelper.EncodeUInt8(InvokeIdAndPriority.Value, buf);

            // Writes the count before the results; three results give length 3 followed by three
            // encoded results, and none gives just a length of 0.
            AxdrHelper.EncodeLength(Responses.Count, buf);
            foreach (var elem in Responses)
            {
                elem.Encode(buf, CodeOptions);
            }
        }

        public override void Encode(System.IO.Stream stream)
        {
            AxdrHelper.EncodeUInt8((byte)Type, stream);
            AxdrHelper.EncodeUInt8((byte)ASubType, stream);
            AxdrHelper.EncodeUInt8(InvokeIdAndPriority.Value, stream);

            AxdrHelper.EncodeLength(Responses.Count, stream);
            foreach (var elem in Responses)
            {
                elem.Encode(stream, CodeOptions);
            }
        }

        /// <summary>
        /// The results sit inside an inner brace pair and print at level + 2, two tabs past the
        /// header; at level 0 each result starts at two tabs.
        /// </summary>
        public override string ToString(int level)
        {
            var spc = new string('\t', level);
            var sb = new System.Text.StringBuilder();
            sb.Append(spc); sb.Append(Type); sb.Append(" ("); sb.Append(ASubType); sb.AppendLine(")");
            sb.Append(spc); sb.AppendLine("{");
            sb.Append(spc); sb.Append("\tInvoke id = "); sb.Append(InvokeIdAndPriority); sb.AppendLine();
            sb.Append(spc); sb.Append("\tResponses (count = "); sb.Append(Responses.Count); sb.AppendLine(")");
            sb.Append(spc); sb.AppendLine("\t{");
            foreach (var elem in Responses)
            {
                sb.AppendLine(elem.ToString(level + 2));
            }
            sb.Append(spc); sb.AppendLine("\t}");
            sb.Append(spc);
            sb.Append("}");
            return sb.ToString();
        }

        /// <summary>
        /// Decodes exactly as many results as the length prefix names; a prefix of 0 returns an
        /// empty list.
        /// </summary>
        internal static ActionResponseWithListApdu InternalDecode(ref List<byte>.Enumerator en)
        {
            var idAndPriority = AxdrHelper.DecodeUInt8(ref en);
            var length = AxdrHelper.DecodeLength(ref en);
            var responses = new List<ActionResponseWithOptionalData>();
            for (var i = 0; i < length; i++)
            {
                responses.Add(ActionResponseWithOptionalData.Decode(ref en));
            }
            return new ActionResponseWithListApdu(new InvokeIdAndPriority(idAndPriority), responses);
        }

        internal static ActionResponseWithListApdu InternalDecode(System.IO.Stream stream)
        {
            var idAndPriority = AxdrHelper.DecodeUInt8(stream);
            var length = AxdrHelper.DecodeLength(stream);
            var responses = new List<ActionResponseWithOptionalData>();
            for (var i = 0; i < length; i++)
            {
                responses.Add(ActionResponseWithOptionalData.Decode(stream));
            }
            return new ActionResponseWithListApdu(new InvokeIdAndPriority(idAndPriority), responses);
        }

        /// <summary>
        /// Exposes the result count through the base-class override.
        /// </summary>
        public override int WithListCount()
        {
            return Responses.Count;
        }
    }

    public class ActionResponseNextPblockApdu : ActionResponseApdu
    {
        /// <summary>
        /// Number of the block being asked for; stays 0 when the one-argument constructor is used.
        /// </summary>
        public uint BlockNumber;

        public override SubType ASubType
        {
            get { return SubType.NextPblock; }
        }

        public ActionResponseNextPblockApdu(InvokeIdAndPriority invokeIdPriority)
        {
            InvokeIdAndPriority = invokeIdPriority;
        }

        public ActionResponseNextPblockApdu(InvokeIdAndPriority invokeIdPriority, uint blockNumber)
        {
            InvokeIdAndPriority = invokeIdPriority;
            BlockNumber = blockNumber;
        }

        public override void Encode(List<byte> buf)
        {
            AxdrHelper.EncodeUInt8((byte)Type, buf);
            AxdrHelper.EncodeUInt8((byte)ASubType, buf);
            AxdrHelper.EncodeUInt8(InvokeIdAndPriority.Value, buf);

            // Always written as a 32-bit unsigned value, so block numbers range from 0 to
            // 4294967295.
            AxdrHelper.EncodeUInt32(BlockNumber, buf);
        }

        public override void Encode(System.IO.Stream stream)
        {
            AxdrHelper.EncodeUInt8((byte)Type, stream);
            AxdrHelper.EncodeUInt8((byte)ASubType, stream);
            AxdrHelper.EncodeUInt8(InvokeIdAndPriority.Value, stream);

            AxdrHelper.EncodeUInt32(BlockNumber, stream);
        }

        /// <summary>
        /// Reads only the invoke byte and the block number; this message has no other body.
        /// </summary>
        internal static ActionResponseNextPblockApdu InternalDecode(ref List<byte>.Enumerator en)
        {
            var idAndPriority = AxdrHelper.DecodeUInt8(ref en);
            var blockNumber = AxdrHelper.DecodeUInt32(ref en);
            return new ActionResponseNextPblockApdu(new InvokeIdAndPriority(idAndPriority), blockNumber);
        }

        internal static ActionResponseNextPblockApdu InternalDecode(System.IO.Stream stream)
        {
            var idAndPriority = AxdrHelper.DecodeUInt8(stream);
            var blockNumber = AxdrHelper.DecodeUInt32(stream);
            return new ActionResponseNextPblockApdu(new InvokeIdAndPriority(idAndPriority), blockNumber);
        }

        /// <summary>
        /// Prints the block number on its own line one tab in, for example Block 5.
        /// </summary>
        public override string ToString(int level)
        {
            var spc = new string('\t', level);
            var sb = new System.Text.StringBuilder();
            sb.Append(spc); sb.Append(Type); sb.Append(" ("); sb.Append(ASubType); sb.AppendLine(")");
            sb.Append(spc); sb.AppendLine("{");
            sb.Append(spc); sb.Append("\tInvoke id = "); sb.Append(InvokeIdAndPriority); sb.AppendLine();
            sb.Append(spc); sb.Append("\tBlock "); sb.Append(BlockNumber); sb.AppendLine();
            sb.Append(spc);
            sb.Append("}");
            return sb.ToString();
        }

        /// <summary>
        /// Reported as a block message although it carries only a number and no block data.
        /// </summary>
        public override bool IsBlockApdu()
        {
            return true;
        }
    }
}
