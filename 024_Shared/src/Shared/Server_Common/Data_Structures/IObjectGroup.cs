/*
 * Read-only view of a group: ids, display name, group type.
 */
namespace Add.Interfaces
{
	public interface IObjectGroup
	{
		int ID { get; }
		int ParentID { get; }
		string DisplayName { get; }
		GroupTypes GroupType { get; }
	}
}
