/*
 * Serializable session record whose identity is its Id alone. Equality, hashing and the == and !=
 * operators all ignore TTL, so two instances with different expiry times still compare equal.
 */
using System;
using System.Runtime.Serialization;

namespace Add.SIMS.WebApi
{
    [DataContract(
        Namespace = "http://tempuri.org/"
        )]
    public class Session
    {
        [DataMember]
        public Guid Id { get; set; }

        [DataMember]
        public DateTime TTL { get; set; }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            if (!(obj is Session))
            {
                return false;
            }
            return Equals((Session)obj);
        }

        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }

        public override string ToString()
        {
            // ToLocalTime converts the TTL for display, and a TTL whose Kind is Unspecified is
            // treated as UTC.
            return string.Format("ID:{0},TTL:{1}", Id, TTL.ToLocalTime());
        }

        /// <summary>
        /// Assumes other is non-null; the override above reaches it only after the null and type
        /// checks.
        /// </summary>
        protected bool Equals(Session other)
        {
            return Id == other.Id;
        }

        /// <summary>
        /// The two-argument Equals here is object.Equals. It returns true for two nulls, false when
        /// only one side is null, and otherwise calls the override above.
        /// </summary>
        public static bool operator ==(Session left, Session right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(Session left, Session right)
        {
            return !Equals(left, right);
        }
    }
}
