/*
 * Supplies the TLS credentials to present when a server sends a certificate request.
 */
namespace Org.BouncyCastle.Crypto.Tls
{
	public interface IClientCredentialsProvider
	{
		TlsCredentials GetClientCredentials(TlsContext context, CertificateRequest certificateRequest);
	}
}
