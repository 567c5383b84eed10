/*
 * Defines the abstract GET.request APDU, whose three concrete forms are chosen by a subtype tag.
 * Decoding reads the tag and hands the rest of the input to the matching subclass. MakeApdu picks
 * Normal for one attribute and WithList for several, accepting descriptors with or without
 * selection, and GetAttributes reads either form back as a sequence.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace SelraNix
{
    public abstract class GetRequestApdu : CosemApduLn
    {
        /// <summary>
        /// Each subclass reports its own subtype here, and GetHashCode folds it into the hash.
        /// </summary>
        public abstract GetRequestApdu.SubType ASubType { get; }
        /// <summary>
        /// Values 1 to 3 are the tags InternalDecode switches on.
        /// </summary>
        public enum SubType : byte
        {
            [CosemApduCode( APDUString="GET_REQUEST_NORMAL" )]
            Normal = 1, //GET_REQUEST_NORMAL
            [CosemApduCode(APDUString = "GET_REQUEST_NEXT")]
            Next = 2, //GET_REQUEST_NEXT
            [CosemApduCode(APDUString = "GET_REQUEST_WITH_LIST")]
            WithList = 3, //GET_REQUEST_WITH_LIST
        }

        public override ApduType Type
        {
            get
            {
                return ApduType.GetRequest;
            }
        }

        /// <summary>
        /// ref keeps the struct enumerator's position shared with the caller, so bytes consumed by
        /// the subclass decoder are not read again afterwards. An unknown tag such as 4 passes the
        /// cast and lands in the default branch.
        /// </summary>
        internal static GetRequestApdu InternalDecode(ref List<Byte>.Enumerator en)
        {
            SubType st = (SubType)AxdrHelper.DecodeUInt8(ref en);
            switch (st)
            {
                case SubType.Normal:
                    return GetRequestNormalApdu.InternalDecode(ref en);
                case SubType.Next:
                    return GetRequestNextApdu.InternalDecode(ref en);
                case SubType.WithList:
                    return GetRequestWithListApdu.InternalDecode(ref en);
                default:
                    throw new CosemException("Invalid tag");
            }
        }

        /// <summary>
        /// Stream form of the same dispatch: tag first, then the subclass body.
        /// </summary>
        internal static GetRequestApdu InternalDecode(Stream stream)
        {
            SubType st = (SubType)AxdrHelper.DecodeUInt8(stream);
            switch (st)
            {
                case SubType.Normal:
                    return GetRequestNormalApdu.InternalDecode(stream);
                case SubType.Next:
                    return GetRequestNextApdu.InternalDecode(stream);
                case SubType.WithList:
                    return GetRequestWithListApdu.InternalDecode(stream);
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
        /// Factory method for apdus that needs list of AttributeDescriptorWithSelection
        /// </summary>
        /// <exception cref="ArgumentNullException"><paramref name="attributes"/> is null.</exception>
        /// <exception cref="ArgumentException"><paramref name="attributes"/> .count is 0.</exception>
        public static GetRequestApdu MakeApdu(InvokeIdAndPriority invokeIdPriority, ICollection<AttributeDescriptorWithSelection> attributes)
        {
            if (attributes == null)
                throw new ArgumentNullException("attributes");

            if (attributes.Count == 0)
                throw new ArgumentException("attributes count is 0");

            // A single attribute gives GetRequestNormalApdu holding attributesList[0]; two or more
            // give GetRequestWithListApdu with the copied list in enumeration order.
            var attributesList = new List<AttributeDescriptorWithSelection>(attributes);
            if (attributes.Count != 1)
                return new GetRequestWithListApdu(invokeIdPriority, attributesList);
            else
                return new GetRequestNormalApdu(invokeIdPriority, attributesList[0]);
        }

        /// <summary>
        /// Same checks and choice as the overload above, but each plain AttributeDescriptor is
        /// first wrapped in an AttributeDescriptorWithSelection, so both overloads hand the
        /// subclasses the same element type.
        /// </summary>
        public static GetRequestApdu MakeApdu(InvokeIdAndPriority invokeIdPriority, ICollection<AttributeDescriptor> attributes)
        {
            if (attributes == null)
                throw new ArgumentNullException("attributes");

            if (attributes.Count == 0)
                throw new ArgumentException("attributes count is 0");

            var attributesList = new List<AttributeDescriptorWithSelection>();
            foreach (var attribute in attributes)
            {
                attributesList.Add(new AttributeDescriptorWithSelection(attribute));
            }

            if (attributes.Count != 1)
                return new GetRequestWithListApdu(invokeIdPriority, attributesList);
            else
                return new GetRequestNormalApdu(invokeIdPriority, attributesList[0]);
        }

        /// <exception cref="InvalidOperationException">invalid apdu subtype</exception>
        public IEnumerable<AttributeDescriptorWithSelection> GetAttributes()
        {
            // Only Normal and WithList are handled: Normal's attribute is wrapped in a new
            // one-element list, WithList returns its Attributes, and a Next APDU throws
            // InvalidOperationException.
            GetRequestNormalApdu it = this as GetRequestNormalApdu;
            if (it != null)
                return new List<AttributeDescriptorWithSelection>() { it.Attribute };

            GetRequestWithListApdu ii = this as GetRequestWithListApdu;
            if (ii != null)
                return ii.Attributes;

            throw new InvalidOperationException("Invalid APDU subtype");
        }
    }
}
