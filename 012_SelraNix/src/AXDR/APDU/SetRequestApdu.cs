/*
 * Defines the abstract SET.request APDU, with one concrete subclass per subtype tag. Decoding
 * reads the tag and passes the rest of the input to the matching subclass. The four MakeApdu
 * overloads take attributes and values either as two parallel collections or as pairs, first
 * wrapping any plain AttributeDescriptor in AttributeDescriptorWithSelection, then choose Normal
 * for one entry or WithList for several. The accessors turn those two shapes back into attributes,
 * values or pairs and throw for the datablock subtypes.
 */
using System;
using System.Collections.Generic;
using System.IO;


namespace SelraNix
{
    /// <summary>
    /// Base class for cosem SET.request APDU
    /// </summary>
    public abstract class SetRequestApdu : CosemApduLn
    {
        /// <summary>
        /// Enumerates apdu subtypes for cosem SET.request
        /// </summary>
        public enum SubType : byte
        {
            /// <summary>
            /// Tags 1 to 5 are what InternalDecode dispatches on; any other value ends in
            /// CosemException.
            /// </summary>
            [CosemApduCode( APDUString="SET_REQUEST_NORMAL" )]
            Normal = 1, //SET_REQUEST_NORMAL
            [CosemApduCode( APDUString="SET_REQUEST_WITH_FIRST_DATABLOCK" )]
            WithFirstDatablock = 2, //SET_REQUEST_WITH_FIRST_DATABLOCK
            [CosemApduCode( APDUString="SET_REQUEST_WITH_DATABLOCK" )]
            WithDatablock = 3, //SET_REQUEST_WITH_DATABLOCK
            [CosemApduCode( APDUString="SET_REQUEST_WITH_LIST" )]
            WithList = 4, //SET_REQUEST_WITH_LIST
            [CosemApduCode( APDUString="SET_REQUEST_WITH_LIST_AND_FIRST_DATABLOCK" )]
            WithListAndFirstDatablock = 5 //SET_REQUEST_WITH_LIST_AND_FIRST_DATABLOCK
        }

        /// <summary>
        /// Gets the APDU subtype of a SET.request
        /// </summary>
        public abstract SubType ASubType { get; }

        /// <summary>
        /// Gets the APDU type of a SET.request
        /// </summary>
        public override ApduType Type
        {
            get
            {
                return ApduType.SetRequest;
            }
        }

        /// <summary>
        /// The List&lt;Byte&gt;.Enumerator struct is passed by ref so the subclass decoder consumes
        /// bytes from the caller's position and the caller resumes after them.
        /// </summary>
        internal static SetRequestApdu InternalDecode(ref List<Byte>.Enumerator en)
        {
            // Casting the decoded value to SubType always succeeds; a tag of 6 is simply not
            // matched and reaches the default branch.
            SubType st = (SubType)AxdrHelper.DecodeUInt8(ref en);
            switch (st)
            {
                case SubType.Normal:
                    return SetRequestNormalApdu.InternalDecode(ref en);
                case SubType.WithFirstDatablock:
                    return SetRequestWithFirstDatablockApdu.InternalDecode(ref en);
                case SubType.WithDatablock:
                    return SetRequestWithDatablockApdu.InternalDecode(ref en);
                case SubType.WithList:
                    return SetRequestWithListApdu.InternalDecode(ref en);
                case SubType.WithListAndFirstDatablock:
                    return SetRequestWithListAndFirstDatablockApdu.InternalDecode(ref en);
                default:
                    throw new CosemException("Invalid tag");
            }
        }

        /// <summary>
        /// Stream form of the same dispatch, reading the tag before the subclass body.
        /// </summary>
        internal static SetRequestApdu InternalDecode(Stream stream)
        {
            SubType st = (SubType)AxdrHelper.DecodeUInt8(stream);
            switch (st)
            {
                case SubType.Normal:
                    return SetRequestNormalApdu.InternalDecode(stream);
                case SubType.WithFirstDatablock:
                    return SetRequestWithFirstDatablockApdu.InternalDecode(stream);
                case SubType.WithDatablock:
                    return SetRequestWithDatablockApdu.InternalDecode(stream);
                case SubType.WithList:
                    return SetRequestWithListApdu.InternalDecode(stream);
                case SubType.WithListAndFirstDatablock:
                    return SetRequestWithListAndFirstDatablockApdu.InternalDecode(stream);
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
        /// <exception cref="ArgumentNullException"><paramref name="attributes"/> or <paramref name="values"/> is null.</exception>
        /// <exception cref="ArgumentException"><paramref name="attributes"/>.count is 0 or  <paramref name="attributes"/>.count != <paramref name="values"/>.count.</exception>
        public static SetRequestApdu MakeApdu(InvokeIdAndPriority invokeIdPriority, ICollection<AttributeDescriptorWithSelection> attributes, ICollection<Data> values)
        {
            // The null checks precede the Count checks so a null argument reports
            // ArgumentNullException rather than failing on Count.
            if (attributes == null)
                throw new ArgumentNullException("attributes");

            if (values == null)
                throw new ArgumentNullException("values");

            if (attributes.Count == 0)
                throw new ArgumentException("attributes count is 0");

            // Attributes and values are paired by index, so the counts must match; 2 attributes
            // with 1 value is rejected here.
            if (attributes.Count != values.Count)
                throw new ArgumentException("values count not equals to attributes count");

            // The new lists keep the collections' enumeration order, so attributesL[i] is the
            // attribute that valuesL[i] is written to.
            var attributesL = new List<AttributeDescriptorWithSelection>(attributes);
            var valuesL = new List<Data>(values);

            // One attribute yields SetRequestNormalApdu from element 0 of each list; two or more
            // yield SetRequestWithListApdu with both lists.
            if (attributes.Count != 1)
                return new SetRequestWithListApdu(invokeIdPriority, attributesL, valuesL);
            else
                return new SetRequestNormalApdu(invokeIdPriority, attributesL[0], valuesL[0]);
        }

        /// <summary>
        /// Factory method for apdus that needs list of AttributeDescriptor
        /// </summary>
        /// <exception cref="ArgumentNullException"><paramref name="attributes"/> or <paramref name="values"/> is null.</exception>
        /// <exception cref="ArgumentException"><paramref name="attributes"/>.count is 0 or  <paramref name="attributes"/>.count != <paramref name="values"/>.count.</exception>
        public static SetRequestApdu MakeApdu(InvokeIdAndPriority invokeIdPriority, ICollection<AttributeDescriptor> attributes, ICollection<Data> values)
        {
            if (attributes == null)
                throw new ArgumentNullException("attributes");

            if (values == null)
                throw new ArgumentNullException("values");

            if (attributes.Count == 0)
                throw new ArgumentException("attributes count is 0");

            if (attributes.Count != values.Count)
                throw new ArgumentException("values count not equals to attributes count");

            // Each plain descriptor is wrapped in enumeration order, so index i of attributesL
            // still matches index i of valuesL.
            var attributesL = new List<AttributeDescriptorWithSelection>();
            foreach (var attribute in attributes)
            {
                attributesL.Add(new AttributeDescriptorWithSelection(attribute));
            }
            var valuesL = new List<Data>(values);

            if (attributes.Count != 1)
                return new SetRequestWithListApdu(invokeIdPriority, attributesL, valuesL);
            else
                return new SetRequestNormalApdu(invokeIdPriority, attributesL[0], valuesL[0]);
        }

        /// <exception cref="ArgumentNullException"><paramref name="attributesAndValues"/> is null.</exception>
        /// <exception cref="ArgumentException"><paramref name="attributesAndValues"/>.Count is 0.</exception>
        public static SetRequestApdu MakeApdu(InvokeIdAndPriority invokeIdPriority, ICollection<KeyValuePair<AttributeDescriptorWithSelection, Data>> attributesAndValues)
        {
            if (attributesAndValues == null)
                throw new ArgumentNullException("attributesAndValues");

            if (attributesAndValues.Count == 0)
                throw new ArgumentException("attributesAndValues count is 0");

            var attributes = new List<AttributeDescriptorWithSelection>();
            var values = new List<Data>();
            // Splitting the pairs into parallel lists in one pass keeps each attribute at the
            // index of its value, which is why this overload needs no count-match check.
            foreach (var kv in attributesAndValues)
            {
                attributes.Add(kv.Key);
                values.Add(kv.Value);
            }

            // For example, one pair gives a Normal APDU from attributes[0] and values[0]; three
            // pairs give a WithList APDU with three entries in each list.
            if (attributesAndValues.Count != 1)
                return new SetRequestWithListApdu(invokeIdPriority, attributes, values);
            else
                return new SetRequestNormalApdu(invokeIdPriority, attributes[0], values[0]);
        }

        /// <exception cref="ArgumentNullException"><paramref name="attributesAndValues"/> is null.</exception>
        /// <exception cref="ArgumentException"><paramref name="attributesAndValues"/>.Count is 0.</exception>
        public static SetRequestApdu MakeApdu(InvokeIdAndPriority invokeIdPriority, ICollection<KeyValuePair<AttributeDescriptor, Data>> attributesAndValues)
        {
            if (attributesAndValues == null)
                throw new ArgumentNullException("attributesAndValues");

            if (attributesAndValues.Count == 0)
                throw new ArgumentException("attributesAndValues count is 0");

            var attributes = new List<AttributeDescriptorWithSelection>();
            var values = new List<Data>();
            foreach (var kv in attributesAndValues)
            {
                // Combines the pair split above with the wrapping done by the AttributeDescriptor
                // overload, so the result matches what the other overloads build.
                attributes.Add(new AttributeDescriptorWithSelection(kv.Key));
                values.Add(kv.Value);
            }

            if (attributesAndValues.Count != 1)
                return new SetRequestWithListApdu(invokeIdPriority, attributes, values);
            else
                return new SetRequestNormalApdu(invokeIdPriority, attributes[0], values[0]);
        }

        /// <summary>
        /// Normal's attribute is wrapped in a new one-element list, WithList returns its
        /// Attributes, and the datablock subtypes throw InvalidOperationException.
        /// </summary>
        public IEnumerable<AttributeDescriptorWithSelection> GetAttributes()
        {
            SetRequestNormalApdu it = this as SetRequestNormalApdu;
            if (it != null)
                return new List<AttributeDescriptorWithSelection>() { it.Attribute };

            SetRequestWithListApdu ii = this as SetRequestWithListApdu;
            if (ii != null)
                return ii.Attributes;

            throw new InvalidOperationException("Invalid APDU subtype");
        }

        /// <summary>
        /// Mirrors GetAttributes, so for the same APDU the two sequences line up by index.
        /// </summary>
        public IEnumerable<Data> GetValues()
        {
            SetRequestNormalApdu it = this as SetRequestNormalApdu;
            if (it != null)
                return new List<Data>() { it.Value };

            SetRequestWithListApdu ii = this as SetRequestWithListApdu;
            if (ii != null)
                return ii.Values;

            throw new InvalidOperationException("Invalid APDU subtype");
        }

        /// <summary>
        /// Builds a new list of pairs on each call; a Normal APDU yields exactly one pair.
        /// </summary>
        public IEnumerable<KeyValuePair<AttributeDescriptorWithSelection, Data>> GetAttributesAndValues()
        {
            var avList = new List<KeyValuePair<AttributeDescriptorWithSelection, Data>>();

            SetRequestNormalApdu it = this as SetRequestNormalApdu;
            if (it != null)
            {
                avList.Add(new KeyValuePair<AttributeDescriptorWithSelection, Data>(it.Attribute, it.Value));
                return avList;
            }

            SetRequestWithListApdu ii = this as SetRequestWithListApdu;
            if (ii != null)
            {
                // A WithList APDU whose lists differ in length cannot be paired by index, so it
                // throws instead of pairing only part of them; with 2 attributes and 2 values the
                // loop yields 2 pairs in list order.
                if (ii.Attributes.Count != ii.Values.Count)
                    throw new InvalidOperationException("Attributes count not equals to Values count");

                for (int i = 0; i < ii.Attributes.Count; i++)
                {
                    avList.Add(new KeyValuePair<AttributeDescriptorWithSelection, Data>(ii.Attributes[i], ii.Values[i]));
                }
                return avList;
            }

            throw new InvalidOperationException("Invalid APDU subtype");
        }
    }
}
