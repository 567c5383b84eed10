using Add.Interfaces;
using System;

namespace Add.SwitchTasks
{
    /// <summary>
    /// Implicit values: DevId 0, CustCode 1. FindTask filters on it only when a value is passed.
    /// </summary>
    public enum SwitchFile { DevId, CustCode };

    [Serializable]
    public struct SwitchTask
    {
        public string Name;
        public DateTime CreateTime;
        public bool Enabled;
        public int SchedId;
        /// <summary>
        /// Nullable, unlike SysId and SchedId, so a task may exist without a client.
        /// </summary>
        public int? ClientId;
        public int SysId;
        public SwitchFile FileType;
        public string FilePath;
        public string FileMask;
        /// <summary>
        /// Null until a value is stored, and distinct from CreateTime.
        /// </summary>
        public DateTime? LastActivateTime;
    }

    /// <summary>
    /// CreateTask returns the int id that GetTask, UpdateTask and DeleteTask take. FindTask returns
    /// only ids, not tasks.
    /// </summary>
    public interface ISwitchTasks : IUniqueService
    {
        /// <summary>
        /// Find id list by schedule id or external system id or by state
        /// </summary>
        int[] FindTask(
            int? sysId,
            int? schedId,
            int? clientId,
            SwitchFile? fileType,
            bool? enabled
            );

        /// <summary>
        /// Get task by id
        /// </summary>
        SwitchTask GetTask(int id);

        /// <summary>
        /// Create task
        /// </summary>
        int CreateTask(SwitchTask task);

        /// <summary>
        /// Update exiting task
        /// </summary>
        bool UpdateTask(int id, SwitchTask task);

        /// <summary>
        /// Delete exiting task
        /// </summary>
        bool DeleteTask(int id);
    }
}
