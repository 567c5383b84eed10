namespace Add.HDLC.DLLayerCore
{
    using Add.HDLC;

    /// <summary>
    /// Constants.
    /// </summary>
    public class Constants
    {
        /// <summary>
        /// Destination LSAP
        /// </summary>
        public const byte DESTINATION_LSAP = 0xE6;

        /// <summary>
        /// Source LSAP Command
        /// </summary>
        public const byte SOURCE_LSAP_COMMAND = 0xE6;

        /// <summary>
        /// Source LSAP Response
        /// </summary>
        public const byte SOURCE_LSAP_RESPONSE = 0xE7;

        /// <summary>
        /// Source LSAP Response V7.2
        /// </summary>
        public const byte SOURCE_LSAP_RESPONSE_V72 = 0xE6;

        /// <summary>
        /// LLC Quality
        /// </summary>
        public const byte LLC_QUALITY = 0x00;

        /// <summary>
        /// Default Max Info Length
        /// </summary>
        public const ushort DEFAULT_MAX_INFO_LENGTH = 128;

        /// <summary>
        /// Min Max Info Length
        /// </summary>
        public const ushort MIN_MAX_INFO_LENGTH = 32;

        /// <summary>
        /// Max Max Info Length
        /// </summary>
        public const ushort MAX_MAX_INFO_LENGTH = 2030;

        /// <summary>
        /// Default Window Size
        /// </summary>
        public const ushort DEFAULT_WINDOW_SIZE = 1;

        /// <summary>
        /// Min Window Size
        /// </summary>
        public const ushort MIN_WINDOW_SIZE = 1;

        /// <summary>
        /// Max Window Size
        /// </summary>
        public const ushort MAX_WINDOW_SIZE = 7;             
    }
}
