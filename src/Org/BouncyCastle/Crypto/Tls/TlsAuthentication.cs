namespace Org.BouncyCastle.Crypto.Tls
{
	/// <remarks>Parameters and operations for performing server certificate signature verification.</remarks>
	public interface TlsAuthentication
	{
		/// <exception cref="IOException"/>
		void NotifyServerCertificate(Certificate serverCertificate);
		
		/// <summary>Return client credentials in response to server's certificate request.</summary>
		/// <remarks>
		/// If no client credentials are available, return null to continue the authentication
		/// without a client certificate. This conforms to RFC 4346 7.4.6.
		/// </remarks>
		/// <exception cref="IOException"/>
		TlsCredentials GetClientCredentials(TlsContext context, CertificateRequest certificateRequest);
	}
}
