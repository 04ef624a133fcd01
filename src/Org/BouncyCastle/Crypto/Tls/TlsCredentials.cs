namespace Org.BouncyCastle.Crypto.Tls
{
	/// <remarks>
	/// Base interface for the credentials to be used by a TLS peer. 
	/// </remarks>
	public interface TlsCredentials
	{
		/// <summary>
		/// The certificate chain that this peer presents to the other side.
		/// </summary>
		Certificate Certificate { get; }
	}
}
