/*
 * Declares the device group service. It builds a parent-child tree of groups, fills groups with
 * objects and binds user groups to them. It also runs dynamic groups driven by filters and virtual
 * groups holding device id lists. Groups are addressed by int id, while FindGroup, GetGroup by
 * name and GetUniqueGroupName work from names. GroupChanged and BeforeGroupChanged let listeners
 * react around changes.
 */
using System;
using System.Collections.Generic;

namespace Add.Interfaces
{
	/// <summary>
	/// Provides means for work with device groups
	/// </summary>
	public interface IObjectGroupsManager : IUniqueService
	{
		/// <summary>
		/// Returns a bool and passes the new id out through groupId. dynamicType defaults to
		/// Static, so ordinary groups can omit it.
		/// </summary>
		bool AddGroup(string groupName, int parentId, GroupTypes groupType, out int groupId, bool checkUnique, DynamicType dynamicType = DynamicType.Static );
		void DeleteGroup(int groupId, bool cascade);
		bool RenameGroup(int groupId, string newName, bool isNewGroup = false);
		IEnumerable<ObjectGroupData> FindGroup(string groupName);
		ObjectGroupData GetGroup(int groupId);
		ObjectGroupData[] GetUserGroups(int userId, GroupTypes groupType, int parentId);
		ObjectGroupData[] GetGroups(GroupTypes groupType, int? parentId);
		ObjectGroupData GetGroup(string groupName, GroupTypes groupType);
		bool HasSubGroups(int groupID);
		ObjectGroupData GetGroupByDevice(int? parentGroup, int deviceId);
		IEnumerable<ObjectGroupData> GetGroupAndSubGroups(int groupId);
		/// <summary>
		/// Properties come back as an untyped object, and SetGroupProperty takes the same, so
		/// caller and implementation must agree on its runtime type.
		/// </summary>
		void GetGroupProperty(int groupId, out object properties);
		bool SetGroupProperty(int groupId, object properties);

		IEnumerable<ObjectGroupData> GetDynamicGroups();
		IEnumerable<DynamicGroupFilter> GetDynamicFilters();
		IEnumerable<DynamicGroupFilter> GetDynamicFiltersByGroup(int groupId);
		void AddFilter(DynamicGroupFilter filter);
		void EditFilter(DynamicGroupFilter filter);
		void RemoveFilter(int filterId);
		IEnumerable<DynamicFilterOptions> GetAvailableFilterOptions();
		string GetDynamicGroupState(int groupId);
		void HandleGroupByFilter(ObjectGroupData group);
		void SetDynamicGroupState(int groupId, string state);

		void SetGrItemProperty(int groupId, int itemId, object properties);
		GroupObjectData[] GetGroupAndSubGroupsObjects(int groupId);
		void AddGroupObjects(int groupId, GroupObjectData[] groupObjects, bool needEventEntry = true);
		void DeleteGroupObjects(int groupId, int[] objectIds);
		void DeleteExactGroupObjects(int groupId, int[] objectIds);
		void ClearGroup(int groupId);
		GroupObjectData[] GetGroupObjects(int groupId);
		/// <summary>
		/// GetGroupObjectsCount gives the total needed for the page count: for example, 45 objects
		/// at a pageSize of 20 take three pages.
		/// </summary>
		GroupObjectData[] GetGroupObjects(int groupId, int pageNum, int pageSize);
		int GetGroupObjectsCount(int groupId);
		ObjectGroupData[] GetParentGroups(int groupId);

		/// <summary>
		/// Returns the path as one string joined by delimiter, and the groups along it through
		/// groupPath.
		/// </summary>
		string GetGroupPath(int groupId, string delimiter, out ObjectGroupData[] groupPath);
		string GetUniqueGroupName(int parentId, GroupTypes groupType, string prefixGroupName);

		void AddUserGroupToObjectGroup(int userGroupID, int[] objGroupIDs);
		void RemoveUserGroupsFromObjectGroup(int[] userGroupIDs, int objGroupID);

		//virtual groups
		void AddVirtualGroup(int groupId, List<int> devices);
		void RemoveVirtualGroup(int groupId);
		void MarkVirtualGroupsAsNeeded(IEnumerable<int> groupsIds);
		Dictionary<int, List<int>> GetVirtualGroupDevices(IEnumerable<int> groupsIds);
		int GetLastVirtualGroupId();

		/// <summary>
		/// Occurs when a group has been created, modified or deleted, or when somebody is editing or removing a group
		/// </summary>
		event EventHandler<GroupChangeEventArgs> GroupChanged;
		event EventHandler<GroupChangeEventArgs> BeforeGroupChanged;
	}
}
