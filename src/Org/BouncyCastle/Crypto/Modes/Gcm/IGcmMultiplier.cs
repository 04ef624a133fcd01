/*
 * A GCM helper that receives H in Init; MultiplyH returns nothing, so its result can only come
 * back through x.
 */
namespace Org.BouncyCastle.Crypto.Modes.Gcm
{
    public interface IGcmMultiplier
    {
        void Init(byte[] H);

        void MultiplyH(byte[] x);
    }
}
