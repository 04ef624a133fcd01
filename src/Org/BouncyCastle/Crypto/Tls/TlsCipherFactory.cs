namespace Org.BouncyCastle.Crypto.Tls
{
    /// <summary>
    /// Base interface for a class that can create encryptor/decryptor instances to implement a particular cipher.
    /// </summary>
	public interface TlsCipherFactory
	{
        /// <summary>
        /// Builds the record cipher for the negotiated encryption algorithm code and MAC algorithm
        /// code.
        /// </summary>
        TlsCipher CreateCipher(TlsContext context, int encryptionAlgorithm, int macAlgorithm);
	}
}
