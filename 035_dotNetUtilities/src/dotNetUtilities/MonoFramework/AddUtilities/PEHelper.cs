/*
 * Reads the linker timestamp from a PE file's header and returns it as local-time text in the
 * current culture.
 */
using System;
using System.IO;

namespace Add.Utilities
{
    public static class PEHelper
    {
        public static string GetLinkerTimeStamp(string filePath)
        {
            byte[] buffer = new byte[2048];

            using (FileStream fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            {
                fileStream.Read(buffer, 0, 2048);
            }

            // Offset 60 holds the PE header's position; 8 more bytes skip the signature, machine
            // and section count to reach the seconds-since-1970 timestamp.
            DateTime date = new DateTime(1970, 1, 1, 0, 0, 0).AddSeconds(BitConverter.ToInt32(buffer, BitConverter.ToInt32(buffer, 60) + 8));

            // Only the whole-hour part of the UTC offset is added.
            return date.AddHours(TimeZone.CurrentTimeZone.GetUtcOffset(date).Hours).ToString();
        }
    }
}
