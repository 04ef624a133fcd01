/*
 * Maps one elliptic-curve point to another point through a single Map call.
 */
namespace Org.BouncyCastle.Math.EC
{
	public interface ECPointMap
	{
		ECPoint Map(ECPoint p);
	}
}
