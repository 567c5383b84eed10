/*
 * Builds, serialises, parses and prints action-request messages that carry a data block, either
 * alone or preceded by a list of method descriptors. Each class writes the same three leading
 * bytes (type, subtype, invoke-id-and-priority) and then its body, to either a byte list or a
 * stream, and the two paths write the same content. The static InternalDecode methods read only
 * the body, starting at the invoke-id byte, so whoever dispatches on type and subtype must have
 * consumed those two bytes first. ActionRequestWithListAndFirstPblockApdu reuses the Datablock
 * field and constructors of ActionRequestWithPblockApdu but replaces every encoding and printing
 * method.
 */
using System.Collections.Generic;

namespace SelraNix
{
    public class ActionRequestWithListAndFirstPblockApdu : ActionRequestWithPblockApdu
    {
        /// <summary>
        /// Stored by reference when passed to the constructor, so later changes to the caller's
        /// list change what Encode writes.
        /// </summary>
        public List<MethodDescriptor> Methods;

        public override SubType ASubType
        {
            get { return SubType.WithListAndFirstPblock; }
        }

        /// <summary>
        /// Starts with an empty method list and, through the base constructor, an empty
        /// DatablockSA.
        /// </summary>
        public ActionRequestWithListAndFirstPblockApdu(InvokeIdAndPriority invokeIdPriority)
            : base(invokeIdPriority)
        {
            Methods = new List<MethodDescriptor>();
        }

        public ActionRequestWithListAndFirstPblockApdu(InvokeIdAndPriority invokeIdPriority, List<MethodDescriptor> methods, DatablockSA datablock)
            : base(invokeIdPriority, datablock)
        {
            Methods = methods;
        }

        /// <summary>
        /// Does not call the base Encode, because the method list has to sit between the invoke-id
        /// byte and the data block; with two methods the output is type, subtype, invoke byte,
        /// length 2, first descriptor, second descriptor, data block.
        /// </summary>
        public override void Encode(List<byte> buf)
        {
            AxdrHelper.EncodeUInt8((byte)Type, buf);
            AxdrHelper.EncodeUInt8((byte)ASubType, buf);
            AxdrHelper.EncodeUInt8(InvokeIdAndPriority.Value, buf);
            // The count comes before the elements so InternalDecode knows how many descriptors to
            // read; an empty list writes a length of 0 and no descriptors.
            AxdrHelper.EncodeLength(Methods.Count, buf);
            foreach (var elem in Methods)
            {
                elem.Encode(buf);
            }
            Datablock.Encode(buf);
        }


        public override void Encode(System.IO.Stream stream)
        {
            AxdrHelper.EncodeUInt8((byte)Type, stream);
            AxdrHelper.EncodeUInt8((byte)ASubType, stream);
            AxdrHelper.EncodeUInt8(InvokeIdAndPriority.Value, stream);
            AxdrHelper.EncodeLength(Methods.Count, stream);
            foreach (var elem in Methods)
            {
                elem.Encode(stream);
            }
            Datablock.Encode(stream);
        }

        /// <summary>
        /// Reads fields in the order Encode writes them, minus the type and subtype bytes; each
        /// element decoder advances the shared enumerator, so the order of these calls cannot
        /// change.
        /// </summary>
        internal static ActionRequestWithListAndFirstPblockApdu InternalDecode(ref List<byte>.Enumerator en)
        {
            var idAndPriority = AxdrHelper.DecodeUInt8(ref en);
            var length = AxdrHelper.DecodeLength(ref en);
            var methods = new List<MethodDescriptor>();
            // A decoded length of 0 leaves the list empty and moves straight on to the data block.
            for (var i = 0; i < length; i++)
            {
                methods.Add(MethodDescriptor.Decode(ref en));
            }

            var datablock = DatablockSA.Decode(ref en);

            return new ActionRequestWithListAndFirstPblockApdu(new InvokeIdAndPriority(idAndPriority), methods, datablock);
        }

        internal static ActionRequestWithListAndFirstPblockApdu InternalDecode(System.IO.Stream stream)
        {
            var idAndPriority = AxdrHelper.DecodeUInt8(stream);
            var length = AxdrHelper.DecodeLength(stream);
            var methods = new List<MethodDescriptor>();
            for (var i = 0; i < length; i++)
            {
                methods.Add(MethodDescriptor.Decode(stream));
            }

            var datablock = DatablockSA.Decode(stream);

            return new ActionRequestWithListAndFirstPblockApdu(new InvokeIdAndPriority(idAndPriority), methods, datablock);
        }

        /// <summary>
        /// Each nesting level adds one tab: at level 0 the header and braces have no tab, fields
        /// have one, method lines two, and the data block is printed at level 1.
        /// </summary>
        public override string ToString(int level)
        {
            var spc = new string('\t', level);
            var sb = new System.Text.StringBuilder();
            sb.Append(spc); sb.Append(Type); sb.Append(" ("); sb.Append(ASubType); sb.AppendLine(")");
            sb.Append(spc); sb.AppendLine("{");
            sb.Append(spc); sb.Append("\tInvoke id = "); sb.Append(InvokeIdAndPriority); sb.AppendLine();
            sb.Append(spc); sb.Append("\tMethods (count = "); sb.Append(Methods.Count); sb.AppendLine(")");
            sb.Append(spc); sb.AppendLine("\t{");
            foreach (var elem in Methods)
            {
                sb.Append(spc);
                sb.Append("\t\tMethod = "); sb.Append(elem); sb.AppendLine();
            }
            sb.Append(spc); sb.AppendLine("\t}");

            sb.AppendLine(Datablock.ToString(level + 1));

            sb.Append(spc);
            sb.Append("}");
            return sb.ToString();
        }

        /// <summary>
        /// Reports how many entries the list part carries, here the method descriptors.
        /// </summary>
        public override int WithListCount()
        {
            return Methods.Count;
        }

        public override bool IsBlockApdu()
        {
            return true;
        }
    }

    /// <summary>
    /// Base form carrying only a data block; its Datablock field and constructors are inherited by
    /// the list variant above.
    /// </summary>
    public class ActionRequestWithPblockApdu : ActionRequestApdu
    {
        public DatablockSA Datablock;

        public override SubType ASubType
        {
            get { return SubType.WithPblock; }
        }

        /// <summary>
        /// Creates an empty DatablockSA so Encode and ToString have a block to work with before one
        /// is filled in.
        /// </summary>
        public ActionRequestWithPblockApdu(InvokeIdAndPriority invokeIdPriority)
        {
            InvokeIdAndPriority = invokeIdPriority;
            Datablock = new DatablockSA();
        }

        public ActionRequestWithPblockApdu(InvokeIdAndPriority invokeIdPriority, DatablockSA datablock) {
            InvokeIdAndPriority = invokeIdPriority;
            Datablock = datablock;
        }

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
        /// The enumerator must already be on the invoke-id byte; the block follows it directly.
        /// </summary>
        internal static ActionRequestWithPblockApdu InternalDecode(ref List<byte>.Enumerator en)
        {
            var idAndPriority = AxdrHelper.DecodeUInt8(ref en);
            var datablock = DatablockSA.Decode(ref en);

            return new ActionRequestWithPblockApdu(new InvokeIdAndPriority(idAndPriority), datablock);
        }

        internal static ActionRequestWithPblockApdu InternalDecode(System.IO.Stream stream)
        {
            var idAndPriority = AxdrHelper.DecodeUInt8(stream);
            var datablock = DatablockSA.Decode(stream);

            return new ActionRequestWithPblockApdu(new InvokeIdAndPriority(idAndPriority), datablock);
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

        public override bool IsBlockApdu()
        {
            return true;
        }
    }
}
