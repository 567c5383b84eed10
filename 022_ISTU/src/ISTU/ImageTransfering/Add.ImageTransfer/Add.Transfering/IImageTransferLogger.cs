/*
 * Logging contract with info, warning and error levels, each taking a message format plus
 * arguments.
 */
namespace Add.Transfering
{
    public interface IImageTransferLogger
    {
        void WriteInfo(string infoformat, params object[] args);
        void WriteWarning(string warnformat, params object[] args);
        void WriteError(string errorformat, params object[] args);
    }
}
