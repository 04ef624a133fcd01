/*
 * Passive view for the purchase mediator: its button clicks are forwarded to the mediator given
 * through Init. The mediator drives what it shows by setting write-only properties for the
 * buy-button state, button visibility and the loading indicator.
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
	public class InAppBillingViewBase : View, IInAppBillingViewBase
	{
		[SerializeField] protected EventButton buyButton;
		[SerializeField] protected EventButton loginButton;
		[SerializeField] protected GameObject loadingIndicator;

		/// <summary>
		/// Set by Init; clicks can only be forwarded once it is non-null.
		/// </summary>
		private IInAppBillingMediatorBase mediator;
		/// <summary>
		/// True only after Init was called with a non-null mediator.
		/// </summary>
		private bool initialized;

		protected override void Awake()
		{
			base.Awake();

			// Hidden until the mediator reports billing as busy.
			if (this.Check("loadingIndicator", loadingIndicator != null, LogType.Error))
			{
				loadingIndicator.SetActive(false);
			}

			if (this.Check("buyButton", buyButton != null, LogType.Error))
			{
				buyButton.Clicked += Buy;
			}

			if (this.Check("loginButton", loginButton != null, LogType.Error))
			{
				loginButton.Clicked += Login;
			}
		}

		protected override void OnDestroy()
		{
			if (buyButton != null)
			{
				buyButton.Clicked -= Buy;
			}

			if (loginButton != null)
			{
				loginButton.Clicked -= Login;
			}

			base.OnDestroy();
		}

		private void Buy()
		{
			// A click that comes before Init logs a warning instead of calling the mediator.
			if(initialized)
				mediator.Buy();
			else
				Debug.LogWarningFormat(this, "InAppBillingViewBase : Cannot perform purchase: view is not initialized");
		}

		private void Login()
		{
			if(initialized)
				mediator.Login();
			else
				Debug.LogWarningFormat(this, "InAppBillingViewBase : Cannot login: view is not initialized");
		}

		/// <summary>
		/// Called by the mediator when it registers; passing null leaves the view uninitialized.
		/// </summary>
		void IInAppBillingViewBase.Init(IInAppBillingMediatorBase mediator)
		{
			this.mediator = mediator;
			initialized = mediator != null;
		}

		bool IInAppBillingViewBase.PurchasingEnabled
		{
			set
			{
				// Ignored if no buy button is assigned.
				if (buyButton != null)
					buyButton.IsEnabled = value;
			}
		}

		bool IInAppBillingViewBase.PurchasingActive
		{
			set
			{
				buyButton.SetActive(value);
			}
		}

		bool IInAppBillingViewBase.LoginActive
		{
			set
			{
				loginButton.SetActive(value);
			}
		}

		bool IInAppBillingViewBase.LoadingIndicatorActive
		{
			set
			{
				// Shows or hides the indicator to match the mediator's busy state.
				GameObjectHelper.SetActive(loadingIndicator, value);
			}
		}
	}
}
