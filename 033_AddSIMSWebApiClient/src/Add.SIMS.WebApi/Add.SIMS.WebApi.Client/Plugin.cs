/*
 * Exposes the web API client as a framework plugin. Init stores the configuration, framework,
 * logger and three new proxies in the static Services holder. Each service method then forwards
 * its arguments unchanged to the matching proxy, which makes the HTTP call. The session-less
 * GetContext passes the session held in _currentSession, which Logoff clears under a lock and
 * BeginShutdown calls at shutdown. Init must run before any service call, because the proxies are
 * created there.
 */
using System;
using System.Net;
using Add.Interfaces;
using Add.Interfaces.Windows;
using Add.PlugIn;

namespace Add.SIMS.WebApi.Client
{
    /// <summary>
    /// Reference implementation of plugin. It delegates all requests to server.
    /// </summary>
    [PlugInAttribute("Client", "WebApi")]
    public partial class Plugin : IPlugIn, IWebApiService, IWebApiSecurityContextProvider, IWebApiEventLogProvider, IWebApiHhuTasks, IWebApiServiceClient
    {
        private const string LOG_NAME = "WebApi.Client";

        [ConfigAttribute]
        public Configuration Configuration = new Configuration();

        private Session _currentSession;
        /// <summary>
        /// Guards _currentSession, so that reads and Logoff on different threads see a consistent
        /// value.
        /// </summary>
        private readonly object _syncRoot = new object();

        public PluginResult ConfigComplete()
        {
            return PluginResult.OK;
        }

        public PluginResult Init(IFrameWork frameWork, IPlugIn[] components)
        {
            // Configuration and Logger must be set before the first proxy is constructed. The
            // proxy base class's static constructor reads the configuration then to load the
            // client certificate.
            Services.Configuration = Configuration;
            Services.FrameWork = frameWork;
            Services.Logger = frameWork.GetLog(LOG_NAME);
            Services.WebApiSecurityContextProviderProxy = new WebApiSecurityContextProviderProxy();
            Services.WebApiEventLogProviderProxy = new WebApiEventLogProviderProxy();
            Services.WebApiHhuTasksProxy = new WebApiHhuTasksProxy();
            return PluginResult.OK;
        }

        public PluginResult StartupComplete()
        {
            return PluginResult.OK;
        }

        public void BeginShutdown()
        {
            Logoff();
        }

        public SecurityContext GetContext(Session session, string ldn, byte clientId)
        {
            return Services.WebApiSecurityContextProviderProxy.GetContext(session, ldn, clientId);
        }

        public SecurityContext GetContext(string hhu, string ipAddress, string ldn, byte clientId)
        {
            return Services.WebApiSecurityContextProviderProxy.GetContext(hhu, ipAddress, ldn, clientId);
        }

        public void WriteEvent(string hhu, string ipAddress, HhuEvent evt)
        {
            Services.WebApiEventLogProviderProxy.WriteEvent(hhu, ipAddress, evt);
        }

        public HhuTasks GetHhuTasks(string hhu, string ipAddress)
        {
            return Services.WebApiHhuTasksProxy.GetHhuTasks(hhu, ipAddress);
        }

        public HhuTasks GetDeviceTasks(string hhu, string ipAddress, string ldn)
        {
            return Services.WebApiHhuTasksProxy.GetDeviceTasks(hhu, ipAddress, ldn);
        }

        public void SetTaskResult(string hhu, string ipAddress, HhuTaskResult taskResult)
        {
            Services.WebApiHhuTasksProxy.SetTaskResult(hhu, ipAddress, taskResult);
        }

        public SecurityContext GetContext(string ldn, byte clientId)
        {
            // The stored session is read under the lock and passed on, even when it is null.
            return Services
              .WebApiSecurityContextProviderProxy
              .GetContext(GetCurrentSession(), ldn, clientId);
        }

        public void Logoff()
        {
            lock (_syncRoot)
            {
                _currentSession = null;
            }
        }

        private Session GetCurrentSession()
        {
            lock (_syncRoot)
            {
                return _currentSession;
            }
        }

        /// <summary>
        /// Resolves this host's name through DNS and returns the first IPv4 address in the list as
        /// text. IPv6 entries are skipped.
        /// </summary>
        internal static string GetIpAdress()
        {
            var host = Dns.GetHostEntry(Dns.GetHostName());
            foreach (var ip in host.AddressList)
            {
                if (ip.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                {
                    return ip.ToString();
                }
            }
            // Reached when DNS lists no IPv4 address for the host, so callers building a security
            // context fail here.
            throw new Exception("Local IP Address Not Found!");
        }
    }
}
