namespace Org.BouncyCastle.Crypto
{
	/// <remarks> Signer with message recovery.</remarks>
	public interface ISignerWithRecovery : ISigner
	{
		 /// <summary>
        /// returns true if the signer has recovered the full message as 
        /// part of signature verification.
        /// 
        /// implementations that don't recover the full message might just be returning false and accumulating the 
        /// message in the update() methods, the caller will deal with this eventuality.
        /// </summary>
        bool HasFullMessage();


	    /// <summary>
	    /// returns a reference to what message was recovered (if any).
	    /// </summary>
	    /// <returns>The full/partial recovered message, or null.</returns>
	    byte[] GetRecoveredMessage();


	    /// <summary>
	    /// Call this before any other Update. It takes the message part held in the signature, and
	    /// later updates are treated as the rest of the message.
	    /// </summary>
	    void UpdateWithRecoveredMessage(byte[] signature);
	}
}
