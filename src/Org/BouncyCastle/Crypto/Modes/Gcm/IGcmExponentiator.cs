/*
 * A GCM helper whose Init takes a byte array x and whose ExponentiateX fills an output array for a
 * long power.
 */
namespace Org.BouncyCastle.Crypto.Modes.Gcm
{
    public interface IGcmExponentiator
    {
        void Init(byte[] x);

        void ExponentiateX(long pow, byte[] output);
    }
}
