/*
 * Drives a scrollable social list that shows friends who have the app, friends who can be invited,
 * or one of four leaderboards, all read from an injected social service. A Show method sets the
 * mode and asks the service for fresh data; the service's login and change events then lead to
 * UpdateView, which resizes a pool of row views to the current user list and fills the rows in
 * LightUpdateView. The friendViews dictionary links each row to its user and selection state, and
 * search, select-all, row clicks and the invite button all read and change that shared state.
 * Panel clip movements mark rows outside the visible area as clipped. Most handlers do nothing
 * while the game object is inactive, so a Show method must run before updates take effect.
 */
namespace BelnoRix.Gui
{
	using UnityEngine;
	using System.Collections;
	using System.Collections.Generic;
	using System.Linq;
	using UnityLibrary.Helpers.NGUI;
	using strange.extensions.command.impl;
	using strange.extensions.signal.impl;
	using System;
	using UnityLibrary.SocialService;
	using strange.extensions.mediation.impl;
	using UnityLibrary.Helpers;
	using UnityLibrary.Extensions;


	public class SocialFriendsView : View
	{
		[Inject]
		public IGuiSocialService SocialService { get; set; }


		[Inject]
		public IAnalyticsManager AnalyticsManager { get; set; }


		[SerializeField]
		private FriendView friendViewPrefab;


		[SerializeField]
		private UIGrid grid;


		[SerializeField]
		private UIScrollView scrollView;


		[SerializeField]
		private int enableScrollChildCount;


		[SerializeField]
		private GameObject loadingIndicator;


		[SerializeField]
		private UILabel statusLabel;


		[SerializeField]
		private EventButton inviteButton;


		[SerializeField]
		private UIToggle selectAllToggle;


		private UIButton selectAllTButton;


		[SerializeField]
		private EventButton loginButton;


		[SerializeField]
		private UIInput searchInput;


		[SerializeField]
		private EventButton clearSearchButton;


		[SerializeField]
		private List<GameObject> showOnAny = new List<GameObject>();


		[SerializeField]
		private List<GameObject> showOnLoggedIn = new List<GameObject>();


		[SerializeField]
		private string loggedOutStatusText = "Connect to Facebook now to compete against your friends";


		[SerializeField]
		private string friendsNotPermittedStatusTextTemplate = "Please change your Facebook permission settings for '{0}' to allow access to your Friend list";


		[SerializeField]
		private string emptyStatusTextTemplate = "We are unable to access your friends just now. Please try again soon";


		/// <summary>
		/// Key for this prefab's slot in the shared pool; set in Awake from the prefab and used
		/// again when freeing views and when clearing the pool on destroy.
		/// </summary>
		private int friendPrefabViewPrefabInstanceId;


		/// <summary>
		/// Static, so all instances of this view share one pool of row views, keyed by prefab
		/// instance id.
		/// </summary>
		private static ViewPool<FriendView, SocialFriendsView> friendPrefabViewPool = new ViewPool<FriendView, SocialFriendsView>();


		/// <summary>
		/// Set when login finishes before scores are ready, so the next change event with scores
		/// available fetches users rather than just redrawing.
		/// </summary>
		private bool updateUsersOnScoresAvailable;


		/// <summary>
		/// Caps passed to the service's friend and leader fetches in UpdateUsers.
		/// </summary>
		private int maxUserCount = 1000;


		private int maxLeaderCount = 100;


		public enum ViewMode
		{
			FriendsWithApp,
			FriendsWithoutApp,
			Leaders,
			WinLeaders,
			BingoLeaders,
			AWLeaders
		}


		private ViewMode viewMode = ViewMode.FriendsWithoutApp;


		private class UserViewInfo
		{
			public ISocialUser user;
			public bool isSelected;
		}


		/// <summary>
		/// Each row view maps to the user it shows and whether it is selected; an entry whose user
		/// is null is a hidden row, either not yet filled or filtered out by the search.
		/// </summary>
		private Dictionary<FriendView, UserViewInfo> friendViews = new Dictionary<FriendView, UserViewInfo>();


		/// <summary>
		/// Holds the last list from GetUsers; because that list is a deferred LINQ query, each
		/// Count or ElementAt call runs its sort or filter again against the service.
		/// </summary>
		private IEnumerable<ISocialUser> users;


		private string searchValue = string.Empty;


		private UIPanel scrollViewPanel;


		private Camera mCam;


		/// <summary>
		/// Screen-space corners of the scroll panel, filled in OnClipMoved and read by
		/// UpadateClipping to test each row.
		/// </summary>
		private Vector2[] screenCorners;


		/// <summary>
		/// World height per screen pixel along the panel's edge, converted into this view's local
		/// space; defaults to 1 until the first clip move.
		/// </summary>
		private float screenScale = 1.0f;


		/// <summary>
		/// Checks the serialized references and logs errors for missing ones, hooks the button and
		/// panel events, hides the showOnAny objects, and finds the camera for this layer, which
		/// the clip test uses.
		/// </summary>
		protected override void Awake()
		{
			base.Awake();

			if (this.Check("friendViewPrefab", this.friendViewPrefab != null, LogType.Error))
			{
				this.friendPrefabViewPrefabInstanceId = this.friendViewPrefab.GetInstanceID();
			}

			this.Check("grid", this.grid != null, LogType.Error);

			this.Check("scrollView", this.scrollView != null, LogType.Error);

			this.Check("loadingIndicator", this.loadingIndicator != null, LogType.Error);

			this.Check("statusLabel", this.statusLabel != null, LogType.Error);

			this.Check("showOnAny", this.showOnAny != null && !this.showOnAny.Any(o => o == null), LogType.Error);

			this.Check("loggedOutStatusText", !string.IsNullOrEmpty(this.loggedOutStatusText), LogType.Error);

			this.Check("friendsNotPermittedStatusTextTemplate", !string.IsNullOrEmpty(this.friendsNotPermittedStatusTextTemplate), LogType.Error);

			this.Check("emptyStatusTextTemplate", !string.IsNullOrEmpty(this.emptyStatusTextTemplate), LogType.Error);

			if (this.inviteButton != null)
			{
				this.inviteButton.Clicked += this.OnInviteButtonClicked;
			}

			if (this.selectAllToggle != null)
			{
				this.selectAllTButton = this.selectAllToggle.GetComponent<UIButton>();
			}

			if (this.clearSearchButton != null)
			{
				this.clearSearchButton.Clicked += this.ClearSearchValue;
			}

			if (this.Check("loginButton", this.loginButton != null, LogType.Error))
			{
				this.loginButton.Clicked += this.OnLoginButtonClicked;
			}

			if (this.Check("scrollView", this.scrollView != null, LogType.Error))
			{
				this.scrollViewPanel = (this.scrollView.panel == null ? this.scrollView.GetComponent<UIPanel>() : this.scrollView.panel);
				if (this.Check("scrollView.panel", this.scrollViewPanel != null, LogType.Error))
				{
					this.scrollViewPanel.ClipMoved += this.OnClipMoved;
				}
			}

			foreach (GameObject showGameObject in this.showOnAny)
			{
				GameObjectHelper.SetActive(showGameObject, false);
			}

			NGUIHelper.SetLabel(this.statusLabel, string.Empty);

			this.mCam = NGUITools.FindCameraForLayer(this.gameObject.layer);
			this.Check("UICamera", this.mCam != null, LogType.Error);
		}


		/// <summary>
		/// Subscribes to the service here rather than in Awake, after injection has filled
		/// SocialService; OnDestroy removes the same six handlers.
		/// </summary>
		protected override void Start()
		{
			base.Start();

			if (this.Check("SocialService", this.SocialService != null, LogType.Error))
			{
				this.SocialService.LoggedIn += this.OnSocialServiceLoginChanged;
				this.SocialService.LoggedOut += this.OnSocialServiceLoginChanged;
				this.SocialService.Changed += this.OnSocialServiceChanged;
				this.SocialService.LeadersChanged += this.OnSocialServiceChanged;
				this.SocialService.FriendsWithAppChanged += this.OnSocialServiceChanged;
				this.SocialService.FriendsWithoutAppChanged += this.OnSocialServiceChanged;
			}
		}


		protected override void OnDestroy()
		{
			if (this.SocialService != null)
			{
				this.SocialService.LoggedIn -= this.OnSocialServiceLoginChanged;
				this.SocialService.LoggedOut -= this.OnSocialServiceLoginChanged;
				this.SocialService.Changed -= this.OnSocialServiceChanged;
				this.SocialService.LeadersChanged -= this.OnSocialServiceChanged;
				this.SocialService.FriendsWithAppChanged -= this.OnSocialServiceChanged;
				this.SocialService.FriendsWithoutAppChanged -= this.OnSocialServiceChanged;

				if (this.scrollViewPanel != null)
				{
					this.scrollViewPanel.ClipMoved -= this.OnClipMoved;
				}
				this.scrollViewPanel = null;
			}

			if (this.inviteButton != null)
			{
				this.inviteButton.Clicked -= this.OnInviteButtonClicked;
			}

			if (this.loginButton != null)
			{
				this.loginButton.Clicked -= this.OnLoginButtonClicked;
			}

			if (this.clearSearchButton != null)
			{
				this.clearSearchButton.Clicked -= this.ClearSearchValue;
			}

			foreach (FriendView fv in this.friendViews.Keys)
			{
				if (fv != null)
				{
					fv.Clicked -= this.OnFriendViewClicked;
				}
			}
			this.friendViews.Clear();

			// Releases this prefab's pooled views from the static pool so they do not outlive this
			// view.
			SocialFriendsView.friendPrefabViewPool.ClearPool(this.friendPrefabViewPrefabInstanceId);

			base.OnDestroy();
		}


		/// <summary>
		/// Recomputes the panel's screen corners and the world-to-screen scale whenever the clip
		/// region scrolls, then updates which rows are clipped.
		/// </summary>
		private void OnClipMoved(UIPanel panel)
		{
			if (panel == null || this.mCam == null || !this.gameObject.activeSelf)
			{
				return;
			}

			if (this.screenCorners == null)
			{
				this.screenCorners = new Vector2[4];
			}
			Vector3[] sW = panel.worldCorners;
			for (int i = 0; i < 4; ++i)
			{
				this.screenCorners[i] = this.mCam.WorldToScreenPoint(sW[i]);
			}

			// Example: if the panel edge spans 2 world units and 400 screen pixels, the scale is 2
			// / 400 = 0.005; a zero pixel span falls back to 1 to avoid dividing by zero.
			this.screenScale = (this.screenCorners[1].y != this.screenCorners[0].y ? (sW[1].y - sW[0].y) / (this.screenCorners[1].y - this.screenCorners[0].y) : 1.0f);
			this.screenScale *= this.transform.InverseTransformVector(Vector3.up).y;

			this.UpadateClipping();
		}


		/// <summary>
		/// Marks a row clipped when its vertical extent lies fully below corner 0 or fully above
		/// corner 1 in screen y; rows with no view or no entry are skipped.
		/// </summary>
		private void UpadateClipping()
		{
			if (this.scrollViewPanel == null || this.mCam == null || this.screenCorners == null)
			{
				return;
			}

			foreach (KeyValuePair<FriendView, UserViewInfo> pair in this.friendViews)
			{
				if (pair.Key != null && pair.Value != null)
				{
					Vector3 sc = this.mCam.WorldToScreenPoint(pair.Key.transform.position);
					// Example: with corners at y 100 and 500 and a size of 30, a row centred at y
					// 80 reaches 110 and stays visible, while one at y 60 reaches only 90 and is
					// clipped.
					float size = (pair.Key.BoundsSize.y / 1.5f) * this.screenScale;

					if ((sc.y + size) < this.screenCorners[0].y
						|| (sc.y - size) > this.screenCorners[1].y)
					{
						pair.Key.IsClipped = true;
					}
					else
					{
						pair.Key.IsClipped = false;
					}
				}
			}
		}


		/// <summary>
		/// Reads the current text of the search field and applies it as the filter; does nothing
		/// when no field is assigned.
		/// </summary>
		public void UpdateSearchValueInput()
		{
			if (this.searchInput == null)
			{
				return;
			}

			this.OnSearchValueChanged(this.searchInput.value);
		}


		/// <summary>
		/// Search applies only in the invitable-friends mode; it clears every selection and the
		/// select-all toggle because the set of visible rows changes, then redraws rows without
		/// fetching again.
		/// </summary>
		public void OnSearchValueChanged(string value)
		{
			if (!this.gameObject.activeSelf)
			{
				return;
			}
			if (this.viewMode != ViewMode.FriendsWithoutApp)
			{
				return;
			}
			if (this.SocialService == null || !this.SocialService.IsInitialized)
			{
				return;
			}

			// Only leading spaces are removed here; IsSearched trims the trailing ones when it
			// compares.
			value = value.TrimStart(' ');
			this.searchValue = value;

			if (this.selectAllToggle != null)
			{
				this.selectAllToggle.Set(false);
			}
			foreach (KeyValuePair<FriendView, UserViewInfo> pair in this.friendViews)
			{
				if (pair.Value != null && pair.Value.user != null && pair.Value.isSelected)
				{
					pair.Value.isSelected = false;
					pair.Key.SetSelection(false);
				}
			}

			if (this.clearSearchButton != null)
			{
				this.clearSearchButton.IsEnabled = !string.IsNullOrEmpty(this.searchValue);
			}

			this.LightUpdateView();

			// Writes the trimmed value back so the field drops its leading spaces; the comparison
			// skips the write when the text already matches.
			if (this.searchInput != null && this.searchInput.value != value)
			{
				this.searchInput.value = value;
			}
		}


		public void ClearSearchValue()
		{
			this.OnSearchValueChanged(string.Empty);
		}


		/// <summary>
		/// Selects every visible row unless all of them are already selected, in which case it
		/// clears them all; rows with no user are ignored.
		/// </summary>
		public void InvertSellectAll()
		{
			if (!this.gameObject.activeSelf)
			{
				return;
			}

			if (this.viewMode == ViewMode.FriendsWithoutApp && this.selectAllToggle != null)
			{
				if (this.SocialService != null && this.SocialService.IsLoggedIn
					&& this.friendViews.Values.Any() && !this.friendViews.Values.All(i => i.user == null))
				{
					// Example: with three visible rows and two selected, selectAll is false, so
					// all three become selected and the invite button turns on.
					bool selectAll = this.friendViews.Values.Any() 
										&& this.friendViews.Values.All(i => i.user == null || i.isSelected);
					foreach (KeyValuePair<FriendView, UserViewInfo> pair in this.friendViews)
					{
						if (pair.Value != null && pair.Value.user != null)
						{
							pair.Value.isSelected = !selectAll;
							pair.Key.SetSelection(!selectAll);
						}
					}
					this.selectAllToggle.Set(!selectAll);

					if (this.inviteButton != null)
					{
						this.inviteButton.IsEnabled = !selectAll;
					}
				}
				else
				{
					// With nobody logged in or no visible rows, the toggle is forced off so it
					// cannot show a selection that does not exist.
					this.selectAllToggle.Set(false);
				}
			}
		}


		private void OnLoginButtonClicked()
		{
			if (!this.gameObject.activeSelf)
			{
				return;
			}
			if (this.SocialService == null || !this.SocialService.IsInitialized)
			{
				return;
			}

			if (!this.SocialService.IsLoggedIn)
			{
				this.SocialService.Login();
			}
		}

		
		/// <summary>
		/// Sends the selected visible users to the service as invitations.
		/// </summary>
		private void OnInviteButtonClicked()
		{
			if (!this.gameObject.activeSelf)
			{
				return;
			}

			if (this.viewMode == ViewMode.FriendsWithoutApp
				&& this.SocialService != null && this.SocialService.IsLoggedIn)
			{
				IEnumerable<UserViewInfo> invitations = this.friendViews.Values.Where(i => i.user != null && i.isSelected);
				if (invitations.Any())
				{
					// Captures the mode so the callback refreshes the status only if the user has
					// not switched tabs while the invite was pending.
					ViewMode v = this.viewMode;
					this.SocialService.InviteFriends(invitations.Select(i => i.user), (invitedUsers) =>
						{
							if (invitedUsers != null && invitedUsers.Any())
							{
								if (v == this.viewMode)
								{
									// Rechecks the status text, since invited friends are dropped
									// by GetUsers and the list may now count as empty.
									this.OnUsersUpdated(this.users);
								}

								this.TrackSharing(invitedUsers);
							}
						});
				}
			}
		}

		/// <summary>
		/// Reports the invited users' ids to analytics; null or empty input sends nothing.
		/// </summary>
		private void TrackSharing(IEnumerable<ISocialUser> friends)
		{
			if (this.AnalyticsManager == null || friends == null || !friends.Any())
			{
				return;
			}

			this.AnalyticsManager.TrackInviteFriendsEvent(friends.Select(f => f.UserId));
		}


		public void ShowFriendsWithApp()
		{
			this.ShowAs(ViewMode.FriendsWithApp);
		}


		public void ShowFriendsWithoutApp()
		{
			this.ShowAs(ViewMode.FriendsWithoutApp);
		}


		public void ShowLeaders()
		{
			this.ShowAs(ViewMode.Leaders);
		}


		public void ShowWinLeaders()
		{
			this.ShowAs(ViewMode.WinLeaders);
		}


		public void ShowBingoLeaders()
		{
			this.ShowAs(ViewMode.BingoLeaders);
		}


		public void ShowAWLeaders()
		{
			this.ShowAs(ViewMode.AWLeaders);
		}


		/// <summary>
		/// Activates the object first because UpdateUsers and UpdateView return early while it is
		/// inactive; then resets the pending-scores flag, empties the pool and the search, asks the
		/// service for fresh data and draws what is already cached.
		/// </summary>
		private void ShowAs(ViewMode viewMode)
		{
			this.gameObject.SetActive(true);

			this.viewMode = viewMode;

			this.updateUsersOnScoresAvailable = false;

			this.UpdatePool(0);

			this.searchValue = string.Empty;
			if (this.searchInput != null)
			{
				this.searchInput.value = string.Empty;
			}

			this.UpdateUsers(viewMode);

			this.UpdateView();
		}


		/// <summary>
		/// Stops any running coroutines, hides the object and the invite and select-all controls,
		/// and returns every row view to the pool.
		/// </summary>
		public void Hide()
		{
			this.StopAllCoroutines();

			this.gameObject.SetActive(false);

			this.inviteButton.SetActive(false);

			this.selectAllToggle.SetActive(false);
			if (this.selectAllToggle != null)
			{
				this.selectAllToggle.value = false;
			}

			this.ClearSearchValue();

			this.users = null;

			this.UpdatePool(0);
		}


		/// <summary>
		/// When logged out, shows the login text and button, hides the logged-in and list objects
		/// and empties the pool; the login button stays disabled until the service is initialized.
		/// </summary>
		private void UpdateLogin()
		{
			if (this.SocialService == null || !this.SocialService.IsLoggedIn)
			{
				GameObjectHelper.SetActive(this.loadingIndicator, false);
				NGUIHelper.SetLabel(this.statusLabel, this.loggedOutStatusText);

				this.loginButton.SetActive(true);
				if (this.loginButton != null)
				{
					this.loginButton.IsEnabled = this.SocialService != null && this.SocialService.IsInitialized;
				}

				foreach (GameObject showGameObject in this.showOnLoggedIn)
				{
					GameObjectHelper.SetActive(showGameObject, false);
				}

				foreach (GameObject showGameObject in this.showOnAny)
				{
					GameObjectHelper.SetActive(showGameObject, false);
				}

				this.UpdatePool(0);
			}
			else
			{
				this.loginButton.SetActive(false);

				foreach (GameObject showGameObject in this.showOnLoggedIn)
				{
					GameObjectHelper.SetActive(showGameObject, true);
				}
			}
		}


		/// <summary>
		/// Shows the loading indicator when nothing is cached yet, then requests a refresh from the
		/// service for the given mode.
		/// </summary>
		private void UpdateUsers(ViewMode viewMode)
		{
			if (!this.gameObject.activeSelf || this.SocialService == null)
			{
				return;
			}

			this.users = this.GetUsers(viewMode);

			if (this.users == null || !this.users.Any())
			{
				GameObjectHelper.SetActive(this.loadingIndicator, true);
				NGUIHelper.SetLabel(this.statusLabel, string.Empty);

				foreach (GameObject showGameObject in this.showOnAny)
				{
					GameObjectHelper.SetActive(showGameObject, false);
				}
			}
			else
			{
				GameObjectHelper.SetActive(this.loadingIndicator, false);
				NGUIHelper.SetLabel(this.statusLabel, string.Empty);

				foreach (GameObject showGameObject in this.showOnAny)
				{
					GameObjectHelper.SetActive(showGameObject, true);
				}
			}

			ViewMode v = viewMode;

			if (viewMode == ViewMode.FriendsWithApp || viewMode == ViewMode.FriendsWithoutApp)
			{
				// The first argument picks friends who have the app (true) or friends who do not
				// (false).
				this.SocialService.UpdateFriends(viewMode == ViewMode.FriendsWithApp, maxUserCount, (friends) =>
				{
					// A response that arrives after the mode has changed is dropped, so it cannot
					// overwrite another tab's status.
					if (v == this.viewMode)
					{
						this.OnUsersUpdated(friends);
					}
				});
			}
			else
			{
				this.SocialService.UpdateLeaders(this.GetScoreParameterNameFor(viewMode), maxLeaderCount, (leaders) =>
				{
					if (v == this.viewMode)
					{
						this.OnUsersUpdated(leaders);
					}
				});
			}			
		}


		/// <summary>
		/// Sets only the loading indicator, the status label and the showOnAny objects from the
		/// fetched list; the rows themselves are rebuilt by UpdateView, which reads the service
		/// again.
		/// </summary>
		private void OnUsersUpdated(IEnumerable<ISocialUser> users)
		{
			GameObjectHelper.SetActive(this.loadingIndicator, false);

			if ((users == null || !users.Any()) && (this.SocialService == null || !this.SocialService.IsLoggedIn))
			{
				NGUIHelper.SetLabel(this.statusLabel, this.loggedOutStatusText);

				foreach (GameObject showGameObject in this.showOnAny)
				{
					GameObjectHelper.SetActive(showGameObject, false);
				}
			}
			else if ((users == null || !users.Any())
				|| (this.SocialService != null && this.SocialService.IsLoggedIn
					&& this.viewMode == ViewMode.FriendsWithApp
					&& users.Count() == 1 && users.Any(u => u.UserId == this.SocialService.UserId))
				|| (this.viewMode == ViewMode.FriendsWithoutApp && this.SocialService.InvitedFriends != null
					&& this.SocialService.InvitedFriends.Any()
					&& users.All(u => this.SocialService.InvitedFriends.Contains(u))))
			{
				// For friend modes, a denied friends permission gets its own message, with the
				// product name inserted when the template holds {0}.
				if (viewMode == ViewMode.FriendsWithoutApp || viewMode == ViewMode.FriendsWithApp)
				{
					if (!this.SocialService.AreFrindsPermitted)
					{
						NGUIHelper.SetLabel(this.statusLabel, 
							this.friendsNotPermittedStatusTextTemplate.Contains("{0}") ? 
								string.Format(this.friendsNotPermittedStatusTextTemplate, Application.productName)
								: this.friendsNotPermittedStatusTextTemplate);
					}
					else
					{
						// Literal backslash-n sequences in the template and the product name
						// become real line breaks, but only when the template holds {0}.
						NGUIHelper.SetLabel(this.statusLabel, this.emptyStatusTextTemplate.Contains("{0}") ? 
											string.Format(this.emptyStatusTextTemplate.Replace("\\n", Environment.NewLine)
															, Application.productName.Replace("\\n", Environment.NewLine))
											: this.emptyStatusTextTemplate);
					}
				}
				else
				{
					NGUIHelper.SetLabel(this.statusLabel, this.emptyStatusTextTemplate.Contains("{0}") ? 
										string.Format(this.emptyStatusTextTemplate.Replace("\\n", Environment.NewLine)
														, Application.productName.Replace("\\n", Environment.NewLine))
										: this.emptyStatusTextTemplate);
				}

				// The list objects stay visible if the list still has entries, as in the case
				// where everyone has been invited.
				bool friendsExists = users != null && users.Any();
				foreach (GameObject showGameObject in this.showOnAny)
				{
					GameObjectHelper.SetActive(showGameObject, friendsExists);
				}
			}
			else
			{
				NGUIHelper.SetLabel(this.statusLabel, string.Empty);

				foreach (GameObject showGameObject in this.showOnAny)
				{
					GameObjectHelper.SetActive(showGameObject, true);
				}
			}
		}


		/// <summary>
		/// Maps each leaderboard mode to the score key the service uses; friend modes return null,
		/// and callers only pass leaderboard modes here.
		/// </summary>
		private string GetScoreParameterNameFor(ViewMode viewMode)
		{
			switch (viewMode)
			{
				case ViewMode.Leaders:
					return "level";
				case ViewMode.WinLeaders:
					return "winRatio";
				case ViewMode.BingoLeaders:
					return "bingoWins";
				case ViewMode.AWLeaders:
					return "atw";
				default:
					return null;
			}
		}


		/// <summary>
		/// Returns the cached list for a mode, or null when logged out or when the service has
		/// nothing for it.
		/// </summary>
		private IEnumerable<ISocialUser> GetUsers(ViewMode viewMode)
		{
			if (this.SocialService == null || !this.SocialService.IsLoggedIn)
			{
				return null;
			}

			switch (viewMode)
			{
				case ViewMode.FriendsWithApp:
					{
						IEnumerable<ISocialUser> friends = this.SocialService.FriendsWithApp;
						// A list holding only the local user counts as having no friends.
						if (friends != null && friends.Count() == 1 && friends.Any(u => u.UserId == this.SocialService.UserId))
						{
							return null;
						}
						// Sorts by "score" from high to low, then by "coins" for ties.
						return (friends == null ? null : 
									friends.OrderByDescending(su => { bool ok; return su.GetIntScore("score", out ok); })
											.ThenByDescending(sc => { bool ok; return sc.GetIntScore("coins", out ok); }));									
					}

				case ViewMode.FriendsWithoutApp:
					{
						IEnumerable<ISocialUser> invitedFriends = this.SocialService.InvitedFriends;
						IEnumerable<ISocialUser> friends = this.SocialService.FriendsWithoutApp;
						// Drops friends whose UserId matches an already invited friend; if either
						// list is null, the friend list is returned as it is.
						return (invitedFriends == null || friends == null ? 
								friends 
								: friends.Where(f => !invitedFriends.Any(u => string.Equals(f.UserId, u.UserId))));
					}

				default:
					{
						IEnumerable<ISocialUser> leaders;
						if (this.SocialService.Leaders.TryGetValue(this.GetScoreParameterNameFor(viewMode), out leaders))
						{
							return leaders;
						}

						return null;
					}
			}
		}


		/// <summary>
		/// Toggles the clicked row's selection; rows with no user ignore clicks. In the invitable
		/// mode it then enables the invite button if any row is selected and checks the select-all
		/// toggle only when every visible row is selected.
		/// </summary>
		private void OnFriendViewClicked(FriendView friendView)
		{
			if (friendView == null)
			{
				return;
			}

			UserViewInfo userView;
			if (this.friendViews.TryGetValue(friendView, out userView) && userView.user != null)
			{
				userView.isSelected = !userView.isSelected;
				friendView.SetSelection(userView.isSelected);

				if (this.viewMode == ViewMode.FriendsWithoutApp && this.inviteButton != null)
				{
					this.inviteButton.IsEnabled = this.friendViews.Values.Any(i => i.user != null && i.isSelected);
				}

				if (this.viewMode == ViewMode.FriendsWithoutApp && this.selectAllToggle != null)
				{
					this.selectAllToggle.value = this.friendViews.Values.Any()
						                         && this.friendViews.Values.All(i => i.user == null || i.isSelected);
				}
			}
		}


		/// <summary>
		/// Grows or shrinks friendViews to exactly count entries, taking views from the shared pool
		/// or returning them to it.
		/// </summary>
		private void UpdatePool(int count)
		{
			if (this.friendViewPrefab == null)
			{
				return;
			}

			bool repoHasChangedy = false;

			// Create elements
			while (this.friendViews.Count < count)
			{
				// New views are parented to the grid when one is assigned, and are hidden until
				// LightUpdateView gives them a user.
				FriendView friend = SocialFriendsView.friendPrefabViewPool.MallocView(this.friendViewPrefab, this, 
					                 (this.grid != null ? this.grid.transform : this.transform), true);
				friend.Clicked += this.OnFriendViewClicked;
				friend.Hide();
				this.friendViews.Add(friend, new UserViewInfo());
				repoHasChangedy = true;
			}

			// Remove extra
			for (int i = this.friendViews.Count - 1; i >= count; --i)
			{
				KeyValuePair<FriendView, UserViewInfo> pair = this.friendViews.ElementAt(i);
				pair.Key.Clicked -= this.OnFriendViewClicked;
				pair.Key.Hide();
				// Resets the entry before the view goes back to the pool so no selection or user
				// carries over.
				pair.Value.isSelected = false;
				pair.Value.user = null;

				SocialFriendsView.friendPrefabViewPool.FreeView(this.friendPrefabViewPrefabInstanceId, pair.Key);
				this.friendViews.Remove(pair.Key);
			}

			// Only growth forces a grid layout here; LightUpdateView repositions after it fills
			// the rows.
			if (repoHasChangedy)
			{
				this.Reposition(false);
			}
		}


		/// <summary>
		/// Lays out the grid and turns scrolling on only when the list is long enough; with reset
		/// set, it also moves the scroll view back to its start.
		/// </summary>
		private void Reposition(bool reset)
		{
			if (this.grid != null)
			{
				this.grid.Reposition();
			}
			if (this.scrollView != null)
			{
				this.scrollView.enabled = true;
				if (reset)
				{
					this.scrollView.ResetPosition();
				}

				// Example: with a threshold of 6 and four users, scrolling is disabled and the
				// scroll bar is hidden; a threshold of 0 or less always allows scrolling.
				bool scrollIt = this.enableScrollChildCount <= 0 
								|| (this.users != null 
					                && this.users.Count() >= this.enableScrollChildCount);
				this.scrollView.enabled = scrollIt;

				if (!scrollIt && this.scrollView.verticalScrollBar != null)
				{
					this.scrollView.verticalScrollBar.alpha = 0;
				}
			}
		}


		/// <summary>
		/// Waits the given seconds and then fetches users for the current mode, unless the view was
		/// hidden meanwhile.
		/// </summary>
		private IEnumerator DelayedUpdateUsers(float delay)
		{
			yield return new WaitForSeconds(delay);
			if (this.gameObject.activeSelf)
			{
				this.UpdateUsers(this.viewMode);
			}
		}


		/// <summary>
		/// Fetches users when a login was waiting for scores and they are now available; otherwise
		/// redraws from cached data.
		/// </summary>
		private void OnSocialServiceChanged()
		{
			// Try to filter irrelevant broadcasts
			if (this.SocialService == null || !this.gameObject.activeSelf)
			{
				return;
			}

			if (this.updateUsersOnScoresAvailable && this.SocialService.IsLoggedIn 
				&& this.SocialService.AreScoresAvailable)
			{
				this.updateUsersOnScoresAvailable = false;
				this.UpdateUsers(this.viewMode);
			}
			else
			{
				this.UpdateView();
			}
		}


		/// <summary>
		/// Matches the handler shape of events that pass a score parameter name; the name is not
		/// used.
		/// </summary>
		private void OnSocialServiceChanged(string scoreParameterName)
		{
			this.OnSocialServiceChanged();
		}


		/// <summary>
		/// Empties the pool on any login change. If logged out or scores are ready it fetches now;
		/// otherwise it sets the flag so OnSocialServiceChanged fetches once scores arrive.
		/// </summary>
		private void OnSocialServiceLoginChanged()
		{
			// Try to filter irrelevant broadcasts
			if (this.SocialService == null || !this.gameObject.activeSelf)
			{
				return;
			}

			this.UpdatePool(0);
			if (!this.SocialService.IsLoggedIn || this.SocialService.AreScoresAvailable)
			{
				this.UpdateUsers(this.viewMode);
			}
			else if (this.SocialService.IsLoggedIn && !this.SocialService.AreScoresAvailable)
			{
				this.updateUsersOnScoresAvailable = true;
			}
			this.UpdateView();
		}


		/// <summary>
		/// Full redraw: updates the login controls, reloads the cached users, sizes the pool to
		/// their count and fills the rows.
		/// </summary>
		private void UpdateView()
		{
			if (this.SocialService == null || !this.gameObject.activeSelf)
			{
				return;
			}

			this.UpdateLogin();

			this.users = this.GetUsers(this.viewMode);
			int newCount = (this.users == null ? 0 : this.users.Count());
			this.UpdatePool(newCount);

			this.LightUpdateView();
		}


		/// <summary>
		/// Fills rows from users without resizing the pool, so the pool must already hold at least
		/// as many views as users, which UpdateView ensures.
		/// </summary>
		private void LightUpdateView()
		{
			if (this.SocialService == null || !this.gameObject.activeSelf)
			{
				return;
			}

			int newCount = (this.users == null ? 0 : this.users.Count());

			if (this.viewMode != ViewMode.FriendsWithoutApp)
			{
				this.ClearSearchValue();
			}

			FriendView.ViewMode friendViewMode = FriendView.ViewMode.Simple;
			switch (this.viewMode)
			{
				case ViewMode.FriendsWithoutApp:
					friendViewMode = FriendView.ViewMode.Invitable;
					break;
				
				default:
					friendViewMode = FriendView.ViewMode.Simple;
					break;
			}
			// Row i shows user i, pairing them by their position in the dictionary and in the
			// list.
			for (int i = 0; this.users != null && i < newCount; ++i)
			{
				KeyValuePair<FriendView, UserViewInfo> pair = this.friendViews.ElementAt(i);
				ISocialUser user = this.users.ElementAt(i);

				if (string.IsNullOrEmpty(this.searchValue) || this.IsSearched(user))
				{
					// A row that now shows a different user loses its selection.
					if (pair.Value.user != user)
					{
						pair.Value.isSelected = false;
					}
					pair.Value.user = user;
					pair.Key.Show(pair.Value.user, friendViewMode, i, pair.Value.isSelected, this.SocialService.UserId);
				}
				else
				{
					pair.Key.Hide();
					pair.Value.isSelected = false;
					pair.Value.user = null;
				}
			}

			if (this.viewMode == ViewMode.FriendsWithoutApp)
			{
				this.inviteButton.SetActive(true);
				if (this.inviteButton != null)
				{
					this.inviteButton.IsEnabled = this.friendViews.Values.Any(i => i.user != null && i.isSelected);
				}

				this.selectAllToggle.SetActive(true);
				if (this.selectAllToggle != null)
				{
					// The toggle is on only when at least one row is visible and every visible row
					// is selected; it can be clicked only while some row is visible.
					this.selectAllToggle.value = this.friendViews.Values.Any(i => i.user != null)
						&& this.friendViews.Values.All(i => i.user == null || i.isSelected);
					if (this.selectAllTButton != null)
					{
						this.selectAllTButton.isEnabled = this.friendViews.Values.Any(i => i.user != null);
					}
				}
			}
			else
			{
				this.inviteButton.SetActive(false);
			}

			this.Reposition(false);
		}


		/// <summary>
		/// Matches when any space-separated word of the user's name starts with the search text,
		/// ignoring case; users with no name never match.
		/// </summary>
		private bool IsSearched(ISocialUser user)
		{
			if (user == null || string.IsNullOrEmpty(user.Name))
			{
				return false;
			}

			if (string.IsNullOrEmpty(this.searchValue))
			{
				return true;
			}

			// Example: a search of "mar " becomes "mar" and matches the name "Anna Maria Lopez"
			// through its word "Maria".
			string filter = this.searchValue.TrimEnd(' ');
			return user.Name.Split(new char[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries)
				.Any(s => s != null && s.ToLower().StartsWith(filter.ToLower()));
		}
	}
}
