/*
 * Lets an object produce an IMemoable copy of itself and later reset its state from another
 * IMemoable.
 */
namespace Org.BouncyCastle.Utilities
{
	public interface IMemoable
	{
		IMemoable Copy();

		void Reset(IMemoable other);
	}
}
