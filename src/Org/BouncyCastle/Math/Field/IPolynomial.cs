namespace Org.BouncyCastle.Math.Field
{
	/// <summary>
	/// For x^163 + x^7 + x^6 + x^3 + 1, Degree is 163 and the exponents present are 0, 3, 6, 7 and
	/// 163.
	/// </summary>
	public interface IPolynomial
	{
        /**
         * Returns the Degree of this polynomial. The Degree is equal to the highest exponent with a nonzero coefficient.
         * @return the Degree of this polynomial
         */
        int Degree
		{
			get;
		}

		/**
             * Returns the array of exponents with non-zero coefficients.
             * @return the sorted array of exponents
             */
		int[] GetExponentsPresent();
	}
}
