/*
 * ASN.1 octet string parser that exposes its content as a Stream and converts through
 * IAsn1Convertible.
 */
using System.IO;

namespace Org.BouncyCastle.Asn1
{
	public interface Asn1OctetStringParser
		: IAsn1Convertible
	{
		Stream GetOctetStream();
	}
}
