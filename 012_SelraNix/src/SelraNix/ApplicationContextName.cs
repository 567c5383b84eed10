namespace SelraNix
{
    /// <summary>
    /// Last arc of the application_context_name (object identifier 2.16.756.5.8.1.x)
    /// </summary>
    public static class ApplicationContextName
    {
        /// <summary>
        /// Logical name referencing, no ciphering
        /// </summary>
        public const uint LnNoCiphering = 1;
        /// <summary>
        /// Logical name referencing, with ciphering
        /// </summary>
        public const uint LnCiphered = 3;
    }
}
