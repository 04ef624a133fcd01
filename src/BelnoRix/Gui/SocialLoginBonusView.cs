/*
 * Popup offering a coin bonus for logging in to the social service. Show displays
 * Constants.SocialLoginBonusAmount and plays the appear effect only when the popup was not already
 * shown. The login button requests a login, and the guest button closes the popup. Close raises
 * Closed only if the popup was shown, while Hide closes it without an event.
 */
using System;
using UnityEngine;
using UnityLibrary.Extensions;
using UnityLibrary.SocialService;
using UnityLibrary.Helpers.NGUI;
using UnityLibrary.Additions;

namespace BelnoRix.Gui
{
	public class SocialLoginBonusView : strange.extensions.mediation.impl.View
	{
		public event Action Closed;

		[SerializeField] private EventButton autentificatButton;
		[SerializeField] private EventButton playAsGuestButton;
		[SerializeField] private UnityLibrary.Effects.Effect appearEffect;
		[SerializeField] private UILabel coinCountLevel;
		[Inject] public IGuiSocialService SocialService { get; set; }
		[Inject] public Constants Constants { get; set; }
		private long coinCount;
		/// <summary>
		/// Visibility is tracked apart from the GameObject, so repeated Show calls skip the effect
		/// and repeated Close calls raise Closed once.
		/// </summary>
		private bool isShown;

		protected override void Awake()
		{
			base.Awake();

			this.Check("appearEffect", appearEffect != null, LogType.Warning);
			if (this.Check("playAsGuestButton", playAsGuestButton != null, LogType.Warning))
			{
				playAsGuestButton.Clicked += OnPlayAsGuestButtonClicked;
			}
		}

		protected override void Start()
		{
			base.Start();
			if (this.Check("autentificatButton", autentificatButton != null, LogType.Warning))
			{
				autentificatButton.Clicked += OnAutentificatButtonClicked;
			}
		}

		protected override void OnDestroy()
		{
			if (playAsGuestButton != null)
			{
				playAsGuestButton.Clicked -= OnPlayAsGuestButtonClicked;
			}
			base.OnDestroy();
		}

		public void OnPlayAsGuestButtonClicked()
		{
			Close();
		}

		public void Show()
		{
			var wasShown = isShown;
			gameObject.SetActive(true);
			isShown = true;
			if (!wasShown && appearEffect != null)
			{
				appearEffect.Play();
			}

			coinCountLevel.SetLabel(this.Constants.SocialLoginBonusAmount.CoinsToString());
		}

		private void OnAutentificatButtonClicked()
		{
			// Clicks are ignored until the service is initialized, and do nothing when the user is
			// already logged in.
			if (SocialService == null || !SocialService.IsInitialized)
			{
				return;
			}
			if (!SocialService.IsLoggedIn)
			{
				SocialService.Login();
			}
		}

		public void Hide()
		{
			isShown = false;
			gameObject.SetActive(false);
		}

		public void Close()
		{
			var wasShown = isShown;
			Hide();
			if (wasShown)
			{
				EventSender.SendEvent(Closed);
			}
		}

	}
}
