/*
 * Holds the route templates that the WCF contracts bind to, and matching composite-format masks
 * that build the same paths with string.Format.
 */
namespace Add.SIMS.WebApi
{
    public static class UriTemplates
    {
        public const string GetContext = "/Hhu/{hhu}/Contexts/{ldn}?ip={ipAddress}&cli={clientId}";
        /// <summary>
        /// The event-log contract repeats this literal in its attribute instead of referring to it.
        /// </summary>
        public const string WriteEvent = "/Hhu/{hhu}/Events?ip={ipAddress}";
        public const string GetHhuTasks = "/Hhu/{hhu}/Tasks/Pending?ip={ipAddress}";
        public const string GetDeviceTasks = "/Hhu/{hhu}/Tasks/Pending/{ldn}?ip={ipAddress}";
        public const string SetTaskResult = "/Hhu/{hhu}/Tasks/Result?ip={ipAddress}";

        /// <summary>
        /// Placeholders are positional: {0} hhu, {1} ipAddress, {2} ldn, {3} clientId. Arguments
        /// therefore follow that order even though ldn appears earlier in the path than the ip
        /// query.
        /// </summary>
        public const string GetContextMask = "/Hhu/{0}/Contexts/{2}?ip={1}&cli={3}";
        public const string WriteEventMask = "/Hhu/{0}/Events?ip={1}";
        public const string GetHhuTasksMask = "/Hhu/{0}/Tasks/Pending?ip={1}";
        public const string GetDeviceTasksMask = "/Hhu/{0}/Tasks/Pending/{2}?ip={1}";
        public const string SetTaskResultMask = "/Hhu/{0}/Tasks/Result?ip={1}";
    }
}
