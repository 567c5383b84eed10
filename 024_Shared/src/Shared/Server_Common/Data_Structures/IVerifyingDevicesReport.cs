/*
 * Builds the unacceptable-consumption report for devices over a date range, as a full sequence or
 * through a PageDataReader.
 */
using System;
using System.Collections.Generic;

namespace Add.Interfaces
{
	public interface IVerifyingDevicesReport : IUniqueService
	{
        PageDataReader<UnacceptableConsumptionDevice> GetUnacceptableConsumptionReportAsync(IEnumerable<DeviceData> deviceIds, DateTime dateFrom, DateTime dateTo);
		IEnumerable<UnacceptableConsumptionDevice> GetUnacceptableConsumptionReport(IEnumerable<DeviceData> devices, DateTime dateFrom, DateTime dateTo);
	}
}
