/*
 * Encodes and decodes the set-response APDU variants: a single result, a block acknowledgement, a
 * last block carrying one result, a last block carrying a list of results, and a plain list of
 * results. Every Encode writes type, subtype and invoke-id/priority bytes and then the body; every
 * InternalDecode begins at the invoke-id byte, so the caller has already read the first two bytes
 * and chosen the class. A DataAccessResult is always written as its value cast to one byte and
 * read back by casting a byte to the enum, without checking that the value is a named member. The
 * two last-block classes inherit BlockNumber and a constructor from SetResponseDatablockApdu but
 * override Encode and decode with their own field order. ToString(level) renders tab-indented
 * blocks, and WithListCount gives the result count for the list variants.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;

namespace SelraNix
{
    /// <summary>
    /// Reply to a single set: the body is one result byte after the invoke id.
    /// </summary>
    public class SetResponseNormalApdu : SetResponseApdu
    {
        public override SubType ASubType
        {
            get { return SubType.Normal; }
        }
        public DataAccessResult Result;
        /// <summary>
        /// The result defaults to Success until the caller sets another one.
        /// </summary>
        public SetResponseNormalApdu(InvokeIdAndPriority invokeIdPriority)
        {
            InvokeIdAndPriority = invokeIdPriority;
            Result = DataAccessResult.Success;
        }
        public SetResponseNormalApdu(InvokeIdAndPriority invokeIdPriority, DataAccessResult result)
        {
            InvokeIdAndPriority = invokeIdPriority;
            Result = result;
        }
        public override void Encode(List<byte> buf)
        {
            AxdrHelper.EncodeUInt8((byte)this.Type, buf);
            AxdrHelper.EncodeUInt8((byte)this.ASubType, buf);
            AxdrHelper.EncodeUInt8(InvokeIdAndPriority.Value, buf);
            // The result goes on the wire as a single byte.
            AxdrHelper.EncodeUInt8((byte)Result, buf);
        }
        public override void Encode(Stream stream)
        {
            AxdrHelper.EncodeUInt8((byte)this.Type, stream);
            AxdrHelper.EncodeUInt8((byte)this.ASubType, stream);
            AxdrHelper.EncodeUInt8(InvokeIdAndPriority.Value, stream);
            AxdrHelper.EncodeUInt8((byte)Result, stream);
        }
        /// <summary>
        /// The byte is cast to DataAccessResult without validation, so an unknown code still
        /// decodes, and ToString then prints it as a number.
        /// </summary>
        internal static SetResponseNormalApdu InternalDecode(ref List<byte>.Enumerator en)
        {
            var invokeIdPriority = AxdrHelper.DecodeUInt8(ref en);
            var result = (DataAccessResult)AxdrHelper.DecodeUInt8(ref en);

            return new SetResponseNormalApdu(new InvokeIdAndPriority(invokeIdPriority), result);
        }
        /// <summary>
        /// Stream counterpart: the invoke id and result byte are read in the same order.
        /// </summary>
        internal static SetResponseNormalApdu InternalDecode(Stream stream)
        {
            var invokeIdPriority = AxdrHelper.DecodeUInt8(stream);
            var result = (DataAccessResult)AxdrHelper.DecodeUInt8(stream);

            return new SetResponseNormalApdu(new InvokeIdAndPriority(invokeIdPriority), result);
        }
        /// <summary>
        /// Prints the result's enum name alone on an indented line, with no label.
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
            str.Append("\t");
            str.Append(Result);
            str.AppendLine();
            str.Append(spaces);
            str.Append("}");
            return str.ToString();
        }
    }
    /// <summary>
    /// Acknowledges one received block by its number; the body is the invoke id and a 32-bit block
    /// number. The two last-block classes derive from it to reuse BlockNumber and its constructors.
    /// </summary>
    public class SetResponseDatablockApdu : SetResponseApdu
    {
        public override SetResponseApdu.SubType ASubType
        {
            get { return SubType.Datablock; }
        }
        /// <summary>
        /// Unsigned 32-bit block number; it stays 0 when the single-argument constructor is used.
        /// </summary>
        public uint BlockNumber;
        public SetResponseDatablockApdu(InvokeIdAndPriority invokeIdPriority)
        {
            InvokeIdAndPriority = invokeIdPriority;
        }
        public SetResponseDatablockApdu(InvokeIdAndPriority invokeIdPriority, UInt32 blockNumber)
        {
            InvokeIdAndPriority = invokeIdPriority;
            BlockNumber = blockNumber;
        }
        /// <summary>
        /// Three header bytes followed by the block number; no result is carried.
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
        /// Reads the invoke id and then the block number, the same order as Encode.
        /// </summary>
        internal static SetResponseDatablockApdu InternalDecode(ref List<byte>.Enumerator en)
        {
            var invokeIdPriority = AxdrHelper.DecodeUInt8(ref en);
            var blockNumber = AxdrHelper.DecodeUInt32(ref en);

            return new SetResponseDatablockApdu(new InvokeIdAndPriority(invokeIdPriority), blockNumber);
        }
        internal static SetResponseDatablockApdu InternalDecode(Stream stream)
        {
            var invokeIdPriority = AxdrHelper.DecodeUInt8(stream);
            var blockNumber = AxdrHelper.DecodeUInt32(stream);

            return new SetResponseDatablockApdu(new InvokeIdAndPriority(invokeIdPriority), blockNumber);
        }
        /// <summary>
        /// Prints "Block" and the number on a line under the invoke id.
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
    /// Reply to the final block of a single set: a result byte and then the block number, after the
    /// usual header.
    /// </summary>
    public class SetResponseLastDatablockApdu : SetResponseDatablockApdu
    {
        public override SubType ASubType
        {
            get { return SetResponseApdu.SubType.LastDatablock; }
        }

        /// <summary>
        /// Set to Success by the single-argument constructor; the base class sets BlockNumber.
        /// </summary>
        public DataAccessResult Result;
        public SetResponseLastDatablockApdu(InvokeIdAndPriority invokeIdPriority) : base(invokeIdPriority)
        {
            Result = DataAccessResult.Success;
        }
        public SetResponseLastDatablockApdu(InvokeIdAndPriority invokeIdPriority, DataAccessResult result, UInt32 blockNumber) : base(invokeIdPriority, blockNumber)
        {
            Result = result;
        }
        /// <summary>
        /// Overrides the base Encode completely, so the block number is written once, after the
        /// result; the decoders read them in this same result-then-block order.
        /// </summary>
        public override void Encode(List<byte> buf)
        {
            AxdrHelper.EncodeUInt8((byte)this.Type, buf);
            AxdrHelper.EncodeUInt8((byte)this.ASubType, buf);
            AxdrHelper.EncodeUInt8(InvokeIdAndPriority.Value, buf);
            AxdrHelper.EncodeUInt8((byte)Result, buf);
            AxdrHelper.EncodeUInt32(BlockNumber, buf);
        }
        public override void Encode(Stream stream)
        {
            AxdrHelper.EncodeUInt8((byte)this.Type, stream);
            AxdrHelper.EncodeUInt8((byte)this.ASubType, stream);
            AxdrHelper.EncodeUInt8(InvokeIdAndPriority.Value, stream);
            AxdrHelper.EncodeUInt8((byte)Result, stream);
            AxdrHelper.EncodeUInt32(BlockNumber, stream);
        }
        /// <summary>
        /// Reads the result before the block number; swapping them here or in Encode would put the
        /// result's byte into the block number's position and break the round trip.
        /// </summary>
        internal static SetResponseLastDatablockApdu InternalDecode(ref List<byte>.Enumerator en)
        {
            var invokeIdPriority = AxdrHelper.DecodeUInt8(ref en);
            var result = (DataAccessResult)AxdrHelper.DecodeUInt8(ref en);
            var blockNumber = AxdrHelper.DecodeUInt32(ref en);

            return new SetResponseLastDatablockApdu(new InvokeIdAndPriority(invokeIdPriority), result, blockNumber);
        }
        internal static SetResponseLastDatablockApdu InternalDecode(Stream stream)
        {
            var invokeIdPriority = AxdrHelper.DecodeUInt8(stream);
            var result = (DataAccessResult)AxdrHelper.DecodeUInt8(stream);
            var blockNumber = AxdrHelper.DecodeUInt32(stream);

            return new SetResponseLastDatablockApdu(new InvokeIdAndPriority(invokeIdPriority), result, blockNumber);
        }
        /// <summary>
        /// The block number is printed before the result, the reverse of the wire order. The result
        /// line's tab placed before the indent gives the same depth as the other inner lines.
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
            str.Append("\tBlock ");
            str.Append(BlockNumber);
            str.AppendLine();
            str.Append("\t");
            str.Append(spaces);
            str.Append(Result);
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
    /// Reply to the final block of a set with a list: a length-prefixed list of result bytes, then
    /// the block number.
    /// </summary>
    public class SetResponseLastDatablockWithListApdu : SetResponseDatablockApdu
    {
        public override SubType ASubType
        {
            get { return SubType.LastDatablockWithList; }
        }

        /// <summary>
        /// One entry per result, each encoded as a single byte.
        /// </summary>
        public List<DataAccessResult> Results;
        /// <summary>
        /// Starts with an empty list, which encodes as a count of 0 with no result bytes before the
        /// block number.
        /// </summary>
        public SetResponseLastDatablockWithListApdu(InvokeIdAndPriority invokeIdPriority) : base(invokeIdPriority)
        {
            Results = new List<DataAccessResult>();
        }
        public SetResponseLastDatablockWithListApdu(InvokeIdAndPriority invokeIdPriority, List<DataAccessResult> results, UInt32 blockNumber) : base(invokeIdPriority, blockNumber)
        {
            Results = results;
        }
        public override void Encode(List<byte> buf)
        {
            AxdrHelper.EncodeUInt8((byte)this.Type, buf);
            AxdrHelper.EncodeUInt8((byte)this.ASubType, buf);
            AxdrHelper.EncodeUInt8(InvokeIdAndPriority.Value, buf);
            // With two results this writes the count 2, then two result bytes, then the block
            // number, which is the order InternalDecode reads.
            AxdrHelper.EncodeLength(Results.Count, buf);
            foreach (var result in Results)
            {
                AxdrHelper.EncodeUInt8((byte)result, buf);
            }
            AxdrHelper.EncodeUInt32(BlockNumber, buf);
        }
        public override void Encode(Stream stream)
        {
            AxdrHelper.EncodeUInt8((byte)this.Type, stream);
            AxdrHelper.EncodeUInt8((byte)this.ASubType, stream);
            AxdrHelper.EncodeUInt8(InvokeIdAndPriority.Value, stream);
            AxdrHelper.EncodeLength(Results.Count, stream);
            foreach (var result in Results)
            {
                AxdrHelper.EncodeUInt8((byte)result, stream);
            }
            AxdrHelper.EncodeUInt32(BlockNumber, stream);
        }
        /// <summary>
        /// Reads the count, then that many bytes cast to DataAccessResult, and the block number
        /// last.
        /// </summary>
        internal static SetResponseLastDatablockWithListApdu InternalDecode(ref List<byte>.Enumerator en)
        {
            var invokeIdPriority = AxdrHelper.DecodeUInt8(ref en);
            var len = AxdrHelper.DecodeLength(ref en);
            var results = new List<DataAccessResult>();
            for (var i = 0; i < len; i++)
            {
                results.Add((DataAccessResult)AxdrHelper.DecodeUInt8(ref en));
            }
            var blockNumber = AxdrHelper.DecodeUInt32(ref en);

            return new SetResponseLastDatablockWithListApdu(new InvokeIdAndPriority(invokeIdPriority), results, blockNumber);
        }
        /// <summary>
        /// Stream counterpart with the same count, results and block-number order.
        /// </summary>
        internal static SetResponseLastDatablockWithListApdu InternalDecode(Stream stream)
        {
            var invokeIdPriority = AxdrHelper.DecodeUInt8(stream);
            var len = AxdrHelper.DecodeLength(stream);
            var results = new List<DataAccessResult>();
            for (var i = 0; i < len; i++)
            {
                results.Add((DataAccessResult)AxdrHelper.DecodeUInt8(stream));
            }
            var blockNumber = AxdrHelper.DecodeUInt32(stream);

            return new SetResponseLastDatablockWithListApdu(new InvokeIdAndPriority(invokeIdPriority), results, blockNumber);
        }
        /// <summary>
        /// Prints the block number, then the result count and each result on its own line, two tabs
        /// deep.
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
            str.Append("\tBlock ");
            str.Append(BlockNumber);
            str.AppendLine();
            str.Append(spaces);
            str.Append("\tResults (count = ");
            str.Append(Results.Count);
            str.AppendLine(")");
            str.Append(spaces);
            str.AppendLine("\t{");
            foreach (var result in Results)
            {
                str.Append(spaces);
                str.Append("\t\t");
                str.Append(result);
                str.AppendLine();
            }
            str.Append(spaces);
            str.AppendLine("\t}");
            str.Append(spaces);
            str.Append("}");
            return str.ToString();
        }
        /// <summary>
        /// List length used to report how many results the reply carries.
        /// </summary>
        public override int WithListCount()
        {
            return Results.Count;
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
    /// Reply to a set with a list when no blocks are used: a length-prefixed list of result bytes
    /// and no block number.
    /// </summary>
    public class SetResponseWithListApdu : SetResponseApdu
    {
        public override SubType ASubType
        {
            get { return SubType.WithList; }
        }
        public List<DataAccessResult> Results;
        public SetResponseWithListApdu(InvokeIdAndPriority invokeIdPriority)
        {
            InvokeIdAndPriority = invokeIdPriority;
            Results = new List<DataAccessResult>();
        }
        /// <summary>
        /// The results list is kept by reference, so later changes to it show up in what Encode
        /// writes.
        /// </summary>
        public SetResponseWithListApdu(InvokeIdAndPriority invokeIdPriority, List<DataAccessResult> results)
        {
            InvokeIdAndPriority = invokeIdPriority;
            Results = results;
        }
        /// <summary>
        /// The count comes first so the decoder knows how many result bytes follow; an empty list
        /// writes only the count.
        /// </summary>
        public override void Encode(List<byte> buf)
        {
            AxdrHelper.EncodeUInt8((byte)this.Type, buf);
            AxdrHelper.EncodeUInt8((byte)this.ASubType, buf);
            AxdrHelper.EncodeUInt8(InvokeIdAndPriority.Value, buf);
            AxdrHelper.EncodeLength(Results.Count, buf);
            foreach (var result in Results)
            {
                AxdrHelper.EncodeUInt8((byte)result, buf);
            }
        }
        public override void Encode(Stream stream)
        {
            AxdrHelper.EncodeUInt8((byte)this.Type, stream);
            AxdrHelper.EncodeUInt8((byte)this.ASubType, stream);
            AxdrHelper.EncodeUInt8(InvokeIdAndPriority.Value, stream);
            AxdrHelper.EncodeLength(Results.Count, stream);
            foreach (var result in Results)
            {
                AxdrHelper.EncodeUInt8((byte)result, stream);
            }
        }
        /// <summary>
        /// Reads the count and then that many result bytes; nothing follows the list in this
        /// variant.
        /// </summary>
        internal static SetResponseWithListApdu InternalDecode(ref List<byte>.Enumerator en)
        {
            var invokeIdPriority = AxdrHelper.DecodeUInt8(ref en);
            var len = AxdrHelper.DecodeLength(ref en);
            var results = new List<DataAccessResult>();
            for (var i = 0; i < len; i++)
            {
                results.Add((DataAccessResult)AxdrHelper.DecodeUInt8(ref en));
            }

            return new SetResponseWithListApdu(new InvokeIdAndPriority(invokeIdPriority), results);
        }
        /// <summary>
        /// Stream counterpart of the enumerator decoder, with the same count-then-results order.
        /// </summary>
        internal static SetResponseWithListApdu InternalDecode(Stream stream)
        {
            var invokeIdPriority = AxdrHelper.DecodeUInt8(stream);
            var len = AxdrHelper.DecodeLength(stream);
            var results = new List<DataAccessResult>();
            for (var i = 0; i < len; i++)
            {
                results.Add((DataAccessResult)AxdrHelper.DecodeUInt8(stream));
            }

            return new SetResponseWithListApdu(new InvokeIdAndPriority(invokeIdPriority), results);
        }
        /// <summary>
        /// Prints the result count and then each result on its own line, two tabs deep.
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
            str.Append("\tResults (count = ");
            str.Append(Results.Count);
            str.AppendLine(")");
            str.Append(spaces);
            str.AppendLine("\t{");
            foreach (var result in Results)
            {
                str.Append(spaces);
                str.Append("\t\t");
                str.Append(result);
                str.AppendLine();
            }
            str.Append(spaces);
            str.AppendLine("\t}");
            str.Append(spaces);
            str.Append("}");
            return str.ToString();
        }
        /// <summary>
        /// Returns the number of results carried in the reply.
        /// </summary>
        public override int WithListCount()
        {
            return Results.Count;
        }
    }
}
