namespace Org.BouncyCastle.Math.Field
{
	/// <summary>
	/// An extension field defined by its minimal polynomial; that polynomial's Degree equals this
	/// field's Degree.
	/// </summary>
	public interface IPolynomialExtensionField : IExtensionField
	{
		/**
         * Returns the minimal polynomial of this extension.
         * @return the minimal polynomial of this extension
         */
		IPolynomial MinimalPolynomial
		{
			get;
		}
	}
}
