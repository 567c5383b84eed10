using System;

namespace Add.MELTARIX
{
    /// <summary>
    /// Type of the object that a state belongs to (StateToUpdate).
    /// </summary>
    public enum ObjType
    {
    }

    /// <summary>
    /// Status of an alarm state (StateInfo).
    /// </summary>
    public enum AlarmStatus
    {
    }
}
