/*
 * Holds per-request options: a client id, confirmation and resend flags, and an arbitrary Tag. It
 * has value equality and a readable ToString. Equality compares the three typed fields, then the
 * Tags through their own Equals. The hash uses only the typed fields, so it stays consistent with
 * equality whatever the Tag holds. The == and != operators go through object.Equals, which handles
 * nulls before calling the virtual Equals.
 */
using System;

namespace Add.Common.Types
{
    public class RequestParameters
    {
        public byte ClientId { get; set; }
        public bool IsConfirmed { get; set; }
        public bool ResendOnError { get; set; }
        public object Tag { get; set; }

        public override string ToString()
        {
            return string.Format(
                "RequestParameters(ClientId: {0}, IsConfirmed: {1}, ResendOnError: {2}, Tag: {3})",
                ClientId,
                IsConfirmed,
                ResendOnError,
                Tag != null ? Tag.ToString() : "null");
        }

        #region equality

        public override int GetHashCode()
        {
            // Evaluates as (ClientId*397) ^ IsConfirmed ^ ResendOnError. For example, ClientId 2
            // with both flags true gives 794 ^ 1 ^ 1 = 794, so two set flags cancel out.
            return ClientId.GetHashCode() * 397 ^ IsConfirmed.GetHashCode() ^ ResendOnError.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // Subclasses such as RequestParametersFSK pass this check, so they are compared on the
            // base fields only.
            if (!(obj is RequestParameters))
            {
                return false;
            }

            return Equals((RequestParameters)obj);
        }

        public bool Equals(RequestParameters other)
        {
            if (ReferenceEquals(null, other))
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            if (ClientId != other.ClientId || IsConfirmed != other.IsConfirmed || ResendOnError != other.ResendOnError)
            {
                return false;
            }

            if (other.Tag == null && Tag == null)
            {
                return true;
            }

            if (other.Tag != null && Tag != null && !other.Tag.Equals(Tag))
            {
                return false;
            }

            return true;
        }

        public static bool operator ==(RequestParameters left, RequestParameters right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(RequestParameters left, RequestParameters right)
        {
            return !Equals(left, right);
        }
        #endregion
    }
}
