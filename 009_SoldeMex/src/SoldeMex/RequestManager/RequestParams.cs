using System;

namespace SoldeMex.RequestManager
{
    /// <summary>
    /// Request params
    /// </summary>
    public class RequestParams
    {
        /// <summary>
        /// Is priority request
        /// </summary>
        public bool IsPriority;
        /// <summary>
        /// Is broadcast request
        /// </summary>
        public bool IsBroadcast;
        /// <summary>
        /// Is confirmed request
        /// </summary>
        public bool IsConfirmed;

        /// <summary>
        /// Request params
        /// </summary>
        /// <param name="isPriority">Is priority request</param>
        /// <param name="isBroadcast">Is broadcast request</param>
        /// <param name="isConfirmed">Is confirmed request</param>
        public RequestParams(bool isPriority, bool isBroadcast, bool isConfirmed)
        {
            // Fields stay public and writable, so a shared instance can be changed after
            // construction.
            IsPriority = isPriority;
            IsBroadcast = isBroadcast;
            IsConfirmed = isConfirmed;
        }

        /// <summary>
        /// To readable string.
        /// </summary>
        /// <returns>String representation of this object.</returns>
        public override string ToString()
        {
            // Example output: "IsPriority = True, IsBroadcast = False, IsConfirmed = True".
            return string.Format("IsPriority = {0}, IsBroadcast = {1}, IsConfirmed = {2}", IsPriority, IsBroadcast, IsConfirmed);
        }
    }
}
