/*
 * Choice holds one tagged alternative as a tag/value pair. GetValue lazily creates the alternative
 * from a type's ASN tag and refuses access under a different tag, while SetValue replaces both
 * unconditionally.
 */
using System;

namespace AXDR2
{
    public class Choice
    {
        protected object GetValue(Type type)
        {
            ASNAttribute attr = ASNAttribute.GetASN(type);
            // Only the first call on an empty Choice creates the instance and fixes the tag; a
            // later call for a type with another tag throws InvalidCastException.
            if (attr.Tag == -1) throw new Exception("Choice: Non taged class");
            if (_Value == null)
            {
                _Tag = attr.Tag;
                _Value = Activator.CreateInstance(type);
            }

            if (_Tag != attr.Tag) throw new InvalidCastException("Choice: tag mismatch");
            return _Value;
        }

        public void SetValue(Object val, Enum tag) { SetValue(val, Convert.ToInt32(tag)); }
        public void SetValue(Object val, Int32 tag)
        {
            _Tag = tag;
            _Value = val;
        }

        public Int32 Tag { get { return _Tag; } }
        public Object Value { get { return _Value; } }

        /// <summary>
        /// -1 marks that no alternative has been chosen yet.
        /// </summary>
        protected int _Tag = -1;
        protected object _Value = null;
    }
}
