/*
 * Identifies a key by its type and use scope, with value equality so that instances work as lookup
 * keys, for example in the context's KeySet. The four static properties create shared instances
 * for the common keys on first read. Because equality compares the fields and not identity, a new
 * instance with the same type and scope is equal to the shared one and hashes the same.
 */
using System;

namespace Add.Security.Dlms.ClientApplicationLayer
{
    [Serializable]
    public class SecurityKeyInfo : IEquatable<SecurityKeyInfo>
    {
        /// <summary>
        /// Backing fields filled on the first read of the matching property and reused after that.
        /// </summary>
        private static SecurityKeyInfo _globalUnicastKey;
        private static SecurityKeyInfo _globalBroadcastKey;
        private static SecurityKeyInfo _globalAuthenticationKey;
        private static SecurityKeyInfo _dedicatedUnicastKey;

        /// <summary>
        /// Leaves both properties at their enum defaults; the public setters fill them later.
        /// </summary>
        public SecurityKeyInfo()
        { }

        public SecurityKeyInfo(SecurityKeyType securityKeyType, UseScope useScope)
        {
            SecurityKeyType = securityKeyType;
            UseScope = useScope;
        }

        public static SecurityKeyInfo GlobalUnicastKey
        {
            get
            {
                return _globalUnicastKey ??
                       (_globalUnicastKey = new SecurityKeyInfo(SecurityKeyType.Global, UseScope.Unicast));
            }
        }

        public static SecurityKeyInfo GlobalBroadcastKey
        {
            get
            {
                return _globalBroadcastKey ??
                       (_globalBroadcastKey = new SecurityKeyInfo(SecurityKeyType.Global, UseScope.Broadcast));
            }
        }

        public static SecurityKeyInfo GlobalAuthenticationKey
        {
            get
            {
                return _globalAuthenticationKey ??
                       (_globalAuthenticationKey = new SecurityKeyInfo(SecurityKeyType.Global, UseScope.Authentication));
            }
        }

        public static SecurityKeyInfo DedicatedUnicastKey
        {
            get
            {
                return _dedicatedUnicastKey ??
                       (_dedicatedUnicastKey = new SecurityKeyInfo(SecurityKeyType.Dedicated, UseScope.Unicast));
            }
        }

        /// <summary>
        /// The setters are public, so changing a shared instance from the static properties changes
        /// its equality and hash for every holder, and a dictionary that already holds it would no
        /// longer find it.
        /// </summary>
        public SecurityKeyType SecurityKeyType { get; set; }
        public UseScope UseScope { get; set; }

        /// <summary>
        /// Equal when both type and scope match; null is never equal.
        /// </summary>
        public bool Equals(SecurityKeyInfo other)
        {
            if (other is null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            return SecurityKeyType.Equals(other.SecurityKeyType) && UseScope.Equals(other.UseScope);
        }

        /// <summary>
        /// object.Equals treats two nulls as equal and otherwise calls the override, so null ==
        /// null is true.
        /// </summary>
        public static bool operator ==(SecurityKeyInfo left, SecurityKeyInfo right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(SecurityKeyInfo left, SecurityKeyInfo right)
        {
            return !Equals(left, right);
        }

        /// <summary>
        /// Unicast and broadcast give names like GlobalUnicastEncryptionKey; an authentication key
        /// is always AuthenticationKey whatever its type; any other scope gives type, then scope,
        /// then Key.
        /// </summary>
        public override string ToString()
        {
            switch (UseScope)
            {
                case UseScope.Unicast:
                case UseScope.Broadcast:
                    return string.Format("{0}{1}EncryptionKey", SecurityKeyType, UseScope);
                case UseScope.Authentication:
                    return "AuthenticationKey";
                default:
                    return string.Format("{0}{1}Key", SecurityKeyType, UseScope);
            }
        }

        public override bool Equals(object obj)
        {
            if (obj is null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            if (!(obj is SecurityKeyInfo))
            {
                return false;
            }

            return Equals((SecurityKeyInfo)obj);
        }

        /// <summary>
        /// Built from the same two fields as Equals, so equal instances always hash equal.
        /// </summary>
        public override int GetHashCode()
        {
            return (SecurityKeyType.GetHashCode() * 397) ^ UseScope.GetHashCode();
        }
    }
}
