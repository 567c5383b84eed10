/*
 * A value key that identifies a device type by producer, type id and two subtypes, with
 * field-by-field equality and a total ordering.
 */
using System;

namespace Add.DevTypeRef.Logic
{
    public struct StructDevTypeKey : IEquatable<StructDevTypeKey>, IComparable<StructDevTypeKey>
    {
        public string Producer;
        public int TypeId;
        public int SubType1;
        public int SubType2;


        public StructDevTypeKey(string producer, int typeId, int subType1, int subType2)
        {
            Producer = producer;
            TypeId = typeId;
            SubType1 = subType1;
            SubType2 = subType2;
        }

        public StructDevTypeKey(DevType devType)
        {
            Producer = devType.Producer;
            TypeId = devType.TypeId;
            SubType1 = devType.SubType1;
            SubType2 = devType.SubType2;
        }

        #region IEquatable<StructDevTypeKey> Members

        /// <summary>
        /// The integer fields are checked first and Producer last, using string equality, which is
        /// ordinal and case-sensitive.
        /// </summary>
        public bool Equals(StructDevTypeKey other)
        {
            if (SubType1 != other.SubType1)
            {
                return false;
            }
            if (SubType2 != other.SubType2)
            {
                return false;
            }
            if (TypeId != other.TypeId)
            {
                return false;
            }
            if (Producer != other.Producer)
            {
                return false;
            }
            return true;
        }

        #endregion

        #region IComparable<StructDevTypeKey> Members

        /// <summary>
        /// Orders by SubType1, then SubType2, then TypeId, and only then Producer. For example, (P,
        /// 9, 0, 5) comes before (P, 1, 1, 0) because SubType1 0 is less than 1. Producer ties use
        /// ordinal comparison, under which a null Producer sorts before any string.
        /// </summary>
        public int CompareTo(StructDevTypeKey other)
        {
            if (SubType1 != other.SubType1)
            {
                return SubType1.CompareTo(other.SubType1);
            }
            if (SubType2 != other.SubType2)
            {
                return SubType2.CompareTo(other.SubType2);
            }
            if (TypeId != other.TypeId)
            {
                return TypeId.CompareTo(other.TypeId);
            }
            return string.Compare(Producer, other.Producer, StringComparison.Ordinal);
        }

        #endregion

        /// <summary>
        /// Producer P, type 10 and subtypes 2 and 3 give "P-10.2.3".
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0}-{1}.{2}.{3}", Producer, TypeId, SubType1, SubType2);
        }
    }
}
