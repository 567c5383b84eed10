/*
 * Immutable value that pairs a 64-bit client system title with a client id, for use as a key or in
 * comparisons. Equality and the hash use both numbers. The text form shows the title both as a
 * decimal number and as hex bytes.
 */
using System;
using System.Linq;
using Add.Utilities;

namespace Add.Security.Dlms.ClientApplicationLayer
{
    public struct ClientSystemTitleClientIdPair : IEquatable<ClientSystemTitleClientIdPair>
    {
        /// <summary>
        /// Set only by the two-argument constructor; a default instance leaves it null, so ToString
        /// shows empty parentheses. It takes no part in equality.
        /// </summary>
        private readonly string _clientSystemTitleValueString;

        public ClientSystemTitleClientIdPair(ulong clientSystemTitle, uint clientId)
            : this()
        {
            ClienSystemTitle = clientSystemTitle;
            // BitConverter gives the host's byte order, which is little-endian on common
            // platforms, and Reverse flips it, so the hex reads most significant byte first:
            // 0x0102030405060708 gives 01 02 … 08.
            _clientSystemTitleValueString = BitConverter.GetBytes(ClienSystemTitle).Reverse().ToArray().ByteArrayToHexString();
            ClientId = clientId;
        }

        public ulong ClienSystemTitle { get; private set; }
        public uint ClientId { get; private set; }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            if (obj is ClientSystemTitleClientIdPair)
                return Equals((ClientSystemTitleClientIdPair)obj);

            return false;
        }

        public bool Equals(ClientSystemTitleClientIdPair other)
        {
            return (other.ClienSystemTitle == ClienSystemTitle) && (other.ClientId == ClientId);
        }

        public override int GetHashCode()
        {
            // Both fields feed the hash, as in Equals, so equal pairs always hash equal.
            return ClienSystemTitle.GetHashCode() * 397 ^ ClientId.GetHashCode();
        }

        public static bool operator ==(ClientSystemTitleClientIdPair left, ClientSystemTitleClientIdPair right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(ClientSystemTitleClientIdPair left, ClientSystemTitleClientIdPair right)
        {
            return !left.Equals(right);
        }

        public override string ToString()
        {
            return string.Format("ClientSystemTitle: {0}({1}), ClientId {2}", ClienSystemTitle, _clientSystemTitleValueString, ClientId);
        }
    }
}
