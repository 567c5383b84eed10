using System.Collections.Generic;

namespace Add.Interfaces
{
	/// <summary>
	/// Provides a service for use of filtering mechanism
	/// for dynamic object groups
	/// </summary>
	public interface IDynamicFilter
	{
		/// <summary>
		/// Gets options that are  available for filtering
		/// </summary>
		/// <remarks>
		/// Each invocation of this method may provide new options
		/// based on external systems services
		/// </remarks>
		/// <returns></returns>
		IEnumerable<DynamicFilterOptions> GetAvailableFilters();

		/// <summary>
		/// Gets u objects by pperforming a filtering
		/// based on the passed dynamic group filter
		/// </summary>
		/// <param name="filter"></param>
		/// <returns></returns>
		IEnumerable<int> GetFilteredDevices(DynamicGroupFilter filter);
	}
}
