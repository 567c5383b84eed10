
/*
 * Sends an HhuEvent as a POST, serialized with HhuEvent.Serializer, to the URI that WriteEventMask
 * builds from the hhu and IP address.
 */
namespace Add.SIMS.WebApi.Client
{
    class WebApiEventLogProviderProxy : WebApiProxyBase, IWebApiEventLogProvider
    {
        public void WriteEvent(string hhu, string ipAddress, HhuEvent evt)
        {
            MakeBareWebRequest("POST", string.Format(UriTemplates.WriteEventMask, hhu, ipAddress), HhuEvent.Serializer, evt);
        }
    }
}
