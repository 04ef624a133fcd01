/*
 * Wraps an ISocialService and an IUserScoresService. It forwards login, profile, sharing and like
 * calls and re-raises the wrapped service's events. It also keeps local caches of friends with and
 * without the app, plus one leaderboard cache per score name, each keyed by user id. Refreshes run
 * in callbacks: social users are matched with scored users by id, and UpdateCachedUsers then
 * rebuilds the cache in place, reusing existing CachedSocialUser wrappers. When either service is
 * missing or logged out, the target cache is emptied and onFinish receives null. The GUI subclass
 * adds a debug panel that shows login state and profile fields in a scroll view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityLibrary;
using UnityLibrary.Additions;
using UnityLibrary.Debuging;
using Facebook.Unity;
using UnityEngine;

namespace UnityLibrary.SocialService {

    /// <summary>
    /// Adds an immediate-mode debug view on top of the cache; the three fields persist between GUI
    /// calls, so the scroll position and size hint survive from frame to frame.
    /// </summary>
    public class GuiCachingSocialService : CachingSocialService, IGuiSocialService {

		#region IGuiDebug implementation
		/// <summary>
		/// Reported to the host layout through GuiSizeHint and recomputed on each draw.
		/// </summary>
		private Vector2 guiSizeHint = new Vector2(300, 20);
		private Vector2 scrollVector = Vector2.zero;
		private Vector2 viewportSize = Vector2.zero;

		public GuiCachingSocialService(ISocialService socialService, IUserScoresService userScoresService)
			: base(socialService, userScoresService) {
		}

		Vector2 IGuiDebug.GuiSizeHint {
			get { return guiSizeHint; }
		}

		/// <summary>
		/// Draws the titled box first and then the content below its header; viewportSize is stored
		/// before GuiWindowFunction reads it to size the scroll view.
		/// </summary>
		void IGuiDebug.UpdateGui(Rect viewport) {
			viewportSize = viewport.size;
			GUI.Box(viewport, "Facebook");
			GuiWindowFunction(viewport);
		}

		/// <summary>
		/// Builds one multi-line string and draws it as a single label, sizing the scroll area from
		/// the measured text.
		/// </summary>
		void GuiWindowFunction(Rect viewport) {
			Rect contentSize = new Rect();
			GUIContent content = new GUIContent();
			// Each line shows '---' while logged out, except the name line, which shows it
			// whenever Name is null or empty.
			content.text += string.Format("state = '{0}'", IsLoggedIn ? "LoggedIn" : "LoggedOut") + Environment.NewLine;
			content.text += string.Format("appId = '{0}'", IsLoggedIn ? FB.AppId : "---") + Environment.NewLine;
			content.text += string.Format("id = '{0}'", IsLoggedIn ? UserId : "---") + Environment.NewLine;
			content.text += string.Format("accessToken = '{0}'", IsLoggedIn ? AccessToken : "---") + Environment.NewLine;
			// DateTime.MinValue counts as no expiry and prints '---', as does being logged out.
			content.text += string.Format("accessTokenExpiresAt = {0}",
				(IsLoggedIn && Facebook.Unity.AccessToken.CurrentAccessToken.ExpirationTime != DateTime.MinValue) ?
				Facebook.Unity.AccessToken.CurrentAccessToken.ExpirationTime.ToString("yyyy/MM/dd HH:mm:ss") : "---") + Environment.NewLine;
			content.text += string.Format("name = '{0}'", !String.IsNullOrEmpty(Name) ? Name : "---") + Environment.NewLine;
			content.text += string.Format("areFrindsPermitted = {0}", IsLoggedIn ? AreFrindsPermitted.ToString() : "---") + Environment.NewLine;
			content.text += string.Format("isSharingPermitted = {0}", IsLoggedIn ? IsSharingPermitted.ToString() : "---") + Environment.NewLine;

			// Measured with the label style, so the label rect and the scroll content match the
			// rendered text.
			int nWidth = Mathf.CeilToInt(GUI.skin.label.CalcSize(content).x);
			int nHeight = Mathf.CeilToInt(GUI.skin.label.CalcSize(content).y);

			contentSize.width = Mathf.Max(contentSize.width, nWidth);
			contentSize.height += Mathf.Max(contentSize.width, nHeight);
			// The hint never drops below 200 wide and 300 tall; for example, text measured at 150
			// by 140 still yields a hint of 200 by 300.
			guiSizeHint.x = Mathf.Max(200, contentSize.width);
			guiSizeHint.y = Mathf.Max(300, contentSize.height);

			// The scroll view starts 20 pixels down to clear the box title and is 20 pixels
			// shorter, so content taller than that area scrolls.
			scrollVector = GUI.BeginScrollView(new Rect(viewport.x, viewport.y + 20, viewportSize.x, viewportSize.y - 20), scrollVector, contentSize);

			// The shared skin's alignment is changed only for this label and restored afterwards,
			// so other GUI code keeps its own alignment.
			var style = GUI.skin.label.alignment;
			GUI.skin.label.alignment = TextAnchor.MiddleLeft;
			float guiTextContentY = 0;
			GUI.Label(new Rect(0, guiTextContentY, nWidth, nHeight), content.text);
			GUI.skin.label.alignment = style;

			GUI.EndScrollView();
		}
		#endregion

	}

    /// <summary>
    /// Forwards ISocialService calls to the wrapped service behind null checks and owns the three
    /// user caches that the refresh methods rebuild.
    /// </summary>
    public class CachingSocialService : ICachingSocialService {
        /// <summary>
        /// A stable wrapper around an ISocialUser and its score map; the caches keep the same
        /// instance across refreshes, so listeners on Changed keep working while the source user
        /// object is replaced.
        /// </summary>
        private class CachedSocialUser : ISocialUser {
            /// <summary>
            /// Update attaches to the source user and takes its scores; a null source leaves the
            /// wrapper returning empty strings.
            /// </summary>
            public CachedSocialUser(ISocialUser socialUser) {
                Update(socialUser);
            }

            #region ISocialUser implementation
            public event Action<string> Changed;

            /// <summary>
            /// Reads through to the current source user on each access instead of storing a copy.
            /// </summary>
            string ISocialUser.Name {
                get { return socialUser != null ? socialUser.Name : string.Empty; }
            }
            string ISocialUser.IconUrl {
                get { return socialUser != null ? socialUser.IconUrl : string.Empty; }
            }

			public string UserId {
				get { return socialUser != null ? socialUser.UserId : string.Empty; }
			}


            #endregion

			#region IUser implementation
			IDictionary<string, string> IUser.Scores	{
				get {return scores;}
			}

			/// <summary>
			/// Parses the string score on first request and memoises it in cachedIntScores; the
			/// memo is cleared whenever the score map is replaced. Failed parses are not memoised,
			/// so they are retried. For example, "12" gives 12 with ok true, while "abc" or a
			/// missing name gives 0 with ok false.
			/// </summary>
			long IUser.GetIntScore(string name, out bool ok) {
				ok = false;
				string val = GetStringScore(name);
				if (string.IsNullOrEmpty(val)) {
					return 0;
				}
				if (cachedIntScores.ContainsKey(name)) {
					ok = true;
					return cachedIntScores[name];
				}

				long scoreValue;
				if (long.TryParse(val, out scoreValue)) {
					ok = true;
					cachedIntScores.Add(name, scoreValue);
					return scoreValue;
				}
				return 0;
			}
			#endregion

			#region Scores
			/// <summary>
			/// Returns null for a null score map, a null or empty name, or an absent key.
			/// </summary>
			public string GetStringScore(string name) {
				if (scores == null || string.IsNullOrEmpty(name)) {
                    return null;
				}

				string result;
				if (scores.TryGetValue(name, out result)) {
			        return result;
				}
				return null;
			}
			#endregion

            ~CachedSocialUser() {
                if (socialUser != null) {
                    socialUser.Changed -= Changed;
                }
                socialUser = null;
            }

            /// <summary>
            /// Accepts a new source only for the same user id; it returns false without touching
            /// state for null, the same instance or a different id. Otherwise it moves the Changed
            /// subscription to the new source, takes its scores, drops the parsed-score memos and
            /// raises Changed only if the name, icon or scores differ.
            /// </summary>
            public bool Update(ISocialUser socialUser) {
                if (socialUser == null || socialUser == this.socialUser) {
                    return false;
                }

                if (this.socialUser != null) {
                    if (this.socialUser.UserId != socialUser.UserId) {
                        return false;
                    }
                    this.socialUser.Changed -= EmitChanged;
                }

                // Must run before the source is replaced, because HasChanges compares against the
                // old user and the old scores.
                bool wasChanged = HasChanges(socialUser);

                socialUser.Changed += EmitChanged;
                this.socialUser = socialUser;

                // The parsed-score memos are derived from the old map, so they are cleared as soon
                // as the map is swapped.
                scores = socialUser.Scores;
				cachedIntScores.Clear();
				cachedUIntScores.Clear();

                // No event is sent for a user without an id, even when something changed.
                if (wasChanged && !string.IsNullOrEmpty(UserId)) {
                    EmitChanged(socialUser.UserId);
                }
                return wasChanged;
            }

			/// <summary>
			/// Replaces only the score map, for example with results from the scores service;
			/// Changed fires when the maps differ in count, keys or values.
			/// </summary>
			public bool UpdateScores(IDictionary<string, string> scores) {
				bool wasChanged = HasScoresChanges(scores);

				this.scores = scores;
				cachedIntScores.Clear();
				cachedUIntScores.Clear();

				if (wasChanged && !string.IsNullOrEmpty(UserId)) {
					EmitChanged(socialUser.UserId);
				}
				return wasChanged;
			}

            #region Additional methods
            private void EmitChanged(string userId) {
                EventSender.SendEvent(Changed, socialUser.UserId);
            }

            /// <summary>
            /// A first source, with no previous user, always counts as changed; otherwise name and
            /// icon are compared first, and scores only if those match.
            /// </summary>
            private bool HasChanges(ISocialUser socialUser) {
                if (socialUser == null || socialUser == this.socialUser) {
                    return false;
                }

                bool wasChanged = this.socialUser == null ||
                        this.socialUser.Name != socialUser.Name ||
                        this.socialUser.IconUrl != socialUser.IconUrl;

				if (!wasChanged) {
					wasChanged = HasScoresChanges(socialUser.Scores);
				}

                return wasChanged;
            }

            /// <summary>
            /// Null and empty maps count as equal: null against an empty map is no change, while
            /// null against a non-empty map is a change. Maps of equal count differ if any key is
            /// missing or any value differs; for example, {a:1} against {a:2} is a change.
            /// </summary>
            private bool HasScoresChanges(IDictionary<string, string> scores) {
				if (scores == null && this.scores == null) {
					return false;
				}
				if (scores == null && this.scores != null && this.scores.Any() ||
						scores != null && this.scores == null && scores.Any()) {
					return true;
				}
				if (scores != null && this.scores != null) {
					if (scores.Count != this.scores.Count) {
						return true;
					}
					return scores.Any(sn => !this.scores.ContainsKey(sn.Key) || this.scores[sn.Key] != sn.Value);
				}

				return false;
            }
            #endregion

			#region Additional fields
			private Dictionary<string, long> cachedIntScores = new Dictionary<string, long>();
			private Dictionary<string, ulong> cachedUIntScores = new Dictionary<string, ulong>();
			private ISocialUser socialUser;
			private IDictionary<string, string> scores;
			#endregion
		}

		#region ICachingSocialService implementation
		/// <summary>
		/// socialService is fixed at construction, while userScoresService can be swapped through
		/// the setter, which moves the login event handlers.
		/// </summary>
		private IUserScoresService userScoresService;
		private ISocialService socialService;
		public IUserScoresService UserScoresService {
			get { return userScoresService; }
			set { SetUserScoresService(value); }
		}

		#region Events
		public event Action FriendsWithAppChanged;
		public event Action FriendsWithoutAppChanged;
		public event Action<string> LeadersChanged;
		#endregion

		#region Collections
		/// <summary>
		/// Keyed by user id; each refresh rebuilds the contents of the same dictionary instance.
		/// </summary>
		private Dictionary<string, CachedSocialUser> friendsWithApp = new Dictionary<string, CachedSocialUser>();
		private Dictionary<string, CachedSocialUser> friendsWithoutApp = new Dictionary<string, CachedSocialUser>();
		/// <summary>
		/// One cache per score parameter name, created on the first UpdateLeaders for that name and
		/// never removed.
		/// </summary>
		private Dictionary<string, Dictionary<string, CachedSocialUser>> leaders = new Dictionary<string, Dictionary<string, CachedSocialUser>>();
		#endregion

		/// <summary>
		/// Builds a new outer dictionary on each read; the inner sequences are deferred views over
		/// the live caches.
		/// </summary>
		public IDictionary<string, IEnumerable<ISocialUser>> Leaders {
			get {
				return leaders
					.Select(p => new KeyValuePair<string, IEnumerable<ISocialUser>>(p.Key, p.Value.Values.Cast<ISocialUser>()))
					.ToDictionary(e => e.Key, e => e.Value);
			}
		}

		/// <summary>
		/// A deferred view over the cache, so later refreshes show through to anyone holding it.
		/// </summary>
		public IEnumerable<ISocialUser> FriendsWithApp {
			get { return friendsWithApp.Values.Cast<ISocialUser>(); }
		}

		public IEnumerable<ISocialUser> FriendsWithoutApp {
			get { return friendsWithoutApp.Values.Cast<ISocialUser>(); }
		}
		#endregion
		#region ISocialService implementation

		#region Events
		public event Action<bool> FocuseChanged;
		public event Action LoggedIn;
		public event Action LoggedOut;
		public event Action Changed;
		public event Action Initialized;
		#endregion

		#region Getters
		/// <summary>
		/// Each getter falls back to false or an empty string when no service is wrapped.
		/// </summary>
		public bool IsLoggedIn {
			get { return socialService != null && socialService.IsLoggedIn; }
		}

		public bool IsInitialized {
			get { return socialService != null && socialService.IsInitialized; }
		}

		public string Name {
			get { return socialService != null ? socialService.Name : string.Empty; }
		}

		public string IconUrl {
			get { return socialService != null ? socialService.IconUrl : string.Empty; }
		}

		public string UserId {
			get { return socialService != null ? socialService.UserId : string.Empty; }
		}

		public string AccessToken {
			get { return socialService != null ? socialService.AccessToken : string.Empty; }
		}

		public bool IsAccessTokenExpired {
			get { return socialService != null && socialService.IsAccessTokenExpired; }
		}


		#endregion

		#region Actions
		/// <summary>
		/// These actions do nothing without a wrapped service; their outcome arrives through the
		/// forwarded events.
		/// </summary>
		public void Login() {
			if (socialService == null) {
				return;
			}
			socialService.Login();
		}

		public void Logout() {
			if (socialService == null) {
				return;
			}
			socialService.Logout();
		}

		public void Init() {
			if (socialService == null) {
				return;
			}
			socialService.Init();
		}

		public void UpdateProfile()	{
			if (socialService == null) {
				return;
			}
			socialService.UpdateProfile();
		}
		#endregion


		#endregion

		#region Constructor + Destructor
		/// <summary>
		/// Subscribes to all five events of the wrapped service so that they are re-raised from
		/// this object.
		/// </summary>
		public CachingSocialService(ISocialService socialService, IUserScoresService userScoresService)	{
			this.socialService = socialService;
			if (socialService != null) {
				socialService.FocuseChanged += EmitFocuseChanged;
				socialService.LoggedIn += EmitLoggedIn;
				socialService.LoggedOut += EmitLoggedOut;
				socialService.Changed += EmitChanged;
				socialService.Initialized += EmitInitialized;
			}
			SetUserScoresService(userScoresService);
		}

		/// <summary>
		/// Unhooks from both services when the wrapper is collected.
		/// </summary>
		~CachingSocialService()	{
			if (socialService != null) {
				socialService.FocuseChanged -= EmitFocuseChanged;
				socialService.LoggedIn -= EmitLoggedIn;
				socialService.LoggedOut -= EmitLoggedOut;
				socialService.Changed -= EmitChanged;
				socialService.Initialized -= EmitInitialized;
			}
			socialService = null;

			SetUserScoresService(null);
		}
		#endregion

		#region Methods
		private void EmitFocuseChanged(bool hasFocus) {
			EventSender.SendEvent(FocuseChanged, hasFocus);
		}

		private void EmitLoggedIn() {
			EventSender.SendEvent(LoggedIn);
		}

		private void EmitLoggedOut() {
			EventSender.SendEvent(LoggedOut);
		}

		private void EmitChanged() {
			EventSender.SendEvent(Changed);
		}

		private void EmitInitialized() {
			EventSender.SendEvent(Initialized);
		}

		/// <summary>
		/// Returns early when the same instance is passed, which prevents double subscription; both
		/// login and logout of the scores service map to one handler.
		/// </summary>
		private void SetUserScoresService(IUserScoresService userScoresService) {
			if (userScoresService == this.userScoresService) {
				return;
			}
			if (this.userScoresService != null) {
				this.userScoresService.LoggedIn -= OnUserScoresServiceLoginChanged;
				this.userScoresService.LoggedOut -= OnUserScoresServiceLoginChanged;
			}
			this.userScoresService = userScoresService;
			if (this.userScoresService != null) {
				this.userScoresService.LoggedIn += OnUserScoresServiceLoginChanged;
				this.userScoresService.LoggedOut += OnUserScoresServiceLoginChanged;
			}
		}

		/// <summary>
		/// A login change in the scores service is reported as Changed only while the social
		/// service is logged in.
		/// </summary>
		private void OnUserScoresServiceLoginChanged() {
			if (IsLoggedIn) {
				EmitChanged();
			}
		}
		#endregion


		/// <summary>
		/// Without a logged-in social service, onFinish gets null at once and the method returns
		/// false; otherwise the call and its return value pass straight through.
		/// </summary>
		public bool GetUsers(IEnumerable<string> usersIdList, int maxCount, Action<IEnumerable<ISocialUser>> onFinish) {
			if (socialService == null || !socialService.IsLoggedIn) {
				EventSender.SendEvent(onFinish, null);
				return false;
			}

			return socialService.GetUsers(usersIdList, maxCount, onFinish);
		}

		/// <summary>
		/// Refreshes one of the two friend caches. If either service is missing or logged out, it
		/// empties that cache, sends null to onFinish and returns false. Otherwise it returns true
		/// at once and finishes later in callbacks.
		/// </summary>
		public bool UpdateFriends(bool withInstalledApp, int maxCount, Action<IEnumerable<ISocialUser>> onFinish) {
			if (socialService == null || !socialService.IsLoggedIn) {
				if (withInstalledApp) {
					UpdateCachedUsers(ref friendsWithApp, null, null, null, FriendsWithAppChanged);
				} else {
					UpdateCachedUsers(ref friendsWithoutApp, null, null, null, FriendsWithoutAppChanged);
				}
				EventSender.SendEvent(onFinish, null);
				return false;
			}

			if (userScoresService == null || !userScoresService.IsLoggedIn) {
				Debug.LogWarning("CachingSocialService failed to load friends due to UserScoresService is null or not logged in");
				if (withInstalledApp) {
					UpdateCachedUsers(ref friendsWithApp, null, null, null, FriendsWithAppChanged);
				} else {
					UpdateCachedUsers(ref friendsWithoutApp, null, null, null, FriendsWithoutAppChanged);
				}
				EventSender.SendEvent(onFinish, null);
				return false;
			}

			// Friends with the app are kept only if the scores service returns them, while friends
			// without the app skip the score lookup entirely.
			socialService.GetFriends(withInstalledApp, maxCount, (IEnumerable<ISocialUser> socialUsers) => {
				if (withInstalledApp) {
					// The ids of the fetched friends are sent to the scores service, and
					// UpdateCachedUsers keeps only the users it returns.
					userScoresService.GetUsers(
						socialUsers != null ? socialUsers.Select(l => l.UserId).ToList() : null,
						(IEnumerable<IUser> scoredUsers) => {
							List<ISocialUser> list = new List<ISocialUser>();
							if (socialUsers != null) {
								list.AddRange(socialUsers);
							}
							// If the scores service returns null or no users, null is passed as
							// the social list, so the cache is emptied.
							UpdateCachedUsers(
								ref friendsWithApp,
								scoredUsers != null && scoredUsers.Any() ? list : null,
								scoredUsers != null ? scoredUsers.ToList() : null,
								onFinish,
								withInstalledApp ? FriendsWithAppChanged : FriendsWithoutAppChanged);
						},
						(string e) => {
							Debug.LogWarning(string.Format("CachingSocialService failed to load leaders due to UserScoresService error: '{0}'", e));
							// UpdateCachedUsers receives no onFinish here, so null is sent to
							// onFinish separately.
							UpdateCachedUsers(ref friendsWithApp, null, null, null, withInstalledApp ? FriendsWithAppChanged : FriendsWithoutAppChanged);
							EventSender.SendEvent(onFinish, null);
						}
					);
				} else {
					UpdateCachedUsers(
						ref friendsWithoutApp,
						socialUsers,
						null,
						onFinish,
						withInstalledApp ? FriendsWithAppChanged : FriendsWithoutAppChanged);
				}
			});

			return true;
		}

		/// <summary>
		/// Returns the cache for one score name, creating and registering an empty one on first
		/// use; returns null for a null or empty name.
		/// </summary>
		private Dictionary<string, CachedSocialUser> ExtendLeaders(string scoreParameterName) {
			if (string.IsNullOrEmpty(scoreParameterName)) {
				return null;
			}

			Dictionary<string, CachedSocialUser> usersCache;
			if (leaders.TryGetValue(scoreParameterName, out usersCache)) {
				return usersCache;
			} 

			usersCache = new Dictionary<string, CachedSocialUser>();
			leaders.Add(scoreParameterName, usersCache);
			return usersCache;
		}

		/// <summary>
		/// Fetches leaders from the scores service first and then their profiles from the social
		/// service, capped at maxCount; the cache keeps only users found in both. It follows the
		/// same false and true return rules as UpdateFriends.
		/// </summary>
		public bool UpdateLeaders(string scoreParameterName, int maxCount, Action<IEnumerable<ISocialUser>> onFinish)	{
			// This local shadows the leaders field and holds only the cache for this score name,
			// so a refresh replaces that name's entries alone.
			var leaders = ExtendLeaders(scoreParameterName);
			if (socialService == null || !socialService.IsLoggedIn) {
				UpdateCachedUsers(ref leaders, null, null, null, () => EventSender.SendEvent(LeadersChanged, scoreParameterName));
				EventSender.SendEvent(onFinish, null);
				return false;
			}

			if (userScoresService == null || !userScoresService.IsLoggedIn) {
				Debug.LogWarning("CachingSocialService failed to load leaders due to UserScoresService is null or not logged in");
				UpdateCachedUsers(ref leaders, null, null, null, () => EventSender.SendEvent(LeadersChanged, scoreParameterName));
				EventSender.SendEvent(onFinish, null);
				return false;
			}

			userScoresService.GetLeders(
				socialService.UserId,
				scoreParameterName,
				(IEnumerable<IUser> scoredUsers) => {
					IEnumerable<IUser> m_scoredUsers = scoredUsers;
					socialService.GetUsers(
						m_scoredUsers != null ? m_scoredUsers.Select(l => l.UserId).ToList() : null,
						maxCount,
						(IEnumerable<ISocialUser> socialUsers) => {
							UpdateCachedUsers(
								ref leaders,
								socialUsers != null ? socialUsers.ToList() : null,
								m_scoredUsers != null ? m_scoredUsers.ToList() : null,
								onFinish,
								() => EventSender.SendEvent(LeadersChanged, scoreParameterName));
						}
					);
				},
				(string e) => {
					Debug.LogWarning(string.Format("CachingSocialService failed to load leaders due to UserScoresService error: '{0}'", e));
					UpdateCachedUsers(ref leaders, null, null, null, () => EventSender.SendEvent(LeadersChanged, scoreParameterName));
					EventSender.SendEvent(onFinish, null);
				}
			);
			return true;
		}

		/// <summary>
		/// Rebuilds cachedUsers from socialUsers. Null users are skipped, and when scoredUsers is
		/// given, only users whose id appears there are kept. Existing wrappers are reused and
		/// updated, new ones are created, and users missing from the new list drop out. Afterwards
		/// onFinish and onChanged fire, even if nothing changed.
		/// </summary>
		private void UpdateCachedUsers(
			ref Dictionary<string, CachedSocialUser> cachedUsers,
			IEnumerable<ISocialUser> socialUsers,
			IEnumerable<IUser> scoredUsers,
			Action<IEnumerable<ISocialUser>> onFinish,
			Action onChanged)	{
			Dictionary<string, CachedSocialUser> newUsersCache = new Dictionary<string, CachedSocialUser>();
			if (socialUsers != null) {
				foreach (ISocialUser u in socialUsers) {
					// For example, social users a, b and c with scored users a and c keep only a
					// and c; with scoredUsers null, all three are kept.
					if (u == null || scoredUsers != null && !scoredUsers.Any(su => su != null && su.UserId == u.UserId)) {
						continue;
					}

					CachedSocialUser user;
					if (cachedUsers.TryGetValue(u.UserId, out user)) {
						user.Update(u);
					} else {
						user = new CachedSocialUser(u);
					}
					// A repeated user id in socialUsers makes Add throw, because Dictionary.Add
					// rejects duplicate keys.
					newUsersCache.Add(u.UserId, user);

					if (scoredUsers == null) {
						continue;
					}
					// Each kept user takes the scores of the first scored user with the same id.
					IUser scoredUser = scoredUsers.FirstOrDefault(su => su != null && su.UserId == u.UserId);
					if (scoredUser != null) {
						user.UpdateScores(scoredUser.Scores);
					}
				}
			}

			// The new entries are copied back into the same dictionary instead of replacing it, so
			// views from FriendsWithApp, FriendsWithoutApp and Leaders see the new contents.
			cachedUsers.Clear();
			foreach (var user in newUsersCache) {
				cachedUsers.Add(user.Key, user.Value);
			}
			// onFinish receives a list copy, so later refreshes do not alter what it was given.
			EventSender.SendEvent(onFinish, cachedUsers.Values.Cast<ISocialUser>().ToList());
			EventSender.SendEvent(onChanged);
		}

		public IEnumerable<ISocialUser> InvitedFriends {
			get { return socialService != null ? socialService.InvitedFriends : null; }
		}

		public bool AreFrindsPermitted {
			get { return socialService != null && socialService.AreFrindsPermitted; }
		}

		public bool IsSharingPermitted {
			get { return socialService != null && socialService.IsSharingPermitted; }
		}

		/// <summary>
		/// Scores are usable only while both services exist and are logged in.
		/// </summary>
		public bool AreScoresAvailable {
			get { return socialService != null && userScoresService != null && socialService.IsLoggedIn && userScoresService.IsLoggedIn; }
		}

		/// <summary>
		/// InviteFriends, Share and Like report failure through onFinish (null or false) and return
		/// false when no service is wrapped; otherwise they pass through.
		/// </summary>
		public bool InviteFriends(IEnumerable<ISocialUser> friends, Action<IEnumerable<ISocialUser>> onFinish)	{
			if (socialService == null) {
				EventSender.SendEvent(onFinish, null);
				return false;
			}

			return socialService.InviteFriends(friends, onFinish);
		}

		public bool Share(Texture2D texture, string linkUrl, string textureName, string caption, string linkText, Action<bool> onFinish)	{
			if (socialService == null) {
				EventSender.SendEvent(onFinish, false);
				return false;
			}

			return socialService.Share(texture, linkUrl, textureName, caption, linkText, onFinish);
		}

		public bool Share(string pictureUrl, string linkUrl, string textureName, string caption, string linkText, Action<bool> onFinish)	{
			if (socialService == null) {
				EventSender.SendEvent(onFinish, false);
				return false;
			}

			return socialService.Share(pictureUrl, linkUrl, textureName, caption, linkText, onFinish);
		}

		public bool Like(string objectId, Action<bool> onFinish)		{
			if (socialService == null) {
				EventSender.SendEvent(onFinish, false);
				return false;
			}

			return socialService.Like(objectId, onFinish);
		}

	}

}
