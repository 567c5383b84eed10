/*
 * Read-only user profile; its three date members are strings, not DateTime.
 */
namespace Add.Interfaces
{
	public interface IUser
	{
		int Id { get; }
		string Name { get; }
		string FullName { get; }
		string Description { get; }
		string DefinitionDate { get; }
		string FirstLoginDate { get; }
		string LastLoginDate { get; }
	}
}
