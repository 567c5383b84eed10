using System;

namespace SelraNixEx
{
    /// <summary>
    /// Class that defines class_id of vendor-specific Cosem classes.
    /// </summary>
    public abstract class CustomClasses
    {
        /// <summary>
        /// The vendor specific "Demand" interface class v1. A special demand object implementing additional functionality.
        /// </summary>
        public const UInt16 MELTARIX_DEMAND = 8448;
        /// <summary>
        /// The vendor specific "Message queue" interface class v1.
        /// </summary>
        public const UInt16 MESSAGE_QUEUE = 8449;

        /// <summary>
        /// Protected constructor to prevent creating instances of this class.
        /// </summary>
        protected CustomClasses() { }
    }
}
