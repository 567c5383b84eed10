using System;
using Add.MELTARIX;

namespace Add.Interfaces.Windows
{
    /// <summary>
    /// A value type: a copy taken from a collection or array is independent, and changing its
    /// fields does not change the stored element.
    /// </summary>
    [Serializable]
    public struct StateInfo
    {
        #region Fields

        public long? Ident;

        public int SourceIdType;

        public int SourceId;

        /// <summary>
        /// MELTARIX UTC date and time.
        /// </summary>
        public DateTime Time;

        /// <summary>
        /// Name of the state.
        /// </summary>
        public string Name;

        /// <summary>
        /// Value of the state.
        /// </summary>
        public string Value;
        
        /// <summary>
        /// One of the <see cref="StateType"/> values.
        /// </summary>
        public StateType StateType;

        /// <summary>
        /// One fo te <see cref="AlarmStatus"/> values.
        /// </summary>
        public AlarmStatus Status;

        #endregion //Fields

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the StateInfo class.
        /// </summary>
        public StateInfo(
            long? ident, 
            int sourceIdType, 
            int sourceId, 
            DateTime time, 
            string name, 
            string value, 
            StateType stateType, 
            AlarmStatus status)
        {
            // Every argument is stored as given, with no validation; Time keeps whatever
            // DateTimeKind the caller passed, even though the field is documented as UTC.
            this.Ident = ident;
            this.SourceIdType = sourceIdType;
            this.SourceId = sourceId;
            this.Time = time;
            this.Name = name;
            this.Value = value;
            this.StateType = stateType;
            this.Status = status;
        }

        #endregion //Constructors
    }
}
