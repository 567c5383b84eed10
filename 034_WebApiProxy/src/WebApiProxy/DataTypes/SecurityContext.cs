/*
 * Carries the security settings for one client association, as returned by the context provider.
 * Only the DataMember properties travel on the wire: client id, authentication level, policy,
 * server system title, password, CtoS and key set. The remaining properties are fixed values,
 * values derived from ClientId or AuthenticationLevel, or runtime state set locally. KeyEntry and
 * KeySet supply concrete types for the key interfaces so the serializer can rebuild KeySet.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text;
using SelraNix;
using Add.Security.Dlms.ClientApplicationLayer;

namespace Add.SIMS.WebApi
{
    /// <summary>
    /// Holds one key value together with its separate encrypt and decrypt frame counters.
    /// </summary>
    public class KeyEntry : IKeyEntry
    {
        public SecurityKeyInfo KeyInfo { get; set; }

        public IEnumerable<byte> Value { get; set; }

        public UInt32 EncryptFrameCounter { get; set; }

        public UInt32 DecryptFrameCounter { get; set; }
    }

    /// <summary>
    /// Keys are indexed by their SecurityKeyInfo, so there is at most one entry per key info.
    /// </summary>
    public class KeySet : Dictionary<SecurityKeyInfo, IKeyEntry>, IKeySet
    {
    }

    /// <summary>
    /// The KnownType entries let the serializer accept KeySet and KeyEntry where the IKeySet and
    /// IKeyEntry interfaces are declared.
    /// </summary>
    [DataContract(
        Namespace = "http://tempuri.org/"
    )]
    [KnownType(typeof (KeySet))]
    [KnownType(typeof (KeyEntry))]
    public class SecurityContext : ISecurityContext
    {
        /// <summary>
        /// DataContractSerializer does not run constructors, so these defaults apply only to
        /// instances built in code. A deserialized context gets KeySet from the XML, and
        /// SecuritySuite, which is not a DataMember, keeps its enum default.
        /// </summary>
        public SecurityContext()
        {
            // create from scratch
            KeySet = new KeySet();
            SecuritySuite = SecuritySuiteId.AesGcm128;
        }

        [DataMember]
        public byte ClientId { get; set; }

        /// <summary>
        /// Maps ClientId to a fixed instance number. For example, 0x01 gives 3, 0x10 gives 1, 120
        /// gives 77, and any unlisted id also gives 1.
        /// </summary>
        public byte AssociationInstanceNumber
        {
            get
            {
                switch (ClientId)
                {
                    case 0x01:
                        return 3;
                    case 0x02:
                        return 2;
                    case 0x03:
                        return 4;
                    case 0x04:
                        return 5;
                    case 0x10:
                        return 1;
                    case 0x66:
                        return 78;
                    case 120:
                        return 77;
                    default:
                        return 1;
                }
            }
        }

        [DataMember]
        public AuthenticationLevel AuthenticationLevel { get; set; }

        public SecuritySuiteId SecuritySuite { get; set; }

        [DataMember]
        public SecurityPolicy SecurityPolicy { get; set; }

        public UInt16 ClientMaxReceivePduSize
        {
            get { return 500; }
        }

        public CosemInitiateConformanceFlags ProposedConformance
        {
            get { return (CosemInitiateConformanceFlags) 32287; }
        }

        /// <summary>
        /// Yields a single true for the five listed levels and an empty sequence for any other
        /// level.
        /// </summary>
        public IEnumerable<bool> SenderAcseRequirements
        {
            get
            {
                if ((AuthenticationLevel == AuthenticationLevel.ClientPreEstablished)
                    || (AuthenticationLevel == AuthenticationLevel.ClientLowLevelSecurity)
                    || (AuthenticationLevel == AuthenticationLevel.ManufacturerFlowControl)
                    || (AuthenticationLevel == AuthenticationLevel.Hls5DirectPskAuthentication)
                    || (AuthenticationLevel == AuthenticationLevel.ClientHighLevelSecurity))
                {
                    return new[] {true};
                }
                return new bool[0];
            }
        }

        /// <summary>
        /// ClientSystemTitle is not a DataMember, so a deserialized context has it unset until it
        /// is assigned locally.
        /// </summary>
        public IEnumerable<byte> ClientSystemTitle { get; set; }

        [DataMember]
        public IEnumerable<byte> ServerSystemTitle { get; set; }

        [DataMember]
        public String Password { get; set; }

        public CosemInitiateResponseApdu DlmsContext { get; set; }

        public CosemOpenResponseApdu ApplicationContext { get; set; }

        /// <summary>
        /// Kept out of the contract directly; it travels through FormatedCtoS instead.
        /// </summary>
        [IgnoreDataMember]
        public Byte[] CtoS { get; set; }

        /// <summary>
        /// Serialized under the name CtoS. The getter decodes the bytes as UTF-8 text and the
        /// setter encodes the text back, and null is preserved in both directions.
        /// </summary>
        [DataMember(
            Name = "CtoS"
            )]
        public String FormatedCtoS
        {
            get
            {
                if (CtoS != null)
                {
                    return Encoding.UTF8.GetString(CtoS);
                }
                return null;
            }
            set { CtoS = value == null ? null : Encoding.UTF8.GetBytes(value); }
        }

        [DataMember]
        public IKeySet KeySet { get; set; }

        public List<byte> AarqInitiateRequestEncoded { get; set; }

        public IEcDsaEngine EngineEcDsa { get; set; }

        public void CheckIntegrity()
        {
        }

        /// <summary>
        /// Callers always get NotSupportedException.
        /// </summary>
        public void NewDedicatedKeyIfNeed()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Shared serializer, created once, for SecurityContext XML.
        /// </summary>
        public static DataContractSerializer Serializer = new DataContractSerializer(typeof(SecurityContext));
    }
}
