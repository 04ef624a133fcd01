using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Utilities.Collections;
using System;

namespace Org.BouncyCastle.X509
{
	 /**
     * Carrier class for an X.509 v 3 certificate extension.
     */
	public interface IX509Extension
	{
		ISet GetCriticalExtensionOids();
		ISet GetNonCriticalExtensionOids();

		/// <exception cref="IOException"/>
		[Obsolete("Use version taking a DerObjectIdentifier instead")]
		Asn1OctetString GetExtensionValue(string oid);

		/// <summary>
		/// Returns the extension's encoded value as an octet string, or null when the certificate
		/// does not have that extension.
		/// </summary>
		Asn1OctetString GetExtensionValue(DerObjectIdentifier oid);
	}
}
