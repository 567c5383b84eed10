/*
 * Declares a state window for a set of devices; the selected device ID it exposes is nullable.
 */
namespace Add.IDevCfg
{
    using Add.Interfaces.Windows;

    public interface ISSCState
    {
        int? SelectedDeviceId { get; }

        IMenuItem ContextMenu { get; }

        void Show(int[] deviceIds, string formCaption);
    }
}
