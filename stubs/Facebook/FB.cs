// Stand-in for the Facebook SDK's FB (Facebook.Unity): a sign-in service that is not reachable here, unless a test or the host set FB.StandInUser.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Facebook.Unity
{
	public static class FB
	{
		public const string NotAvailableError = "Facebook is not available";
		private static readonly HashSet<string> granted = new HashSet<string>();
		private static int lastId;

		public sealed record User(string Id, string Name);
		public sealed record AppRequestCall(string Message, IReadOnlyList<string> To, string Data, string Title);
		public sealed record FeedShareCall(string ToId, Uri Link, string LinkName, string LinkCaption, string LinkDescription, Uri Picture, string MediaSource);

		/// <summary>
		/// The account sign-in answers for; null (the default) means Facebook cannot be reached. Set by tests or the host only.
		/// </summary>
		public static User StandInUser { get; set; }

		/// <summary>
		/// The signed-in user's friends who play the game ("me/friends") and who do not ("me/invitable_friends"); set by tests only.
		/// </summary>
		public static List<User> StandInFriends { get; } = new List<User>();
		public static List<User> StandInInvitableFriends { get; } = new List<User>();

		public static AppRequestCall LastAppRequest { get; private set; }
		public static FeedShareCall LastFeedShare { get; private set; }

		public static string AppId { get; private set; } = string.Empty;
		public static bool IsInitialized { get; private set; }

		public static bool IsLoggedIn
		{
			get { return AccessToken.CurrentAccessToken != null && AccessToken.CurrentAccessToken.ExpirationTime > DateTime.UtcNow; }
		}

		public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null, string authResponse = null)
		{
			IsInitialized = true;
			if (onInitComplete != null)
			{
				PluginFrameQueue.Post(() => onInitComplete());
			}
		}

		public static void Init(string appId, InitDelegate onInitComplete = null)
		{
			AppId = appId ?? string.Empty;
			Init(onInitComplete);
		}

		public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
		{
			LogIn(permissions, callback);
		}

		public static void LogInWithPublishPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
		{
			LogIn(permissions, callback);
		}

		public static void LogOut()
		{
			AccessToken.CurrentAccessToken = null;
			granted.Clear();
		}

		public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, IDictionary<string, string> formData = null)
		{
			Answer(callback, Graph(query));
		}

		public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback, WWWForm formData)
		{
			Answer(callback, Graph(query));
		}

		public static void AppRequest(string message, IEnumerable<string> to = null, IEnumerable<object> filters = null, IEnumerable<string> excludeIds = null,
			int? maxRecipients = null, string data = "", string title = "", FacebookDelegate<IAppRequestResult> callback = null)
		{
			var recipients = to != null ? to.ToList() : new List<string>();
			LastAppRequest = new AppRequestCall(message, recipients, data, title);
			var result = Unavailable();
			if (IsLoggedIn)
			{
				var id = (++lastId).ToString();
				result = new FBResult { RequestID = id, RawResult = new JObject { ["request"] = id, ["to"] = new JArray(recipients) }.ToString(Formatting.None) };
			}
			Answer(callback, result);
		}

		public static void FeedShare(string toId = "", Uri link = null, string linkName = "", string linkCaption = "", string linkDescription = "",
			Uri picture = null, string mediaSource = "", FacebookDelegate<IShareResult> callback = null)
		{
			LastFeedShare = new FeedShareCall(toId, link, linkName, linkCaption, linkDescription, picture, mediaSource);
			var result = Unavailable();
			if (IsLoggedIn)
			{
				var id = string.Format("{0}_{1}", AccessToken.CurrentAccessToken.UserId, ++lastId);
				result = new FBResult { PostId = id, RawResult = new JObject { ["id"] = id }.ToString(Formatting.None) };
			}
			Answer(callback, result);
		}

		private static void LogIn(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
		{
			var user = StandInUser;
			var result = Unavailable();
			if (user != null)
			{
				if (AccessToken.CurrentAccessToken == null || AccessToken.CurrentAccessToken.UserId != user.Id)
				{
					granted.Clear();
				}
				granted.Add("public_profile");
				granted.UnionWith(permissions ?? Enumerable.Empty<string>());
				// The token names its account before the ':', so the game server stand-in can tell whose it is (the real server asks Facebook).
				var token = new AccessToken(user.Id + ":" + Guid.NewGuid().ToString("N"), user.Id, DateTime.UtcNow.AddDays(60), granted.ToList());
				AccessToken.CurrentAccessToken = token;
				result = new FBResult
				{
					AccessToken = token,
					RawResult = new JObject
					{
						["user_id"] = token.UserId,
						["access_token"] = token.TokenString,
						["granted_permissions"] = new JArray(granted),
						["expiration_timestamp"] = new DateTimeOffset(token.ExpirationTime).ToUnixTimeSeconds().ToString()
					}.ToString(Formatting.None)
				};
			}
			Answer(callback, result);
		}

		/// <summary>
		/// "me" answers the signed-in user's requested fields (id, name, picture, permissions; id and name by default);
		/// "me/photos" and an uploaded photo answer as above; every other path answers an empty data list.
		/// </summary>
		private static FBResult Graph(string query)
		{
			if (StandInUser == null)
			{
				return Unavailable();
			}
			if (!IsLoggedIn)
			{
				const string message = "An active access token must be used to query information about the current user.";
				return new FBResult
				{
					Error = message,
					RawResult = new JObject { ["error"] = new JObject { ["message"] = message, ["type"] = "OAuthException", ["code"] = 2500 } }.ToString(Formatting.None)
				};
			}
			query = query ?? string.Empty;
			var mark = query.IndexOf('?');
			var path = (mark >= 0 ? query.Substring(0, mark) : query).Trim('/');
			var answer = new JObject();
			var ids = Parameter(mark >= 0 ? query.Substring(mark + 1) : string.Empty, "ids");
			if (path.Length == 0 && ids != null)
			{
				// Profiles by id: each known account under its id.
				foreach (var known in StandInFriends.Append(StandInUser).Where(u => ids.Split(',').Contains(u.Id)))
				{
					answer[known.Id] = Profile(known);
				}
				return new FBResult { RawResult = answer.ToString(Formatting.None) };
			}
			if (path == "me/photos" || path.StartsWith("photo-", StringComparison.Ordinal))
			{
				// An uploaded photo gets an id; the photo by that id answers its one image.
				return new FBResult { RawResult = (path == "me/photos" ? new JObject { ["id"] = "photo-" + (++lastId) }
					: new JObject { ["images"] = new JArray(new JObject { ["width"] = 512, ["source"] = "https://graph.facebook.com/" + path + ".png" }) }).ToString(Formatting.None) };
			}
			if (path != "me")
			{
				var friends = path == "me/friends" ? StandInFriends : path == "me/invitable_friends" ? StandInInvitableFriends : new List<User>();
				answer["data"] = new JArray(friends.Select(Profile));
				return new FBResult { RawResult = answer.ToString(Formatting.None) };
			}
			var user = StandInUser;
			foreach (var field in Fields(mark >= 0 ? query.Substring(mark + 1) : string.Empty))
			{
				switch (field)
				{
					case "id":
						answer["id"] = user.Id;
						break;
					case "name":
						answer["name"] = user.Name;
						break;
					case "picture":
						answer["picture"] = new JObject { ["data"] = new JObject { ["url"] = string.Format("https://graph.facebook.com/{0}/picture", user.Id), ["is_silhouette"] = true } };
						break;
					case "permissions":
						answer["permissions"] = new JObject { ["data"] = new JArray(granted.Select(p => new JObject { ["permission"] = p, ["status"] = "granted" })) };
						break;
				}
			}
			return new FBResult { RawResult = answer.ToString(Formatting.None) };
		}

		private static JObject Profile(User user)
		{
			return new JObject { ["id"] = user.Id, ["name"] = user.Name, ["picture"] = new JObject { ["data"] = new JObject { ["url"] = string.Format("https://graph.facebook.com/{0}/picture", user.Id) } } };
		}

		private static string Parameter(string parameters, string name)
		{
			return parameters.Split('&').Where(p => p.StartsWith(name + "=", StringComparison.Ordinal)).Select(p => Uri.UnescapeDataString(p.Substring(name.Length + 1))).FirstOrDefault();
		}

		/// <summary>
		/// Top-level names of the "fields" parameter, e.g. "id,name,picture.fields(url)" gives id, name, picture.
		/// </summary>
		private static IEnumerable<string> Fields(string parameters)
		{
			var fields = Parameter(parameters, "fields");
			if (fields == null)
			{
				return new[] { "id", "name" };
			}
			var names = new List<string>();
			var depth = 0;
			var start = 0;
			for (var i = 0; i <= fields.Length; i++)
			{
				var c = i < fields.Length ? fields[i] : ',';
				if (c == '(' || c == '{')
				{
					depth++;
				}
				else if (c == ')' || c == '}')
				{
					depth--;
				}
				else if (c == ',' && depth == 0)
				{
					var part = fields.Substring(start, i - start);
					var end = part.IndexOfAny(new[] { '.', '(', '{' });
					names.Add((end >= 0 ? part.Substring(0, end) : part).Trim());
					start = i + 1;
				}
			}
			return names;
		}

		private static FBResult Unavailable()
		{
			return new FBResult { Error = NotAvailableError };
		}

		private static void Answer<T>(FacebookDelegate<T> callback, FBResult result) where T : IResult
		{
			if (callback != null)
			{
				PluginFrameQueue.Post(() => callback((T)(IResult)result));
			}
		}
	}
}
