/*
 * Declares a client window and an IP dialog; the dialog edits a PiiGabInfo in place through ref,
 * using the manager it is given.
 */
namespace Add.IDevCfg
{
    using Add.Interfaces.Windows;
    using Add.PiiGAB;
    using System.Windows.Forms;

    public interface IPiiGABClient
    {
        void Show(IFrameWork fw, IPiiGABClient piiGABClient);

        DialogResult ShowIP(IFrameWork fw, ref PiiGabInfo piiGAB, IPiiGABManager piiGABManager);
    }
}
