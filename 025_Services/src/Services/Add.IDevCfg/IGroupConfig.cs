/*
 * Declares two modal dialogs: one configures a group for a selected item in a given view mode, the
 * other shows the history of one device.
 */
namespace Add.IDevCfg
{
    using System.Windows.Forms;
    using Add.Interfaces.Windows;

    public interface IGroupConfig
    {
        DialogResult Show(int clientId, object selectedItem, int modeView, IFrameWork frameWork);
        DialogResult ShowHistory(int deviceId, IFrameWork frameWork);
    }
}
