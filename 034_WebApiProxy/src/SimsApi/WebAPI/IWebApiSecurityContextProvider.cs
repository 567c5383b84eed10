/*
 * Declares a WCF REST contract with one GET operation that returns a SecurityContext as bare XML.
 * The hhu and ldn values come from path segments, and ipAddress and clientId come from the ip and
 * cli query values.
 */
using System.ServiceModel;
using System.ServiceModel.Web;

namespace Add.SIMS.WebApi
{

    [ServiceContract]
    public interface IWebApiSecurityContextProvider
    {
        [OperationContract]
        [WebGet(RequestFormat = WebMessageFormat.Xml,
            ResponseFormat = WebMessageFormat.Xml,
            BodyStyle = WebMessageBodyStyle.Bare,
            UriTemplate = UriTemplates.GetContext
            )]
        SecurityContext GetContext(string hhu, string ipAddress, string ldn, byte clientId);
    }
}
