/*
 * Holds the settings the web API client reads: the base URI that each request path is appended to,
 * whether a client certificate is sent, and the store and serial number that locate it. The
 * Category and Description attributes group and label the properties for editors that read
 * ComponentModel attributes.
 */
using System;
using System.ComponentModel;
using System.Security.Cryptography.X509Certificates;

namespace Add.SIMS.WebApi.Client
{
    [Serializable]
    public class Configuration
    {
        [Category("Connection")]
        [Description("Base Uri")]
        public string BaseUri { get; set; }

        [Category("Connection")]
        [Description("Enable/Disable mutual authentication. If enabled client certificate " +
          "properties should be set too")]
        public bool IsMutualAuthenticationEnabled { get; set; }

        [Category("Client Certificate")]
        [Description("Certificates store name for client certificate")]
        public StoreName ClientCertificateStoreName { get; set; }

        [Category("Client Certificate")]
        [Description("Certificates store location for client certificate")]
        public StoreLocation ClientCertificateStoreLocation { get; set; }

        /// <summary>
        /// The certificate is matched with X509FindType.FindBySerialNumber, only valid certificates
        /// qualify, and the first match is used.
        /// </summary>
        [Category("Client Certificate")]
        [Description("Client certificate serial number")]
        public string ClientCertificateSerialNumber { get; set; }
    }
}
