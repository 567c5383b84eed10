namespace SelraNixEx
{
    /// <summary>
    /// Class that defines method indexes of vendor-specific Cosem classes.
    /// </summary>
    public abstract class CustomMethods
    {
        /// <summary>
        /// Class id 8449. The vendor specific "Message queue" interface class v1.
        /// </summary>
        public abstract class MessageQueue
        {
            /// <summary>
            /// Resets the queue and all statistics.     
            /// Invokation parameters:      
            ///     type: Structure      
            ///           {}
            /// </summary>
            public const sbyte RESET = 1;
            /// <summary>
            /// Inserts a new piece of serialized message into the queue.     
            /// Invokation parameters:      
            ///     type: Structure      
            ///           {      
            ///              message_type:   Unsigned8,      
            ///              priority:       Unsigned8,      
            ///              payload:        Unsigned8 array      
            ///           }
            /// </summary>
            public const sbyte ENQUEUE_MESSAGE = 2;
            /// <summary>
            /// Removes one or more messages from the queue.     
            /// Invokation parameters:      
            ///     type: Structure      
            ///           {      
            ///              all:                boolean,      
            ///              messages_selector:  Unsigned8 array      
            ///           }
            /// </summary>
            public const sbyte REMOVE_MESSAGES = 3;

            /// <summary>
            /// Protected constructor to prevent creating instances of this class.
            /// </summary>
            protected MessageQueue() { }
        }

        /// <summary>
        /// Class id 27. The vendor specific "GPRS modem setup" interface class v3.
        /// </summary>
        public abstract class GprsModemSetup
        {
            /// <summary>
            /// Restarts the GSM/GPRS unit.     
            /// Invokation parameters:      
            ///     type: Structure      
            ///           {}
            /// </summary>
            public const sbyte RESTART = -1;

            /// <summary>
            /// Protected constructor to prevent creating instances of this class.
            /// </summary>
            protected GprsModemSetup() { }
        }

        /// <summary>
        /// Class id 70. The vendor specific "Disconnect control" interface class v0.
        /// </summary>
        public abstract class DisconnectControl
        {
            /// <summary>
            /// Tests connector.     
            /// Invokation parameters:      
            ///     type: Integer      
            ///           0 - test with rebounts      
            ///           1 - test without rebounts
            /// </summary>
            public const sbyte TEST_CONNECTOR = -3;
            /// <summary>
            /// Toggles connector.
            /// </summary>
            public const sbyte TOGGLE_CONNECTOR = -4;

            /// <summary>
            /// Protected constructor to prevent creating instances of this class.
            /// </summary>
            protected DisconnectControl() { }
        }
    }
}
