using System;


namespace Add.Transfering
{

    public class ErrorEventArgs : EventArgs
    {
        public string Message { get; private set; }

        /// <summary>
        /// True if ImageTransferRequestManager can be resumed (Image Resume Func is true),
        /// False if transfer error is not recoverable (Image Resume is false).
        /// </summary>
        public bool CanResume { get; private set; }

        /// <summary>
        /// Without an explicit flag the error counts as resumable.
        /// </summary>
        public ErrorEventArgs(string message)
        {
            Message = message;
            CanResume = true;
        }

        public ErrorEventArgs(string message, bool canResume)
        {
            Message = message;
            CanResume = canResume;
        }
    }

}
