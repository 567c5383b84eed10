/*
 * Contract for ECDSA services: fetch a key pair by certificate entity and type, verify a signature
 * with a DER X.509 certificate, and check a certificate against CA certificates.
 */
using SelraNix;
using Add.Security.Dlms.ClientApplicationLayer.Exceptions;

namespace Add.Security.Dlms.ClientApplicationLayer
{
    public interface IEcDsaEngine
    {
        IAsymmetricKeysPair GetAsymmKeyPair(CertificateEntity certEntity, CertificateType certType);
        bool VerifySignature(byte[] message, byte[] signature, byte[] derEncodedX509);
        bool VerifyCertificateByCaCerts(byte[] derEncodedX509);
    }
}
