/*
 * Models the ACTION.response family of COSEM APDUs as an abstract base with one concrete subclass
 * per subtype tag. The InternalDecode overloads read the tag and delegate the rest of the input to
 * the matching subclass. MakeApdu builds a Normal APDU for one result or a WithList APDU for
 * several, and GetResults turns either of those back into a list.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace SelraNix
{
    /// <summary>
    /// Base class for cosem ACTION.response APDU
    /// </summary>
    public abstract class ActionResponseApdu : CosemApduLn
    {
        /// <summary>
        /// Enumerates apdu subtypes for ACTION.response
        /// </summary>
        public enum SubType: byte
        {
            /// <summary>
            /// Tags 1 to 4 are the values InternalDecode dispatches on; any other tag value ends in
            /// CosemException.
            /// </summary>
            [CosemApduCode(APDUString = "ACTION_RESPONSE_NORMAL")]
            Normal = 1, //ACTION_RESPONSE_NORMAL
            [CosemApduCode( APDUString="ACTION_RESPONSE_WITH_PBLOCK" )]
            WithPblock = 2, //ACTION_RESPONSE_WITH_PBLOCK
            [CosemApduCode( APDUString="ACTION_RESPONSE_WITH_LIST" )]
            WithList = 3, //ACTION_RESPONSE_WITH_LIST
            [CosemApduCode( APDUString="ACTION_RESPONSE_NEXT_PBLOCK" )]
            NextPblock = 4 //ACTION_RESPONSE_NEXT_PBLOCK
        };

        /// <summary>
        /// Gets the APDU subtype of a ACTION.response
        /// </summary>
        public abstract SubType ASubType { get; }

        /// <summary>
        /// Gets the APDU type of a ACTION.response
        /// </summary>
        public override ApduType Type
        {
            get
            {
                return ApduType.ActionResponse;
            }
        }

        /// <summary>
        /// The enumerator is a struct passed by ref, so the subclass decoder continues from where
        /// the tag was read and the caller sees the advanced position afterwards.
        /// </summary>
        internal static ActionResponseApdu InternalDecode(ref List<Byte>.Enumerator en)
        {
            SubType st = (SubType)AxdrHelper.DecodeUInt8(ref en);
            switch (st)
            {

                case SubType.Normal:
                    return ActionResponseNormalApdu.InternalDecode(ref en);
                case SubType.WithPblock:
                    return ActionResponseWithPblockApdu.InternalDecode(ref en);
                case SubType.WithList:
                    return ActionResponseWithListApdu.InternalDecode(ref en);
                case SubType.NextPblock:
                    return ActionResponseNextPblockApdu.InternalDecode(ref en);
                default:
                    throw new CosemException("Invalid tag");
            }
        }




        /// <summary>
        /// Stream form of the same dispatch; the tag is consumed before the subclass reads its
        /// body.
        /// </summary>
        internal static ActionResponseApdu InternalDecode(Stream stream)
        {
            SubType st = (SubType)AxdrHelper.DecodeUInt8(stream);
            switch (st)
            {
                case SubType.Normal:
                     return ActionResponseNormalApdu.InternalDecode(stream);
                case SubType.WithPblock:
                    return ActionResponseWithPblockApdu.InternalDecode(stream);
                case SubType.WithList:
                    return ActionResponseWithListApdu.InternalDecode(stream);
                case SubType.NextPblock:
                    return ActionResponseNextPblockApdu.InternalDecode(stream);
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
        /// Factory method for apdus that needs list of ActionResponseWithOptionalData
        /// </summary>
        /// <exception cref="ArgumentNullException"><paramref name="results"/> is null.</exception>
        /// <exception cref="ArgumentException"><paramref name="results"/> .count is 0.</exception>
        public static ActionResponseApdu MakeApdu(InvokeIdAndPriority invokeIdPriority, ICollection<ActionResponseWithOptionalData> results)
        {
            if (results == null)
                throw new ArgumentNullException("results");

            // Null is checked before Count so a null argument reports ArgumentNullException.
            if (results.Count == 0)
                throw new ArgumentException("results count is 0");

            // Copied into a new list so the APDU keeps its own sequence of results in the caller's
            // enumeration order.
            var resultsList = new List<ActionResponseWithOptionalData>(results);

            // One result gives ActionResponseNormalApdu wrapping resultsList[0]; two or more give
            // ActionResponseWithListApdu with the whole list. An empty collection never gets here.
            if (results.Count != 1)
                return new ActionResponseWithListApdu(invokeIdPriority, resultsList);
            else
                return new ActionResponseNormalApdu(invokeIdPriority, resultsList[0]);
        }

        /// <exception cref="InvalidOperationException">invalid apdu subtype</exception>
        public List<ActionResponseWithOptionalData> GetResults()
        {
            // Dispatches on the reported subtype rather than testing the runtime type: Normal
            // wraps its single Response in a new list, WithList returns its Responses as they are,
            // and both pblock subtypes throw InvalidOperationException.
            switch (ASubType)
            {
                case SubType.Normal:
                    return new List<ActionResponseWithOptionalData>() { (this as ActionResponseNormalApdu).Response };
                case SubType.WithList:
                    return (this as ActionResponseWithListApdu).Responses;
                default:
                    throw new InvalidOperationException("Invalid APDU subtype");
            }
        }
    }
}
