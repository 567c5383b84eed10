/*
 * Declares the WCF REST contract for hhu tasks. Two GET operations return pending tasks as an
 * HhuTasks XML document, and one POST reports the outcome of a single task.
 */
using System.ComponentModel;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace Add.SIMS.WebApi
{
    //Define the service contract
    [ServiceContract]
    public interface IWebApiHhuTasks
    {
        [OperationContract]
        [WebGet(
            RequestFormat = WebMessageFormat.Xml,
            ResponseFormat = WebMessageFormat.Xml,
            BodyStyle = WebMessageBodyStyle.Bare,
            UriTemplate = UriTemplates.GetHhuTasks
            )]
        [Description("Get pending tasks")]
        HhuTasks GetHhuTasks(string hhu, string ipAddress);

        /// <summary>
        /// Works like GetHhuTasks but is narrowed by the ldn path segment that follows Pending in
        /// the route.
        /// </summary>
        [OperationContract]
        [WebGet(
            RequestFormat = WebMessageFormat.Xml,
            ResponseFormat = WebMessageFormat.Xml,
            BodyStyle = WebMessageBodyStyle.Bare,
            UriTemplate = UriTemplates.GetDeviceTasks)]
        [Description("Get pending tasks on device")]
        HhuTasks GetDeviceTasks(string hhu, string ipAddress, string ldn);

        /// <summary>
        /// The HhuTaskResult is read from the bare XML request body, and hhu and ipAddress come
        /// from the URI. Nothing is returned.
        /// </summary>
        [OperationContract]
        [WebInvoke(
            Method = "POST",
            RequestFormat = WebMessageFormat.Xml,
            ResponseFormat = WebMessageFormat.Xml,
            BodyStyle = WebMessageBodyStyle.Bare,
            UriTemplate = UriTemplates.SetTaskResult
            )]
        [Description("Set result on task")]
        void SetTaskResult(string hhu, string ipAddress, HhuTaskResult taskResult);
    }
}
