namespace Org.BouncyCastle.Crypto
{
    /// <remarks>
    /// The interface that a public/private key pair generator should conform to.
    /// </remarks>
	public interface IAsymmetricCipherKeyPairGenerator
    {
        /// <summary>Intialise the key pair generator.</summary>
        void Init(KeyGenerationParameters parameters);

        /// <summary>Return an AsymmetricCipherKeyPair containing the generated keys.</summary>
        /// <returns>an AsymmetricCipherKeyPair containing the generated keys.</returns>
        AsymmetricCipherKeyPair GenerateKeyPair();
    }
}
