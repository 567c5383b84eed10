namespace SelraNix
{
    /// <summary>
    /// Type of entity
    /// </summary>
    public enum CertificateEntity : byte
    {
        /// <summary>
        /// Server entity
        /// </summary>
        Server = 0,
        /// <summary>
        /// Client entity
        /// </summary>
        Client = 1,
        /// <summary>
        /// Certification-Authority entity
        /// </summary>
        CerificationAuthority = 2,
        /// <summary>
        /// Other entity
        /// </summary>
        Other = 3
    }
}
