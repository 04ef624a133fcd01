namespace Org.BouncyCastle.Asn1
{
	/// <summary>
	/// TagNo is the tag number of the tagged object.
	/// </summary>
	public interface Asn1TaggedObjectParser
		: IAsn1Convertible
	{
		int TagNo { get; }

		/// <summary>
		/// Return an object, possibly constructed, parser(s) from an implicitly or explicitly tagged object.
		/// </summary>
		/// <param name="tag">The tag number for this object.</param>
		/// <param name="isExplicit">If true the tagged object is marked as explicitly tagged.</param>
		/// <returns>An IAsn1Convertible based parser.</returns>
		/// <exception cref="IOException">If there is an issue parsing the object from the stream.</exception>
		IAsn1Convertible GetObjectParser(int tag, bool isExplicit);
	}
}
