// Stand-in for the Facebook SDK's result types (Facebook.Unity: IResult and its kinds, FacebookDelegate, HttpMethod, AccessToken).
using System;

namespace Facebook.Unity
{
	/// <summary>
	/// Callback delegates, HTTP verbs and result interfaces; one internal class implements all four
	/// result kinds, and AccessToken keeps a static current token.
	/// </summary>
	public delegate void FacebookDelegate<T>(T result) where T : IResult;
	public delegate void InitDelegate();
	public delegate void HideUnityDelegate(bool isUnityShown);

	public enum HttpMethod
	{
		GET,
		POST,
		DELETE
	}

	public interface IResult
	{
		string Error { get; }
		string RawResult { get; }
		bool Cancelled { get; }
	}

	public interface IGraphResult : IResult
	{
	}

	public interface ILoginResult : IResult
	{
	}

	public interface IAppRequestResult : IResult
	{
	}

	public interface IShareResult : IResult
	{
	}

	internal sealed class FBResult : IGraphResult, ILoginResult, IAppRequestResult, IShareResult
	{
		public string Error { get; set; }
		public string RawResult { get; set; }
		// Nothing cancels here: the stand-in's dialogs have no cancel button.
		public bool Cancelled { get; }
	}

	public class AccessToken
	{
		public AccessToken(string tokenString, string userId, DateTime expirationTime)
		{
			TokenString = tokenString;
			UserId = userId;
			ExpirationTime = expirationTime;
		}

		public static AccessToken CurrentAccessToken { get; internal set; }

		public string TokenString { get; private set; }
		public string UserId { get; private set; }
		public DateTime ExpirationTime { get; private set; }
	}
}
