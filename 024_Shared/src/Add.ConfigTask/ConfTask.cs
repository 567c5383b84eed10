/*
 * Serializable value record for a configuration task. It holds identity, template and task names,
 * creation time and optional activation time, state, type, optional schedule, and counts of
 * devices and configurations by outcome.
 */
using System;

namespace Add.ConfigTask
{
    [Serializable]
    public struct ConfTask
    {
        public int Id;
        public int GroupId;
        public string TemplateName;
        public string TaskName;
        public DateTime CreateDate;
        public DateTime? ActivateDate;
        public ConfTaskState State;
        public Add.Interfaces.ConfigTaskType Type;
        public int? ScheduleId;

        public int TotalDev;
        public int ConfigDev;
        public int TotalConfigs;
        public int NewConfigs;
        public int SentConfigs;
        public int OkConfigs;

        public int CanceledConfigs;
        public int ErrorConfigs;

        public override string ToString()
        {
            // When an activation date is set, it is printed; otherwise the schedule id is shown,
            // which prints as empty when null.
            return ActivateDate.HasValue ? string.Format("{0} ({1})", TaskName, ActivateDate) : string.Format("{0} (ScheduleId={1})", TaskName, ScheduleId);
        }
};
}
