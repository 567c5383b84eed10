using System.Collections.Generic;
using DorlaNex.Common.Types;

namespace Add.CCService
{
    /// <summary>
    /// Passwords of the low level security (LLS) that the request manager tries in turn
    /// when no single password is given (-RM:Pwd p1 p2 ... pN).
    /// </summary>
    public static class CcService
    {
        private static volatile string[] _lls;

        /// <summary>
        /// Store the password list (null - none).
        /// </summary>
        public static void Lls(string[] passwords)
        {
            _lls = passwords == null ? null : (string[])passwords.Clone();
        }

        /// <summary>
        /// The passwords to try for the client and the device (null - none).
        /// </summary>
        public static IEnumerable<string> Lls(byte clientId, SystemTitle systemTitle)
        {
            return _lls;
        }
    }
}
