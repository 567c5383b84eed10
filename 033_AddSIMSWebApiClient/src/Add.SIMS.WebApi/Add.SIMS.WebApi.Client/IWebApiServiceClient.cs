namespace Add.SIMS.WebApi.Client 
{ 
    /// <summary>
    /// Client-side entry point that works from the session the client holds itself, not one passed
    /// in by the caller.
    /// </summary>
    public interface IWebApiServiceClient
    {
        /// <summary>
        /// Gets security context
        /// </summary>
        /// <param name="ldn">Unique identifier for server</param>
        /// <param name="clientId">Client type ID</param>
        /// <returns>SecurityContext object</returns>
        /// <exception cref="WebApiException">Security context can not be created</exception>
        SecurityContext GetContext(string ldn, byte clientId);

        ///<summary>
        ///Logoff for backward compatibility
        ///</summary>
        void Logoff();
    }
}
