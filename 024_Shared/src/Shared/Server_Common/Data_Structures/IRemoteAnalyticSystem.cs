/*
 * Returns an enumerator of out-of-boundary results for one register across the given devices and
 * dates.
 */
using System.Collections.Generic;
using System;

namespace Add.Interfaces
{
	public interface IRemoteAnalyticSystem : IUniqueService
	{
		IEnumerator<OutOfBoundaryBox> OutOfBoudaryAnalyzingForRegisters(
			DateTime dateFrom,
			DateTime dateTo,
			long boundary,
			byte unit,
			UInt16 classId,
			byte[] logicalName,
			List<int> devices);
	}
}
