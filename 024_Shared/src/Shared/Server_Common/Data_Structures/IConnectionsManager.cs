/*
 * Declares a service that reports the database version and provides default, general or
 * credential-based connections.
 */
using System.Data.Common;

namespace Add.Interfaces
{
	public interface IConnectionsManager : IUniqueService
	{
		DBVersion CurrentDBVersion { get; }
		DbConnection GetDefaultConnection();
		DbConnection GetConnection();
		DBConnection CreateNewConnection(string username, string pswd, AuthenticationType authetication);
	}
}
