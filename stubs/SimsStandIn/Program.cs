// Stands in for the SIMS server: the Add.SIMS.WebApi web service (IWebApiService) that the SIMS
// WebApi client plugin (033) calls. A WCF WebServiceHost on http://127.0.0.1:PORT/ that answers the
// security contexts of the meters in its settings file (SimsStandIn.xml beside it, or the file given),
// hands out the HHU tasks of that file that are still pending, and keeps the events and task results
// it is sent (printing each). Usage: mono SimsStandIn.exe PORT [settings.xml]; it stops when its
// standard input ends.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Web;
using System.Xml.Linq;
using Add.Security.Dlms.ClientApplicationLayer;
using Add.SIMS.WebApi;
using SelraNix;

namespace SimsStandIn
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Single)]
    class SimsService : IWebApiService
    {
        private readonly XElement _settings;
        private readonly List<HhuEvent> _events = new List<HhuEvent>();
        private readonly Dictionary<long, HhuTaskResult> _results = new Dictionary<long, HhuTaskResult>();

        public SimsService(XElement settings)
        {
            _settings = settings;
        }

        public SecurityContext GetContext(string hhu, string ipAddress, string ldn, byte clientId)
        {
            var c = _settings.Elements("Context").FirstOrDefault(e => (string)e.Attribute("Ldn") == ldn && (byte)(int)e.Attribute("ClientId") == clientId);
            if (c == null)
                throw new NotFoundException("Security context was not found for LDN({0}) and clientId({1})", ldn, clientId);
            var context = new SecurityContext
            {
                ClientId = clientId,
                AuthenticationLevel = (AuthenticationLevel)Enum.Parse(typeof(AuthenticationLevel), (string)c.Attribute("AuthenticationLevel")),
                SecurityPolicy = (SecurityPolicy)Enum.Parse(typeof(SecurityPolicy), (string)c.Attribute("SecurityPolicy")),
                ServerSystemTitle = Hex((string)c.Attribute("ServerSystemTitle")),
                Password = (string)c.Attribute("Password"),
            };
            var keys = (KeySet)context.KeySet;
            foreach (var k in c.Elements("Key"))
            {
                var info = new SecurityKeyInfo((SecurityKeyType)Enum.Parse(typeof(SecurityKeyType), (string)k.Attribute("Type")),
                    (UseScope)Enum.Parse(typeof(UseScope), (string)k.Attribute("Scope")));
                keys[info] = new KeyEntry { KeyInfo = info, Value = Hex(k.Value), EncryptFrameCounter = (uint?)k.Attribute("FrameCounter") ?? 0 };
            }
            Console.WriteLine("Context {0} {1} {2} {3}", hhu, ipAddress, ldn, clientId);
            return context;
        }

        public void WriteEvent(string hhu, string ipAddress, HhuEvent evt)
        {
            _events.Add(evt);
            Console.WriteLine("Event {0} {1} {2} {3} {4} {5} {6:s}", hhu, ipAddress, evt.PluginName, evt.Ldn, evt.Action, evt.Message, evt.EventDateTime);
        }

        public HhuTasks GetHhuTasks(string hhu, string ipAddress)
        {
            return new HhuTasks { Tasks = Pending().ToArray() };
        }

        public HhuTasks GetDeviceTasks(string hhu, string ipAddress, string ldn)
        {
            return new HhuTasks { Tasks = Pending().Where(t => t.Meter == ldn).ToArray() };
        }

        public void SetTaskResult(string hhu, string ipAddress, HhuTaskResult taskResult)
        {
            _results[taskResult.TaskId] = taskResult;
            Console.WriteLine("Result {0} {1} {2} {3} {4} {5}", hhu, ipAddress, taskResult.TaskId, taskResult.Result, taskResult.ErrorDetails,
                BitConverter.ToString(taskResult.Response ?? new byte[0]));
        }

        // The tasks of the settings that have no result yet and have not expired.
        private IEnumerable<HhuTask> Pending()
        {
            return _settings.Elements("Task")
                .Select(t => new HhuTask
                {
                    Id = (long)t.Attribute("Id"),
                    Meter = (string)t.Attribute("Meter"),
                    Type = (string)t.Attribute("Type"),
                    Description = (string)t.Attribute("Description"),
                    CreateTime = (DateTime)t.Attribute("CreateTime"),
                    ExpirationTime = (DateTime)t.Attribute("ExpirationTime"),
                    Body = Hex(t.Value),
                })
                .Where(t => !_results.ContainsKey(t.Id) && t.ExpirationTime > DateTime.Now);
        }

        private static byte[] Hex(string s)
        {
            s = (s ?? "").Trim();
            return Enumerable.Range(0, s.Length / 2).Select(i => Convert.ToByte(s.Substring(2 * i, 2), 16)).ToArray();
        }
    }

    // Answers a NotFoundException with 404 and any other exception with 500, the body an Error.
    class ErrorBody : IErrorHandler, IEndpointBehavior
    {
        public bool HandleError(Exception error)
        {
            return true;
        }

        public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
        {
            fault = Message.CreateMessage(version, null, new Error(error.Message), Error.Serializer);
            fault.Properties.Add(WebBodyFormatMessageProperty.Name, new WebBodyFormatMessageProperty(WebContentFormat.Xml));
            fault.Properties.Add(HttpResponseMessageProperty.Name, new HttpResponseMessageProperty
            {
                StatusCode = error is NotFoundException ? HttpStatusCode.NotFound : HttpStatusCode.InternalServerError
            });
        }

        public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
        {
            endpointDispatcher.ChannelDispatcher.ErrorHandlers.Insert(0, this);
        }

        public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters)
        {
        }

        public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime)
        {
        }

        public void Validate(ServiceEndpoint endpoint)
        {
        }
    }

    static class Program
    {
        static int Main(string[] args)
        {
            var settings = XElement.Load(args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SimsStandIn.xml"));
            var uri = new Uri("http://127.0.0.1:" + int.Parse(args[0]) + "/");
            using (var host = new WebServiceHost(new SimsService(settings), uri))
            {
                host.AddServiceEndpoint(typeof(IWebApiService), new WebHttpBinding(), "").Behaviors.Add(new ErrorBody());
                host.Open();
                Console.WriteLine("SIMS stand-in on {0}", uri);
                while (Console.ReadLine() != null)
                {
                }
            }
            return 0;
        }
    }
}
