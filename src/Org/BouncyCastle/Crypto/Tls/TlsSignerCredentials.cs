namespace Org.BouncyCastle.Crypto.Tls
{
	/// <summary>An extension to TlsCredentials to support sigature generation (and verification).</summary>
    public interface TlsSignerCredentials
		: TlsCredentials
    {
		/// <returns>a signature over the first 36 bytes of hash.</returns>
		/// <exception cref="IOException"></exception>
        byte[] GenerateCertificateSignature(byte[] hash);

		/// <summary>
		/// The signature and hash algorithm pair that this signer uses to produce signatures.
		/// </summary>
		SignatureAndHashAlgorithm SignatureAndHashAlgorithm { get; }
    }
}
