namespace Org.BouncyCastle.Crypto.Tls
{
    /// <summary>
    /// Parameters pertaining to a TLS connection.
    /// <para>A TlsServer implementation should only return instances constructed by TlsServer.ExportSessionParameters.</para>
    /// </summary>
	public interface TlsSession
	{
		/// <summary>
		/// Returns the saved parameters used to resume this session in a later handshake. Check
		/// IsResumable first, because Invalidate turns resumption off.
		/// </summary>
		SessionParameters ExportSessionParameters();

        /// <summary>
        /// Return the contents of the session_id field of the ServerHello message.
        /// </summary>
		byte[] SessionID { get; }

		/// <summary>
		/// Invalidates this session, preventing its resumption later.
		/// </summary>
		void Invalidate();

		/// <summary>
		/// Returns true if this session can be used for session resumption.
		/// </summary>
		bool IsResumable { get; }
	}
}
