/*
 * Reports a transfer step together with a text message to event handlers; both values are fixed at
 * construction.
 */
using System;


namespace Add.Transfering
{

    public class StepEventArgs : EventArgs
    {
        public ImageTransferStep State { get; private set; }

        public string Message { get; private set; }

        public StepEventArgs(ImageTransferStep state, string message)
        {
            State = state;
            Message = message;
        }
    }
    
}
