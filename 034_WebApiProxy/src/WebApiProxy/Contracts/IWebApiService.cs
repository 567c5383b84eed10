using System.ServiceModel;

namespace Add.SIMS.WebApi
{
    /// <summary>
    /// The SIMS web service: security contexts, the HHU event log and the HHU tasks.
    /// </summary>
    [ServiceContract]
    public interface IWebApiService : IWebApiSecurityContextProvider, IWebApiEventLogProvider, IWebApiHhuTasks
    {
    }
}
