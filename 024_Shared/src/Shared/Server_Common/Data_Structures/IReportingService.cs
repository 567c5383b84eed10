/*
 * Declares a service whose only member gives the reports Uri.
 */
using System;

namespace Add.Interfaces
{
	public interface IReportingService: IUniqueService
	{
		Uri ReportsUri { get; }
	}
}
