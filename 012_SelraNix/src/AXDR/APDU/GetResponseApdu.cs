/*
 * Defines the abstract GET.response APDU, whose concrete forms are chosen by a subtype tag. The
 * InternalDecode overloads read the tag and delegate the remaining input to the matching subclass.
 * MakeApdu picks Normal for one result and WithList for several, and GetResults reads either back
 * as a list.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace SelraNix
{
  public abstract class GetResponseApdu : CosemApduLn
    {
        /// <summary>
        /// Enumerates apdu subtypes for cosem GET.reponse
        /// </summary>
        public enum SubType : byte
        {
            /// <summary>
            /// Tags 1 to 3 are what InternalDecode matches; other values reach the CosemException
            /// branch.
            /// </summary>
            [CosemApduCode( APDUString="GET_RESPONSE_NORMAL" )]
            Normal = 1, //GET_RESPONSE_NORMAL
            [CosemApduCode(APDUString = "GET_RESPONSE_WITH_DATABLOCK")]
            WithDatablock = 2, //GET_RESPONSE_WITH_DATABLOCK
            [CosemApduCode(APDUString = "GET_RESPONSE_WITH_LIST")]
            WithList = 3 //GET_RESPONSE_WITH_LIST
        };

        /// <summary>
        /// Gets the APDU subtype of a GET.response
        /// </summary>
        public abstract SubType ASubType { get; }

        /// <summary>
        /// Gets the APDU type of a GET.reponse
        /// </summary>
        public override ApduType Type
        {
            get
            {
                return ApduType.GetResponse;
            }
        }

        /// <summary>
        /// The struct enumerator is passed by ref so the position advanced by the subclass decoder
        /// is the caller's position too.
        /// </summary>
        internal static GetResponseApdu InternalDecode(ref List<Byte>.Enumerator en)
        {
            SubType st = (SubType)AxdrHelper.DecodeUInt8(ref en);
            switch (st)
            {
                case SubType.Normal:
                    return GetResponseNormalApdu.InternalDecode(ref en);
                case SubType.WithDatablock:
                    return GetResponseWithDatablockApdu.InternalDecode(ref en);
                case SubType.WithList:
                    return GetResponseWithListApdu.InternalDecode(ref en);
                default:
                    throw new CosemException("Invalid tag");
            }
        }


        /// <summary>
        /// Stream form of the same dispatch; the tag is read first, then the subclass body.
        /// </summary>
        internal static GetResponseApdu InternalDecode(Stream stream)
        {
            SubType st = (SubType)AxdrHelper.DecodeUInt8(stream);
            switch (st)
            {
                case SubType.Normal:
                    return GetResponseNormalApdu.InternalDecode(stream);
                case SubType.WithDatablock:
                    return GetResponseWithDatablockApdu.InternalDecode(stream);
                case SubType.WithList:
                    return GetResponseWithListApdu.InternalDecode(stream);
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
        /// Factory method for apdus that needs list of GetDataResult
        /// </summary>
        /// <exception cref="ArgumentNullException"><paramref name="results"/> is null.</exception>
        /// <exception cref="ArgumentException"><paramref name="results"/> .count is 0.</exception>
        public static GetResponseApdu MakeApdu(InvokeIdAndPriority invokeIdPriority, ICollection<GetDataResult> results)
        {
            if (results == null)
                throw new ArgumentNullException("results");

            if (results.Count == 0)
                throw new ArgumentException("results count is 0");

            // Null and empty input were rejected above, so this copy always holds at least one
            // result in the caller's order.
            var resultsList = new List<GetDataResult>(results);

            // One result gives GetResponseNormalApdu with resultsList[0]; two or more give
            // GetResponseWithListApdu holding the whole copied list.
            if (results.Count != 1)
                return new GetResponseWithListApdu(invokeIdPriority, resultsList);
            else
                return new GetResponseNormalApdu(invokeIdPriority, resultsList[0]);
        }

        /// <summary>
        /// Switches on ASubType: Normal's single Result is wrapped in a new list, WithList returns
        /// its Results list as it is, and WithDatablock throws InvalidOperationException.
        /// </summary>
        public List<GetDataResult> GetResults()
        {
            switch (ASubType)
            {
                case SubType.Normal:
                    return new List<GetDataResult>() { (this as GetResponseNormalApdu).Result };
                case SubType.WithList:
                    return (this as GetResponseWithListApdu).Results;
                default:
                    throw new InvalidOperationException("Invalid APDU subtype");
            }
        }
    }
}
