namespace SelraNix
{
    /// <summary>
    /// Defines the type of key for which this certificate can be used
    /// </summary>
    public enum CertificateType : byte
    {
        /// <summary>
        /// Digital signature key
        /// </summary>
        DigitalSignature = 0,
        /// <summary>
        /// Key agreement key
        /// </summary>
        KeyAgreement = 1,
        /// <summary>
        /// TLS key
        /// </summary>
        TLS = 2,
        /// <summary>
        /// Other key
        /// </summary>
        Other = 3,
        /// <summary>
        /// Digital signature key
        /// </summary>
        Digital = DigitalSignature
    }
}
