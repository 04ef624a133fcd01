/*
 * Self-contained purchase widget that does in one View what the mediator and passive view pair do
 * together. Awake hides the loading indicator, wires the buy and login buttons, and finds the
 * billing controller. Start subscribes to login, logout and billing-manager events and sets the
 * first button state, and OnDestroy removes every subscription. Subclasses supply CheckCanBuy and
 * Buy, and they can call CheckInAppBillingManager to report a failed billing setup to the user.
 */
using strange.extensions.mediation.impl;
using UnityEngine;
using UnityLibrary;
using UnityLibrary.Attributes;
using UnityLibrary.Extensions;
using UnityLibrary.Helpers;
using UnityLibrary.Helpers.NGUI;
using UnityLibrary.SocialService;

namespace BelnoRix.Gui
{
	[RequireComponent(typeof(IInAppBillingController))]
	public abstract class InAppBillingView : View
	{
		[SerializeField] private EventButton buyButton;
		[SerializeField] private EventButton loginButton;
		/// <summary>
		/// Starts hidden and is shown only while billing is initialized and busy.
		/// </summary>
		[SerializeField] protected GameObject loadingIndicator;

		[Inject] public IGuiSocialService SocialService { get; set; }
		[Inject] public NotifyNativeSignal NotifyNativeSignal { get; set; }

		protected IInAppBillingController InAppBillingController { get; private set; }

		protected override void Awake()
		{
			base.Awake();

			// Hidden before any billing state is known.
			if (this.Check("loadingIndicator", loadingIndicator != null, LogType.Error))
			{
				loadingIndicator.SetActive(false);
			}

			if (this.Check("buyButton", buyButton != null, LogType.Error))
			{
				buyButton.Clicked += OnBuyButtonPressed;
			}
			if (this.Check("loginButton", loginButton != null, LogType.Error))
			{
				loginButton.Clicked += OnLoginButtonPressed;
			}

			// Found in Awake so that Start can subscribe to its billing manager.
			InAppBillingController = GetComponent<InAppBillingController>();
			this.Check("IInAppBillingController", InAppBillingController != null, LogType.Error);
		}

		protected override void Start()
		{
			base.Start();

			//Signals have never come for logged in state :(
			if (this.Check("SocialService", SocialService != null, LogType.Error))
			{
				SocialService.LoggedIn += UpdateButtons;
				SocialService.LoggedOut += UpdateButtons;
			}

			if (InAppBillingController != null && this.Check("InAppBillingManager", InAppBillingController.BillingManager != null, LogType.Error))
			{
				InAppBillingController.BillingManager.Initialized += OnInAppBillingManagerInitialized;
				InAppBillingController.BillingManager.Busy += OnInAppBillingManagerBusy;
			}

			UpdateButtons();
		}

		/// <summary>
		/// Removes the button, social and billing handlers added in Awake and Start, so the
		/// released components don't keep calling this view.
		/// </summary>
		protected override void OnDestroy()
		{
			if(buyButton != null)
			{
				buyButton.Clicked -= OnBuyButtonPressed;
			}
			if(loginButton != null)
			{
				loginButton.Clicked -= OnLoginButtonPressed;
			}

			if (SocialService != null)
			{
				SocialService.LoggedIn -= UpdateButtons;
				SocialService.LoggedOut -= UpdateButtons;
			}
			SocialService = null;
			if (InAppBillingController != null && InAppBillingController.BillingManager != null)
			{
				InAppBillingController.BillingManager.Initialized -= OnInAppBillingManagerInitialized;
				InAppBillingController.BillingManager.Busy -= OnInAppBillingManagerBusy;
			}

			base.OnDestroy();
		}

		private void OnBuyButtonPressed()
		{
			Buy();
		}

		/// <summary>
		/// Ignored unless the social service exists and is initialized.
		/// </summary>
		private void OnLoginButtonPressed()
		{
			if (SocialService != null && SocialService.IsInitialized)
			{
				SocialService.Login();
			}
		}

		private void OnInAppBillingManagerInitialized(bool initialized)
		{
			// Billing events are ignored while the object is inactive in the hierarchy.
			if (!gameObject.activeInHierarchy)
				return;
			UpdateButtons();
			UpdateLoadingIndicator();
		}

		private void OnInAppBillingManagerBusy(bool isBusy)
		{
			if (!gameObject.activeInHierarchy)
				return;
			UpdateLoadingIndicator();
		}

		protected void UpdateButtons()
		{
			// Without a buy button, or while the object itself is inactive, nothing is updated.
			if (buyButton == null || !gameObject.activeSelf)
				return;

			bool canBuy = CheckCanBuy();

			// Enabled only when the subclass allows buying and the billing manager is initialized;
			// the login button is always hidden.
			buyButton.IsEnabled = canBuy && InAppBillingController != null && InAppBillingController.BillingManager.IsInitialized;
			buyButton.SetActive(true);
			loginButton.SetActive(false);
		}

		protected abstract bool CheckCanBuy();
		protected abstract void Buy();

		protected virtual void UpdateLoadingIndicator()
		{
			// Active only while billing is both initialized and busy.
			GameObjectHelper.SetActive(loadingIndicator, InAppBillingController != null && InAppBillingController.BillingManager.IsInitialized && //Hides first while initializing
				InAppBillingController.BillingManager.IsBusy);
		}

		protected void CheckInAppBillingManager()
		{
			// Reports the stored error once through the native notification signal, then clears
			// it, but only when billing failed to initialize.
			if (InAppBillingController != null && InAppBillingController.BillingManager != null &&
				!InAppBillingController.BillingManager.IsInitialized && !string.IsNullOrEmpty(InAppBillingController.BillingManager.LastTransactionError))
			{
				NotifyNativeSignal.Dispatch(new System.Collections.Generic.KeyValuePair<string, string>("Coin Store Error",
					string.Format("In-App Billing is not supported due to error: '{0}'", InAppBillingController.BillingManager.LastTransactionError)));
				InAppBillingController.BillingManager.ClearLastTransactionError();
			}
		}
	}
}
