namespace Org.BouncyCastle.Math.EC.Endo
{
	/**
     * Implementors of this interface represent endomorphism that allow us to implement an efficient scalar
     * multiplication algorithm.
     * <p>
     * See, for example, Gallant, Lambert, Vanstone "Faster Point Multiplication on Elliptic Curves with Efficient Endomorphisms".
     * </p>
     */
	public interface GlvEndomorphism : ECEndomorphism
	{
		/// <summary>
		/// Splits k into shorter scalars, so k times P becomes a sum of shorter multiplications.
		/// </summary>
		BigInteger[] DecomposeScalar(BigInteger k);
	}
}
