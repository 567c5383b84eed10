namespace SelraNix
{
    /// <summary>
    ///   Options for converting a string to a DateTime.
    /// </summary>
    [System.Flags]
    public enum DateTimeConvertOptions
    {
        /// <summary>
        /// No option
        /// </summary>
        None = 0x00,
        /// <summary>
        /// Ignore Hundredths
        /// </summary>
        IgnoreHundredths = 0x01,
        /// <summary>
        /// Ignore Hundredths If Any
        /// </summary>
        IgnoreHundredthsIfAny = 0x02,
        /// <summary>
        /// Ignore Seconds
        /// </summary>
        IgnoreSeconds = 0x04,
        /// <summary>
        /// Ignore Seconds If Any
        /// </summary>
        IgnoreSecondsIfAny = 0x08,
        /// <summary>
        /// Use the local deviation
        /// </summary>
        UseLocalDeviation = 0x10000
    }
}
