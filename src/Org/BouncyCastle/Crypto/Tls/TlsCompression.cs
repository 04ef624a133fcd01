using System.IO;

namespace Org.BouncyCastle.Crypto.Tls
{
	/// <summary>Encapsulates a compression codec that can be negotiated for use in a TLS connection.</summary>
    public interface TlsCompression
    {
        /// <summary>
        /// Each method returns a wrapping stream; bytes written to it reach the given stream after
        /// being transformed.
        /// </summary>
        Stream Compress(Stream output);

        Stream Decompress(Stream output);
	}
}
