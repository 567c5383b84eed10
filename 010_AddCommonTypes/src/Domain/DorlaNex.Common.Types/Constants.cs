/*
 * Shared static values: broadcast identities, a session number field and string keys for module
 * and device-interface names. These are grouped in nested abstract classes that cannot be
 * instantiated.
 */
namespace DorlaNex.Common.Types
{
    public abstract class Constants
    {
        public static InternalDeviceId BroadcastDeviceId = new InternalDeviceId(0);
        /// <summary>
        /// The title string has three manufacturer characters plus ten hex digits, as the
        /// SystemTitle string constructor requires. The LDN formats ulong.MaxValue with D13, which
        /// is only a minimum width, so all 20 digits appear.
        /// </summary>
        public static LogicalDevice BroadcastLogicalDevice = new LogicalDevice(new SystemTitle("ADXFFFFFFFFFF"),
                                                                               SystemTitle.MakeDefaultLdn("ADX",
                                                                                                          0xFFFFFFFFFFFFFFFF),
                                                                               65);
        /// <summary>
        /// Same value as BroadcastDeviceId; InternalDeviceId treats 0 as broadcast.
        /// </summary>
        public static InternalDeviceId RestartStatisticsDeviceId = new InternalDeviceId(0);

        public static uint UnicastSession;
        public const string ONLY_PLAIN_TEXT = "OnlyPlainText";

        public abstract class ModuleName
        {
            public const string ABORT_DISCOVERY = "ABORT_DISCOVERY";
            public const string FIRST_SYNCTIME = "FirstSyncTimeModule";
            public const string SECOND_SYNCTIME = "SecondSyncTimeModule";
            public const string DEVICE_REGISTRATION = "DeviceRegistration";
            public const string P32_FACADE = "P32.Facade";
            public const string ASSOCIATION_MANAGER = "AssociationManager";

            public abstract class DeviceInterface
            {
                public const string PRIME = "Prime.DeviceInterface";
                public const string G3 = "G3.DeviceInterface";                
            }
        }
    }
}
