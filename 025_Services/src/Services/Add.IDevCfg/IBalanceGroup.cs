/*
 * Declares a balance-group window service. Show opens the window for a client with the host
 * framework and an image list, and hands back the form through an out parameter. The group and
 * object context menus and the current group and object selection are exposed as properties.
 */
namespace Add.IDevCfg
{
    using Add.Interfaces;
    using System.Windows.Forms;
    using Add.Interfaces.Windows;
    using System.Collections.Generic;

    public interface IBalanceGroup : IUniqueService
    {
        void Show(int clientId, IFrameWork __fw, ImageList imageList, out object frm);

        IMenuItem GroupContextMenu { get; }

        IMenuItem ObjectContextMenu { get; }

        ObjectGroupData SelectedGroup { get; }

        object SelectedGroupObject { get; }

        List<object> SelectedGroupObjects { get; }
    }
}
