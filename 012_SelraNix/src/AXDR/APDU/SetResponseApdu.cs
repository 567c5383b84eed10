/*
 * Defines the abstract SET.response APDU, with one concrete subclass per subtype tag. The
 * InternalDecode overloads read the tag and hand the rest of the input to that subclass. MakeApdu
 * builds a Normal APDU for one DataAccessResult or a WithList APDU for several, and GetResults
 * reads either of those two back as a list.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace SelraNix
{
    public abstract class SetResponseApdu : CosemApduLn
    {
         /// <summary>
         /// Values 1 to 5 are the tags InternalDecode dispatches on; any other tag ends in
         /// CosemException.
         /// </summary>
         public enum SubType : byte
        {
            [CosemApduCode( APDUString="SET_RESPONSE_NORMAL" )]
            Normal = 1, //SET_RESPONSE_NORMAL
            [CosemApduCode( APDUString="SET_RESPONSE_DATABLOCK" )]
            Datablock = 2, //SET_RESPONSE_DATABLOCK
            [CosemApduCode( APDUString="SET_RESPONSE_LAST_DATABLOCK" )]
            LastDatablock = 3, // SET_RESPONSE_LAST_DATABLOCK
            [CosemApduCode( APDUString="SET_RESPONSE_LAST_DATABLOCK_WITH_LAST" )]
            LastDatablockWithList = 4, //SET_RESPONSE_LAST_DATABLOCK_WITH_LIST
            [CosemApduCode( APDUString="SET_RESPONSE_WITH_LIST" )]
            WithList = 5 // SET_RESPONSE_WITH_LIST
        };

        /// <summary>
        /// Gets the APDU subtype of a SET.response
        /// </summary>
        public abstract SubType ASubType { get; }

        /// <summary>
        /// Gets the APDU type of a SET.response
        /// </summary>
        public override ApduType Type
        {
            get
            {
                return ApduType.SetResponse;
            }
        }

        /// <summary>
        /// ref keeps the struct enumerator's advance visible to the caller once the subclass has
        /// read its body; an unknown tag passes the cast and falls to the default branch.
        /// </summary>
        internal static SetResponseApdu InternalDecode(ref List<Byte>.Enumerator en)
        {
            SubType st = (SubType)AxdrHelper.DecodeUInt8(ref en);
            switch (st)
            {
                case SubType.Normal:
                    return SetResponseNormalApdu.InternalDecode(ref en);
                case SubType.Datablock:
                    return SetResponseDatablockApdu.InternalDecode(ref en);
                case SubType.LastDatablock:
                    return SetResponseLastDatablockApdu.InternalDecode(ref en);
                case SubType.LastDatablockWithList:
                    return SetResponseLastDatablockWithListApdu.InternalDecode(ref en);
                case SubType.WithList:
                    return SetResponseWithListApdu.InternalDecode(ref en);
                default:
                    throw new CosemException("Invalid tag");
            }
        }

        


        /// <summary>
        /// Stream form of the same dispatch, consuming the tag before the subclass body.
        /// </summary>
        internal static SetResponseApdu InternalDecode(Stream stream)
        {
            SubType st = (SubType)AxdrHelper.DecodeUInt8(stream);
            switch (st)
            {
                case SubType.Normal:
                    return SetResponseNormalApdu.InternalDecode(stream);
                case SubType.Datablock:
                    return SetResponseDatablockApdu.InternalDecode(stream);
                case SubType.LastDatablock:
                    return SetResponseLastDatablockApdu.InternalDecode(stream);
                case SubType.LastDatablockWithList:
                    return SetResponseLastDatablockWithListApdu.InternalDecode(stream);
                case SubType.WithList:
                    return SetResponseWithListApdu.InternalDecode(stream);
                default:
                    throw new CosemException("Invalid tag");
            }
        }

        /// <summary>
        /// XORs the subtype's hash into the base class hash.
        /// </summary>
        public override int GetHashCode()
        {
            return base.GetHashCode() ^ ASubType.GetHashCode();
        }

        /// <summary>
        /// Factory method for apdus that needs list of DataAccessResult
        /// </summary>
        /// <exception cref="ArgumentNullException"><paramref name="results"/> is null.</exception>
        /// <exception cref="ArgumentException"><paramref name="results"/> .count is 0.</exception>
        public static SetResponseApdu MakeApdu(InvokeIdAndPriority invokeIdPriority, ICollection<DataAccessResult> results)
        {
            if (results == null)
                throw new ArgumentNullException("results");

            if (results.Count == 0)
                throw new ArgumentException("results count is 0");

            // Null and empty input were rejected above, so this copy holds at least one result in
            // the caller's order.
            var resultsList = new List<DataAccessResult>(results);

            // One result gives SetResponseNormalApdu with resultsList[0]; two or more give
            // SetResponseWithListApdu holding the copied list.
            if (results.Count != 1)
                return new SetResponseWithListApdu(invokeIdPriority, resultsList);
            else
                return new SetResponseNormalApdu(invokeIdPriority, resultsList[0]);
        }

        /// <summary>
        /// Switches on the reported subtype: Normal's single Result is wrapped in a new list,
        /// WithList returns its Results as they are, and the three datablock subtypes throw
        /// InvalidOperationException.
        /// </summary>
        public List<DataAccessResult> GetResults()
        {
            switch (ASubType)
            {
                case SubType.Normal:
                    return new List<DataAccessResult>() { (this as SetResponseNormalApdu).Result };
                case SubType.WithList:
                    return (this as SetResponseWithListApdu).Results;
                default:
                    throw new InvalidOperationException("Invalid APDU subtype");
            }
        }
    }
}
