// Stand-in for the Facebook SDK's FB (Facebook.Unity): the login dialog signs in the device's account; it, its friends and other profiles come from Facebook/users.json.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Facebook.Unity
{
	public static class FB
	{
		private static readonly HashSet<string> granted = new HashSet<string>();
		private static int lastId;

		private sealed record User(string Id, string Name);
		// The last request and feed dialogs, as the user would see them.
		public sealed record AppRequestCall(string Message, IReadOnlyList<string> To, string Title);
		public sealed record FeedShareCall(string LinkCaption, string LinkDescription, Uri Picture);

		/// <summary>
		/// The accounts the stand-in knows: the device's user and the permissions it granted the game earlier, the user's
		/// friends who play the game ("me/friends") and who do not ("me/invitable_friends"), and others looked up by id.
		/// </summary>
		private sealed class Accounts
		{
			public User User { get; set; }
			public List<string> Granted { get; set; } = new List<string>();
			public List<User> Friends { get; set; } = new List<User>();
			public List<User> InvitableFriends { get; set; } = new List<User>();
			public List<User> Others { get; set; } = new List<User>();
		}

		public static AppRequestCall LastAppRequest { get; private set; }
		public static FeedShareCall LastFeedShare { get; private set; }

		// No app id is set up here (the SDK reads it from its settings asset, which the project does not hold).
		public static string AppId { get; } = string.Empty;
		public static bool IsInitialized { get; private set; }

		public static bool IsLoggedIn
		{
			get { return AccessToken.CurrentAccessToken != null && AccessToken.CurrentAccessToken.ExpirationTime > DateTime.UtcNow; }
		}

		public static void Init(InitDelegate onInitComplete, HideUnityDelegate onHideUnity)
		{
			IsInitialized = true;
			PluginFrameQueue.Post(() => onInitComplete());
		}

		public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
		{
			LogIn(permissions, callback);
		}

		public static void LogInWithPublishPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
		{
			LogIn(permissions, callback);
		}

		public static void LogOut()
		{
			AccessToken.CurrentAccessToken = null;
			granted.Clear();
		}

		public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback, IDictionary<string, string> formData = null)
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
			LastAppRequest = new AppRequestCall(message, recipients, title);
			var result = NotSignedIn();
			if (IsLoggedIn)
			{
				result = new FBResult { RawResult = new JObject { ["request"] = (++lastId).ToString() }.ToString(Formatting.None) };
			}
			Answer(callback, result);
		}

		public static void FeedShare(string toId = "", Uri link = null, string linkName = "", string linkCaption = "", string linkDescription = "",
			Uri picture = null, string mediaSource = "", FacebookDelegate<IShareResult> callback = null)
		{
			LastFeedShare = new FeedShareCall(linkCaption, linkDescription, picture);
			var result = NotSignedIn();
			if (IsLoggedIn)
			{
				result = new FBResult { RawResult = new JObject { ["id"] = string.Format("{0}_{1}", AccessToken.CurrentAccessToken.UserId, ++lastId) }.ToString(Formatting.None) };
			}
			Answer(callback, result);
		}

		/// <summary>
		/// The login dialog: the device's account (the data file's "user") signs in with what it granted earlier and what was asked.
		/// </summary>
		private static void LogIn(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
		{
			var known = Known();
			var user = known.User;
			if (AccessToken.CurrentAccessToken == null || AccessToken.CurrentAccessToken.UserId != user.Id)
			{
				granted.Clear();
				granted.UnionWith(known.Granted);
			}
			granted.Add("public_profile");
			granted.UnionWith(permissions);
			// The token names its account before the ':', so the game server stand-in can tell whose it is (the real server asks Facebook).
			AccessToken.CurrentAccessToken = new AccessToken(user.Id + ":" + Guid.NewGuid().ToString("N"), user.Id, DateTime.UtcNow.AddDays(60));
			Answer(callback, new FBResult());
		}

		/// <summary>
		/// "me" answers the signed-in user's requested fields (id, name, picture, permissions; id and name by default);
		/// "me/friends" and "me/invitable_friends" the data file's lists, "?ids=" its accounts by id;
		/// "me/photos" and an uploaded photo answer as above; every other path answers an empty data list.
		/// </summary>
		private static FBResult Graph(string query)
		{
			if (!IsLoggedIn)
			{
				return NotSignedIn();
			}
			var known = Known();
			var mark = query.IndexOf('?');
			var path = (mark >= 0 ? query.Substring(0, mark) : query).Trim('/');
			var answer = new JObject();
			var ids = Parameter(mark >= 0 ? query.Substring(mark + 1) : string.Empty, "ids");
			if (path.Length == 0 && ids != null)
			{
				// Profiles by id: each known account under its id.
				foreach (var account in known.Friends.Concat(known.InvitableFriends).Concat(known.Others).Append(known.User).Where(u => ids.Split(',').Contains(u.Id)))
				{
					answer[account.Id] = Profile(account);
				}
				return new FBResult { RawResult = answer.ToString(Formatting.None) };
			}
			if (path == "me/photos" || path.StartsWith("photo-", StringComparison.Ordinal))
			{
				// An uploaded photo gets an id; the photo by that id answers its one image.
				return new FBResult { RawResult = (path == "me/photos" ? new JObject { ["id"] = "photo-" + (++lastId) }
					: new JObject { ["images"] = new JArray(new JObject { ["width"] = 512, ["source"] = Picture(path) }) }).ToString(Formatting.None) };
			}
			if (path != "me")
			{
				var friends = path == "me/friends" ? known.Friends : path == "me/invitable_friends" ? known.InvitableFriends : new List<User>();
				answer["data"] = new JArray(friends.Select(Profile));
				return new FBResult { RawResult = answer.ToString(Formatting.None) };
			}
			var user = known.User;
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
						answer["picture"] = new JObject { ["data"] = new JObject { ["url"] = Picture(user.Id) } };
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
			return new JObject { ["id"] = user.Id, ["name"] = user.Name, ["picture"] = new JObject { ["data"] = new JObject { ["url"] = Picture(user.Id) } } };
		}

		/// <summary>
		/// A picture on this machine: the game server stand-in's blank picture (BELNORIX_SERVER_URL), or none without that setting.
		/// </summary>
		private static string Picture(string id)
		{
			var server = Environment.GetEnvironmentVariable("BELNORIX_SERVER_URL");
			return string.IsNullOrEmpty(server) ? string.Empty : string.Format("{0}/facebook/{1}.png", server.TrimEnd('/'), Uri.EscapeDataString(id));
		}

		/// <summary>
		/// The data file, read at each call so a run can change it: env var FACEBOOK_USERS_PATH, else Facebook/users.json beside the program.
		/// </summary>
		private static Accounts Known()
		{
			var path = Environment.GetEnvironmentVariable("FACEBOOK_USERS_PATH");
			return JsonConvert.DeserializeObject<Accounts>(File.ReadAllText(!string.IsNullOrEmpty(path) ? path : Path.Combine(AppContext.BaseDirectory, "Facebook", "users.json")));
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

		private static FBResult NotSignedIn()
		{
			return new FBResult { Error = "not signed in" };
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
