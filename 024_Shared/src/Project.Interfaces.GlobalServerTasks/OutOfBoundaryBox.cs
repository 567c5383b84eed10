/*
 * Holds one meter reading for a device on a date. The reading is nullable, so a date can be
 * recorded without a value.
 */
using System;

namespace Add.Interfaces
{
    [Serializable]
    public class OutOfBoundaryBox
    {
        public int DeviceId;
        public DateTime DateOfMeterReading;
        public decimal? MeterReading;

        public OutOfBoundaryBox(int deviceId, DateTime dateOfMeterReading, decimal? meterReading)
        {
            DeviceId = deviceId;
            DateOfMeterReading = dateOfMeterReading;
            MeterReading = meterReading;
        }
    }
}
