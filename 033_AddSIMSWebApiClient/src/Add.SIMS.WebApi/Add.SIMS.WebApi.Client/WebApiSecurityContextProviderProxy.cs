/*
 * Fetches a security context with a bare GET whose URI is built from the handheld ID, IP address,
 * LDN and client ID. A null answer is turned into a WebApiException.
 */
using System;

namespace Add.SIMS.WebApi.Client
{
    partial class WebApiSecurityContextProviderProxy : WebApiProxyBase, IWebApiSecurityContextProvider
    {
        public SecurityContext GetContext(Session sessionId, string ldn, byte clientId)
        {
            // BitConverter renders HhuId.Current as dash-separated hex pairs, and removing the
            // dashes turns bytes 0x0A, 0xFF into "0AFF".
            return GetContext(BitConverter.ToString(HhuId.Current).Replace("-", ""), Plugin.GetIpAdress(), ldn, clientId);
        }

        public SecurityContext GetContext(string hhu, string ipAddress, string ldn, byte clientId)
        {
            string uriTemplate = string.Format(UriTemplates.GetContextMask, hhu, ipAddress, ldn, clientId);
            var securityContext = MakeBareWebRequest<SecurityContext>("GET", uriTemplate, SecurityContext.Serializer);
            if (securityContext == null)
            {
                throw new WebApiException("Security context was not found for LDN({0}) and clientId({1})", ldn, clientId);
            }
            return securityContext;
        }
    }
}
