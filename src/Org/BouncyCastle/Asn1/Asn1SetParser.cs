/*
 * ASN.1 set parser with the same ReadObject shape as the sequence parser, but declared as a
 * separate type.
 */
namespace Org.BouncyCastle.Asn1
{
	public interface Asn1SetParser
		: IAsn1Convertible
	{
		IAsn1Convertible ReadObject();
	}
}
