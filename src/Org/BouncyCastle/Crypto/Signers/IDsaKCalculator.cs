using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;

namespace Org.BouncyCastle.Crypto.Signers
{
    /**
    * Interface define calculators of candidate signature values for DSA type algorithms.
    */
    public interface IDsaKCalculator
    {
        /**
        * Return true if this calculator is deterministic, false otherwise.
        *
        * @return true if deterministic, otherwise false.
        */
        bool IsDeterministic { get; }

        /**
        * Non-deterministic initialiser.
        *
        * @param n the order of the DSA group.
        * @param random a source of randomness.
        */
        void Init(BigInteger n, SecureRandom random);

        /**
        * Deterministic initialiser.
        *
        * @param n the order of the DSA group.
        * @param d the DSA private value.
        * @param message the message being signed.
        */
        void Init(BigInteger n, BigInteger d, byte[] message);

        /**
        * Return the next candidate.
        *
        * @return the next candidate.
        */
        BigInteger NextK();
    }
}
