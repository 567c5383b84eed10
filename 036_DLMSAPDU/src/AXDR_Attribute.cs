/*
 * ASNAttribute carries encoding metadata (tag, default, optional flag, CLR type, byte size and
 * numeric range) for classes, fields and properties. The GetASN overloads read it by reflection,
 * falling back from the member to the member's declared type and then to a fresh instance whose
 * Tag is -1, and the member overloads fill in Type from the member when it is unset.
 * FindPropertiesASN scans a type's public properties for the one whose tag equals a given choice
 * tag, which is how the current alternative of a Choice subclass is resolved. Setting Min or Max
 * recomputes Size as the number of bytes the range needs.
 */
using System;
using System.Reflection;
namespace AXDR2
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Field | AttributeTargets.Property)]
    public class ASNAttribute : Attribute
    {
        /// <summary>
        /// Byte widths meant for Size; a signed and an unsigned type of the same width share a
        /// value, so Size alone does not say whether a value is signed.
        /// </summary>
        public const int
            Integer8 = 1,
            Integer16 = 2,
            Integer32 = 4,
            Unsigned8 = 1,
            Unsigned16 = 2,
            Unsigned32 = 4;

        /// <summary>
        /// -1 means "untagged"; Choice.GetValue rejects such types, and Data.EncodeStruct uses it
        /// to decide whether to infer a field's tag.
        /// </summary>
        private int _tag = -1;
        public int Tag { get { return _tag; } set { _tag = value; } }

        private object _default = null;
        public object Default { get { return _default; } set { _default = value; } }

        private bool _optional = false;
        public bool Optional { get { return _optional; } set { _optional = value; } }

        private Type _type = null;
        public Type Type { get { return _type; } set { _type = value; } }

        private int _size = 0;
        public int Size { get { return _size; } set { _size = value; } }


        private long _min = 0;
        /// <summary>
        /// Each assignment to Min or Max runs CalcRange, which overwrites Size.
        /// </summary>
        public long Min { get { return _min; } set { _min = value; CalcRange(); } }

        private long _max = 0;
        public long Max { get { return _max; } set { _max = value; CalcRange(); } }

        public ASNAttribute() { }

        public static ASNAttribute GetASN(Type t)
        {
            ASNAttribute attr = (ASNAttribute)Attribute.GetCustomAttribute(t, typeof(ASNAttribute));
            // Never returns null; a type without the attribute gets an instance with Tag -1 and
            // null Type.
            if (attr == null) attr = new ASNAttribute();
            return attr;
        }

        public static  ASNAttribute GetASN(FieldInfo fi)
        {
            ASNAttribute attr = (ASNAttribute)Attribute.GetCustomAttribute(fi, typeof(ASNAttribute));
            // A field without its own attribute inherits the attribute declared on its field type.
            if (attr == null)
                attr = (ASNAttribute)Attribute.GetCustomAttribute(fi.FieldType, typeof(ASNAttribute));

            if (attr == null)
                attr = new ASNAttribute();

            // Type defaults to the field's declared type, so the member overloads never return a
            // null Type.
            if (attr.Type == null) attr.Type = fi.FieldType;

            return attr;
        }

        public static ASNAttribute GetASN(PropertyInfo pi)
        {
            ASNAttribute attr = (ASNAttribute)Attribute.GetCustomAttribute(pi, typeof(ASNAttribute));
            if (attr == null)
                attr = (ASNAttribute)Attribute.GetCustomAttribute(pi.PropertyType, typeof(ASNAttribute));

            if (attr == null)
                attr = new ASNAttribute();

            if (attr.Type == null) attr.Type = pi.PropertyType;

            return attr;
        }


        /// <summary>
        /// Properties without an attribute report Tag -1, so only an unmatched tag reaches the
        /// exception.
        /// </summary>
        public static ASNAttribute FindPropertiesASN(Type choice_type, int tag)
        {
            PropertyInfo[] pis = choice_type.GetProperties();
            for (int i = 0; i < pis.Length; i++)
            {
                ASNAttribute asn = GetASN(pis[i]);
                if (asn.Tag == tag) return asn;
            }
            throw new Exception("Unknown tag " + tag);
        }

        public static ASNAttribute FindPropertiesASN(Choice ch)
        {
            return FindPropertiesASN(ch.GetType(), ch.Tag);
        }

        /// <summary>
        /// The magnitude of each bound is its bit length, with negatives complemented first, plus
        /// one sign bit when Min is negative, rounded up to whole bytes. Example: Min=-128, Max=127
        /// gives 7 and 7 bits, plus 1 is 8, so 1 byte; Min=0, Max=65535 gives 0 and 16 bits, so 2
        /// bytes.
        /// </summary>
        void CalcRange()
        {
            int maxDataBitCount = bitcount(_min < 0 ? ~_min : _min);
            int minDataBitCount = bitcount(_max < 0 ? ~_max : _max);
            _size = Math.Max(maxDataBitCount, minDataBitCount);
            if (_min < 0)
                _size++;
            // Addition binds tighter than &, so this is (size+7)&~7, which rounds up to a multiple
            // of 8 before dividing by 8.
            _size = (_size + 7 & ~7) >> 3;
        }

        /// <summary>
        /// Returns the position of the highest set bit (0 for 0, 3 for 5); CalcRange only passes
        /// non-negative values here, because it complements negative bounds first.
        /// </summary>
        static int bitcount(Int64 i)
        {
            int ret = 0;
            for (; i != 0; ret++, i >>= 1) ;
            return ret;
        }
    }
}
