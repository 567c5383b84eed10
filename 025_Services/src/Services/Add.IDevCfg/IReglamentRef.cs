/*
 * Declares a dialog for a schedule reference that passes the chosen ID back through ref RefId and
 * also returns a string.
 */
namespace Add.IDevCfg
{
    using Add.Interfaces.Windows;
    using Add.MELTARIX;

    public interface IReglamentRef
    {
        string Show(int clientId, int modetypeid, IScheduler Service_Scheduler, ref int RefId, string displayname, string Client, IFrameWork __fw, int[] scheduleIds);
    }
}
