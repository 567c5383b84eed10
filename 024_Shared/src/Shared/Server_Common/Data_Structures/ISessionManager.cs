namespace Add.Interfaces
{
	/// <summary>
	/// Keeps the services that the plugins register for the sessions of the clients.
	/// </summary>
	public interface ISessionManager
	{
		void Register<T>(T service) where T : IUniqueService;
	}
}
