/*
 * Decides whether an array of X.509 certificate structures is acceptable for a target Uri,
 * answering with a bool.
 */
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Security;
using System;

namespace Org.BouncyCastle.Crypto.Tls
{
	public interface ICertificateVerifyer
	{
		bool IsValid(Uri targetUri, X509CertificateStructure[] certs);
	}
}
