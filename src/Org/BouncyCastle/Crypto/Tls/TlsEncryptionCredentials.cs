namespace Org.BouncyCastle.Crypto.Tls
{
	/// <summary>An extension to TlsCredentials to or RSA encryption.</summary>
	public interface TlsEncryptionCredentials
		:	TlsCredentials
	{
		/// <exception cref="IOException"></exception>
		byte[] DecryptPreMasterSecret(byte[] encryptedPreMasterSecret);		
	}
}
