/*
 * Lets an ASN.1 string type return its content as a .NET string.
 */
namespace Org.BouncyCastle.Asn1
{
    public interface IAsn1String
    {
        string GetString();
    }
}
