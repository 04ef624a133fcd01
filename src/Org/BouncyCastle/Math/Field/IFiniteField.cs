namespace Org.BouncyCastle.Math.Field
{
    /**
     * Interface for the representation of finite fields
     */
    public interface IFiniteField
    {
        /**
         * Return the characteristic of this field.
         *
         * @return the field characteristic
         */
        BigInteger Characteristic
        {
            get;
        }

        /**
         * Return the dimension of representation of this field. E.g. 1 for Fp
         * @return the dimension
         */ 
        int Dimension
        {
            // Dimension is 1 for prime fields. A binary field GF(2^m) has Characteristic 2 and
            // Dimension m.
            get;
        }
    }
}
