/*
 * Turns a textual constraint, which is a ';'-separated list of items, into a set of ConstraintItem
 * checks for one value type, and checks nested data trees against a flat list of descriptions. The
 * static Create methods map a tag or CLR type to a concrete subclass. The base constructor splits
 * the text and calls the subclass Parse, which fills Items and may change MinLength and MaxLength.
 * The subclass constructor then sets DefaultItem and adds it when Parse left Items empty. An
 * instance Check passes when any item accepts the value, and the static Check walks data
 * depth-first, using one description per node.
 */
using System;
using System.Collections.Generic;

using System.Linq;



using Add.MELTARIX;

namespace Add.DevTypeRef.ConstraintParser
{
    public abstract class Constraint : IEnumerable<ConstraintItem>
    {
        /// <summary>
        /// Prefixes that make Create treat a byte-array constraint as a string constraint; the
        /// prefix is cut off before the rest is parsed.
        /// </summary>
        public const string CONSTRAINT_TOKEN = "TOKEN";
        public const string CONSTRAINT_NAME = "NAME";

        public int MinLength { get; protected set; }
        public int MaxLength { get; protected set; }

        /// <summary>
        /// Set by each subclass constructor only after Parse has run, so it is still null while
        /// Parse executes.
        /// </summary>
        protected ConstraintItem DefaultItem;
        protected List<ConstraintItem> Items = new List<ConstraintItem>();
        /// <summary>
        /// Maps each ConstraintKind name to its value, so an item whose whole text equals a kind
        /// name becomes a ConstraintItemSpecial; the default comparer makes the match
        /// case-sensitive.
        /// </summary>
        protected Dictionary<string, ConstraintItemSpecial.ConstraintKind> SpecList = new Dictionary<string, ConstraintItemSpecial.ConstraintKind>();

        protected abstract void Parse(string[] ss);

        /// <summary>
        /// Runs before the text-taking constructor: length bounds start at 0..Int32.MaxValue and
        /// SpecList is filled so that Parse can look up keywords.
        /// </summary>
        private Constraint()
        { 
            MinLength = 0;
            MaxLength = Int32.MaxValue;

            foreach (ConstraintItemSpecial.ConstraintKind c in Enum.GetValues(typeof(ConstraintItemSpecial.ConstraintKind)))
            {
                SpecList.Add(c.ToString(), c);
            }
        }


        protected Constraint(string s)
        : this()
        {
            // Null or empty text leaves Items empty; the subclass constructor then adds
            // DefaultItem.
            if (String.IsNullOrEmpty(s)) return;
            // Empty entries are dropped, so "1;;2" gives two items and ";" gives none.
            string[] ss = s.Split(new char[] { ';' },StringSplitOptions.RemoveEmptyEntries);
            try
            {
                // Parse is a virtual call made from the base constructor, so it runs before the
                // body of the subclass constructor.
                Parse(ss);
            }
            catch (OverflowException ex)
            {
                // Only overflow, for example "300" for an 8-bit unsigned type, is rewrapped as
                // ConstraintException; a FormatException from non-numeric text passes through
                // unchanged.
                throw new ConstraintException(ex.Message, ex);
            }
            
        }

        public bool Check(Object o)
        {

            // Items are combined with OR, so one accepting item is enough. An empty list accepts
            // anything, but the subclasses shown always fill it with DefaultItem.
            return (Items.Count == 0) ||
                    Items.Any(ci => ci.Check(o));
        }

        public override string ToString()
        {
            // Joins with ';', the same separator the constructor splits on.
            string[] ss = Items.Select(x => x.ToString()).ToArray();
            return String.Join(";", ss);
        }
   
        #region Static

        /// <summary>
        /// Gives the CLR type that a tagged value is compared as. STRUCTURE and ARRAY map to uint
        /// because the static Check compares their element count, not their content. DONT_CARE and
        /// any unlisted tag give null.
        /// </summary>
        public static Type CosemTagToType(TAG tag)
        {
            switch (tag)
            {
                case TAG.UNSIGNED: return typeof(byte);
                case TAG.INTEGER: return typeof(sbyte);
                case TAG.ENUM: return typeof(sbyte);
                case TAG.STRUCTURE:
                case TAG.ARRAY: return typeof(uint);
                case TAG.BIT_STRING:
                case TAG.OCTET_STRING: return typeof(byte[]);
                case TAG.VISIBLE_STRING: return typeof(string);
                case TAG.UTF8_STRING: return typeof(string);
                case TAG.DATE_TIME:
                case TAG.TIME:
                case TAG.DATE: return typeof(DateAndTime);
                case TAG.DONT_CARE: return null;
                case TAG.LONG_UNSIGNED: return typeof(ushort);
                case TAG.LONG: return typeof(short);
                case TAG.DOUBLE_LONG_UNSIGNED: return typeof(uint);
                case TAG.DOUBLE_LONG: return typeof(int);
                case TAG.LONG64_UNSIGNED: return typeof(UInt64);
                case TAG.LONG64: return typeof(Int64);

                // DateTime and DateTimeAndClockStatus are not accepted by IsTypeSupported, so
                // Create throws ConstraintException for these two tags.
                case TAG.UTC_DATE_TIME_32: return typeof(DateTime);
                case TAG.UTC_DATE_TIME_40: return typeof(DateTimeAndClockStatus);
                case TAG.LONG40: return typeof(Int64);
                case TAG.LONG40_UNSIGNED: return typeof(UInt64);
                default: return null;
            }
        }

        public static bool IsTypeSupported(Type t)
        {
            // Lists exactly the types Create can build; a null type matches none of them and
            // returns false.
            return (t == typeof(String)) ||
                   (t == typeof(Byte[])) ||
                   (t == typeof(DateAndTime)) ||
                   (t == typeof(Byte)) ||
                   (t == typeof(SByte)) ||
                   (t == typeof(UInt16)) ||
                   (t == typeof(Int16)) ||
                   (t == typeof(UInt32)) ||
                   (t == typeof(Int32)) ||
                   (t == typeof(UInt64)) ||
                   (t == typeof(Int64));
        }

        public static bool IsTypeSupported(TAG tag)
        {
            return IsTypeSupported(CosemTagToType(tag));
        }

        /// <summary>
        /// Gives the natural range of a type: length 0..Int32.MaxValue for string and byte array,
        /// 0..0 for DateTime, and the full range for each integer type. Any other type, DateAndTime
        /// included, gives false with 0..0.
        /// </summary>
        private static bool GetMinMax(Type t,out decimal min, out decimal max)
        {
            if (t == typeof(String) ||
                t == typeof(Byte[]))
            { 
                min = 0; 
                max = Int32.MaxValue; 
                return true; 
            }
            if (t == typeof(DateTime))
            { 
                min = 0; 
                max = 0; 
                return true; 
            }

            if (t == typeof(Byte))   { min = 0; max = Byte.MaxValue; return true; }
            if (t == typeof(SByte))  { min = SByte.MinValue; max = SByte.MaxValue; return true; }
            if (t == typeof(UInt16)) { min = 0; max = UInt16.MaxValue; return true; }
            if (t == typeof(Int16))  { min = Int16.MinValue; max = Int16.MaxValue; return true; }
            if (t == typeof(UInt32)) { min = 0; max = UInt32.MaxValue; return true; }
            if (t == typeof(Int32))  { min = Int32.MinValue; max = Int32.MaxValue; return true; }
            if (t == typeof(UInt64)) { min = 0; max = UInt64.MaxValue; return true; }
            if (t == typeof(Int64))  { min = Int64.MinValue; max = Int64.MaxValue; return true; }
            min = 0;
            max = 0;
            return false;
        }

        public static Constraint Create(string s, SelraNix.Data.Tag tag)
        {
            // The cast keeps the numeric value, so both tag enums must use the same numbering.
            return Create(s, (TAG)tag);
        }

        public static Constraint Create(string s, TAG tag)
        {
            Type t = CosemTagToType(tag);
            return Create(s, t);
        }

        public static Constraint Create(string s, Type t)
        {
            // This also throws for tags that map to null, because IsTypeSupported(null) is false.
            if (!IsTypeSupported(t)) throw new ConstraintException(String.Format("Type {0} not supported", t));

            if (t == typeof(String)) { return new ConstraintString(s); }

            if (t == typeof(Byte[]))
            {
                // For example, "NAME*" becomes a string constraint on "*". Here s must not be
                // null, because StartsWith is called on it.
                if (s.StartsWith(CONSTRAINT_NAME)) { return new ConstraintString(s.Substring(CONSTRAINT_NAME.Length)); }
                if (s.StartsWith(CONSTRAINT_TOKEN)) { return new ConstraintString(s.Substring(CONSTRAINT_TOKEN.Length)); }
                return new ConstraintBinary(s);
            }

            if (t == typeof(DateAndTime)) 
            { 
                // A '(' marks the per-field syntax, such as "Y(2020..2030)", which
                // WildcardConstraintDateAndTime handles.
                if( !s.Contains("(") ) return new ConstraintDateAndTime(s); 
                return new WildcardConstraintDateAndTime(s);
            }

            if (t == typeof(Byte))   { return new ConstraintUInt8(s); }
            if (t == typeof(SByte))  { return new ConstraintInt8(s); }
            if (t == typeof(UInt16)) { return new ConstraintUInt16(s); }
            if (t == typeof(Int16))  { return new ConstraintInt16(s); }
            if (t == typeof(UInt32)) { return new ConstraintUInt32(s); }
            if (t == typeof(Int32))  { return new ConstraintInt32(s); }
            if (t == typeof(UInt64)) { return new ConstraintUInt64(s); }
            if (t == typeof(Int64))  { return new ConstraintInt64(s); }

            return null;
        }

        #endregion

        #region IEnumerable<ConstraintItem> Members

        public IEnumerator<ConstraintItem> GetEnumerator()
        {
            return Items.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return Items.GetEnumerator();
        }

        #endregion

        public int Count
        {
            get { return Items.Count; }
        }

        public ConstraintItem this[int index]
        {
            get { return Items[index]; }
        }

        public ConstraintItem Default
        {
            get { return DefaultItem;}
        }

        protected void SetDefaultValueIfNoItems()
        {
             // Must run after DefaultItem is assigned, or a null item would be added.
             if (Items.Count == 0) Items.Add(DefaultItem);
        }

        /// <summary>
        /// dataDescr is the tree flattened in pre-order: each node uses one entry, and the entries
        /// for its children follow it. Every entry must be used, so leftover entries fail. Example:
        /// a structure of two unsigned values with entries [STRUCTURE "2", UNSIGNED "0..10",
        /// UNSIGNED ""] checks the count 2, then checks each child against the next entry. The
        /// index ends at 3, which equals Length, so the result is true.
        /// </summary>
        public static bool Check(SelraNix.Data data, DataDescrItem[] dataDescr)
        {
            // Null data, or null or empty descriptions, count as a match.
            if (data == null || dataDescr == null || dataDescr.Any() == false) return true;
            int curDataDescrIdx = 0;
            return Check(data, dataDescr, ref curDataDescrIdx) && 
                   curDataDescrIdx == dataDescr.Length;
        }

        private static bool Check(SelraNix.Data data, DataDescrItem[] dataDescr, ref int curDataDescrIdx)
        { 
            // Running out of entries before every node has been visited fails.
            if( curDataDescrIdx>=dataDescr.Length) return false;
            DataDescrItem dd = dataDescr[curDataDescrIdx++];
            // NULL_DATA and DONT_CARE accept the node without visiting its children, so the list
            // must hold no entries for those children.
            if (dd.type == TAG.NULL_DATA || dd.type == TAG.DONT_CARE) return true;
            // Tags are compared by numeric value across the two enums.
            if (((int)data.CosemTag) != ((int)dd.type)) return false;

            Object val;
            switch (data.CosemTag)
            { 
                // Containers are checked by element count as UInt32, matching the uint that
                // CosemTagToType gives for them.
                case SelraNix.Data.Tag.array: val = (UInt32)data.Array.Count; break;
                case SelraNix.Data.Tag.structure: val = (UInt32)data.Structure.Count; break;
                default: val = data.GetAsObject(); break;
            }
            
            // The constraint text is parsed again for each node it is applied to.
            if( Create(dd.Constraint ,dd.type).Check(val)==false ) return false;

            List<SelraNix.Data> subData = null;
            switch (data.CosemTag)
            {
                case SelraNix.Data.Tag.array: subData = data.Array; break;
                case SelraNix.Data.Tag.structure: subData = data.Structure; break;
        
            }
            if (subData != null)
            {
                // Children use the following entries in order, and the first failure stops the
                // walk.
                foreach (SelraNix.Data d in subData)
                {
                    if (Check(d, dataDescr, ref curDataDescrIdx) == false) return false;
                }
            }
            return true;
        }
    }
}
