/*
 * Exposes the current user and session, and checks rights by name.
 */
namespace Add.Interfaces
{
	public interface IRemoteSecurity : IUniqueService
	{
		IUser CurrentUser { get; }
		Session CurrentSession { get; }

		bool CanCreateMenu(string plugInName);
		bool HasRight(string rightName);
	}
}
