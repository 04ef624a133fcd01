namespace Org.BouncyCastle.Utilities.IO.Pem
{
    /// <summary>
    /// Base interface for a PEM object generator.
    /// </summary>
	public interface PemObjectGenerator
	{
        /// <summary>
        /// Generate a PEM object.
        /// </summary>
        /// <returns>A PemObject containing the encoding of the PEM object.</returns>
		PemObject Generate();
	}
}
