namespace SelraNixEx {
    /// <summary>
    /// Class that defines attribute indexes of (some) vendor-specific Cosem classes.
    /// </summary>
    public abstract class CustomAttributes {
        /// <summary>
        /// Attributes of the ProfileGeneric interface class 7.
        /// </summary>
        public abstract class ProfileGeneric {
            /// <summary>
            /// Not stored in BER, not used.
            /// </summary>    
            public const sbyte CLIENT_ID = -1;
            /// <summary>
            /// The device as start point.
            /// </summary>    
            public const sbyte ASAP = -2;
            /// <summary>
            /// The current configuration version.
            /// </summary>    
            public const sbyte CONFIG_ID = -3;
            /// <summary>
            /// Not stored in Cosem file. Create new during the transition.
            /// </summary>    
            public const sbyte DATA_ID = -4;
            /// <summary>
            /// Not stored in Cosem file (NonVolatileTime), always equal to real time.
            /// </summary>    
            public const sbyte CAPTURE_TIME = -5;
            /// <summary>
            /// Indicates that the device only stores data and does not react to the occurance of alarm conditions.
            /// </summary>    
            public const sbyte DATA_COLLECTION_ENABLED = -20;
            /// <summary>
            /// Since, according to IEC obis value group C and D may have 3D time stamp and ms.
            /// </summary>    
            public const sbyte ACTUAL_TIME = -21;

            /// <summary>
            /// Protected constructor to prevent creating instances of this class.
            /// </summary>
            protected ProfileGeneric() { }
        }

        /// <summary>
        /// Attributes of the MessageQueue interface class v1.
        /// </summary>
        public abstract class MessageQueue {
            /// <summary>
            /// Queue array.
            /// </summary>
            public const sbyte BUFFER = 2;
            /// <summary>
            /// Max count of messages.
            /// </summary>
            public const sbyte BUFFER_SIZE = 3;
            /// <summary>
            /// Count of free space.
            /// </summary>
            public const sbyte BUFFER_FREE_SPACE = 4;
            /// <summary>
            /// Last enqueued message ID.
            /// </summary>
            public const sbyte LAST_ENQUEUED_MESSAGE_ID = 5;

            /// <summary>
            /// Protected constructor to prevent creating instances of this class.
            /// </summary>
            protected MessageQueue() { }
        }

        /// <summary>
        /// Attributes of the MeltarixDemand interface class v1.
        /// </summary>
        public abstract class MeltarixDemand {
            /// <summary>
            /// Active capture register.
            /// </summary>    
            public const sbyte CAPTURE_OBJECT = 2;
            /// <summary>
            /// Actual average power for current period.
            /// </summary>    
            public const sbyte CURRENT_AVERAGE_VALUE = 3;
            /// <summary>
            /// Saves the current average power up to last period.
            /// </summary>    
            public const sbyte LAST_AVERAGE_VALUE = 4;
            /// <summary>
            /// Contains scaler_unit for all associated data.
            /// </summary>    
            public const sbyte SCALER_UNIT = 5;
            /// <summary>
            /// Controls starting/stopping and error state.
            /// </summary>    
            public const sbyte STATUS = 6;
            /// <summary>
            /// Contains the timestamp of the current_average_value.
            /// </summary>    
            public const sbyte CAPTURE_TIME = 7;
            /// <summary>
            /// Contains the period in seconds for back-to-back power measurement periods.
            /// </summary>    
            public const sbyte PERIOD = 8;
            /// <summary>
            /// Contains the demand power alrogithm selector.
            /// </summary>    
            public const sbyte MODE = 9;
            /// <summary>
            /// Active capture 2 register.
            /// </summary>    
            public const sbyte CAPTURE_OBJECT_2 = 10;
            /// <summary>
            /// Current value of the capture 2 register.
            /// </summary>    
            public const sbyte VALUE_OF_OBJECT_2 = 11;
            /// <summary>
            /// Protected constructor to prevent creating instances of this class.
            /// </summary>
            protected MeltarixDemand() { }
        }

        /// <summary>
        /// Attributes of the DisconnectControl interface class v0.
        /// </summary>
        public abstract class DisconnectControl {
            /// <summary>
            /// Measurement system 0 respects: 0 - load immediately, 1 - load immediately, do not close permanently, 2 - load on current below threshold in M10A, 3 - load on current below threshold in M10B.
            /// </summary>
            public const sbyte CAUSE_DISCONNECT = -1;
            /// <summary>
            /// Time to close/open permanently. While timeout, the control is inpotent to change state via local Optical port, button, PPC and GPRS. 
            /// OR specifies duration of the cfg interval in write response frames while GPRS/SMS cfg-session, when attempt_client_reconn is writing.
            /// </summary>
            public const sbyte TIME_OUT = -2;
            /// <summary>
            /// Attempts to reconnect. Each attempt is performed with interval in IF.
            /// </summary>
            public const sbyte ATTEMPT_RECONNECTION = -3;

            /// <summary>
            /// Protected constructor to prevent creating instances of this class.
            /// </summary>
            protected DisconnectControl() { }
        }

        /// <summary>
        /// Attributes of the GprsModemSetup interface class v3.
        /// </summary>
        public abstract class GprsModemSetup {
            /// <summary>
            /// Operating mode, client, server, client with echo, server with echo.
            /// </summary>
            public const sbyte OPERATING_MODE = -1;
            /// <summary>
            /// Not supported.
            /// </summary>
            public const sbyte NETWORK_MODE = -2;
            /// <summary>
            /// Defines a login needed to activate a PDP context on a GPRS/UMTS network.
            /// </summary>
            public const sbyte LOGIN = -3;
            /// <summary>
            /// Defines a password needed to activate a PDP context on a GPRS/UMTS network
            /// </summary>
            public const sbyte PASSWORD = -4;
            /// <summary>
            /// Defines Caller ID used while dialling a PDP context on a GPRS/UMTS network
            /// </summary>
            public const sbyte CALLER_ID = -5;
            /// <summary>
            /// Protocol stack in use.
            /// </summary>
            public const sbyte PROTOCOL_STACK = -6;
            /// <summary>
            /// Inactivity timeout in seconds.
            /// </summary>
            public const sbyte INACTIVITY_TIMEOUT = -7;
            /// <summary>
            /// Keep alive timeout in seconds.
            /// </summary>
            public const sbyte ALIVE_TIMEOUT = -8;
            /// <summary>
            /// Destination IP address (client mode only)
            /// </summary>
            public const sbyte DESTINATION_IP = -9;
            /// <summary>
            /// Destination Socket DNS name (client mode only)
            /// </summary>
            public const sbyte DESTINATION_NAME = -10;
            /// <summary>
            /// Destination Socket Port number (client mode only)
            /// </summary>
            public const sbyte DESTINATION_PORT = -11;
            /// <summary>
            /// TCP/UDP listening Port number (server mode only)
            /// </summary>
            public const sbyte LISTEN_PORT = -12;
            /// <summary>
            /// Sim usage: simple(0), sim1-primary-sim2-backup(1), sim2-primary-sim1-backup(2)
            /// </summary>
            public const sbyte SIM_USAGE = -13;
            /// <summary>
            /// Second sim GPRS (PDP) context APN defines the connection setup parameters. the format of this field is defined in 3GPP TS 27.007 [31]
            /// </summary>
            public const sbyte SIM2_APN = -14;
            /// <summary>
            /// Second sim PIN CODE defines the connection setup parameters. the format of this field is defined in 3GPP TS 27.007 [31]
            /// </summary>
            public const sbyte SIM2_PIN_CODE = -15;
            /// <summary>
            /// Second sim Login defines the connection setup parameters. the format of this field is defined in 3GPP TS 27.007 [31]
            /// </summary>
            public const sbyte SIM2_LOGIN = -16;
            /// <summary>
            /// Second sim Password defines the connection setup parameters. the format of this field is defined in 3GPP TS 27.007 [31]
            /// </summary>
            public const sbyte SIM2_PASSWORD = -17;
            /// <summary>
            /// Modem Last Gasp mode
            /// </summary>
            public const sbyte LASTGASP_MODE = -18;

            /// <summary>
            /// Protected constructor to prevent creating instances of this class.
            /// </summary>
            protected GprsModemSetup() { }
        }

        /// <summary>
        /// Attributes of the SfskPhyMacSetup interface class v2.
        /// </summary>
        public abstract class SfskPhyMacSetup {
            /// <summary>
            /// Zero crossing offset.
            /// </summary>
            public const sbyte ZERO_CROSSING_OFFSET = -1;
            /// <summary>
            /// Enable generating interrupt on phase-A only.
            /// </summary>
            public const sbyte THREE_PHASE_MODE = -2;
            /// <summary>
            /// Physical layer.
            /// </summary>
            public const sbyte DC_MODE = -3;
            /// <summary>
            /// Physical layer.
            /// </summary>
            public const sbyte WINDOWED_MODE = -4;
            /// <summary>
            /// Physical layer.
            /// </summary>
            public const sbyte AUTO_SYNC_REJECT = -5;
            /// <summary>
            /// Synchronization phase.
            /// </summary>
            public const sbyte SYNCHRONIZATION_PHASE = -6;
            /// <summary>
            /// AGC level.
            /// </summary>
            public const sbyte AGC_LEVEL = -7;
            /// <summary>
            /// Mains period.
            /// </summary>
            public const sbyte MAINS_PERIOD = -8;
            /// <summary>
            /// FEC.
            /// </summary>
            public const sbyte FEC_ENABLED = -9;

            /// <summary>
            /// Protected constructor to prevent creating instances of this class.
            /// </summary>
            protected SfskPhyMacSetup() { }
        }

        /// <summary>
        /// Attributes of the Limiter interface class v0.
        /// </summary>
        public abstract class Limiter {
            /// <summary>
            /// Operation mode: off, P, A, not used.
            /// </summary>
            public const sbyte OPERATION_MODE = -1;
            /// <summary>
            /// Power limit, Current limit, Suspension period in hours, Suspension counter and suspended objects by class, shortname and usage (normal, closed without power, etc.)
            /// </summary>
            public const sbyte WORK_PARAMETERS = -3;

            /// <summary>
            /// Protected constructor to prevent creating instances of this class.
            /// </summary>
            protected Limiter() { }
        }
    }
}
