using Org.BouncyCastle.Math;

namespace Org.BouncyCastle.Crypto
{
    /**
     * The base interface for implementations of the Digital Signature Algorithm.
     */
	public interface IDsa
    {
        /// <summary>The name of the algorithm this cipher implements.</summary>
        string AlgorithmName { get; }

		 /**
         * Initialise the signer for signing or verification.
         * 
         * @param forSigning
         *            true if for signing, false otherwise
         * @param param
         *            necessary parameters.
         */
		void Init(bool forSigning, ICipherParameters parameters);

        /**
         * sign the passed in message (usually the output of a hash function).
         *
         * @param message the message to be signed.
         * @return two big integers representing the r and s values respectively.
         */
        BigInteger[] GenerateSignature(byte[] message);

        /**
         * verify the message message against the signature values r and s.
         *
         * @param message the message that was supposed to have been signed.
         * @param r the r signature value.
         * @param s the s signature value.
         */
        bool VerifySignature(byte[] message, BigInteger r, BigInteger s);
    }
}
