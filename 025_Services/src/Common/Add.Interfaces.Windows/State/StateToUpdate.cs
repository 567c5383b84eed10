/*
 * Immutable description of one state change for a source object, with its old time, name, value,
 * state type and new time, all set once by the constructor.
 */
using System;
using Add.MELTARIX;

namespace Add.Interfaces.Windows
{
    [Serializable]
    public class StateToUpdate
    {
        public readonly ObjType ObjectType;
        public readonly int SourceId;
        public readonly object SourceInfo;
        /// <summary>
        /// Nullable, so a change can be described without a previous time, unlike TimeNew, which
        /// always holds a value.
        /// </summary>
        public readonly DateTime? TimeOld;
        public readonly string Name;
        public readonly string Value;
        public readonly StateType StateType;
        public readonly DateTime TimeNew;

        public StateToUpdate(
            ObjType objectType, 
            int sourceId, 
            object sourceInfo, 
            DateTime? timeOld, 
            string name, 
            string value, 
            StateType stateType, 
            DateTime timeNew)
        {
            this.ObjectType = objectType;
            this.SourceId = sourceId;
            this.SourceInfo = sourceInfo;
            this.TimeOld = timeOld;
            this.Name = name;
            this.Value = value;
            this.StateType = stateType;
            this.TimeNew = timeNew;
        }
    }
}
