using System;
using System.Collections.Generic;
using UnityEngine;
using UnityLibrary.Debuging;

namespace UnityLibrary.SocialService
{
	/// <summary>
	/// Sign-in state and profile of the player's social account.
	/// </summary>
	public interface ISocialBaseService
	{
		event Action<bool> FocuseChanged;
		event Action LoggedIn;
		event Action LoggedOut;
		event Action Changed;
		event Action Initialized;

		bool IsLoggedIn { get; }
		bool IsInitialized { get; }
		string Name { get; }
		string IconUrl { get; }
		string UserId { get; }
		string AccessToken { get; }
		bool IsAccessTokenExpired { get; }

		void Init();
		void Login();
		void Logout();
		void UpdateProfile();
	}

	/// <summary>
	/// The social network: users, friends, invitations and sharing. Each call reports through
	/// onFinish; false means it could not start.
	/// </summary>
	public interface ISocialService : ISocialBaseService
	{
		IEnumerable<ISocialUser> InvitedFriends { get; }
		bool AreFrindsPermitted { get; }
		bool IsSharingPermitted { get; }

		bool GetUsers(IEnumerable<string> usersIdList, int maxCount, Action<IEnumerable<ISocialUser>> onFinish);
		bool GetFriends(bool withInstalledApp, int maxCount, Action<IEnumerable<ISocialUser>> onFinish);
		bool InviteFriends(IEnumerable<ISocialUser> friends, Action<IEnumerable<ISocialUser>> onFinish);
		bool Share(Texture2D texture, string linkUrl, string textureName, string caption, string linkText, Action<bool> onFinish);
		bool Share(string pictureUrl, string linkUrl, string textureName, string caption, string linkText, Action<bool> onFinish);
		bool Like(string objectId, Action<bool> onFinish);
	}

	/// <summary>
	/// The game server's scores of users: leaders of a score, and scores of given users.
	/// </summary>
	public interface IUserScoresService
	{
		event Action LoggedIn;
		event Action LoggedOut;
		bool IsLoggedIn { get; }

		void GetLeders(string myUserId, string scoreParameterName, Action<IEnumerable<IUser>> onSuccess, Action<string> onError);
		void GetUsers(IEnumerable<string> usersIdList, Action<IEnumerable<IUser>> onSuccess, Action<string> onError);
	}

	/// <summary>
	/// The social service with cached friends and leaders (their scores from IUserScoresService).
	/// </summary>
	public interface ICachingSocialService : ISocialBaseService
	{
		event Action FriendsWithAppChanged;
		event Action FriendsWithoutAppChanged;
		event Action<string> LeadersChanged;

		IUserScoresService UserScoresService { get; set; }
		IDictionary<string, IEnumerable<ISocialUser>> Leaders { get; }
		IEnumerable<ISocialUser> FriendsWithApp { get; }
		IEnumerable<ISocialUser> FriendsWithoutApp { get; }
		IEnumerable<ISocialUser> InvitedFriends { get; }
		bool AreFrindsPermitted { get; }
		bool IsSharingPermitted { get; }
		bool AreScoresAvailable { get; }

		bool GetUsers(IEnumerable<string> usersIdList, int maxCount, Action<IEnumerable<ISocialUser>> onFinish);
		bool UpdateFriends(bool withInstalledApp, int maxCount, Action<IEnumerable<ISocialUser>> onFinish);
		bool UpdateLeaders(string scoreParameterName, int maxCount, Action<IEnumerable<ISocialUser>> onFinish);
		bool InviteFriends(IEnumerable<ISocialUser> friends, Action<IEnumerable<ISocialUser>> onFinish);
		bool Share(Texture2D texture, string linkUrl, string textureName, string caption, string linkText, Action<bool> onFinish);
		bool Share(string pictureUrl, string linkUrl, string textureName, string caption, string linkText, Action<bool> onFinish);
		bool Like(string objectId, Action<bool> onFinish);
	}

	/// <summary>
	/// The caching social service the game injects, with its debug panel.
	/// </summary>
	public interface IGuiSocialService : ICachingSocialService, IGuiDebug
	{
	}
}
