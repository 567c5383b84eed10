/*
 * Extends RequestParameters with message, timing, address, priority and line fields; the inherited
 * equality and hashing ignore all of them.
 */
using System;

namespace Add.Common.Types
{
    public class RequestParametersFSK : RequestParameters
    {
        public uint MessageId { get; set; }
        public DateTime TTD { get; set; }
        public uint ClientAddress { get; set; }
        public Byte Priority { get; set; }
        public Byte PowerLine { get; set; }
    }
}
