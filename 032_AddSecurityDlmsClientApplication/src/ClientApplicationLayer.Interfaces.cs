using System;
using System.Collections.Generic;
using SelraNix;

namespace Add.Security.Dlms.ClientApplicationLayer
{
    #region Public enumerators

    /// <summary>
    /// Backed by a byte, and Global is 0, so default(SecurityKeyType) and any uninitialised field
    /// read as Global, not as missing. A cast from any byte above 1 gives a value that matches no
    /// named member.
    /// </summary>
    public enum SecurityKeyType : byte
    {
        Global = 0
        , Dedicated = 1
    }

    /// <summary>
    /// Backed by a byte and numbered from 1, so default(UseScope), a zero-filled field or a cast of
    /// 0 matches no named member. Treat 0 as unset, or check it with Enum.IsDefined, before
    /// switching on it.
    /// </summary>
    public enum UseScope : byte
    {
        /// <summary>
        /// The values are set explicitly, so new members can be added in any order. Changing an
        /// existing number changes what every stored or cast byte means.
        /// </summary>
        Unicast = 1
        , Broadcast = 2
        , Authentication = 3
    }

    #endregion

   #region Public interfaces -----------------------------------------------------------------------

    /// <summary>
    /// Abstraction of Key Set.
    /// </summary>
    public interface IKeySet
    {
        /// <summary>
        /// Gets the <see cref="IKeyEntry"/> with the specified keyInfo.
        /// </summary>
        /// <value>
        /// The <see cref="IKeyEntry"/>.
        /// </value>
        /// <param name="keyInfo">The key info.</param>
        IKeyEntry this[SecurityKeyInfo keyInfo] { get; }

        /// <summary>
        /// Determines whether this instance contains the key with keyInfo.
        /// </summary>
        /// <param name="keyInfo">The key info.</param>
        bool ContainsKey(SecurityKeyInfo keyInfo);
    }

    /// <summary>
    /// Each method takes a format string followed by its arguments, so placeholders in the format
    /// must match the args that are passed.
    /// </summary>
    public interface ILogger
    {
        void WriteInfo(string format, params object[] args);
        void WriteError(string format, params object[] args);
        /// <summary>
        /// The exception is passed apart from the message, so callers need not build its text into
        /// the format string.
        /// </summary>
        void WriteException(Exception exc, string format, params object[] args);
    }


    /// <summary>
    ///   Security info. 
    /// </summary>
    public interface ISecurityContext
    {
        /// <summary>
        /// Gets the client id.
        /// </summary>
        /// <value>
        /// The client id.
        /// </value>
        byte ClientId { get; }

        /// <summary>
        /// Gets the association instance number.
        /// </summary>
        /// <value>
        /// The association instance number.
        /// </value>
        byte AssociationInstanceNumber { get; }

        /// <summary>
        /// Gets the authentication level.
        /// </summary>
        /// <value>
        /// The authentication level.
        /// </value>
        AuthenticationLevel AuthenticationLevel { get; }

        /// <summary>
        /// Gets the security suite identifier.
        /// </summary>
        /// <value>
        /// The security suite identifier.
        /// </value>
        SecuritySuiteId SecuritySuite { get; }

        /// <summary>
        /// Gets the security policy.
        /// </summary>
        /// <value>
        /// The security policy.
        /// </value>
        SecurityPolicy SecurityPolicy { get; }

        /// <summary>
        /// Gets the client maximum receive PDU size.
        /// </summary>
        /// <value>
        /// The client maximum receive PDU size.
        /// </value>
        ushort ClientMaxReceivePduSize { get; }

        /// <summary>
        /// Gets the proposed conformance.
        /// </summary>
        /// <value>
        /// The proposed conformance.
        /// </value>
        CosemInitiateConformanceFlags ProposedConformance { get; }

        /// <summary>
        /// Gets the sender acse requirements.
        /// </summary>
        /// <value>
        /// The sender acse requirements.
        /// </value>
        IEnumerable<bool> SenderAcseRequirements { get; }


        /// <summary>
        /// Gets the client system title.
        /// </summary>
        /// <value>
        /// The client system title.
        /// </value>
        IEnumerable<byte> ClientSystemTitle { get; }

        /// <summary>
        /// Gets or sets the server system title.
        /// </summary>
        /// <value>
        /// The server system title.
        /// </value>
        IEnumerable<byte> ServerSystemTitle { get; set; }

        /// <summary>
        /// Gets the client password.
        /// </summary>
        /// <value>
        /// The password.
        /// </value>
        string Password { get; }

        /// <summary>
        /// Gets or sets the ECDsa engine.
        /// </summary>
        /// <value>
        /// The ECDsa engine.
        /// </value>
        IEcDsaEngine EngineEcDsa { get; set; }

        /// <summary>
        /// Gets or sets the DLMS context.
        /// </summary>
        /// <value>
        /// The DLMS context.
        /// </value>
        CosemInitiateResponseApdu DlmsContext { get; set; }

        /// <summary>
        /// Gets or sets the application context.
        /// </summary>
        /// <value>
        /// The application context.
        /// </value>
        CosemOpenResponseApdu ApplicationContext { get; set; }

        /// <summary>
        /// Gets or sets the client to server challenge.
        /// </summary>
        /// <value>
        /// The client to server challenge.
        /// </value>
        byte[] CtoS { get; set; }

        /// <summary>
        /// Gets the <see cref="IKeySet"/>.
        /// </summary>
        /// <value>
        /// The <see cref="IKeySet"/>.
        /// </value>
        IKeySet KeySet { get; }

        /// <summary>
        /// Gets or sets encoded initiate request of Aarq message.
        /// </summary>
        /// <value>
        /// The aarq init request encoded.
        /// </value>
        List<byte> AarqInitiateRequestEncoded { get; set; }


        void NewDedicatedKeyIfNeed();


    }


    #endregion
}
