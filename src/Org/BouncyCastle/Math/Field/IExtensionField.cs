namespace Org.BouncyCastle.Math.Field
{
	/// <summary>
	/// A field L over the subfield K. Characteristic equals that of Subfield, and L has |K|^Degree
	/// elements.
	/// </summary>
	public interface IExtensionField : IFiniteField
	{
		/**
	     * Returns the finite field that this extension is built upon.
	     * @return the finite field this extension is built upon.
	     */
		IFiniteField Subfield
		{
			get;
		}

		/**
		 * Returns the degree of this extension, i.e. <i>[L:K]</i>.
		 * @return the degree of this extension
		 */
		int Degree
		{
			get;
		}
	}
}
