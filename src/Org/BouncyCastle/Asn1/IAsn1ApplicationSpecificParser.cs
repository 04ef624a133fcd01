namespace Org.BouncyCastle.Asn1
{
    /// <summary>
    /// A parser for an application-specific ASN.1 element; the parser itself also converts to an
    /// Asn1Object.
    /// </summary>
    public interface IAsn1ApplicationSpecificParser : IAsn1Convertible
    {
        /**
         * Read the next object.
         *
         * @return the object read.
         */
        IAsn1Convertible ReadObject();
    }
}
