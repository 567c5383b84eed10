using System;

namespace Add.ImageTransferCli.Logic
{
    /// <summary>
    /// This class contains the event arguments that will be sent when a progress changed notification is sent back to the client.
    /// </summary>
    public class ProgressEventArgs : EventArgs
    {
        /// <summary>
        /// The maximum value of the progress.
        /// </summary>
        public int Maximum
        {
            get;
            // The private setters make the arguments read-only after construction, so one event
            // handler cannot change what later handlers see.
            private set;
        }

        /// <summary>
        /// The current value of the progress.
        /// </summary>
        public int Value
        {
            get;
            private set;
        }

        /// <summary>
        /// This constructors sets the properties.
        /// </summary>
        /// <param name="maximum">The maximum of the progress.</param>
        /// <param name="value">The current value of the progress.</param>
        public ProgressEventArgs(Int32 maximum, Int32 value)
        {
            // Stored as given, with no check that value lies within zero and maximum.
            Maximum = maximum;
            Value = value;
        }
    }
}
