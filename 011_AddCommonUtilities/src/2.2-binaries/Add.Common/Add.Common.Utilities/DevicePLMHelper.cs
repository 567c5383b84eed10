/*
 * Decodes a GetDataResult from raw bytes and keeps its access result in status. On success it
 * copies seven positional structure elements into typed properties; otherwise they keep their
 * default of 0. ToString prints either the formatted identity or just the status name.
 */
using System;
using System.Collections.Generic;
using SelraNix;

namespace Add.Common.Utilities
{
    public class DevicePLMHelper
    {
        public DevicePLMHelper(IEnumerable<byte> plmData)
        {
            if (plmData == null)
            {
                throw new ArgumentNullException("plmData");
            }

            // Decode advances a List<byte>.Enumerator passed by ref; being a struct, it must be a
            // local variable for the ref to move the same cursor.
            List<byte> adpuBytes = new List<byte>(plmData);
            GetDataResult gdr;
            List<byte>.Enumerator enumerator = adpuBytes.GetEnumerator();
            try
            {
                gdr = GetDataResult.Decode(ref enumerator);
            }
            finally
            {
                // Disposed even when Decode throws; the exception still propagates out of the
                // constructor.
                enumerator.Dispose();
            }
            status = gdr.Result;

            if (gdr.Result == DataAccessResult.SUCCESS)
            {
                // Element order is fixed: 0 type, 1 serial, 2 to 5 software version parts, 6
                // hardware revision.
                PLMType = gdr.Value.Structure[0].LongUnsigned;
                SerialNumber = gdr.Value.Structure[1].DoubleLongUnsigned;
                SoftVerMajor = gdr.Value.Structure[2].Unsigned;
                SoftVerMinor = gdr.Value.Structure[3].Unsigned;
                SoftVerExtension = gdr.Value.Structure[4].Unsigned;
                SoftVerBuild = gdr.Value.Structure[5].Unsigned;
                HardwareRevision = gdr.Value.Structure[6].Unsigned;
            }
        }

        public DataAccessResult status { get; private set; }

        public ushort PLMType { get; private set; }

        public uint SerialNumber { get; private set; }

        public byte SoftVerMajor { get; private set; }

        public byte SoftVerMinor { get; private set; }

        public byte SoftVerExtension { get; private set; }

        public byte SoftVerBuild { get; private set; }

        public byte HardwareRevision { get; private set; }

        public override string ToString()
        {
            if (status == DataAccessResult.SUCCESS)
            {
                // For example, type 5, serial 1234, versions 1,2,0,7 and hardware 3 give "5-1234
                // s.1.2.0.7 h.3".
                return string.Format(
                    "{0}-{1} s.{2}.{3}.{4}.{5} h.{6}",
                    PLMType,
                    SerialNumber,
                    SoftVerMajor,
                    SoftVerMinor,
                    SoftVerExtension,
                    SoftVerBuild,
                    HardwareRevision
                );
            }
            else
            {
                // On failure only the DataAccessResult name is shown, since the numeric fields are
                // just zeros.
                return status.ToString();
            }
        }
    }
}
