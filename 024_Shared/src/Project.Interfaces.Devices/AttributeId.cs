/*
 * Wraps an attribute index as a serializable value whose equality and hash depend only on that
 * index, so it can serve as a dictionary key.
 */
using System;

namespace Add.Interfaces
{
    [Serializable]
    public class AttributeId
    {
        /// <summary>
        /// Индекс аргумента.
        /// Аргумент 1 это ссылка на объект.
        /// Аргументы 2-9 описаны в АТУ ПУ.
        /// </summary>
        private int _attribute;
        public int Attribute
        {
            get { return _attribute; }
            set { _attribute = value; }
        }
            
        /// <summary>
        /// Leaves the index at zero; the Attribute setter can fill it later.
        /// </summary>
        public AttributeId()
        {
        }

        public AttributeId(int attributeId)
        {
            _attribute = attributeId;
        }

        /// <summary>
        /// Any object that is not an AttributeId, including null, compares unequal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is AttributeId))
                return false;
            return ((AttributeId)obj)._attribute == _attribute;
        }

        public override int GetHashCode()
        {
            return _attribute.GetHashCode();
        }
    }
}
