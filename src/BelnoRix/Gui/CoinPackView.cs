/*
 * Shows one coin pack as a selectable tile, with its coin count, bonus or multiplier text, total
 * coins, price, a state mark and countdown views. `Show` stores its arguments first; if `Start`
 * has not yet saved the labels' default text, it sets `showOnStart` and `Start` replays the stored
 * call. Label text comes from the `CoinPackRecord` found by key and the `PurchaseRecord` it points
 * to, and falls back to the saved defaults when either is missing. `OnClick` turns the toggle on
 * and raises `Clicked` with the current key, and `Hide` resets that key to "-1".
 */
using BelnoRix.Networking;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityLibrary.Additions;
using UnityLibrary.Extensions;
using UnityLibrary.Helpers;
using UnityLibrary.Helpers.NGUI;
using UnityLibrary.Tables;

namespace BelnoRix.Gui
{
	[RequireComponent(typeof(UIButton))]
	public class CoinPackView : global::strange.extensions.mediation.impl.View
	{
		/// <summary>
		/// Raised by `OnClick` with the current pack key, which is "-1" after `Hide` or when
		/// `Start` ran with no pending `Show`.
		/// </summary>
		public event Action<string> Clicked;

		public enum State
		{
			Regular,
			BestDeal,
			Sale,
			DealOfTheDay
		}

		[SerializeField]
		private UILabel coinsLabel;

		[SerializeField]
		private UILabel saleLabel;

		[SerializeField]
		private UILabel totalCoinsLabel;

		[SerializeField]
		private UILabel priceLabel;

		[SerializeField]
		private UISprite coinsPackIcon;

		[SerializeField]
		private GameObject bestDealMark;

		[SerializeField]
		private GameObject saleMark;

		[SerializeField]
		private GameObject dealOfTheyMark;

		[SerializeField]
		private List<TimeoutView> timeoutViews;

		[SerializeField]
		private string saleTemplate = "{0}%";

		[SerializeField]
		private string multiplierTemplate = "x{0}";

		[SerializeField]
		private string priceTemplate = "${0}";

		/// <summary>
		/// "-1" means no pack is assigned to this tile.
		/// </summary>
		private string coinPackKey = "-1";

		private uint multiplier = 1u;

		/// <summary>
		/// `DateTime.MinValue` means no countdown, so every timeout view is hidden.
		/// </summary>
		private DateTime timeout = DateTime.MinValue;

		/// <summary>
		/// Label text as authored in the prefab, saved in `Start` and used when a record lookup
		/// fails.
		/// </summary>
		private string defaultCoinsValue;

		private string defaultSaleValue;

		private string defaultPriceValue;

		private string defaultTotalCoinValue;

		private global::UIToggle toggle;

		private State state;

		private bool initialized;

		/// <summary>
		/// Set when `Show` runs before `Start`, so `Start` can redo it once the defaults are saved.
		/// </summary>
		private bool showOnStart;

		[Inject]
		public IHPTablesManager Tables { get; set; }

		protected override void Awake()
		{
			base.Awake();
			toggle = GetComponent<global::UIToggle>();
		}

		protected override void Start()
		{
			base.Start();
			this.Check("Tables", Tables != null);
			this.Check("bestDealMark", bestDealMark != null);
			this.Check("saleMark", saleMark != null);
			this.Check("dealOfTheyMark", dealOfTheyMark != null);
			this.Check("saleTemplate", !string.IsNullOrEmpty(saleTemplate));
			this.Check("multiplierTemplate", !string.IsNullOrEmpty(multiplierTemplate));
			this.Check("priceTemplate", !string.IsNullOrEmpty(priceTemplate));
			// The result of `Check` decides whether the label exists, so an unassigned label gets
			// an empty default instead of throwing.
			defaultCoinsValue = (this.Check("coinsLabel", coinsLabel != null) ? coinsLabel.text : string.Empty);
			defaultSaleValue = (this.Check("saleLabel", saleLabel != null) ? saleLabel.text : string.Empty);
			defaultTotalCoinValue = (this.Check("totalCoinsLabel", totalCoinsLabel != null) ? totalCoinsLabel.text : string.Empty);
			defaultPriceValue = (this.Check("priceLabel", priceLabel != null) ? priceLabel.text : string.Empty);
			initialized = true;
			if (showOnStart)
			{
				Show(coinPackKey, state, multiplier, timeout);
				return;
			}
			// With no pending `Show`, the key goes back to "-1` so a click before any `Show`
			// reports no pack.
			coinPackKey = "-1";
		}

		private void OnEnable()
		{
			if (toggle != null)
			{
				// Clears the toggle on each enable, so a pooled tile that was selected earlier
				// comes back unselected.
				toggle.Set(false);
			}
		}

		public void Show(string coinPackKey, State state, uint multiplier, DateTime timeout)
		{
			base.gameObject.SetActive(true);
			this.coinPackKey = coinPackKey;
			this.state = state;
			this.multiplier = multiplier;
			this.timeout = timeout;
			// Defaults are not saved yet, so rendering now would lose the fallback text. The
			// fields above already hold the latest arguments, and `Start` uses them.
			if (!initialized)
			{
				showOnStart = true;
				return;
			}
			string coins = defaultCoinsValue;
			string sale = defaultSaleValue;
			string price = defaultPriceValue;
			string totalCoins = defaultTotalCoinValue;
			if (Tables != null)
			{
				CoinPackRecord.Info record = Tables.GetRecord<CoinPackRecord.Info>(coinPackKey);
				if (record == null)
				{
					Debug.LogWarning($"CoinPackView failed to get coins pack with '{coinPackKey}' key");
				}
				else
				{
					coins = OddsHelper.CoinsToString(record.CoinCount);
					// A multiplier other than 1 replaces the sale percentage, for example 3 gives
					// "x3". Otherwise `Sale` 20 gives "20%" with the default templates.
					sale = ((multiplier != 1u) ? string.Format(multiplierTemplate, multiplier) : string.Format(saleTemplate, record.Sale));
					// With multiplier 3 and 1000 coins the total is 3000. With multiplier 1 and
					// `Sale` 20 it is 1000 + 1000*20/100 = 1200, rounded by `RoundCoinsToInt`.
					totalCoins = OddsHelper.CoinsToString((multiplier != 1u) ? (record.CoinCount * multiplier) : OddsHelper.RoundCoinsToInt(record.CoinCount + record.CoinCount * record.Sale / 100f));
					PurchaseRecord.Info record2 = Tables.GetRecord<PurchaseRecord.Info>(record.PurchaseId);
					if (record2 == null)
					{
						Debug.LogWarning($"CoinPackView failed to get purchase with '{record.PurchaseId}' ID");
					}
					else
					{
						price = string.Format(priceTemplate, record2.Price);
					}
				}
				// Labels and marks change only when `Tables` is injected. Without it they keep
				// whatever they showed before.
				NGUIHelper.SetLabel(coinsLabel, coins);
				NGUIHelper.SetLabel(saleLabel, sale);
				NGUIHelper.SetLabel(totalCoinsLabel, totalCoins);
				NGUIHelper.SetLabel(priceLabel, price);
				// At most one mark is active, and `Regular` shows none.
				GameObjectHelper.SetActive(bestDealMark, state == State.BestDeal);
				GameObjectHelper.SetActive(saleMark, state == State.Sale);
				GameObjectHelper.SetActive(dealOfTheyMark, state == State.DealOfTheDay);
			}
			// Countdown views update even without `Tables`, and null entries in the list are
			// skipped.
			foreach (TimeoutView timeoutView in timeoutViews)
			{
				if (timeoutView != null)
				{
					if (timeout != DateTime.MinValue)
					{
						timeoutView.Show(timeout);
					}
					else
					{
						timeoutView.Hide();
					}
				}
			}
		}

		public void Hide()
		{
			base.gameObject.SetActive(false);
			// Resetting the key makes a later click on this hidden tile report "-1".
			coinPackKey = "-1";
		}

		public void OnClick()
		{
			if (toggle != null)
			{
				// Marks this tile selected before the parent is told which pack was picked.
				toggle.value = true;
			}
            
            EventSender.SendEvent<string>(Clicked, coinPackKey);
		}
	}
}
