/*
 * Encodes and decodes four action-request APDU variants: a single method call, a request for the
 * next block, a list of calls, and the first block of a blocked call. Each Encode writes a type
 * byte, a subtype byte and the invoke-id/priority byte, then the variant's own body, into either a
 * List<byte> or a Stream. Each InternalDecode starts reading at the invoke-id byte, so the caller
 * must already have consumed the type and subtype bytes and chosen the matching class. The List
 * and Stream overloads of each variant use the same field order. ToString(level) renders each APDU
 * as a tab-indented block with nested fields indented one or two levels deeper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;

namespace SelraNix
{
    /// <summary>
    /// A single method invocation: after the three header bytes it writes the method descriptor, a
    /// presence flag, and the parameter only when the flag is true.
    /// </summary>
    public class ActionRequestNormalApdu : ActionRequestApdu
    {
        /// <summary>
        /// Constant subtype, written as the second byte by Encode and printed in brackets by
        /// ToString.
        /// </summary>
        public override ActionRequestApdu.SubType ASubType
        {
            get { return ActionRequestApdu.SubType.Normal; }
        }
        public MethodDescriptor Method;
        /// <summary>
        /// A Data whose CosemTag is DontCare stands for "no parameter"; Encode writes a false flag
        /// and no body for it.
        /// </summary>
        public Data InvocationParameter;
        /// <summary>
        /// Both fields start as fresh default objects, so Encode can call Method.Encode without a
        /// null check.
        /// </summary>
        public ActionRequestNormalApdu(InvokeIdAndPriority invokeIdPriority)
        {
            InvokeIdAndPriority = invokeIdPriority;
            Method = new MethodDescriptor();
            InvocationParameter = new Data();
        }
        /// <summary>
        /// A null invocationParameter becomes a new Data(), so InvocationParameter is not null
        /// after this constructor; method is stored as given.
        /// </summary>
        public ActionRequestNormalApdu(InvokeIdAndPriority invokeIdPriority, MethodDescriptor method, Data invocationParameter)
        {
            InvokeIdAndPriority = invokeIdPriority;
            Method = method;
            if (null == invocationParameter)
                InvocationParameter = new Data();
            else
                InvocationParameter = invocationParameter;
        }
        public override void Encode(List<byte> buf)
        {
            AxdrHelper.EncodeUInt8((byte)this.Type, buf);
            AxdrHelper.EncodeUInt8((byte)this.ASubType, buf);
            AxdrHelper.EncodeUInt8(InvokeIdAndPriority.Value, buf);
            Method.Encode(buf);

            // The flag and the guard below use the same condition; if they differed, the decoder
            // would read a flag that does not match what follows it and misread every later byte.
            AxdrHelper.EncodeBool((null != InvocationParameter) && (Data.Tag.DontCare != InvocationParameter.CosemTag), buf);
            if ((null != InvocationParameter) && (Data.Tag.DontCare != InvocationParameter.CosemTag))
                InvocationParameter.Encode(buf, CodeOptions);
        }
        /// <summary>
        /// Same byte sequence as the List overload, written straight to the stream.
        /// </summary>
        public override void Encode(Stream stream)
        {
            AxdrHelper.EncodeUInt8((byte)this.Type, stream);
            AxdrHelper.EncodeUInt8((byte)this.ASubType, stream);
            AxdrHelper.EncodeUInt8(InvokeIdAndPriority.Value, stream);
            Method.Encode(stream);

            AxdrHelper.EncodeBool((null != InvocationParameter) && (Data.Tag.DontCare != InvocationParameter.CosemTag), stream);
            if ((null != InvocationParameter) && (Data.Tag.DontCare != InvocationParameter.CosemTag))
                InvocationParameter.Encode(stream, CodeOptions);
        }
        /// <summary>
        /// Reads invoke id, method descriptor and presence flag in the order Encode wrote them.
        /// With no parameter it stores Data(DontCare), so re-encoding the result writes a false
        /// flag again instead of a default Data.
        /// </summary>
        internal static ActionRequestNormalApdu InternalDecode(ref List<byte>.Enumerator en)
        {
            var invokeIdPriority = AxdrHelper.DecodeUInt8(ref en);
            var method = MethodDescriptor.Decode(ref en);
            var invocationParameterPresent = AxdrHelper.DecodeBool(ref en);
            if (!invocationParameterPresent)
                return new ActionRequestNormalApdu(new InvokeIdAndPriority(invokeIdPriority), method, new Data(Data.Tag.DontCare));

            // Only reached when the flag was true; the parameter is the last field of this APDU.
            var invocationParameter = Data.Decode(ref en);

            return new ActionRequestNormalApdu(new InvokeIdAndPriority(invokeIdPriority), method, invocationParameter);
        }
        /// <summary>
        /// Stream counterpart of the enumerator decoder, with the same field order and the same
        /// DontCare substitution.
        /// </summary>
        internal static ActionRequestNormalApdu InternalDecode(Stream stream)
        {
            var invokeIdPriority = AxdrHelper.DecodeUInt8(stream);
            var method = MethodDescriptor.Decode(stream);
            var invocationParameterPresent = AxdrHelper.DecodeBool(stream);

            if (!invocationParameterPresent)
                return new ActionRequestNormalApdu(new InvokeIdAndPriority(invokeIdPriority), method, new Data(Data.Tag.DontCare));

            var invocationParameter = Data.Decode(stream);

            return new ActionRequestNormalApdu(new InvokeIdAndPriority(invokeIdPriority), method, invocationParameter);
        }
        /// <summary>
        /// Output looks like "Type (SubType)", a brace, indented invoke-id and method lines, the
        /// parameter at level + 1 when present, then a closing brace at the original level.
        /// </summary>
        public override string ToString(int level)
        {
            string spaces = new string('\t', level);
            StringBuilder str = new StringBuilder();
            str.Append(spaces);
            str.Append(Type);
            str.Append(" (");
            str.Append(ASubType);
            str.AppendLine(")");
            str.Append(spaces);
            str.AppendLine("{");
            str.Append(spaces);
            str.Append("\tInvoke id = ");
            str.Append(InvokeIdAndPriority);

            str.AppendLine();
            str.Append(spaces);
            str.Append("\tMethod = ");
            str.Append(Method);
            str.AppendLine();

            if ((null != InvocationParameter) && (Data.Tag.DontCare != InvocationParameter.CosemTag))
            {
                str.AppendLine(InvocationParameter.ToString(level + 1));
            }

            str.Append(spaces);
            str.Append("}");
            return str.ToString();
        }
    }
    /// <summary>
    /// Asks for the next block of a blocked action; the body is only the invoke id and a 32-bit
    /// block number.
    /// </summary>
    public class ActionRequestNextPblockApdu : ActionRequestApdu
    {
        public override ActionRequestApdu.SubType ASubType
        {
            get { return ActionRequestApdu.SubType.NextPblock; }
        }
        /// <summary>
        /// Sent as an unsigned 32-bit value; the single-argument constructor leaves it at 0.
        /// </summary>
        public uint BlockNumber;
        public ActionRequestNextPblockApdu(InvokeIdAndPriority invokeIdPriority)
        {
            InvokeIdAndPriority = invokeIdPriority;
        }
        public ActionRequestNextPblockApdu(InvokeIdAndPriority invokeIdPriority, uint blockNumber)
        {
            InvokeIdAndPriority = invokeIdPriority;
            BlockNumber = blockNumber;
        }
        /// <summary>
        /// No method or data here: the block number alone tells the peer which block is being asked
        /// for.
        /// </summary>
        public override void Encode(List<byte> buf)
        {
            AxdrHelper.EncodeUInt8((byte)this.Type, buf);
            AxdrHelper.EncodeUInt8((byte)this.ASubType, buf);
            AxdrHelper.EncodeUInt8(InvokeIdAndPriority.Value, buf);
            AxdrHelper.EncodeUInt32(BlockNumber, buf);
        }
        public override void Encode(Stream stream)
        {
            AxdrHelper.EncodeUInt8((byte)this.Type, stream);
            AxdrHelper.EncodeUInt8((byte)this.ASubType, stream);
            AxdrHelper.EncodeUInt8(InvokeIdAndPriority.Value, stream);
            AxdrHelper.EncodeUInt32(BlockNumber, stream);
        }
        /// <summary>
        /// Reads the invoke-id byte and then the block number, matching Encode after its two
        /// leading bytes.
        /// </summary>
        internal static ActionRequestNextPblockApdu InternalDecode(ref List<byte>.Enumerator en)
        {
            var invokeIdPriority = AxdrHelper.DecodeUInt8(ref en);
            var blockNumber = AxdrHelper.DecodeUInt32(ref en);

            return new ActionRequestNextPblockApdu(new InvokeIdAndPriority(invokeIdPriority), blockNumber);
        }
        internal static ActionRequestNextPblockApdu InternalDecode(Stream stream)
        {
            var invokeIdPriority = AxdrHelper.DecodeUInt8(stream);
            var blockNumber = AxdrHelper.DecodeUInt32(stream);

            return new ActionRequestNextPblockApdu(new InvokeIdAndPriority(invokeIdPriority), blockNumber);
        }
        public override string ToString(int level)
        {
            string spaces = new string('\t', level);
            StringBuilder str = new StringBuilder();
            str.Append(spaces);
            str.Append(Type);
            str.Append(" (");
            str.Append(ASubType);
            str.AppendLine(")");
            str.Append(spaces);
            str.AppendLine("{");
            str.Append(spaces);
            str.Append("\tInvoke id = ");
            str.Append(InvokeIdAndPriority);
            str.AppendLine();
            str.Append(spaces);
            str.Append("\tBlock ");
            str.Append(BlockNumber);
            str.AppendLine();
            str.Append(spaces);
            str.Append("}");
            return str.ToString();
        }
        /// <summary>
        /// Marks this APDU as part of a block transfer.
        /// </summary>
        public override bool IsBlockApdu()
        {
            return true;
        }
    }
    /// <summary>
    /// Several method calls in one request: a length-prefixed list of method descriptors followed
    /// by a separately length-prefixed list of parameters.
    /// </summary>
    public class ActionRequestWithListApdu : ActionRequestApdu
    {
        public override ActionRequestApdu.SubType ASubType
        {
            get { return ActionRequestApdu.SubType.WithList; }
        }
        /// <summary>
        /// Counted independently of InvocationParameters; nothing in this class makes the two lists
        /// the same length.
        /// </summary>
        public List<MethodDescriptor> Methods;
        public List<Data> InvocationParameters;
        public ActionRequestWithListApdu(InvokeIdAndPriority invokeIdPriority)
        {
            InvokeIdAndPriority = invokeIdPriority;
            Methods = new List<MethodDescriptor>();
            InvocationParameters = new List<Data>();
        }
        /// <summary>
        /// The lists are stored by reference, so later changes the caller makes to them show up in
        /// the encoding.
        /// </summary>
        public ActionRequestWithListApdu(InvokeIdAndPriority invokeIdPriority, List<MethodDescriptor> methods, List<Data> invocationParameters)
        {
            InvokeIdAndPriority = invokeIdPriority;
            Methods = methods;
            InvocationParameters = invocationParameters;
        }
        public override void Encode(List<byte> buf)
        {
            AxdrHelper.EncodeUInt8((byte)this.Type, buf);
            AxdrHelper.EncodeUInt8((byte)this.ASubType, buf);
            AxdrHelper.EncodeUInt8(InvokeIdAndPriority.Value, buf);

            // The count goes before the elements so the decoder knows how many descriptors to
            // read.
            AxdrHelper.EncodeLength(Methods.Count, buf);
            foreach (var method in Methods)
            {
                method.Encode(buf);
            }

            AxdrHelper.EncodeLength(InvocationParameters.Count, buf);
            foreach (var invocationParameter in InvocationParameters)
            {
                // A null entry is encoded as a default Data so that the number of encoded
                // parameters still equals the count written above.
                if (null == invocationParameter)
                    new Data().Encode(buf, CodeOptions);
                else
                    invocationParameter.Encode(buf, CodeOptions);
            }
        }
        /// <summary>
        /// Stream overload with the same counts, null handling and order as the List overload.
        /// </summary>
        public override void Encode(Stream stream)
        {
            AxdrHelper.EncodeUInt8((byte)this.Type, stream);
            AxdrHelper.EncodeUInt8((byte)this.ASubType, stream);
            AxdrHelper.EncodeUInt8(InvokeIdAndPriority.Value, stream);

            AxdrHelper.EncodeLength(Methods.Count, stream);
            foreach (var method in Methods)
            {
                method.Encode(stream);
            }

            AxdrHelper.EncodeLength(InvocationParameters.Count, stream);
            foreach (var invocationParameter in InvocationParameters)
            {
                if (null == invocationParameter)
                    new Data().Encode(stream, CodeOptions);
                else
                    invocationParameter.Encode(stream, CodeOptions);
            }
        }
        /// <summary>
        /// Methods are printed one per line two tabs deep; a null parameter prints as "-" and any
        /// other is rendered at level + 2.
        /// </summary>
        public override string ToString(int level)
        {
            string spaces = new string('\t', level);
            StringBuilder str = new StringBuilder();
            str.Append(spaces);
            str.Append(Type);
            str.Append(" (");
            str.Append(ASubType);
            str.AppendLine(")");
            str.Append(spaces);
            str.AppendLine("{");
            str.Append(spaces);
            str.Append("\tInvoke id = ");
            str.Append(InvokeIdAndPriority);
            str.AppendLine();
            str.Append(spaces);
            str.Append("\tMethods (count = ");
            str.Append(Methods.Count);
            str.AppendLine(")");
            str.Append(spaces);
            str.AppendLine("\t{");
            foreach (var method in Methods)
            {
                str.Append(spaces);
                str.Append("\t\t Method = ");
                str.Append(method);
                str.AppendLine();
            }
            str.Append(spaces);
            str.AppendLine("\t}");
            str.Append(spaces);
            str.Append("\tInvocationParameters (count = ");
            str.Append(InvocationParameters.Count);
            str.AppendLine(")");
            str.Append(spaces);
            str.AppendLine("\t{");
            foreach (var invocationParameter in InvocationParameters)
            {
                if (null == invocationParameter)
                {
                    str.Append(spaces);
                    str.Append("\t\t");
                    str.AppendLine("-");
                }
                else
                    str.AppendLine(invocationParameter.ToString(level + 2));

            }
            str.Append(spaces);
            str.AppendLine("\t}");
            str.Append(spaces);
            str.Append("}");
            return str.ToString();
        }
        /// <summary>
        /// Reads the method count and that many descriptors, then the parameter count and that many
        /// Data values; a count of zero gives an empty list. Entries decoded here are never null,
        /// so the "-" case in ToString only arises for lists built in code.
        /// </summary>
        internal static ActionRequestWithListApdu InternalDecode(ref List<byte>.Enumerator en)
        {
            var invokeIdPriority = AxdrHelper.DecodeUInt8(ref en);
            var methodLength = AxdrHelper.DecodeLength(ref en);
            var methods = new List<MethodDescriptor>();
            for (var i = 0; i < methodLength; i++)
            {
                methods.Add(MethodDescriptor.Decode(ref en));
            }
            var invocationParametersLength = AxdrHelper.DecodeLength(ref en);
            var invocationParameters = new List<Data>();
            for (var i = 0; i < invocationParametersLength; i++)
            {
                invocationParameters.Add(Data.Decode(ref en));
            }

            return new ActionRequestWithListApdu(new InvokeIdAndPriority(invokeIdPriority), methods, invocationParameters);
        }
        /// <summary>
        /// Stream counterpart with the same two count-then-items loops.
        /// </summary>
        internal static ActionRequestWithListApdu InternalDecode(Stream stream)
        {
            var invokeIdPriority = AxdrHelper.DecodeUInt8(stream);
            var methodLength = AxdrHelper.DecodeLength(stream);
            var methods = new List<MethodDescriptor>();
            for (var i = 0; i < methodLength; i++)
            {
                methods.Add(MethodDescriptor.Decode(stream));
            }
            var invocationParametersLength = AxdrHelper.DecodeLength(stream);
            var invocationParameters = new List<Data>();
            for (var i = 0; i < invocationParametersLength; i++)
            {
                invocationParameters.Add(Data.Decode(stream));
            }

            return new ActionRequestWithListApdu(new InvokeIdAndPriority(invokeIdPriority), methods, invocationParameters);
        }
        /// <summary>
        /// Reports the number of method descriptors, not the number of parameters.
        /// </summary>
        public override int WithListCount()
        {
            return Methods.Count;
        }
    }
    /// <summary>
    /// First block of a blocked action: the method descriptor followed by the first DatablockSA,
    /// which is held by the base class and passed to it through the base constructors.
    /// </summary>
    public class ActionRequestWithFirstPblockApdu : ActionRequestWithPblockApdu
    {
        public override ActionRequestApdu.SubType ASubType
        {
            get { return ActionRequestApdu.SubType.WithFirstPblock; }
        }
        public MethodDescriptor Method;
        /// <summary>
        /// Method starts as a default descriptor; Datablock is whatever the base constructor sets.
        /// </summary>
        public ActionRequestWithFirstPblockApdu(InvokeIdAndPriority invokeIdPriority)
            : base(invokeIdPriority)
        {
            Method = new MethodDescriptor();
        }
        public ActionRequestWithFirstPblockApdu(InvokeIdAndPriority invokeIdPriority, MethodDescriptor method, DatablockSA datablock)
            : base(invokeIdPriority, datablock)
        {
            Method = method;
        }
        /// <summary>
        /// The method descriptor must come before the datablock, because both decoders read them in
        /// that order.
        /// </summary>
        public override void Encode(List<byte> buf)
        {
            AxdrHelper.EncodeUInt8((byte)this.Type, buf);
            AxdrHelper.EncodeUInt8((byte)this.ASubType, buf);
            AxdrHelper.EncodeUInt8(InvokeIdAndPriority.Value, buf);
            Method.Encode(buf);
            Datablock.Encode(buf);
        }
        public override void Encode(Stream stream)
        {
            AxdrHelper.EncodeUInt8((byte)this.Type, stream);
            AxdrHelper.EncodeUInt8((byte)this.ASubType, stream);
            AxdrHelper.EncodeUInt8(InvokeIdAndPriority.Value, stream);
            Method.Encode(stream);
            Datablock.Encode(stream);
        }
        /// <summary>
        /// Reads the invoke id, method descriptor and datablock, then rebuilds the APDU through the
        /// constructor that forwards the datablock to the base.
        /// </summary>
        internal static ActionRequestWithFirstPblockApdu InternalDecode(ref List<byte>.Enumerator en)
        {
            var invokeIdPriority = AxdrHelper.DecodeUInt8(ref en);
            var method = MethodDescriptor.Decode(ref en);
            var datablock = DatablockSA.Decode(ref en);

            return new ActionRequestWithFirstPblockApdu(new InvokeIdAndPriority(invokeIdPriority), method, datablock);
        }
        internal static ActionRequestWithFirstPblockApdu InternalDecode(Stream stream)
        {
            var invokeIdPriority = AxdrHelper.DecodeUInt8(stream);
            var method = MethodDescriptor.Decode(stream);
            var datablock = DatablockSA.Decode(stream);

            return new ActionRequestWithFirstPblockApdu(new InvokeIdAndPriority(invokeIdPriority), method, datablock);
        }
        /// <summary>
        /// The datablock renders itself at level + 1 below the method line.
        /// </summary>
        public override string ToString(int level)
        {
            string spaces = new string('\t', level);
            StringBuilder str = new StringBuilder();
            str.Append(spaces);
            str.Append(Type);
            str.Append(" (");
            str.Append(ASubType);
            str.AppendLine(")");
            str.Append(spaces);
            str.AppendLine("{");
            str.Append(spaces);
            str.Append("\tInvoke id = ");
            str.Append(InvokeIdAndPriority);
            str.AppendLine();
            str.Append(spaces);
            str.Append("\tMethod = ");
            str.Append(Method);
            str.AppendLine();
            str.AppendLine(Datablock.ToString(level + 1));
            str.Append(spaces);
            str.Append("}");
            return str.ToString();
        }
        /// <summary>
        /// Marks this APDU as part of a block transfer.
        /// </summary>
        public override bool IsBlockApdu()
        {
            return true;
        }
    }
}
