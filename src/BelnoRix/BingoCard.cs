/*
 * Builds a per-card view of races and bingo bets from the injected tables, groups the bets by
 * race, and derives a status summary and a coin payout from them. SetBingoCard stores the id,
 * creates a table event sender on its first call, and runs Update; after that, any change to
 * BingoCardTable or BetTable reruns Update with the stored id. Update rebuilds the race-to-bets
 * dictionary, then recomputes the summary and then the winning, in that order, because GetWinning
 * reads the summary's IsWinning flag. Public getters call Validate on the event sender, if one
 * exists, before returning cached values, and a debug GUI panel prints them all.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityLibrary.Debuging;
using UnityLibrary.Network;
using UnityLibrary.Tables;
using strange.extensions.injector.api;


using BelnoRix.Gui;
namespace BelnoRix
{
	public class BingoCard : IBingoCard, IGuiDebug
	{
		///////////////////////////////////////////////////////////////////////////////////////////////////////////
	
		[Inject]
		public IHPTablesManager Tables { get; private set; }

		[Inject]
		public IDateTimeProvider DateTimeProvider { get; private set; }

		[Inject]
		public Constants Constants { get; private set; }

		///////////////////////////////////////////////////////////////////////////////////////////////////////////

		private long bingoCardId = -1;

		/// <summary>
		/// Keyed by each race found for the card's event keys; a race with no matching bets maps to
		/// an empty list, which is how HasRacesToBetOn detects open races.
		/// </summary>
		private Dictionary<IRaceInfo, List<BetRecord.Info>> raceBetsDic = new Dictionary<IRaceInfo, List<BetRecord.Info>>();

		/// <summary>
		/// One instance is reset and refilled on every recompute, so a reference obtained from
		/// Summary reflects later updates.
		/// </summary>
		private Gui.BingoCardSummary cardSummary = new Gui.BingoCardSummary();

		/// <summary>
		/// Cached result of GetWinning, refreshed only by Update.
		/// </summary>
		private long winning = 0;

		/// <summary>
		/// Stays null until the first SetBingoCard call; Clear and Validate skip it while it is
		/// null.
		/// </summary>
		private TableContainer.EventSender eventSender;

		///////////////////////////////////////////////////////////////////////////////////////////////////////////

		private Gui.BingoCardSummary GetBingoCardSummary()
		{
			//-----------------------------------------------------------------
			// pre-compute card summary
			this.cardSummary.HasLostRace = false;
			this.cardSummary.HasCancelledRace = false;
			this.cardSummary.HasWaitingBet = false;
			this.cardSummary.HasWonRace = false;
			this.cardSummary.HasRacesToBetOn = false;
			this.cardSummary.HasAnyBet = false;
			this.cardSummary.CanBeCollected = false;
			this.cardSummary.IsWinning = false;

			int raceCounter = 0;
			// Each flag, once true, is not checked again for later races, so the loop only ever
			// sets flags and never clears them.
			foreach (var pair in raceBetsDic)
			{
				var race = pair.Key;
				var bets = pair.Value;
				raceCounter++;
				//----------------------------------
				// summary for cancelled race
				if (this.cardSummary.HasCancelledRace == false)
				{
					// The count check matters because All is true on an empty list, so without it
					// a race with no bets would count as cancelled.
					if (bets.Count > 0)
					{
						if (bets.All(b => b.BetStatus == BetStatus.Cancelled))
						{
							this.cardSummary.HasCancelledRace = true;
						}
					}
				}
				//---------------------------------
				// summary for waiting bet
				if (this.cardSummary.HasWaitingBet == false)
				{
					if (bets.Any(b => b.BetStatus == BetStatus.Waiting))
					{
						this.cardSummary.HasWaitingBet = true;
					}
				}
				//----------------------------------
				// summary for lost race
				if (this.cardSummary.HasLostRace == false && bets.Any() && race.RaceStatus != RaceStatus.Live)
				{
					// A race counts as lost only when it is not Live and every bet on it lost; a
					// race with one Lost and one Won bet does not qualify.
					if (bets.All(b => b.BetStatus == BetStatus.Lost))
					{
						this.cardSummary.HasLostRace = true;
					}
				}
				//--------------------------------
				// summary for won race
				if (this.cardSummary.HasWonRace == false && race.RaceStatus != RaceStatus.Live)
				{
					// One Won bet is enough, but only once the race is no longer Live.
					if (bets.Any(b => b.BetStatus == BetStatus.Won))
					{
						this.cardSummary.HasWonRace = true;
					}
				}
				//-----------------------------------------
				// summary for unset bets on race
				if (this.cardSummary.HasRacesToBetOn == false && bets.Count == 0 && race.RaceStatus == RaceStatus.Waiting)
				{
					// Set only for a race still in Waiting status that has no bet, meaning the
					// player can still bet on it.
					this.cardSummary.HasRacesToBetOn = true;
				}
			}

			// A Live race also counts as waiting, so a card with a running race cannot be
			// collected or be winning.
			if(this.cardSummary.HasWaitingBet == false && this.Races.Any())
			{
				// at least one race is live for the card and no bet has been placed
				if (this.Races.Any(r => r.RaceStatus == RaceStatus.Live))
				{
					this.cardSummary.HasWaitingBet = true;
				}
			}
			//-------------------------------------
			// summary for any race
			if (this.cardSummary.HasWonRace || this.cardSummary.HasLostRace || this.cardSummary.HasWaitingBet || this.cardSummary.HasCancelledRace)
			{
				// Derived only from the four outcome flags, so a card whose only bets are
				// Undefined or on no race reports no bet.
				this.cardSummary.HasAnyBet = true;
			}
			//-------------------------------------
			// summary for collected bingo card
			if (this.cardSummary.HasWaitingBet == false)
			{
				// Collectable needs no waiting bet, at least one settled race, and no bet anywhere
				// on the card left Undefined.
				if (this.cardSummary.HasWonRace || this.cardSummary.HasLostRace || this.cardSummary.HasCancelledRace)
				{
					var raceBetsList = this.raceBetsDic.Values.SelectMany(b=>b);
					if (raceBetsList.All(b => b.BetStatus != BetStatus.Undefined))
					{
						this.cardSummary.CanBeCollected = true;
					}
				}
			}
			//-----------------------------------------------
			// summary for winning bingo card
			if (this.cardSummary.HasWonRace && !this.cardSummary.HasCancelledRace && !this.cardSummary.HasWaitingBet && !this.cardSummary.HasRacesToBetOn && !this.cardSummary.HasLostRace)
			{
				// Winning needs a won race and no lost, cancelled, waiting or still-open race; for
				// example three races each holding a Won bet are winning, but the same card with a
				// fourth race in Waiting status and no bet is not.
				this.cardSummary.IsWinning = true;
			}

			return this.cardSummary;
		}

		//------------------------------------------------------------------------------------------------------------------------------------

		private long GetWinning()
		{
			double totalWin = 0;
			IRaceInfo eventKey = null;

			foreach (var pair in this.raceBetsDic)
			{
				eventKey = pair.Key;
				var raceBets = pair.Value;
				var winBeforeMultiplier = 0.00;

				foreach (var bet in raceBets)
				{
					var win = 0.00;

					// Only won bets are paid through the place-win estimate; other bets count as
					// zero.
					if (bet.BetStatus == BetStatus.Won)
					{
						// Only Won bets are priced, using the RunnerCount of the race the bet is
						// grouped under.
						win = OddsHelper.GetEstimatedPlaceWin(
							bet.WinNumerator,
							bet.WinDenominator,
							bet.PlaceNumerator,
							bet.PlaceDenominator,
							(float)bet.Amount,
							eventKey.RunnerCount);
					}

					winBeforeMultiplier += win; //here is the sum of all the win before multiplier.
				}

				totalWin += winBeforeMultiplier;
			}

			//here is the multiple
			if (this.Summary.IsWinning == true)
			{
				// The multiplier applies to the whole sum, and only when the summary computed just
				// before reports a winning card.
				totalWin *= Constants.BingoMultiplier;
			}

			// Math.Round on a double rounds halves to even, so 7.5 multiplied by 3 gives 22.5,
			// which becomes 22 before RoundCoinsToInt is applied.
			return OddsHelper.RoundCoinsToInt(Math.Round(totalWin));
		}

		///////////////////////////////////////////////////////////////////////////////////////////////////////////

		public long Id { get { return this.bingoCardId; } }

		public void SetBingoCard(long bingoCardInfoId)
		{
			if(this.eventSender == null)
				this.CreateEventSender();
			
			this.Update(bingoCardInfoId);
		}
		/// <summary>
		/// Reloads with the stored id, so it relies on SetBingoCard having run first.
		/// </summary>
		void OnDataChanged()
		{
			this.Update(this.bingoCardId);
		}

		void CreateEventSender()
		{
			// Subscribes to both the card table and the bet table, so a change to either one
			// triggers OnDataChanged.
			this.eventSender = this.Tables.CreateEventSender<IRaceInfo>()
				.SubscribeTableChanged<BingoCardTable>()
				.SubscribeTableChanged<BetTable>()
			;

			this.eventSender += this.OnDataChanged;
		}
		/// <summary>
		/// Clears the event sender's subscriptions when the object is finalized.
		/// </summary>
		~BingoCard()
		{
			Clear();
		}

		void Clear()
		{
			if(this.eventSender != null)
				this.eventSender.Clear();
		}
		void Validate()
		{
			if(this.eventSender != null)
				this.eventSender.Validate();
		}

		private void Update(long bingoCardId)
		{
			// The id is stored even when no record exists for it, so a later table change can pick
			// the card up.
			this.bingoCardId = bingoCardId;

			var bingoCardInfo = this.Tables.GetRecord<BingoCardTable, BingoCardRecord.Info>(bingoCardId);
			if(bingoCardInfo != null)
			{
				// Races come from the card's valid event keys; keys without a race record are
				// dropped.
				var races = bingoCardInfo.SportEventKeys.Where(k => k.IsValid).Select(key => this.Tables.GetRecord<IRaceInfo>(key)).Where(r => r != null).ToList();
				// This query is lazy and is re-run for each race in the loop below, so it reads
				// the bet table once per race.
				var betsOnBingoCard = this.Tables.GetRecords<BetRecord.Info>().
					Where(b => b.BetStatus != BetStatus.Closed 
						&& b.BetType == BetType.Bingo 
						&& SportEventKey.InvalidKey != b.EventKey
						&& bingoCardInfo.SportEventKeys.Contains(b.EventKey)
					);

				// Cleared before refilling so that races removed from the card drop out.
				this.raceBetsDic.Clear();
				foreach(IRaceInfo race in races)
				{
					// A bet lands under every race for which IsPlacedOnRace matches its key.
					var betsOnRace = betsOnBingoCard.Where(b => b.IsPlacedOnRace(race.EventKey));
					this.raceBetsDic.Add(race, betsOnRace.ToList());
				}

				this.cardSummary = GetBingoCardSummary();
				this.winning = GetWinning();
			}
			else if(this.raceBetsDic.Any())
			{
				// If the card record has vanished, the data is emptied and recomputed, which
				// leaves every summary flag false and the winning at 0; if the dictionary is
				// already empty, nothing is recomputed.
				this.raceBetsDic.Clear();
				this.cardSummary = GetBingoCardSummary();
				this.winning = GetWinning();
			}
		}
		///////////////////////////////////////////////////////////////////////////////////////////////////////////

		public IEnumerable<IRaceInfo> Races
		{
			get
			{
				Validate();
				return this.raceBetsDic.Keys;
			}
		}

		public IEnumerable<BetRecord.Info> Bets
		{
			get
			{
				Validate();
				// The flattening is lazy and follows the dictionary's race order.
				return this.raceBetsDic.Values.SelectMany((raceBets) => { return raceBets; });
			}
		}

		public Gui.IBingoCardSummary Summary 
		{
			get 
			{
				Validate();
				return this.cardSummary;
			}
		}

		public long Winning
		{
			get
			{
				Validate();
				return this.winning;
			}
		}

		/// <summary>
		/// Number of race with bets
		/// </summary>
		public int RaceCount 
		{
			get 
			{
				Validate();
				// Counts races that have at least one bet, regardless of the bets' status.
				return this.raceBetsDic.Where(p => p.Value != null && p.Value.Any()).Count();
			} 
		}

		/// <summary>
		/// Number of race with a bet on the winner
		/// </summary>
		public int WinningRaceCount 
		{
			get 
			{
				Validate();
				// Counts races with at least one Won bet, even while the race is Live, unlike
				// HasWonRace.
				return this.raceBetsDic.Where(p => p.Value != null &&  p.Value.Any() && p.Value.Any(b => b.BetStatus == BetStatus.Won)).Count();
			}
		}

		/// <summary>
		/// Number of race with no winner
		/// </summary>
		public int LostRaceCount 
		{
			get 
			{
				Validate();
				// Counts races with no Won bet and at least one Lost bet; this is looser than
				// HasLostRace, which needs every bet lost and a race that is not Live.
				return this.raceBetsDic.Where(p => p.Value != null && p.Value.Any() && p.Value.All(b => b.BetStatus != BetStatus.Won) && p.Value.Any(b => b.BetStatus == BetStatus.Lost)).Count();
			}
		}

		/// <summary>
		/// Number of cancelled race
		/// </summary>
		public int CancelledRaceCount 
		{
			get
			{
				Validate();
				// Counts races where no bet is Won or Lost and at least one is Cancelled.
				return this.raceBetsDic.Where(p => p.Value != null && p.Value.Any() && p.Value.All(b => b.BetStatus != BetStatus.Won && b.BetStatus != BetStatus.Lost) && p.Value.Any(b => b.BetStatus == BetStatus.Cancelled)).Count();
			}
		}

		//-------------------------------------------------------------------------------------
		// implementation of IGuiDebug

		private Vector2 guiSizeHint = new Vector2(300, 20);
		Vector2 IGuiDebug.GuiSizeHint { get { return this.guiSizeHint; } }

		private Vector2 scrollVector = Vector2.zero;
		private Vector2 viewportSize = Vector2.zero;

		/// <summary>
		/// Draws a titled box, then the scrollable text inside it.
		/// </summary>
		void IGuiDebug.UpdateGui(Rect viewport)
		{
			this.viewportSize = viewport.size;

			GUI.Box(viewport, "BingoCard");
			this.GuiWindowFunction(viewport);
		}

		/// <summary>
		/// Builds one multi-line text from the card's getters, sizes it with the label style, and
		/// publishes a size hint of at least 200 by 300.
		/// </summary>
		private void GuiWindowFunction(Rect viewport)
		{
			Rect r = new Rect();

			GUIContent logContent = new GUIContent();
			logContent.text += string.Format("id = {0}",  (this.Id != -1) ? this.Id.ToString() : "---") + Environment.NewLine;
			logContent.text += string.Format("summary = '{0}'", (this.Summary != null) ? this.Summary.ToString() : "---" ) + Environment.NewLine;
			logContent.text += string.Format("winning = {0}", this.Winning) + Environment.NewLine;
			logContent.text += string.Format("raceCount = {0}", this.RaceCount) + Environment.NewLine;
			logContent.text += string.Format("winningRaceCount = {0}", this.WinningRaceCount) + Environment.NewLine;
			logContent.text += string.Format("lostRaceCount = {0}", this.LostRaceCount) + Environment.NewLine;
			logContent.text += string.Format("cancelledRaceCount = {0}", this.CancelledRaceCount) + Environment.NewLine;

			string races = string.Empty;
			// Races is enumerated again on every loop test and every element access, each time
			// through Validate.
			for ( int i = 0; this.Races != null &&  i < this.Races.Count(); ++i )
				races += string.Format( i > 0 ? ", '{0}'" : "'{0}'", this.Races.ElementAtOrDefault(i) );
			logContent.text += string.Format( "races[{0}] = {1}", this.Races.Count(), '[' + races + ']' ) + Environment.NewLine;

			string bets = string.Empty;
			for ( int i = 0; this.Bets != null &&  i < this.Bets.Count(); ++i )
				bets += string.Format( i > 0 ? ", '{0}'" : "'{0}'", this.Bets.ElementAtOrDefault(i).Key );
			logContent.text += string.Format( "bets[{0}] = {1}", this.Bets.Count(), '[' + bets + ']' ) + Environment.NewLine;

			var skin = GUI.skin;
			int guiLogWidth = Mathf.CeilToInt(skin.label.CalcSize(logContent).x);
			int guiLogHeight = Mathf.CeilToInt(skin.label.CalcSize(logContent).y);

			r.width = Mathf.Max(r.width, guiLogWidth);
			r.height += Mathf.Max(r.width, guiLogHeight);

			this.guiSizeHint.x = Mathf.Max(200, r.width);
			this.guiSizeHint.y = Mathf.Max(300, r.height);

			// The scroll view starts 20 pixels below the viewport top, leaving room for the box
			// title.
			this.scrollVector = GUI.BeginScrollView( new Rect(viewport.x, viewport.y+20, this.viewportSize.x, this.viewportSize.y-20), scrollVector, r);

			var alignment = GUI.skin.label.alignment;
			// The shared label alignment is changed only for this label and restored right after
			// it.
			GUI.skin.label.alignment = TextAnchor.MiddleLeft;
			float yPos = 0;
			GUI.Label(new Rect(0, yPos, guiLogWidth, guiLogHeight), logContent.text);
			GUI.skin.label.alignment = alignment;

			GUI.EndScrollView();
		}
	}
}
