/*
 * Contract for an elliptic-curve key pair with its public-key certificate, tagged by certificate
 * entity and type, able to sign messages and verify signatures.
 */
using SelraNix;

namespace Add.Security.Dlms.ClientApplicationLayer
{
    public interface IAsymmetricKeysPair
    {
        byte[] ECPrivateKey { get; }
        byte[] PubKeyCertificate { get; }

        CertificateEntity CertificatEntity { get; }
        CertificateType CertificatType { get; }

        bool HasCertificateTypeEntity(CertificateEntity certEntity, CertificateType certType);
        bool VerifySignature(byte[] message, byte[] signature);
        byte[] SignMessage(byte[] message, bool isDerSequenceEncoded);
    }
}
