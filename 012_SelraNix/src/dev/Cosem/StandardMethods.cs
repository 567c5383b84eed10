/*
 * Holds method numbers of several object types as sbyte constants, with one nested abstract class
 * per type. Callers can write DisconnectControl.REMOTE_DISCONNECT instead of a bare number. Within
 * each nested class the numbers start at 1 and rise by one. Every class here is abstract with only
 * a protected constructor, so they serve purely as containers for constants.
 */
namespace SelraNix
{
    /// <summary>
    /// Standard methods
    /// </summary>
    public abstract class StandardMethods
    {
        /// <summary>
        /// Protected, so the class can only be used as a base type and never created with new.
        /// </summary>
        protected StandardMethods()
        {
        }

        /// <summary>
        /// Image transfer methods
        /// </summary>
        public abstract class ImageTransfer
        {
            /// <summary>
            /// These are compile-time constants, so their values are copied into each calling
            /// assembly at build time; changing one requires rebuilding callers.
            /// </summary>
            public const sbyte IMAGE_TRANSFER_INITIATE = 1;

            public const sbyte IMAGE_BLOCK_TRANSFER = 2;

            public const sbyte IMAGE_VERIFY = 3;
             
            public const sbyte IMAGE_ACTIVATE = 4;

            protected ImageTransfer()
            {
            }
        }
        
        /// <summary>
        /// Activity calendar methods
        /// </summary>
        public abstract class ActivityCalendar
        {
            public const sbyte ACTIVATE_PASSIVE_CALENDAR = 1;

            protected ActivityCalendar()
            {
            }
        }

        /// <summary>
        /// Security setup methods
        /// </summary>
        public abstract class SecuritySetup
        {
            /// <summary>
            /// Two methods, numbered 1 and 2.
            /// </summary>
            public const sbyte SECURITY_ACTIVATE = 1;

            public const sbyte GLOBAL_KEY_TRANSFER = 2;

            protected SecuritySetup()
            {
            }
        }

        /// <summary>
        /// Disconnect control methods
        /// </summary>
        public abstract class DisconnectControl
        {
            public const sbyte REMOTE_DISCONNECT = 1;

            public const sbyte REMOTE_RECONNECT = 2;

            protected DisconnectControl()
            {
            }
        }

        /// <summary>
        /// M-Bus Client methods
        /// </summary>
        public abstract class MbusClient
        {
            /// <summary>
            /// Eight methods, numbered consecutively from 1 to 8.
            /// </summary>
            public const sbyte SLAVE_INSTALL = 1;

            public const sbyte SLAVE_DEINSTALL = 2;

            public const sbyte CAPTURE = 3;

            public const sbyte RESET_ALARM = 4;

            public const sbyte SYNCHRONIZE_CLOCK = 5;

            public const sbyte DATA_SEND = 6;

            public const sbyte SET_ENCRYPTION_KEY = 7;

            public const sbyte TRANSFER_KEY = 8;

            protected MbusClient()
            {
            }
        }

        /// <summary>
        /// Account methods
        /// </summary>
        public abstract class Account
        {
            public const sbyte ACTIVATE_ACCOUNT = 1;

            public const sbyte CLOSE_ACCOUNT = 2;

            public const sbyte RESET_ACCOUNT = 3;

            protected Account()
            {
            }
        }

        /// <summary>
        /// Credit methods
        /// </summary>
        public abstract class Credit
        {
            public const sbyte UPDATE_AMOUNT = 1;

            public const sbyte SET_AMOUNT_TO_VALUE = 2;

            public const sbyte INVOKE_CREDIT = 3;

            protected Credit()
            {
            }
        }

        /// <summary>
        /// Charge methods
        /// </summary>
        public abstract class Charge
        {
            /// <summary>
            /// Five methods, numbered consecutively from 1 to 5.
            /// </summary>
            public const sbyte UPDATE_UNIT_CHARGE = 1;

            public const sbyte ACTIVATE_PASSIVE_UNIT_CHARGE = 2;

            public const sbyte COLLECT = 3;

            public const sbyte UPDATE_TOTAL_AMOUNT_REMAINING = 4;

            public const sbyte SET_TOTAL_AMOUNT_REMAINING = 5;

            protected Charge()
            {
            }
        }

        /// <summary>
        /// TokenGateway
        /// </summary>
        public abstract class TokenGateway
        {
            public const sbyte ENTER = 1;

            protected TokenGateway()
            {
            }
        }
    }
}
