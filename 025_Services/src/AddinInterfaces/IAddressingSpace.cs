/*
 * An address record whose identity is its ID, full address text and type; ID can only be set by
 * the constructor, while the other two stay writable.
 */
using System;

namespace Add.Interfaces
{
    [Serializable]
    public class Address : IEquatable<Address>
    {
        public int ID { get; private set; }
        public string FullAddress { get; set; }
        public string Type { get; set; }

        public Address(int id, string fullAddress, string type)
        {
            ID = id;
            FullAddress = fullAddress;
            Type = type;
        }

        public bool Equals(Address other)
        {
            if(other == null)
                return false;
            if(ReferenceEquals(this, other))
                return true;
            return ID == other.ID && FullAddress == other.FullAddress && Type == other.Type;
        }

        public override int GetHashCode()
        {
            // Hashing by ID alone keeps equal addresses on equal hashes, since Equals requires
            // matching IDs.
            return ID;
        }
    }
}
