/*
 * Carries web API calls over HTTP in two forms. In the wrapped form, Serialize puts the arguments
 * in an element named after the method. The parameter list comes from a table the static
 * constructor builds from IWebApiService, keyed by the URI template. Deserialize then unwraps the
 * method-name-plus-Result element of the answer. In the bare form, the caller supplies the
 * serializer for the body. Both forms end in SendWebRequest, which adds the client certificate
 * when mutual authentication is on and turns transport failures into a logged WebApiException.
 * DataContractSerializer instances are cached per type and root name under a lock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.Serialization;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml;

namespace Add.SIMS.WebApi.Client
{
    /// <summary>
    /// Base class for implementation of WEB services proxies.
    /// </summary>
    class WebApiProxyBase
    {
        /// <summary>
        /// Set on every request, including GETs that carry no body.
        /// </summary>
        private const string CONTENT_TYPE = "application/xml; charset=utf-8";
        /// <summary>
        /// Namespace of the request wrapper element and of every element the cached serializers
        /// read or write.
        /// </summary>
        private const string ELEMENT_NAMESPACE = "http://tempuri.org/";
        /// <summary>
        /// Appended to the method name to form the root element of a wrapped answer, e.g.
        /// GetHhuTasks becomes GetHhuTasksResult.
        /// </summary>
        private const string RESULT = "Result";

        /// <summary>
        /// Parameter lists of the IWebApiService methods, keyed by bare method name. The static
        /// constructor fills the table once and later code only reads it, so it has no lock.
        /// </summary>
        private static readonly Dictionary<string, ParameterInfo[]> _methods =
            new Dictionary<string, ParameterInfo[]>();
        private static readonly Dictionary<string, DataContractSerializer> _serializers =
          new Dictionary<string, DataContractSerializer>();
        private static readonly object _serializersSyncRoot = new object();
        /// <summary>
        /// Stays null when mutual authentication is off or no valid certificate matched. In the
        /// enabled case, SendWebRequest then refuses to send.
        /// </summary>
        private static readonly X509Certificate2 _clientCertificate;

        /// <summary>
        /// Runs once, on first use of any proxy type, so Services.Configuration must already be
        /// set. The certificate settings are read only here, while BaseUri and the
        /// mutual-authentication flag are reread on each request.
        /// </summary>
        static WebApiProxyBase()
        {
            // Reflect all methods for quick access to their parameteres in future
            foreach (var methodInfo in typeof(IWebApiService).GetMethods())
            {
                _methods.Add(methodInfo.Name, methodInfo.GetParameters());
            }
            // GetMethods on an interface returns only its own members, so the inherited interfaces
            // are walked here. Dictionary.Add throws on a repeated key, so no two methods across
            // these interfaces may share a name.
            foreach (var inter in typeof(IWebApiService).GetInterfaces())
            {
                foreach (var methodInfo in inter.GetMethods())
                {
                    _methods.Add(methodInfo.Name, methodInfo.GetParameters());
                }
            }
            // Initialize client certificate
            if (Services.Configuration.IsMutualAuthenticationEnabled)
            {
                var store = new X509Store(Services.Configuration.ClientCertificateStoreName,
                                          Services.Configuration.ClientCertificateStoreLocation);
                try
                {
                    store.Open(OpenFlags.ReadOnly);
                    // The final true limits the search to certificates that pass validation.
                    var certificates = store.Certificates.Find(X509FindType.FindBySerialNumber,
                                                               Services.Configuration.ClientCertificateSerialNumber,
                                                               true);
                    if (certificates.Count > 0)
                    {
                        _clientCertificate = certificates[0];
                    }
                }
                finally
                {
                    store.Close();
                }
            }
        }

        /// <summary>
        /// The lambda captures result and runs while the response is still open. If the response
        /// has no stream, default(T) is returned.
        /// </summary>
        public T MakeWebRequest<T>(string method, string uriTemplate, params object[] args)
        {
            T result = default(T);
            var responseProcessor = new Action<WebResponse>(response =>
            {
                using (var responseStream = response.GetResponseStream())
                {
                    if (responseStream != null)
                    {
                        using (var reader = XmlReader.Create(responseStream))
                        {
                            result = Deserialize<T>(reader, uriTemplate);
                        }
                    }
                }
            });
            MakeWebRequest(responseProcessor, method, uriTemplate, args);
            return result;
        }

        /// <summary>
        /// Used for calls whose answer is ignored. The response is still fetched and disposed.
        /// </summary>
        public void MakeWebRequest(string method, string uriTemplate, params object[] args)
        {
            MakeWebRequest(null, method, uriTemplate, args);
        }

        /// <summary>
        /// Makes a request of the contract's URI and reads its bare XML answer with the type's serializer.
        /// </summary>
        public T MakeBareWebRequest<T>(string method, string uri, XmlObjectSerializer serializer)
        {
            T result = default(T);
            SendWebRequest(response =>
            {
                using (var responseStream = response.GetResponseStream())
                {
                    // The caller's serializer reads the body from its root element: no wrapper is
                    // skipped and no cached serializer is used.
                    result = (T)serializer.ReadObject(responseStream);
                }
            }, method, uri, null);
            return result;
        }

        /// <summary>
        /// Makes a request of the contract's URI with a bare XML body written by the type's serializer.
        /// </summary>
        public void MakeBareWebRequest(string method, string uri, XmlObjectSerializer serializer, object body)
        {
            using (var stream = new MemoryStream())
            {
                // The body is fully serialized first, so its length is known before the request is
                // opened.
                serializer.WriteObject(stream, body);
                SendWebRequest(null, method, uri, stream.ToArray());
            }
        }

        private void MakeWebRequest(Action<WebResponse> responseProcessor, string method, string uriTemplate, params object[] args)
        {
            // With no arguments no body is written, so no ContentLength is set.
            SendWebRequest(responseProcessor, method, uriTemplate, args != null && args.Length > 0 ? Serialize(uriTemplate, args) : null);
        }

        private void SendWebRequest(Action<WebResponse> responseProcessor, string method, string uriTemplate, byte[] buffer)
        {
            try
            {
                // The template is appended to BaseUri as plain text, so any separating slash must
                // come from one of the two.
                var request = (HttpWebRequest)WebRequest.Create(Services.Configuration.BaseUri + uriTemplate);
                request.ContentType = CONTENT_TYPE;
                request.Method = method;
                if (Services.Configuration.IsMutualAuthenticationEnabled)
                {
                    // Add client certificate to request
                    if (_clientCertificate == null)
                    {
                        Services.Logger.WriteError(0, 0, "Mutual authentication is enabled but client sertificate not found.");
                        throw new WebApiException("Mutual authentication is enabled but client sertificate not found.");
                    }
                    request.ClientCertificates.Add(_clientCertificate);
                    request.PreAuthenticate = true;
                }
                if (buffer != null)
                {
                    // ContentLength must be set before GetRequestStream. Writing a body on a GET
                    // raises ProtocolViolationException, which is wrapped below.
                    request.ContentLength = buffer.Length;
                    using (var stream = request.GetRequestStream())
                    {
                        stream.Write(buffer, 0, buffer.Length);
                    }
                }

                // GetResponse throws WebException for error status codes as well as for connection
                // failures. Both go to ProccessWebException.
                using (var response = request.GetResponse())
                {
                    if (responseProcessor != null)
                    {
                        responseProcessor(response);
                    }
                }
            }
            catch (WebException webException)
            {
                ProccessWebException(webException);
            }
            catch (ProtocolViolationException protocolViolationException)
            {
                // Each remaining failure type is logged in full and rethrown as WebApiException,
                // with the original as inner exception.
                Services.Logger.WriteError(0, 0, "Can not make web request: {0}", protocolViolationException.ToString());
                throw new WebApiException(protocolViolationException, "Can not make web request");
            }
            catch (NotSupportedException notSupportedException)
            {
                Services.Logger.WriteError(0, 0, "Can not make web request: {0}", notSupportedException.ToString());
                throw new WebApiException(notSupportedException, "Can not make web request");
            }
            catch (InvalidOperationException invalidOperationException)
            {
                Services.Logger.WriteError(0, 0, "Can not make web request: {0}", invalidOperationException.ToString());
                throw new WebApiException(invalidOperationException, "Can not make web request");
            }
            catch (UriFormatException uriFormatException)
            {
                Services.Logger.WriteError(0, 0, "Can not make web request: {0}", uriFormatException.ToString());
                throw new WebApiException(uriFormatException, "Can not make web request");
            }
        }

        /// <summary>
        /// Always ends by throwing WebApiException. It reads the error body as an Error element
        /// and, for HTTP responses, puts the status code and error into the message. When Response
        /// is null or the body is not an Error, the resulting exception is caught, the original is
        /// logged, and the generic message is kept.
        /// </summary>
        private void ProccessWebException(WebException exception)
        {
            string exceptionMessage = "Can not make web request";
            try
            {
                using (var stream = exception.Response.GetResponseStream())
                {
                    if (stream != null)
                    {
                        using (var reader = XmlReader.Create(stream))
                        {
                            Type type = typeof(Error);
                            // Uses the cached serializer whose root element is Error in
                            // ELEMENT_NAMESPACE.
                            var error = (Error)GetSerializer(type, type.Name).ReadObject(reader);
                            if (exception.Response is HttpWebResponse)
                            {
                                var statusCode = ((HttpWebResponse)exception.Response).StatusCode;
                                Services.Logger.WriteError(0, 0, "Can not make web request: Code:{0}, Message:{1}.", statusCode, error);
                                exceptionMessage = string.Format("Can not make web request: Code:{0}, Message:{1}.", statusCode, error);
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                Services.Logger.WriteError(0, 0, "Can not make web request: {0}.", exception);
            }
            throw new WebApiException(exception, exceptionMessage);
        }

        /// <summary>
        /// Returns a <see cref="System.Runtime.Serialization.DataContractSerializer"/> 
        /// by a given <paramref name="type"/> and <paramref name="rootName"/>.
        /// </summary>
        /// <param name="type">Requested type of serializer</param>
        /// <param name="rootName">Xml root element name</param>
        /// <returns>A <see cref="System.Runtime.Serialization.DataContractSerializer"/>
        /// instance.</returns>
        /// <remarks>
        /// This method maintains a cache of <see cref="System.Runtime.Serialization.DataContractSerializer"/>,
        /// where each instance is unique by a combination of a <paramref name="type"/> and
        /// <paramref name="rootName"/>. If a serializer instance is found in the cache (i.e. has been created before),
        /// it returned by 
        /// the method. If not (because it is a first time method is called for a given combination
        /// of <paramref name="type"/> and <paramref name="rootName"/>), 
        /// a new <see cref="System.Runtime.Serialization.DataContractSerializer"/>
        /// instance is created, placed to cache, and returned to the caller.
        /// </remarks>
        private static DataContractSerializer GetSerializer(Type type, string rootName)
        {
            // The key is plain concatenation: type System.String with root Name gives
            // System.StringName.
            var key = type.FullName + rootName;
            DataContractSerializer serializer;
            // Lookup and creation run under one lock, so each key is built at most once and reads
            // never overlap writes.
            lock (_serializersSyncRoot)
            {
                // only one thread replacing items in dictionary
                if (!_serializers.TryGetValue(key, out serializer))
                {
                    var knownTypes = GetKnownTypes(type);
                    // Known types come only from KnownTypeAttribute; the overload without them is
                    // used when there are none.
                    if (knownTypes.Any())
                    {
                        serializer = new DataContractSerializer(type, rootName,
                                                                ELEMENT_NAMESPACE, knownTypes);
                    }
                    else
                    {
                        serializer = new DataContractSerializer(type, rootName,
                                                                ELEMENT_NAMESPACE);
                    }
                    _serializers[key] = serializer;
                }
            }
            return serializer;
        }

        private static List<Type> GetKnownTypes(Type type)
        {
            var result = new List<Type>();
            // The false argument reads only attributes declared on the type itself, not those
            // inherited from base classes.
            foreach (var attribute in type.GetCustomAttributes(false))
            {
                var knownTypeAttribute = attribute as KnownTypeAttribute;
                if (knownTypeAttribute != null)
                {
                    result.Add(knownTypeAttribute.Type);
                }
            }
            return result;
        }

        private static T Deserialize<T>(XmlReader reader, string uriTemplate)
        {
            // Skips the wrapper element, then reads the payload named after the method plus
            // Result. For "/GetHhuTasks" the trimmed name is GetHhuTasks, so the serializer
            // expects GetHhuTasksResult in ELEMENT_NAMESPACE.
            var trimmedUriTemplate = uriTemplate.Trim('/');
            reader.ReadStartElement();
            var result = (T)GetSerializer(typeof(T), trimmedUriTemplate + RESULT)
              .ReadObject(reader);
            return result;
        }

        private static byte[] Serialize(string uriTemplate, object[] args)
        {
            var trimmedUriTemplate = uriTemplate.Trim('/');
            ParameterInfo[] parameterInfo;
            // The template without its outer slashes must match a method name in _methods exactly.
            // Any extra path or query text finds no entry and throws.
            if (!_methods.TryGetValue(trimmedUriTemplate, out parameterInfo))
            {
                throw new WebApiException("Parameters for method {0} can not be found", uriTemplate);
            }

            var sb = new StringBuilder();
            using (var writer = XmlWriter.Create(sb, new XmlWriterSettings() 
              { ConformanceLevel = ConformanceLevel.Auto }))
            {
                // Each argument is written as a child element named after its parameter, in
                // argument order.
                writer.WriteStartElement(trimmedUriTemplate, ELEMENT_NAMESPACE);

                for (var i = 0; i < args.Length; i++)
                {
                    var value = args[i];
                    // Arguments match parameters by position. A null argument uses the declared
                    // parameter type, and any other argument uses its runtime type, so a subclass
                    // gets its own serializer. Passing more arguments than parameters throws
                    // IndexOutOfRangeException.
                    GetSerializer(value != null ? value.GetType() : parameterInfo[i].ParameterType,
                                  parameterInfo[i].Name).WriteObject(writer, value);
                }
                writer.WriteEndElement();
            }
            // The XML text is encoded as UTF-8 to match the charset in CONTENT_TYPE.
            return new UTF8Encoding().GetBytes(sb.ToString());
        }
    }
}
