/*
 * Mediator side of a purchase widget: the strange-ioc framework calls OnRegister and OnRemove, and
 * the paired view calls back through IInAppBillingMediatorBase. On register it passes itself to
 * the view and finds the billing controller on the same object. It then subscribes to login,
 * logout and billing-manager initialized and busy events, and pushes button and loading-indicator
 * state to the view. Subclasses decide whether buying is allowed and what a purchase does.
 */
using strange.extensions.mediation.impl;
using UnityEngine;
using UnityLibrary;
using UnityLibrary.Attributes;
using UnityLibrary.Extensions;
using UnityLibrary.Helpers;
using UnityLibrary.SocialService;

namespace BelnoRix.Gui
{
	public abstract class InAppBillingMediatorBase : Mediator, IInAppBillingMediatorBase
	{
		/// <summary>
		/// Has to be set before OnRegister, which calls Init on it first thing.
		/// </summary>
		public IInAppBillingViewBase InAppBillingViewBase { get; set; }

		[Inject] public IGuiSocialService SocialService { get; private set; }
		[Inject] public NotifyNativeSignal NotifyNativeSignal { get; private set; }

		protected IInAppBillingController InAppBillingController { get; private set; }

		public override void OnRegister()
		{
			// Done first so that the view's button clicks can be forwarded here.
			InAppBillingViewBase.Init(this);

			// Looks up the concrete controller component; if it is missing, an error is logged and
			// the billing-manager events are not subscribed.
			InAppBillingController = GetComponent<InAppBillingController>();
			this.Check("IInAppBillingController", InAppBillingController != null, LogType.Error);

			//Signals have never come for logged in state :(
			if (this.Check("SocialService", SocialService != null, LogType.Error))
			{
				// The same method handles both events and re-evaluates the buttons from current
				// state.
				SocialService.LoggedIn += UpdateButtons;
				SocialService.LoggedOut += UpdateButtons;
			}

			if (InAppBillingController != null && this.Check("InAppBillingManager", InAppBillingController.BillingManager != null, LogType.Error))
			{
				InAppBillingController.BillingManager.Initialized += OnInAppBillingManagerInitialized;
				InAppBillingController.BillingManager.Busy += OnInAppBillingManagerBusy;
			}

			// Initial refresh, so the view is correct before any event arrives.
			UpdateButtons();
		}

		public override void OnRemove()
		{
			if (SocialService != null)
			{
				SocialService.LoggedIn -= UpdateButtons;
				SocialService.LoggedOut -= UpdateButtons;
			}
			// Cleared only after unsubscribing, because the unsubscribe needs the reference.
			SocialService = null;
			if (InAppBillingController != null && InAppBillingController.BillingManager != null)
			{
				InAppBillingController.BillingManager.Initialized -= OnInAppBillingManagerInitialized;
				InAppBillingController.BillingManager.Busy -= OnInAppBillingManagerBusy;
			}

			base.OnRemove();
		}

		/// <summary>
		/// Forwards the view's buy click to the subclass's Buy.
		/// </summary>
		void IInAppBillingMediatorBase.Buy()
		{
			Buy();
		}

		void IInAppBillingMediatorBase.Login()
		{
			// The login request is silently ignored if the service is missing or not yet
			// initialized.
			if (SocialService != null && SocialService.IsInitialized)
			{
				SocialService.Login();
			}
		}

		private void OnInAppBillingManagerInitialized(bool initialized)
		{
			// Events that arrive while the object is inactive in the hierarchy are ignored.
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
			if (!gameObject.activeSelf)
				return;

			bool canBuy = CheckCanBuy();

			// Buying is enabled only when the subclass allows it and the billing manager is
			// initialized; the buy button is always shown and the login button always hidden.
			InAppBillingViewBase.PurchasingEnabled = canBuy && InAppBillingController != null && InAppBillingController.BillingManager.IsInitialized;
			InAppBillingViewBase.PurchasingActive = true;
			InAppBillingViewBase.LoginActive = false;
		}

		protected abstract bool CheckCanBuy();
		protected abstract void Buy();

		protected virtual void UpdateLoadingIndicator()
		{
			// Shown only while the manager is both initialized and busy, so it stays hidden during
			// initialization.
			InAppBillingViewBase.LoadingIndicatorActive = (InAppBillingController != null && InAppBillingController.BillingManager.IsInitialized && //Hides first while initializing
				InAppBillingController.BillingManager.IsBusy);
		}

		protected void CheckInAppBillingManager()
		{
			// Fires only when initialization failed with error text; the notification carries a
			// title and message, then the error is cleared so the same error is reported once.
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
