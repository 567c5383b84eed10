namespace Add.Security
{
    using System.Security.Cryptography;

    /// <summary>
    /// Crypto transform of an authenticated cipher mode, giving the authentication tag of what it encrypted
    /// </summary>
    public interface IAuthenticatedCryptoTransform : ICryptoTransform
    {
        /// <summary>
        /// Authentication tag, once the final block has been transformed
        /// </summary>
        byte[] GetTag();
    }
}
