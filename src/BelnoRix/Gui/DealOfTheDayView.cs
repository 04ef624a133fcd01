/*
 * Runs the "Deal of the Day" coin offer window. Show asks the server for the deal details.
 * ShowContent resolves the coin pack and its purchase record from the tables and fills in the
 * labels. Buy starts an in-app purchase, and CompletePurchase credits the coins through
 * AddCoinsSignal. The three cached fields (coinPackRecord, purchaseRecord,
 * dealOfTheDayDetailsData) are set together only after the details are loaded and are cleared on
 * reset. Buy, CheckCanBuy and CompletePurchase all depend on them. A coroutine re-checks the buy
 * button when the deal's end time passes, so the button state follows the expiry without polling.
 */
using BelnoRix.Networking;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityLibrary.Additions;
using UnityLibrary.Billing;
using UnityLibrary.Effects;
using UnityLibrary.Extensions;
using UnityLibrary.Helpers;
using UnityLibrary.Helpers.NGUI;
using UnityLibrary.Network;
using UnityLibrary.Serialization;
using UnityLibrary.Tables;

namespace BelnoRix.Gui
{
	public class DealOfTheDayView : InAppBillingView, IGuiWindow
	{
		[Inject]
		public GetDealOfTheDayDetailsSignal GetDealOfTheDayDetailsSignal { get; set; }

		[Inject]
		public AddCoinsSignal AddCoinsSignal { get; set; }

		[Inject]
		public IPlayer Player { get; set; }

		[Inject]
		public IHPTablesManager Tables { get; set; }

		[Inject]
		public IDateTimeProvider DateTimeProvider { get; set; }

		[SerializeField]
		private string priceTemplate = "FOR ${0}";

		[SerializeField]
		private string multiplierTemplate = "x{0}";

		[SerializeField]
		private string bonusDurationTemplate = "{0:0.##}-Minute Only";

		[SerializeField]
		private GameObject content;

		[SerializeField]
		private UILabel priceLabel;

		[SerializeField]
		private UILabel coinsLabel;

		[SerializeField]
		private UILabel multiplierLabel;

		[SerializeField]
		private UILabel bonusDurationLabel;

		[SerializeField]
		private TimeoutView timeoutView;

		[SerializeField]
		private Effect addCoinsEffect;

		/// <summary>
		/// The three cached records below are null until ShowContent has found both table records.
		/// Hide, and a new Show while hidden, reset them to null.
		/// </summary>
		private CoinPackRecord.Info coinPackRecord;

		private PurchaseRecord.Info purchaseRecord;

		private DealOfTheDayDetailsData dealOfTheDayDetailsData;

		/// <summary>
		/// True from Show until Hide. It decides whether Closed and Hidden are raised, so each Show
		/// raises each event at most once.
		/// </summary>
		private bool isShown;

		public event Action Closed;

		public event Action Hidden;

		protected override void Awake()
		{
			base.Awake();
			if (this.Check("content", this.content != null, LogType.Warning))
			{
				this.content.SetActive(false);
			}
			this.Check("priceTemplate", !string.IsNullOrEmpty(this.priceTemplate), LogType.Warning);
			this.Check("multiplierTemplate", !string.IsNullOrEmpty(this.multiplierTemplate), LogType.Warning);
			this.Check("bonusDurationTemplate", !string.IsNullOrEmpty(this.bonusDurationTemplate), LogType.Warning);
			this.Check("priceLabel", this.priceLabel != null, LogType.Warning);
			this.Check("multiplierLabel", null != this.multiplierLabel, LogType.Warning);
			this.Check("coinsLabel", null != this.coinsLabel, LogType.Warning);
			this.Check("bonusDurationLabel", this.bonusDurationLabel != null, LogType.Warning);
			this.Check("timeoutView", this.timeoutView != null, LogType.Warning);
			this.Check("addCoinsEffect", this.addCoinsEffect != null, LogType.Warning);
		}

		protected override void Start()
		{
			base.Start();
			if (this.Check("Player", this.Player != null, LogType.Warning))
			{
				// Player changes and clock changes both go to the same handler, which refreshes
				// the countdown and the buy button.
				this.Player.Changed += this.OnPlayerChanged;
			}
			if (this.Check("DateTimeProvider", this.DateTimeProvider != null, LogType.Warning))
			{
				this.DateTimeProvider.Changed += this.OnPlayerChanged;
			}
		}

		protected override void OnDestroy()
		{
			if (this.Player != null)
			{
				this.Player.Changed -= this.OnPlayerChanged;
			}
			if (DateTimeProvider != null)
			{
				DateTimeProvider.Changed -= OnPlayerChanged;
			}
			base.OnDestroy();
		}

		/// <summary>
		/// Ignored while the window is inactive. Otherwise it re-shows the countdown for the
		/// player's current deal end time and restarts the button check.
		/// </summary>
		private void OnPlayerChanged()
		{
			if (!base.gameObject.activeSelf)
			{
				return;
			}
			if ((bool)timeoutView)
			{
				timeoutView.Show((Player != null) ? Player.DealOfTheDayEndTime : DateTime.MinValue);
			}
			StartUpdateBuyButtonChecking();
		}

		/// <summary>
		/// UpdateButtons runs first. Then any pending timer is stopped so only one is ever
		/// scheduled. If the deal ends in the future, the method reschedules itself for that
		/// moment. For example, an end 90 seconds away waits 90 s and runs again; the deal has then
		/// expired, CheckCanBuy is false, and no new timer starts.
		/// </summary>
		private void StartUpdateBuyButtonChecking()
		{
			UpdateButtons();
			StopAllCoroutines();
			if (Player != null && Player.DealOfTheDayEndTime > DateTimeProvider.UtcNow)
			{
				StartCoroutine(DelayedUpdateBuyButton((float)(Player.DealOfTheDayEndTime - DateTimeProvider.UtcNow).TotalSeconds));
			}
		}

		private IEnumerator DelayedUpdateBuyButton(float delay)
		{
			yield return new WaitForSeconds(delay);
			StartUpdateBuyButtonChecking();
		}

		public void Show()
		{
			// Only the first Show clears stale data and swaps content for the loading indicator. A
			// repeated Show keeps the current content while the details are requested again.
			if (!isShown)
			{
				ResetData();
				GameObjectHelper.SetActive(content, active: false);
				GameObjectHelper.SetActive(loadingIndicator, active: true);
			}
			if (GetDealOfTheDayDetailsSignal != null)
			{
				// On success the details go to ShowContent. A failed request closes the window
				// through Hide.
				GetDealOfTheDayDetailsSignal.Dispatch(ShowContent, delegate
				{
					Hide();
				});
			}
			isShown = true;
			CheckInAppBillingManager();
		}

		public void Hide()
		{
			ResetData();
			base.gameObject.SetActive(value: false);
			// Hidden fires only if the window was shown, so hiding an already hidden window raises
			// nothing.
			bool flag = isShown;
			isShown = false;
			if (flag)
			{
				EventSender.SendEvent(Hidden);
			}
		}

		public void Close()
		{
			if (isShown)
			{
				// Closed is raised before Hide, so listeners see Closed first and then Hidden.
				EventSender.SendEvent(Closed);
			}
			Hide();
		}

		private void ResetData()
		{
			coinPackRecord = null;
			purchaseRecord = null;
			dealOfTheDayDetailsData = null;
		}

		private void ShowContent(DealOfTheDayDetailsData dealOfTheDayDetailsData)
		{
			// A response that arrives after the window was hidden is dropped.
			if (base.gameObject.activeSelf)
			{
				GameObjectHelper.SetActive(this.content, active: true);
				GameObjectHelper.SetActive(this.loadingIndicator, active: false);
				this.coinPackRecord = null;
				this.purchaseRecord = null;
				this.dealOfTheDayDetailsData = null;
				// A pack key of "-1" is treated as "no deal", and the window hides itself.
				if (this.Tables != null && dealOfTheDayDetailsData != null && dealOfTheDayDetailsData.CoinsPackKey != "-1")
				{
					this.coinPackRecord = this.Tables.GetRecord<CoinPackRecord.Info>(dealOfTheDayDetailsData.CoinsPackKey);
				}
				else
				{
					UnityEngine.Debug.LogWarning(string.Format("DealOfTheDayView failed to get coin pack with '{0}' key", dealOfTheDayDetailsData.CoinsPackKey));
					this.Hide();
					return;
				}
				// The purchase record is looked up by the coin pack's PurchaseId. If it is
				// missing, the window hides and nothing is cached.
				this.purchaseRecord = ((this.coinPackRecord != null) ? this.Tables.GetRecord<PurchaseRecord.Info>(this.coinPackRecord.PurchaseId) : null);
				if (this.purchaseRecord == null)
				{
					UnityEngine.Debug.LogWarning(string.Format("DealOfTheDayView failed to get purchase with '{0}' ID", (this.coinPackRecord != null) ? (object)this.coinPackRecord.PurchaseId : null));
					this.Hide();
				}
				else
				{
					// The details are stored only when both records were found, which makes the
					// view purchasable.
					this.dealOfTheDayDetailsData = dealOfTheDayDetailsData;
					NGUIHelper.SetLabel(this.priceLabel, string.Format(this.priceTemplate, this.purchaseRecord.Price));
					NGUIHelper.SetLabel(this.multiplierLabel, string.Format(this.multiplierTemplate, dealOfTheDayDetailsData.CoinsMultiplier));
					// The coin count shown is the pack's coins times the deal multiplier. For
					// example, 1000 coins with multiplier 3 shows 3000.
					NGUIHelper.SetLabel(this.coinsLabel, OddsHelper.CoinsToString(this.coinPackRecord.CoinCount * dealOfTheDayDetailsData.CoinsMultiplier));
					// Duration is divided by 60. For example, 90 gives 1.5, shown as "1.5-Minute
					// Only" with the default template.
					NGUIHelper.SetLabel(this.bonusDurationLabel, string.Format(this.bonusDurationTemplate, (float)dealOfTheDayDetailsData.Duration / 60f));
					if (this.timeoutView != null)
					{
						this.timeoutView.Show((this.Player != null) ? this.Player.DealOfTheDayEndTime : DateTime.MinValue);
					}
					this.StartUpdateBuyButtonChecking();
				}
			}
		}

		/// <summary>
		/// Left empty on purpose, so the base class does not drive the loading indicator. This view
		/// switches it itself in Show, ShowContent, Buy and the purchase callbacks.
		/// </summary>
		protected override void UpdateLoadingIndicator()
		{
		}

		protected override void Buy()
		{
			// A purchase starts only when all deal data is loaded, the player has a real id (not
			// "-1") and billing is initialized. Otherwise the call does nothing.
			if (coinPackRecord != null && purchaseRecord != null && dealOfTheDayDetailsData != null && Player != null && Player.Id != "-1" && base.InAppBillingController != null && base.InAppBillingController.BillingManager.IsInitialized)
			{
				GameObjectHelper.SetActive(base.loadingIndicator, active: true);
				long productId = purchaseRecord.Id;
				// Uses the same product as the label, rounded to a whole coin count.
				long coinAmount = OddsHelper.RoundCoinsToInt(coinPackRecord.CoinCount * dealOfTheDayDetailsData.CoinsMultiplier);
				string developerPayload = "Deal of the Day";
				string userId = Player.Id;
				// Both failure callbacks only hide the loading indicator. CompletePurchase handles
				// the rest of a success.
				InAppBillingController.PurchaseProduct(productId, coinAmount, developerPayload, userId, CompletePurchase, delegate
				{
					GameObjectHelper.SetActive(base.loadingIndicator, active: false);
				}, delegate
				{
					GameObjectHelper.SetActive(base.loadingIndicator, active: false);
				});
			}
		}

		private void CompletePurchase(long coinAmount, IPurchase purchase, bool checkPlayerId, bool logoutOnFail, Action<bool, Action<bool>> onSuccess, Action<string> onError)
		{
			// Rejects a missing purchase. When checkPlayerId is set, it also rejects a non-empty
			// developer payload that differs from the player id. An empty payload passes.
			if (purchase == null || checkPlayerId && !string.IsNullOrEmpty(purchase.DeveloperPayload) && purchase.DeveloperPayload != Player.Id)
			{
				string value = (purchase != null) ? ("Applying purhcase failed: invalid DeveloperPayload") : "Applying purhcase failed: purchase is not found in inventory";
				UnityEngine.Debug.LogWarning(value);
				EventSender.SendEvent(onError, value);
			}
			else if (dealOfTheDayDetailsData == null)
			{
				string value2 = "Applying purhcase failed: 'Deal of the Day' details are uknown";
				UnityEngine.Debug.LogWarning(value2);
				EventSender.SendEvent(onError, value2);
			}
			else
			{
				UnityEngine.Debug.LogFormat("Applying purchase: '{0}'...", purchase);
				if (AddCoinsSignal != null)
				{
					// The coin request carries the pack key, SKU and token. The coins are applied
					// locally only after the server confirms them.
					AddCoinsSignal.Dispatch(new AddCoinsRequestData(coinAmount, dealOfTheDayDetailsData.CoinsPackKey, purchase.Sku, purchase.Token, logoutOnFail), delegate(long c)
					{
						GameObjectHelper.SetActive(loadingIndicator, active: false);
						// The deal is marked as used before the coins are added and committed, and
						// then the window hides.
						Player.MarkDealOfTheDayAsUsed(DateTimeProvider);
						int num = Player.AddCoinsTransaction(coinAmount, PlayerCoinsSource.DealOfTheDay);
						Player.CommitAddCoinsTransaction(num);
						if (addCoinsEffect != null)
						{
							addCoinsEffect.Play();
						}
						Hide();
						// Success is reported with a flag that is true only if the server returned
						// a positive amount.
						EventSender.SendEvent(onSuccess, c > 0, null);
					}, delegate(IHttpError e)
					{
						EventSender.SendEvent(onError, e.Error);
					});
				}
			}
		}

		/// <summary>
		/// Buying is allowed only while all deal data is loaded and the player's deal end time is
		/// still after the current UTC time.
		/// </summary>
		protected override bool CheckCanBuy()
		{
			if (coinPackRecord == null || purchaseRecord == null || dealOfTheDayDetailsData == null || DateTimeProvider == null || Player == null)
			{
				return false;
			}
			return Player.DealOfTheDayEndTime > DateTimeProvider.UtcNow;
		}
	}
}
