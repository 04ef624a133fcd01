/*
 * A Unity view that shows the player's name, a social-account icon and a sign-in/sign-out button,
 * and turns button clicks into login or logout calls on the injected social service. Awake stores
 * the inspector defaults and hooks the button. Start subscribes to player and service events, and
 * OnDestroy removes those handlers. Every change event routes to UpdateView, which rebuilds the
 * labels and icon from the service state. It loads the icon through WWWLoader, whose callback is
 * UpdateUserIcon.
 */
using strange.extensions.mediation.impl;
using UnityEngine;

using UnityLibrary.Extensions;
using UnityLibrary.Helpers.NGUI;
using UnityLibrary.Network;
using UnityLibrary.SocialService;

using RTLService;

namespace BelnoRix.Gui
{
	public class SocialServiceView: View
	{
		[SerializeField]
		string buttonLoginText = "SIGN IN";

		[SerializeField]
		string buttonLogoutText = "SIGN OUT";

		[SerializeField]
		UITexture userIcon;

		[SerializeField]
		UILabel nameLabel;

		[SerializeField]
		UILabel buttonLabel;

		[SerializeField]
		UILabel statusLabel;

		[SerializeField]
		EventButton autentificatButton;

		Texture defaultUserIcon;

		string defaultNameValue;

		[Inject]
		public IGuiSocialService SocialService { get; set; }

		[Inject]
		public IPlayer Player { get; set; }

		[Inject]
		public IAnalyticsManager AnalyticsManager { get; set; }

		protected override void Awake()
		{
			base.Awake();

			// Validation methods.
			this.Check("buttonLoginText", !string.IsNullOrEmpty(buttonLoginText), LogType.Warning);
			this.Check("buttonLogoutText", !string.IsNullOrEmpty(buttonLogoutText), LogType.Warning);

			// The icon and name set in the scene are stored as defaults so UpdateView and
			// UpdateUserIcon can fall back to them when there is no name or no login.
			this.defaultUserIcon = this.Check("userIcon", userIcon != null, LogType.Warning) ? userIcon.mainTexture : null;
			this.defaultNameValue = this.Check("nameLabel", nameLabel != null, LogType.Warning) ? nameLabel.text : string.Empty;

			this.Check("buttonLabel", buttonLabel != null, LogType.Warning);

			if (this.Check("autentificatButton", autentificatButton != null, LogType.Warning))
			{
				autentificatButton.Clicked += OnAutentificatButtonClicked;
			}
		}

		protected override void Start()
		{
			base.Start();

			if (this.Check("Player", Player != null, LogType.Warning))
			{
				Player.Changed += UpdateView;
			}

			// Changed from both the player and the service goes to the same UpdateView, so a
			// change in either refreshes the whole view.
			if (this.Check("SocialService", SocialService != null, LogType.Warning))
			{
				SocialService.LoggedOut += OnLoggedOut;
				SocialService.Changed += UpdateView;
			}
		}
		
		/// <summary>
		/// Removes the handlers attached in Awake and Start, using the same null checks that
		/// guarded the subscriptions.
		/// </summary>
		protected override void OnDestroy()
		{
			if (autentificatButton != null)
			{
				autentificatButton.Clicked -= OnAutentificatButtonClicked;
			}

			if (this.SocialService != null)
			{
				this.SocialService.LoggedOut -= OnLoggedOut;
				this.SocialService.Changed -= UpdateView;
			}

			if (this.Player != null)
			{
				Player.Changed -= UpdateView;
			}

			base.OnDestroy();
		}

		public void Show()
		{
			base.gameObject.SetActive(true);

			// Refreshes at activation so the view matches the current service and player state.
			this.UpdateView();
		}

		public void Hide()
		{
			base.gameObject.SetActive(false);
		}

		void OnLoggedOut()
		{
			// Only the name and button text are reset here; the icon and status label keep their
			// values until the next UpdateView.
			this.nameLabel.SetLabel(string.Empty);
			this.buttonLabel.SetLabel(this.buttonLoginText);
		}

		void UpdateView()
		{
			if (this.SocialService == null || this.Player == null)
			{
				return;
			}

			// A non-empty player name is passed through RTL.Convert before display; a null or
			// empty one shows the name captured in Awake.
			string name = !string.IsNullOrEmpty(Player.Name) ? RTL.Convert(Player.Name, RTL.NumberFormat.USE_NUMBER_RANGES, true) : defaultNameValue;
			nameLabel.SetLabel(name);


			buttonLabel.SetLabel(SocialService.IsLoggedIn ? this.buttonLogoutText : this.buttonLoginText);

			this.statusLabel.SetLabel(string.Empty);

			if (autentificatButton != null)
			{
				// The button stays disabled until the service reports it is initialized.
				autentificatButton.IsEnabled = this.SocialService != null && this.SocialService.IsInitialized;
			}

			if (!SocialService.IsLoggedIn)
			{
				// Not logged in.
				this.UpdateUserIcon(null);
			}
			else
			{
				// Update icon.
				WWWLoader<Texture2D>.LoadFromBufferOrDownload(SocialService.IconUrl, this.UpdateUserIcon);
			}
		}

		void UpdateUserIcon(Texture2D texture)
		{
			// IsLoggedIn is checked again when the texture arrives, so an icon that finishes
			// loading after a logout is replaced by the default.
			this.userIcon.SetTexture(this.SocialService.IsLoggedIn && texture != null ? texture : this.defaultUserIcon);
		}

		void OnAutentificatButtonClicked()
		{
			if (this.SocialService == null)
			{
				return;
			}

			// The one button toggles: when logged out it records the click and calls Login; when
			// logged in it calls Logout.
			if (!this.SocialService.IsLoggedIn)
			{
				TrackLogin();
				this.SocialService.Login();
			}
			else
			{
				this.SocialService.Logout();
			}
		}

		private void TrackLogin()
		{
			// Tracking is skipped when either dependency is missing, but the login itself still
			// goes ahead.
			if (this.AnalyticsManager == null || this.Player == null)
			{
				return;
			}
			AnalyticsManager.TrackFBLoginClickEvent(this.Player.Id);
		}
	}
}
