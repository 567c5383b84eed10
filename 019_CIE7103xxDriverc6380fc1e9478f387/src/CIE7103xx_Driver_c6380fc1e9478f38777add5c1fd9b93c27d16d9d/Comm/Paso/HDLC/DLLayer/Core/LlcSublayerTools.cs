using System;

namespace Add.HDLC.DLLayerCore
{
    /// <summary>
    /// The LLC header is 3 bytes in this order: destination LSAP, source LSAP, control.
    /// </summary>
    internal static class LlcSublayerTools
    {
        private const int HEADER_SIZE = 3;

        private const int DESTINATION_LSAP_OFFSET = 0;
        private const int SOURCE_LSAP_OFFSET = 1;
        private const int CONTROL_OFFSET = 2;

        /// <summary>
        /// Adds LLC header to the higher layer data.
        /// </summary>
        /// <param name="destinationLsap">Destination LSAP.</param>
        /// <param name="sourceLsap">Source LSAP.</param>
        /// <param name="control">Control field.</param>
        /// <param name="data">Higher layer data.</param>
        /// <returns>Data enriched with LLC information.</returns>
        public static byte[] Wrap(byte destinationLsap, byte sourceLsap, byte control, byte[] data)
        {
            if (ReferenceEquals(data, null))
            {
                throw new ArgumentNullException("data");
            }

            // Example: 5 data bytes become an 8-byte LLC PDU.
            byte[] llcData = new byte[data.Length + HEADER_SIZE];
            llcData[DESTINATION_LSAP_OFFSET] = destinationLsap;
            llcData[SOURCE_LSAP_OFFSET] = sourceLsap;
            llcData[CONTROL_OFFSET] = control;
            Array.Copy(data, 0, llcData, HEADER_SIZE, data.Length);

            return llcData;
        }

        /// <summary>
        /// Removes LLC header from the lower layer data.
        /// </summary>
        /// <param name="llcData">Data invluding LLC information.</param>
        /// <param name="destinationLsap">Destination LSAP.</param>
        /// <param name="sourceLsap">Source LSAP.</param>
        /// <param name="control">Control field.</param>
        /// <param name="data">Higher layer data.</param>
        public static void Unwrap(byte[] llcData, out byte destinationLsap, out byte sourceLsap, out byte control, out byte[] data)
        {
            if (ReferenceEquals(llcData, null))
            {
                throw new ArgumentNullException("llcData");
            }

            // A PDU of exactly 3 bytes is accepted and yields an empty data array, not null.
            if (llcData.Length < HEADER_SIZE)
            {
                throw new InvalidOperationException("Size of LLC PDU smaller then the LLC PDU header size");
            }

            destinationLsap = llcData[DESTINATION_LSAP_OFFSET];
            sourceLsap = llcData[SOURCE_LSAP_OFFSET];
            control = llcData[CONTROL_OFFSET];

            data = new byte[llcData.Length - HEADER_SIZE];
            Array.Copy(llcData, HEADER_SIZE, data, 0, data.Length);
        }
    }
}
