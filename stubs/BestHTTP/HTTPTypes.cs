// Stand-in for BestHTTP's enums, delegate and static settings (HTTPMethods, HTTPRequestStates, OnRequestFinishedDelegate, HTTPManager).
namespace BestHTTP
{
	public enum HTTPMethods
	{
		Get,
		Head,
		Post,
		Put,
		Delete
	}

	public enum HTTPRequestStates
	{
		Initial,
		Queued,
		Processing,
		Finished,
		Error,
		Aborted,
		ConnectionTimedOut,
		TimedOut
	}

	public delegate void OnRequestFinishedDelegate(HTTPRequest originalRequest, HTTPResponse response);

	/// <summary>
	/// Process-wide settings; read when the first request is sent.
	/// </summary>
	public static class HTTPManager
	{
		public static int MaxConnectionPerServer { get; set; } = 4;
		public static bool KeepAliveDefaultValue { get; set; } = true;
		public static bool IsCookiesEnabled { get; set; } = true;
		public static bool IsCachingDisabled { get; set; }
	}
}

namespace BestHTTP.Authentication
{
	public enum AuthenticationTypes
	{
		Unknown,
		Basic,
		Digest
	}
}
