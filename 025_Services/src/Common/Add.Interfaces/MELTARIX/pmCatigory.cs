using System;

namespace Add.MELTARIX
{
    /// <summary>
    /// Serializable value type; since every priority field is a byte, all priorities lie between 0
    /// and 255.
    /// </summary>
    [Serializable]
    public struct pmCatigory
    {
        /// <summary>
        /// Category id.
        /// </summary>
        public Int32 Id;

        /// <summary>
        /// Category name.
        /// </summary>
        public String Name;

        /// <summary>
        /// Category default priority.
        /// </summary>
        public Byte DefaultPriority;

        /// <summary>
        /// Current category priority.
        /// </summary>
        public Byte Priority;

        /// <summary>
        /// Minimum priority value.
        /// </summary>
        public Byte MinPriority;

        /// <summary>
        /// Maximal priority value.
        /// </summary>
        public Byte MaxPriority;
    }
}
