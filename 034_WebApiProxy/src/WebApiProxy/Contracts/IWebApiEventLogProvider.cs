/*
 * Declares a WCF REST contract that posts one HhuEvent as a bare XML body to the hhu events route.
 * Its template literal repeats UriTemplates.WriteEvent, so the two must stay equal.
 */
using System.ServiceModel;
using System.ServiceModel.Web;

namespace Add.SIMS.WebApi
{
    [ServiceContract]
    public interface IWebApiEventLogProvider
    {
        [OperationContract]
        [WebInvoke(
            Method = "POST",
            RequestFormat = WebMessageFormat.Xml,
            ResponseFormat = WebMessageFormat.Xml,
            BodyStyle = WebMessageBodyStyle.Bare,
            UriTemplate = "/Hhu/{hhu}/Events?ip={ipAddress}"
        )]
        void WriteEvent(string hhu, string ipAddress, HhuEvent evt);
    }
}
