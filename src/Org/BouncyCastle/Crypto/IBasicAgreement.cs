using Org.BouncyCastle.Math;

namespace Org.BouncyCastle.Crypto
{
    /**
     * interface for classes implementing the BC Diffie-Hellman basic
     * agreement.
     */
    public interface IBasicAgreement
    {
        /**
         * initialise the agreement engine.
         */
        void Init(
			ICipherParameters parameters);

        /**
         * return the field size for the agreement algorithm in bytes.
         */
        int GetFieldSize();

        /**
         * perform the agreement returning an opaque BigInteger
         * representing the shared secret.
         */
        BigInteger CalculateAgreement(
			ICipherParameters pubKey);
    }
}
