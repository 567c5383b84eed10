using Add.Security.Dlms.ClientApplicationLayer;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using SelraNix;

namespace SoldeMex.RequestManager
{
    /// <summary>
    /// Security context
    /// </summary>
    public class SecurityContext : ISecurityContext
    {
        /// <summary>
        /// Default system title
        /// </summary>
        public static byte[] DEFAULT_SYSTEM_TITLE = new byte[8];

        private readonly byte _clientId;
        /// <summary>
        /// Security suite
        /// </summary>
        public SecuritySuiteId _securitySuite;
        /// <summary>
        /// Both titles start as the same static eight-byte array. The setters store a fresh copy
        /// rather than writing into that array.
        /// </summary>
        private byte[] _clientSystemTitle = DEFAULT_SYSTEM_TITLE;
        private byte[] _serverSystemTitle = DEFAULT_SYSTEM_TITLE;
        /// <summary>
        /// Fixed at 500 for every context, and no setter changes it.
        /// </summary>
        private readonly ushort _clientMaxReceivePduSize = 500;

        /// <summary>
        /// Security context
        /// </summary>
        /// <param name="clientId">Client id</param>
        /// <param name="authenticationLevel">Authentication level</param>
        /// <param name="securityPolicy">Security policy</param>
        /// <param name="keySet">Key set</param>
        /// <param name="secSuiteId">Security suite</param>
        public SecurityContext(byte clientId, AuthenticationLevel authenticationLevel, SecurityPolicy securityPolicy, IKeySet keySet, SecuritySuiteId secSuiteId = default(SecuritySuiteId))
        {
            // When secSuiteId is omitted, it is default(SecuritySuiteId).
            _securitySuite = secSuiteId;
            _clientId = clientId;
            AuthenticationLevel = authenticationLevel;
            SecurityPolicy = securityPolicy;
            // The key set is kept by reference, not copied, so later changes by the caller are
            // visible here.
            KeySet = keySet;
            // Each context gets its own eight-byte random challenge when it is constructed.
            CtoS = NewChallenge(8);
        }

        /// <summary>
        /// Fills the buffer from the cryptographic random generator. Length must be non-negative;
        /// zero returns an empty array.
        /// </summary>
        private static byte[] NewChallenge(int length)
        {
            var challenge = new byte[length];
            using (var rng = new RNGCryptoServiceProvider())
            {
                rng.GetBytes(challenge);
            }
            return challenge;
        }

        /// <summary>
        /// Security context
        /// </summary>
        /// <param name="clientId">Client id</param>
        public SecurityContext(byte clientId) : this(clientId, AuthenticationLevel.None, SecurityPolicy.Nothing, new KeySet())
        {
        }
        #region ISecurityContext Members

        /// <summary>
        /// Client ID
        /// </summary>
        public byte ClientId { get { return _clientId; } }

        /// <summary>
        /// Association Instance Number
        /// </summary>
        public byte AssociationInstanceNumber
        {
            get
            {
                // Fixed map from client id to association instance. Example: client 0x10 gives 1
                // and client 1 gives 3. Any id not listed falls back to 1.
                switch (_clientId)
                {
                    case 1: return 3;
                    case 2: return 2;
                    case 3: return 4;
                    case 4: return 5;
                    case 0x10: return 1;
                    case 0x20: return 2;
                    case 0x30: return 3;
                    case 0x40: return 4;
                    case 0x50: return 5;
                    case 0x60: return 6;
                    case 0x66: return 78;
                    case 0x78: return 77;
                    default: return 1;
                }
            }
        }

        /// <summary>
        /// Authentication level
        /// </summary>
        public AuthenticationLevel AuthenticationLevel { get; set; }

        /// <summary>
        /// Security suite
        /// </summary>
        public SecuritySuiteId SecuritySuite { get { return _securitySuite; } }

        /// <summary>
        /// Security policy
        /// </summary>
        public SecurityPolicy SecurityPolicy { get; set; }

        /// <summary>
        /// Encoded initiate request (aarq)
        /// </summary>
        public List<byte> AarqInitiateRequestEncoded { get; set; }

        /// <summary>
        /// Client max Pdu size
        /// </summary>
        public ushort ClientMaxReceivePduSize { get { return _clientMaxReceivePduSize; } }

        /// <summary>
        /// Conformance block
        /// </summary>
        public CosemInitiateConformanceFlags ProposedConformance
        {
            get
            {
                // The same conformance bit set is returned whatever the authentication level or
                // policy.
                return (CosemInitiateConformanceFlags)0x207E1F;
            }

        }

        /// <summary>
        /// Senter ACSE Requirements
        /// </summary>
        public IEnumerable<bool> SenderAcseRequirements
        {
            get
            {
                // Yields a single true element for the listed authentication levels. Every other
                // level, including None, yields an empty sequence.
                if ((AuthenticationLevel == AuthenticationLevel.lls) || (AuthenticationLevel == AuthenticationLevel.locallyStrongAES) || AuthenticationLevel == AuthenticationLevel.clientManagementAES ||
                    AuthenticationLevel == AuthenticationLevel.highAES128 || AuthenticationLevel == AuthenticationLevel.highAES256 ||
                    AuthenticationLevel == AuthenticationLevel.dlmsAssociationAES || (AuthenticationLevel == AuthenticationLevel.bTransfer))
                    return new[] { true };
                return new bool[] { };
            }
        }

        /// <summary>
        /// Client system title
        /// </summary>
        public IEnumerable<byte> ClientSystemTitle
        {
            get { return _clientSystemTitle; }
            // ToArray copies the sequence, so the caller's source can change without affecting
            // this title. A null value throws ArgumentNullException.
            set { _clientSystemTitle = value.ToArray(); }
        }

        /// <summary>
        /// Server system title
        /// </summary>
        public IEnumerable<byte> ServerSystemTitle
        {
            get { return _serverSystemTitle; }
            set { _serverSystemTitle = value.ToArray(); }
        }

        /// <summary>
        /// Pasword
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// Challenge (CtoS)
        /// </summary>
        public byte[] CtoS { get; set; }

        /// <summary>
        /// DLMS Context
        /// </summary>
        public CosemInitiateResponseApdu DlmsContext { get; set; }

        /// <summary>
        /// Accepted application context
        /// </summary>
        public CosemOpenResponseApdu ApplicationContext { get; set; }

        /// <summary>
        /// Key set
        /// </summary>
        public IKeySet KeySet { get; set; }

        /// <summary>
        /// Security engine
        /// </summary>
        public IEcDsaEngine EngineEcDsa { get; set; }

        /// <summary>
        /// Check integrity
        /// </summary>
        public void CheckIntegrity()
        {
        }

        /// <summary>
        /// New dedicated key if security context has it.
        /// </summary>
        public void NewDedicatedKeyIfNeed()
        {
            throw new NotSupportedException();
        }
        #endregion
    }
}
