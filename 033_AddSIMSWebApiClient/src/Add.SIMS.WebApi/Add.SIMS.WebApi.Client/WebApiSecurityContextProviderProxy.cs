namespace Add.SIMS.WebApi.Client
{
    partial class WebApiSecurityContextProviderProxy : WebApiProxyBase, IWebApiSecurityContextProvider
    {
        public SecurityContext GetContext(Session sessionId, string ldn, byte clientId)
        {
            string uriTemplate = string.Format("/Hhu/{{hhu}}/Contexts/{{ldn}}?ip={{ipAddress}}&cli={{clientId}}");
            var securityContext = MakeWebRequest<SecurityContext>("POST", uriTemplate, new object[] { sessionId, ldn, clientId });
            if (securityContext == null)
            {
                throw new WebApiException("Security context was not found for LDN({0}) and clientId({1})", ldn, clientId);
            }
            return securityContext;
        }
    }
}
