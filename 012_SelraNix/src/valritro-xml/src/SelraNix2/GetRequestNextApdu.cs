/*
 * Get request of sub type Next, carrying an invoke id and priority byte plus a block number.
 * Encode writes the type, the sub type, the invoke byte and the UInt32 block number in that order,
 * with no length prefixes. InternalDecode starts after the type and sub type, which the caller has
 * already read and used to choose this class. It then reads the remaining two fields in the same
 * order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace SelraNix
{
    public class GetRequestNextApdu : GetRequestApdu
    {
        /// <summary>
        /// Block number carried by the request. It stays 0 when the one-argument constructor is
        /// used.
        /// </summary>
        public UInt32 BlockNumber;

        public override SubType ASubType
        {
            get { return SubType.Next; }
        }

        public GetRequestNextApdu(InvokeIdAndPriority invokeIdPriority)
        {
            this.InvokeIdAndPriority =  invokeIdPriority;
        }

        public GetRequestNextApdu(InvokeIdAndPriority invokeIdPriority, UInt32 blockNumber)
        {
            this.InvokeIdAndPriority = invokeIdPriority;
            this.BlockNumber = blockNumber;
        }

        /// <summary>
        /// Fixed layout: type byte, sub type byte, one invoke byte, then the block number through
        /// EncodeUInt32.
        /// </summary>
        public override void Encode(List<Byte> buf)
        {
            // Type.
            AxdrHelper.EncodeUInt8((byte)this.Type, buf);

            // SubType.
            AxdrHelper.EncodeUInt8((byte)this.ASubType, buf);

            // Invoke_Id and Priority
            AxdrHelper.EncodeUInt8(this.InvokeIdAndPriority.Value, buf);

            // Block_number
            AxdrHelper.EncodeUInt32(this.BlockNumber, buf);
        }

        public override void Encode(Stream stream)
        {
            // Type.
            AxdrHelper.EncodeUInt8((byte)this.Type, stream);

            // SubType.
            AxdrHelper.EncodeUInt8((byte)this.ASubType, stream);

            // Invoke_Id and Priority
            AxdrHelper.EncodeUInt8(this.InvokeIdAndPriority.Value, stream);

            // Block_number
            AxdrHelper.EncodeUInt32(this.BlockNumber, stream);
        }

        
        /// <summary>
        /// Entered with the enumerator just past the type and sub type. For an invoke byte 0x81
        /// followed by an encoded block number of 2, it returns an APDU whose InvokeIdAndPriority
        /// wraps 0x81 and whose BlockNumber is 2.
        /// </summary>
        internal static GetRequestNextApdu InternalDecode(ref List<Byte>.Enumerator en)
        {
            // Type is already decoded.

            // SubType is already decoded.
           
            // Invoke_Id and Priority
            byte invokeId = AxdrHelper.DecodeUInt8(ref en);
            
            // Block_number
            UInt32 blockNumber = AxdrHelper.DecodeUInt32(ref en);
            return new GetRequestNextApdu(new InvokeIdAndPriority( invokeId), blockNumber);
        }
        /// <summary>
        /// Stream form of the decode above, reading the same two fields in the same order.
        /// </summary>
        internal static GetRequestNextApdu InternalDecode(Stream stream)
        {
            // Type is already decoded.

            // SubType is already decoded.
           
            // Invoke_Id and Priority
            byte invokeId = AxdrHelper.DecodeUInt8(stream);
            
            // Block_number
            UInt32 blockNumber = AxdrHelper.DecodeUInt32(stream);
            return new GetRequestNextApdu(new InvokeIdAndPriority( invokeId), blockNumber);
        }

        /// <summary>
        /// Prints the type with its sub type in parentheses, then indented lines for the invoke id
        /// and the block number. The invoke id text comes from InvokeIdAndPriority's own ToString,
        /// and no newline follows the closing brace.
        /// </summary>
        public override string ToString(int level)
        {
            string prefix = new string('\t', level);
            StringBuilder s = new StringBuilder();
            s.Append(prefix);
            s.Append(this.Type);
            s.Append(" (");
            s.Append(this.ASubType);
            s.AppendLine(")");
            s.Append(prefix);
            s.AppendLine("{");

            s.Append(prefix);
            s.Append("\tInvoke id = ");
            s.Append(this.InvokeIdAndPriority);
            s.AppendLine();

            s.Append(prefix);
            s.Append("\tBlock ");
            s.Append(this.BlockNumber);
            s.AppendLine();

            s.Append(prefix);
            s.Append("}");

            return s.ToString();
        }

        public override bool IsBlockApdu()
        {
            return true;
        }
    }
}
