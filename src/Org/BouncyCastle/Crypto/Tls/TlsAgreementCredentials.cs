namespace Org.BouncyCastle.Crypto.Tls
{
    /// <summary>An extension to TlsCredentials to support DH and EC_DH based key exchange.</summary>
    public interface TlsAgreementCredentials
        :   TlsCredentials
    {
        /// <exception cref="IOException"></exception>
        byte[] GenerateAgreement(AsymmetricKeyParameter peerPublicKey);
    }
}
