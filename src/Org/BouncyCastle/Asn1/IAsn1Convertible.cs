/*
 * Lets a value hand back its Asn1Object form through one conversion call.
 */
namespace Org.BouncyCastle.Asn1
{
    public interface IAsn1Convertible
    {
        Asn1Object ToAsn1Object();
    }
}
