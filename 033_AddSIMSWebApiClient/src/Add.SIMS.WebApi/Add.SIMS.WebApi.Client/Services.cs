/*
 * Holds the process-wide configuration, framework, logger and proxies that Plugin.Init fills and
 * the proxies read on every request.
 */
using Add.Interfaces.Windows;

namespace Add.SIMS.WebApi.Client
{
    static class Services
    {
        public static Configuration Configuration;
        public static IFrameWork FrameWork;
        public static ILog Logger;
        public static WebApiSecurityContextProviderProxy WebApiSecurityContextProviderProxy;
        public static WebApiEventLogProviderProxy WebApiEventLogProviderProxy;
        public static WebApiHhuTasksProxy WebApiHhuTasksProxy;
    }
}
