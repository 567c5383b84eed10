
/*
 * Reads the task list for an hhu, or for one ldn of it, with GET requests, and posts a task
 * result. Each request goes to a URI formatted from a UriTemplates mask with the hhu and IP
 * address and is serialized with the type's own Serializer.
 */
namespace Add.SIMS.WebApi.Client
{
    class WebApiHhuTasksProxy : WebApiProxyBase, IWebApiHhuTasks
    {
        public HhuTasks GetHhuTasks(string hhu, string ipAddress)
        {
            return MakeBareWebRequest<HhuTasks>("GET", string.Format(UriTemplates.GetHhuTasksMask, hhu, ipAddress), HhuTasks.Serializer);
        }

        public HhuTasks GetDeviceTasks(string hhu, string ipAddress, string ldn)
        {
            return MakeBareWebRequest<HhuTasks>("GET", string.Format(UriTemplates.GetDeviceTasksMask, hhu, ipAddress, ldn), HhuTasks.Serializer);
        }

        public void SetTaskResult(string hhu, string ipAddress, HhuTaskResult taskResult)
        {
            MakeBareWebRequest("POST", string.Format(UriTemplates.SetTaskResultMask, hhu, ipAddress), HhuTaskResult.Serializer, taskResult);
        }
    }
}
