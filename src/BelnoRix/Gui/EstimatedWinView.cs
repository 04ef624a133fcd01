/*
 * Shows the estimated total win for the player's open bets on one race and bet type. It reads the
 * bets from the tables and sums an estimate per bet. Show can be called before Start: the update
 * is then deferred until Start, through the initialized and showOnStart flags.
 */
using System.Linq;
using UnityEngine;
using UnityLibrary.Extensions;

namespace BelnoRix.Gui
{
	public class EstimatedWinView : global::strange.extensions.mediation.impl.View
	{
		[Inject]
		public IHPTablesManager Tables { get; set; }

		[Inject]
		public Constants Constants { get; set; }

		[SerializeField]
		private CurrencyView currencyView;

		/// <summary>
		/// Set in Start. Until then, Show only flags showOnStart, because Start has not yet run its
		/// checks.
		/// </summary>
		private bool initialized;

		private bool showOnStart;

		private IRaceInfo raceInfo;

		private int runnerCount;

		private BetType betType = BetType.Undefined;

		private bool displayMultiplier;

		protected override void Awake()
		{
			base.Awake();
			this.Check("currencyView", this.currencyView != null, LogType.Warning);
		}

		protected override void Start()
		{
			base.Start();
			this.Check("Tables", this.Tables != null, LogType.Warning);
			this.initialized = true;
			if (this.showOnStart)
			{
				this.UpdateView();
			}
		}

		private void UpdateView()
		{
			if (!this.gameObject.activeInHierarchy)
			{
				return;
			}
			// The total defaults to 0 with multiplier 1, which is what is shown when there is no
			// race, no tables or no matching bet.
			double num = 0.0;
			int num2 = 1;
			if (this.Tables != null && this.raceInfo != null && this.Tables != null)
			{
				// A bet counts when it is placed on this race's event and bet type and is either
				// waiting or closable.
				var enumerable = from b in this.Tables.GetRecords<BetRecord.Info>()
					where b.IsPlacedOnRace(this.raceInfo.EventKey, this.betType) && (b.BetStatus == BetStatus.Waiting || b.IsClosable)
					select b;
				foreach (BetRecord.Info info in enumerable)
				{
					// Each bet's estimate uses its win and place odds, its stake and the race's
					// runner count, and all estimates are added up.
					num += OddsHelper.GetEstimatedPlaceWin(info.WinNumerator, info.WinDenominator, info.PlaceNumerator, info.PlaceDenominator, (float)info.Amount, this.runnerCount);
				}
				if (enumerable.Any<BetRecord.Info>())
				{
					// The multiplier comes from the first matching bet. If others differ, a
					// warning is logged but the first bet's value is still used.
					num2 = enumerable.First<BetRecord.Info>().WinMultiplier;
					if (enumerable.Any((BetRecord.Info b) => b.WinMultiplier != num2))
					{
						UnityEngine.Debug.LogWarningFormat("EstimatedWinView failed to show estimated win coin amount for '{0}' race due to it has bets with differend win multipliers", new object[]
						{
							this.raceInfo.EventKey
						});
					}
				}
			}
			if (this.currencyView != null)
			{
				if (this.displayMultiplier)
				{
					// The multiplier is passed only when requested, and 1 otherwise.
					this.currencyView.Show(num, -1, num2);
				}
				else
				{
					this.currencyView.Show(num, -1, 1);
				}
			}
		}

		public void Show(IRaceInfo raceInfo, BetType betType, bool displayMultiplier = false)
		{
			this.raceInfo = raceInfo;
			this.betType = betType;
			// With no race, the runner count is 0.
			this.runnerCount = ((raceInfo != null) ? raceInfo.RunnerCount : 0);
			this.displayMultiplier = displayMultiplier;
			this.gameObject.SetActive(true);
			if (!this.initialized)
			{
				this.showOnStart = true;
			}
			else
			{
				this.UpdateView();
			}
		}

		public void Hide()
		{
			this.gameObject.SetActive(false);
			// Clearing the race makes a later UpdateView show 0 until Show is called again.
			this.raceInfo = null;
			this.betType = BetType.Undefined;
		}
	}
}
