// Stand-in for the Facebook SDK's result types (Facebook.Unity: IResult and its kinds, FacebookDelegate, HttpMethod, AccessToken).
using System;
using System.Collections.Generic;

namespace Facebook.Unity
{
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
		AccessToken AccessToken { get; }
	}

	public interface IAppRequestResult : IResult
	{
		string RequestID { get; }
	}

	public interface IShareResult : IResult
	{
		string PostId { get; }
	}

	internal sealed class FBResult : IGraphResult, ILoginResult, IAppRequestResult, IShareResult
	{
		public string Error { get; set; }
		public string RawResult { get; set; }
		public bool Cancelled { get; set; }
		public AccessToken AccessToken { get; set; }
		public string RequestID { get; set; }
		public string PostId { get; set; }
	}

	public class AccessToken
	{
		public AccessToken(string tokenString, string userId, DateTime expirationTime, IEnumerable<string> permissions)
		{
			TokenString = tokenString;
			UserId = userId;
			ExpirationTime = expirationTime;
			Permissions = permissions;
		}

		public static AccessToken CurrentAccessToken { get; internal set; }

		public string TokenString { get; private set; }
		public string UserId { get; private set; }
		public DateTime ExpirationTime { get; private set; }
		public IEnumerable<string> Permissions { get; private set; }
	}
}
