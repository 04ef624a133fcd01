/*
 * Holds the state of an around-the-world betting game: the stage number, score, winning, race
 * limit, start times, and the event keys of the stage races, the races to bet on and the history
 * races. The Load methods read values into locals and assign them only in a transaction success
 * handler, which also sets a dirty flag; Changed is raised once the transaction commits. The
 * interface getters call Validate, which, while the flag is set, rebuilds race lists from the
 * tables and groups AroundTheWorld bets by stage race. It then recomputes the stage summary and
 * the stage winning from those bets. A debug GUI prints the raw fields.
 */
using BelnoRix.Networking;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityLibrary.Debuging;
using UnityLibrary.Network;
using UnityLibrary.Serialization;
using UnityLibrary.Tables;
namespace BelnoRix
{
	public class AWData : IAWData, IGuiDebug
	{
		/// <summary>
		/// Raised through EmitChanged, which each Load method registers as a commit handler, so it
		/// fires after the new values are assigned.
		/// </summary>
		public event Action Changed;

		#region [Movable to IAWData]

		[Inject]
		public Constants Constants { get; private set; }

		[Inject]
		public IDateTimeProvider DateTimeProvider { get; set; }

		[Inject]
		public IHPTablesManager Tables { get; private set; }

		[SerializeField]
		private long totalScore;

		/// <summary>
		/// Stored winning; the public TotalWinnig adds the cached currentStageWinning to it.
		/// </summary>
		[SerializeField]
		private long totalWinnig;

		[SerializeField]
		private int freeBetReplace;

		/// <summary>
		/// Loaded from the "currentStageBetLimit" field. UpdateSummary compares the number of stage
		/// races that have bets against it to set CanPlaceBet.
		/// </summary>
		[SerializeField]
		private int raceCount;

		#endregion

		#region [Local]
		public AWData()
		{
		}

		private TableContainer.EventSender eventSender;

		/// <summary>
		/// The debug view prints "---" when this is not positive.
		/// </summary>
		[SerializeField]
		private int currentStage = 1;


		/// <summary>
		/// DateTime.MinValue means unset; IsGameTimedOut is false while it holds that value.
		/// </summary>
		[SerializeField]
		private DateTime gameStartTime = DateTime.MinValue;

		[SerializeField]
		private DateTime stageStartTime = DateTime.MinValue;

		/// <summary>
		/// Raw stage keys; Update resolves them to race records, dropping invalid keys and keys
		/// with no record.
		/// </summary>
		[SerializeField]
		private List<ISportEventKey> stageSportEventKeys = new List<ISportEventKey>();

		[SerializeField]
		private List<ISportEventKey> sportEventKeysToBet = new List<ISportEventKey>();

		private List<IRaceInfo> racesToBet = new List<IRaceInfo>();

		/// <summary>
		/// Rebuilt by Update. Each resolved stage race maps to the bets placed on it, with an empty
		/// list when it has none. Bets, StageRaces, the summary and the stage winning are all read
		/// from here.
		/// </summary>
		private Dictionary<IRaceInfo, List<BetRecord.Info>> stageRaceBetsDic = new Dictionary<IRaceInfo, List<BetRecord.Info>>();

		/// <summary>
		/// One inner key list per history entry; Update resolves each inner list into one entry of
		/// historyRaces, keeping the order.
		/// </summary>
		[SerializeField]
		private List<List<ISportEventKey>> historySportEventKeys = new List<List<ISportEventKey>>();
		private List<IEnumerable<IRaceInfo>> historyRaces = new List<IEnumerable<IRaceInfo>>();


		/// <summary>
		/// Cached by Update, so it only changes when Validate runs while the data is dirty.
		/// </summary>
		[SerializeField]
		private long currentStageWinning;

		/// <summary>
		/// Element name passed to GoInto and GoOut for each array element in the race-key loaders.
		/// </summary>
		private const string RacesSerializationName = "AWData.Races";
		private const string EventKeyName = "itemID";

		private const string CurrentStageName = "currentStage";
		private const string TotalScoreName = "score";
		private const string TotalWinnigName = "totalWin";
		private const string FreeBetReplaceName = "freeBetReplace";

		private const string GameStartTimeName = "gameStartTime";
		private const string GameStartDateName = "gameStartDate";
		private const string StageStartTimeName = "stageStartTime";
		private const string StageStartDateName = "stageStartDate";

		private const string RaceCountName = "currentStageBetLimit";

		/// <summary>
		/// A single instance reset and refilled by UpdateSummary; the Summary getter returns this
		/// same object each time.
		/// </summary>
		private AWStageSummary summary = new AWStageSummary();

		#endregion
		private void CreateEventSender()
		{
			eventSender = Tables.CreateEventSender<IRaceInfo>()
				.SubscribeTableChanged<BetTable>();
			eventSender += new Action(OnDataChanged);
		}

		private void OnDataChanged()
		{
			// Marks derived data stale so the next validating getter rebuilds it.
			isChanged = true;
		}

		private void Clear()
		{
			if (eventSender != null)
				eventSender.Clear();
		}

		/// <summary>
		/// Runs from every validating getter, so the table lookups and rebuild happen lazily, only
		/// once after each change.
		/// </summary>
		private void Validate()
		{
			if (eventSender != null)
				eventSender.Validate();

			if (isChanged)
				Update();
		}

		/// <summary>
		/// Adds the estimated place win of every Won bet. A race's jackpot payoff is added only
		/// once per event key, however many bets won on it. Example: two won bets estimated at
		/// 120.4 and 80.2 on a race whose payoff is 500 give 120.4 + 500 + 80.2 = 700.6, which
		/// rounds to 701.
		/// </summary>
		private long GetCurrentStageWinning()
		{
			IRaceInfo raceInfo;
			double winning = 0.0;

			// Allocated only when the first jackpot is counted.
			List<ISportEventKey> countedJackpots = null;

			foreach (var p in stageRaceBetsDic)
			{
				raceInfo = p.Key;
				double currentRaceWinni = 0.0;

				foreach (var b in p.Value)
				{
					if (b.BetStatus == BetStatus.Won)
					{
						double betWinning = OddsHelper.GetEstimatedPlaceWin(b.WinNumerator, b.WinDenominator, b.PlaceNumerator, b.PlaceDenominator, b.Amount, raceInfo.RunnerCount);
						if (raceInfo.JackpotInfo != null && raceInfo.JackpotInfo.Payoff > 0)
							if (countedJackpots == null || !countedJackpots.Contains(raceInfo.EventKey))
							{
								if (countedJackpots == null)
									countedJackpots = new List<ISportEventKey>();

								countedJackpots.Add(raceInfo.EventKey);
								betWinning += raceInfo.JackpotInfo.Payoff;
							}

						currentRaceWinni += betWinning;
					}
				}

				winning += currentRaceWinni;
			}

			// Math.Round with no mode rounds midpoints to even, so 2.5 becomes 2 before
			// RoundCoinsToInt.
			return OddsHelper.RoundCoinsToInt(Math.Round(winning));
		}

		/// <summary>
		/// The order matters: stageRaceBetsDic must be rebuilt before UpdateSummary and
		/// GetCurrentStageWinning, which both read it. The flag is cleared only at the end.
		/// </summary>
		private void Update()
		{
			var currentRaces = stageSportEventKeys.Where((k) => k.IsValid)
				.Select((key) => Tables.GetRecord<IRaceInfo>(key)).Where((r) => r != null).ToList();
			// Deferred query: the filter over the bet table runs again for each race in the loop
			// below and is materialized per race by ToList. It keeps non-Closed AroundTheWorld
			// bets with a valid key that is among the stage keys.
			var currentRaceBets = Tables.GetRecords<BetRecord.Info>().Where((b) => b.BetStatus != BetStatus.Closed
				&& b.BetType == BetType.AroundTheWorld && SportEventKey.InvalidKey != b.EventKey
				&& stageSportEventKeys.Contains(b.EventKey));

			// Cleared before rebuilding, so races no longer resolvable drop out of StageRaces and
			// Bets.
			stageRaceBetsDic.Clear();
			foreach (var race in currentRaces)
			{
				var bs = currentRaceBets.Where((b) => b.IsPlacedOnRace(race.EventKey));
				stageRaceBetsDic.Add(race, bs.ToList());
			}

			racesToBet.Clear();
			racesToBet = sportEventKeysToBet.Where((k) => k.IsValid).Select((key) => Tables.GetRecord<IRaceInfo>(key))
				.Where((r) => r != null).ToList();

			historyRaces.Clear();
			foreach (var historyKey in historySportEventKeys)
			{
				var races = historyKey.Where((k) => k.IsValid).Select((key) => Tables.GetRecord<IRaceInfo>(key))
					.Where((r) => r != null).ToList();
				historyRaces.Add(races);
			}

			UpdateSummary();
			currentStageWinning = GetCurrentStageWinning();

			isChanged = false;
		}

		/// <summary>
		/// Resets every flag, then derives each one from the per-race bet lists and race statuses;
		/// RaceCount and IsGameTimedOut also feed in.
		/// </summary>
		private AWStageSummary UpdateSummary()
		{
			summary.HasLostRace = false;
			summary.HasCancelledRace = false;
			summary.HasWaitingBet = false;
			summary.HasWonRace = false;
			summary.CanPlaceBet = false;
			summary.HasAnyBet = false;
			summary.CanBeRestarted = false;
			summary.IsStageComplete = false;

			foreach (var p in stageRaceBetsDic)
			{
				var r = p.Key;
				var bs = p.Value;

				// All is true on an empty list, so the count check keeps a race without bets from
				// counting as cancelled.
				if (!summary.HasCancelledRace && bs.Count > 0)
				{
					if (bs.All((b) => b.BetStatus == BetStatus.Cancelled))
						summary.HasCancelledRace = true;
				}

				if (!summary.HasWaitingBet)
				{
					if (bs.Any((b) => b.BetStatus == BetStatus.Waiting))
						summary.HasWaitingBet = true;
				}

				// Needs bets and a race that is not Live; a race counts as lost only when every
				// one of its bets is Lost.
				if (!summary.HasLostRace && bs.Any() && r.RaceStatus != RaceStatus.Live)
				{
					if (bs.All((b) => b.BetStatus == BetStatus.Lost))
						summary.HasLostRace = true;
				}

				// Any is false on an empty list, so no non-empty guard is needed here.
				if (!summary.HasWonRace && r.RaceStatus != RaceStatus.Live)
				{
					if (bs.Any((b) => b.BetStatus == BetStatus.Won))
						summary.HasWonRace = true;
				}
			}

			// if not all races of the stage have bets
			if (stageRaceBetsDic.Count((p) => p.Value.Count > 0) < RaceCount)
				summary.CanPlaceBet = true;

			// A Live stage race counts as waiting even if none of its bets is in the Waiting
			// status.
			if (!summary.HasWaitingBet && stageRaceBetsDic.Keys.Any())
			{
				if (stageRaceBetsDic.Keys.Any((r) => r.RaceStatus == RaceStatus.Live))
					summary.HasWaitingBet = true;
			}

			// Derived only from the four flags above, so a race whose bets are all in some other
			// status does not set it.
			if (summary.HasWonRace || summary.HasLostRace || summary.HasWaitingBet || summary.HasCancelledRace)
				summary.HasAnyBet = true;

			// Restart needs nothing waiting, plus either a bet outcome or a timed-out game, plus
			// no bet in the Undefined status; with no bets at all, All is true.
			if (!summary.HasWaitingBet)
			{
				if (summary.HasAnyBet || IsGameTimedOut)
				{
					var bs = stageRaceBetsDic.Values.SelectMany((b) => b);
					if (bs.All((b) => b.BetStatus != BetStatus.Undefined))
						summary.CanBeRestarted = true;
				}
			}

			// Example: with RaceCount 3, three races each with a Won bet, nothing Live, and none
			// lost or cancelled, 3 < 3 is false, so CanPlaceBet stays false and the stage is
			// complete. If only two races had bets, CanPlaceBet would block completion.
			if (summary.HasWonRace && !summary.HasCancelledRace && !summary.HasWaitingBet
				&& !summary.CanPlaceBet && !summary.HasLostRace)
				summary.IsStageComplete = true;

			return summary;
		}
		#region [IAWData]

		DateTime IAWData.GameStartTime
		{
			get { return gameStartTime; }
		}

		long IAWData.TotalScore
		{
			get { return totalScore; }
		}

		/// <summary>
		/// Reads the cache without calling Validate, so it can lag until a validating getter runs.
		/// </summary>
		public long TotalWinnig
		{
			get { return totalWinnig + currentStageWinning; }
		}
		public long CurrentStageWinning
		{
			get { return currentStageWinning; }
		}
		public bool IsGameTimedOut
		{
			get
			{
				// Example: with ATWGameDuration 60, the game times out once UtcNow is 60 or more
				// minutes past gameStartTime.
				return gameStartTime != DateTime.MinValue && (DateTimeProvider.UtcNow - gameStartTime) >= TimeSpan.FromMinutes(Constants.ATWGameDuration);
			}
		}

		int IAWData.CurrentStage
		{
			get { return currentStage; }
		}

		DateTime IAWData.StageStartTime
		{
			get { return stageStartTime; }
		}

		int IAWData.FreeBetReplace
		{
			get { return freeBetReplace; }
		}

		public int RaceCount
		{
			get { return raceCount; }
		}

		int IAWData.NextStageRaceCount
		{
			// Example: RaceCount 3 gives 4.
			get { return RaceCount + 1; }
		}

		long IAWData.AditionalBonus
		{
			get { return 0L; }
		}

		long IAWData.CurrentStageScore
		{
			get { return 0L; }
		}

		IEnumerable<BetRecord.Info> IAWData.Bets
		{
			get
			{
				Validate();
				// Flattened lazily, so enumerating it later reflects the dictionary as it is at
				// that moment.
				return stageRaceBetsDic.Values.SelectMany(raceBets => raceBets);
			}
		}

		public IEnumerable<IRaceInfo> StageRaces
		{
			get
			{
				Validate();
				return stageRaceBetsDic.Keys;
			}
		}

		IEnumerable<IRaceInfo> IAWData.RacesToBet
		{
			get
			{
				Validate();
				return racesToBet;
			}
		}


		IEnumerable<IEnumerable<IRaceInfo>> IAWData.HistoryRaces
		{
			get
			{
				Validate();
				return historyRaces;
			}
		}

		IAWStageSummary IAWData.Summary
		{
			get
			{
				Validate();
				return summary;
			}
		}

		int IAWData.WinningRaceCount
		{
			get;
		}

		int IAWData.LostRaceCount
		{
			get;
		}

		int IAWData.CancelledRaceCount
		{
			get;
		}
		#endregion







		/// <summary>
		/// Reads every element into a local list; nothing is assigned unless each element is
		/// entered, read and left. A failed GoInto returns at once without calling GoOut.
		/// </summary>
		public bool LoadRacesToBet(IReadDataSerializer serializer, IDataSerializeTransactionHolder transactionHolder)
		{
			var arrayLength = serializer.ArrayLength;
			List<ISportEventKey> temp_eventKeyDTOs = new List<ISportEventKey>(arrayLength);
			bool result = true;
			for (int i = 0; i < arrayLength; ++i)
			{
				if (!serializer.GoInto(i, RacesSerializationName))
					return false;
				// A missing field does not throw; it sets result to false, which aborts the load
				// below.
				var data = serializer.ReadFromSerializer<BelnoRix.Networking.SportEventKeyDTO>(EventKeyName, ref result, throwExceptionIfMissing: false);
				result = DataSerializableHelper.GoOut(serializer, RacesSerializationName) && result;
				if (result)
					temp_eventKeyDTOs.Add(new SportEventKey(data));
				else
				{
					temp_eventKeyDTOs.Clear();
					return false;
				}
			}
			// Short-circuits: once result is false, neither handler is registered and the current
			// keys stay unchanged.
			result = result && transactionHolder.AddTrSuccessHandler(() =>
			{
				this.sportEventKeysToBet = temp_eventKeyDTOs;
				isChanged = true;
			});
			result = result && transactionHolder.AddTrCommitedHandler(EmitChanged);
			return result;
		}

		/// <summary>
		/// Same loop as LoadRacesToBet, but the success handler replaces the stage keys instead.
		/// </summary>
		public bool LoadStageRaces(IReadDataSerializer serializer, IDataSerializeTransactionHolder transactionHolder)
		{
			var arrayLength = serializer.ArrayLength;
			List<ISportEventKey> temp_eventKeyDTOs = new List<ISportEventKey>(arrayLength);
			bool result = true;
			for (int i = 0; i < arrayLength; ++i)
			{
				if (!serializer.GoInto(i, RacesSerializationName))
					return false;
				var data = serializer.ReadFromSerializer<BelnoRix.Networking.SportEventKeyDTO>(EventKeyName, ref result, throwExceptionIfMissing: false);
				result = DataSerializableHelper.GoOut(serializer, RacesSerializationName) && result;
				if (result)
					temp_eventKeyDTOs.Add(new SportEventKey(data));
				else
				{
					temp_eventKeyDTOs.Clear();
					return false;
				}
			}
			result = result && transactionHolder.AddTrSuccessHandler(() =>
			{
				this.stageSportEventKeys = temp_eventKeyDTOs;
				isChanged = true;
			});
			result = result && transactionHolder.AddTrCommitedHandler(EmitChanged);
			return result;
		}

		/// <summary>
		/// Nested arrays: each outer element goes through LoadSerializable under a name carrying
		/// its index, and its inner key array is read the same way as in the other loaders.
		/// </summary>
		public bool LoadHistoryRaces(IReadDataSerializer serializer, IDataSerializeTransactionHolder transactionHolder)
		{
			var arrayLength = serializer.ArrayLength;
			List<List<ISportEventKey>> temp_eventKeyDTOsList = new List<List<ISportEventKey>>(arrayLength);
			bool result = true;
			// The result condition ends the outer loop at the first failed entry.
			for (int i = 0; i < arrayLength && result; ++i)
			{
				result = result && DataSerializableHelper.LoadSerializable(serializer, i, (s) =>
				{
					var arrayLength_ = s.ArrayLength;

					List<ISportEventKey> temp_eventKeyDTOs = new List<ISportEventKey>(arrayLength_);
					for (int j = 0; j < arrayLength_; ++j)
					{
						if (!s.GoInto(j, RacesSerializationName))
							return false;

						// Fresh per inner element, so each key read fails on its own result.
						bool result_ = true;

						var data = s.ReadFromSerializer<BelnoRix.Networking.SportEventKeyDTO>(EventKeyName, ref result_, throwExceptionIfMissing: false);
						result_ = DataSerializableHelper.GoOut(s, RacesSerializationName) && result_;
						if (result_)
							temp_eventKeyDTOs.Add(new SportEventKey(data));
						else
						{
							temp_eventKeyDTOs.Clear();
							return false;
						}
					}
					temp_eventKeyDTOsList.Add(temp_eventKeyDTOs);
					return true;
				}, string.Format("AWData.HistoryRaces[{0}]", i));
			}
			result = result && transactionHolder.AddTrSuccessHandler(() =>
			{
				this.historySportEventKeys = temp_eventKeyDTOsList;
				isChanged = true;
			});
			result = result && transactionHolder.AddTrCommitedHandler(EmitChanged);
			return result;
		}

		/// <summary>
		/// Reads every field into locals with one shared result flag. currentStage and the race
		/// limit are required; the other fields are optional. No field is assigned until the
		/// transaction succeeds.
		/// </summary>
		public bool LoadData(IReadDataSerializer serializer, IDataSerializeTransactionHolder transactionHolder)
		{
			bool result = true;


			int temp_currentStage = serializer.ReadIntFromSerializer(CurrentStageName, ref result);

			long temp_totalScore = serializer.ReadLongFromSerializer(TotalScoreName, ref result, isOptional: true);

			long temp_totalWinnig = serializer.ReadLongFromSerializer(TotalWinnigName, ref result, isOptional: true);

			int temp_freeBetReplace = serializer.ReadIntFromSerializer(FreeBetReplaceName, ref result, isOptional: true);

			int temp_raceCount = serializer.ReadIntFromSerializer(RaceCountName, ref result);

			string gameStartDate = serializer.ReadStringFromSerializer(GameStartDateName, ref result, isOptional: true);
			string gameStartTime = serializer.ReadStringFromSerializer(GameStartTimeName, ref result, isOptional: true);

			string stageStartDate = serializer.ReadStringFromSerializer(StageStartDateName, ref result, isOptional: true);
			string stageStartTime = serializer.ReadStringFromSerializer(StageStartTimeName, ref result, isOptional: true);
			DateTime temp_gameStartDateTime = DateTime.MinValue;
			// Game and stage start each come as a date string and a time string; a failed pair
			// conversion fails the whole load.
			if (result && !DataSerializableHelper.StringSecPairToDateTime(gameStartDate, gameStartTime, out temp_gameStartDateTime, "0"))
				result = false;
			DateTime temp_stageStartDateTime = DateTime.MinValue;
			if (result && !DataSerializableHelper.StringSecPairToDateTime(stageStartDate, stageStartTime, out temp_stageStartDateTime, "0"))
				result = false;

			result = result && transactionHolder.AddTrSuccessHandler(() =>
			{
				this.currentStage = temp_currentStage;
				this.totalScore = temp_totalScore;
				this.totalWinnig = temp_totalWinnig;
				this.freeBetReplace = temp_freeBetReplace;
				this.raceCount = temp_raceCount;
				this.gameStartTime = temp_gameStartDateTime;
				this.stageStartTime = temp_stageStartDateTime;
				isChanged = true;
			});

			result = result && transactionHolder.AddTrCommitedHandler(EmitChanged);
			return result;
		}

		// hack to be able to throw event when data changed.
		private void EmitChanged()
		{
			UnityLibrary.Additions.EventSender.SendEvent(Changed);
		}

		UnityEngine.Vector2 IGuiDebug.GuiSizeHint
		{
			get
			{
				return guiSizeHint;
			}
		}
		/// <summary>
		/// Starts at 300 by 20 and is raised on each draw to fit the measured text, at least 200 by
		/// 300.
		/// </summary>
		private Vector2 guiSizeHint = new Vector2(300, 20);
		private Vector2 scrollVector = Vector2.zero;
		private Vector2 viewportSize = Vector2.zero;

		private bool isChanged = true;

		/// <summary>
		/// Stores the viewport size for the scroll view, then draws the titled box and its
		/// contents.
		/// </summary>
		void IGuiDebug.UpdateGui(Rect viewport)
		{
			viewportSize = viewport.size;

			GUI.Box(viewport, "AWData");
			GuiWindowFunction(viewport);
		}

		/// <summary>
		/// Builds one multi-line string from the raw fields and measures it to size the scroll
		/// content and the size hint. It does not call Validate, so the summary and winnings shown
		/// are from the last rebuild.
		/// </summary>
		private void GuiWindowFunction(Rect viewport)
		{
			Rect viewableArea = new Rect();

			GUIContent text = new GUIContent();
			text.text += string.Format("currentStage = {0}", currentStage > 0 ? currentStage.ToString() : "---") + Environment.NewLine;
			text.text += string.Format("summary = '{0}'", summary.ToString()) + Environment.NewLine;
			text.text += string.Format("totalScore = {0}", totalScore) + Environment.NewLine;
			text.text += string.Format("totalWinnig = {0}", TotalWinnig) + Environment.NewLine;
			text.text += string.Format("currentStageWinning = {0}", CurrentStageWinning) + Environment.NewLine;
			text.text += string.Format("freeBetReplace = {0}", freeBetReplace) + Environment.NewLine;
			text.text += string.Format("gameStartTime = {0}", gameStartTime != DateTime.MinValue ? gameStartTime.ToString("yyyy/MM/dd HH:mm:ss") : "---") + Environment.NewLine;
			text.text += string.Format("stageStartTime = {0}", stageStartTime != DateTime.MinValue ? stageStartTime.ToString("yyyy/MM/dd HH:mm:ss") : "---") + Environment.NewLine;
			text.text += string.Format("totalWinnig = {0}", TotalWinnig) + Environment.NewLine;

			string racesToBetString = string.Empty;
			for (int i = 0; i < sportEventKeysToBet.Count; ++i)
			{
				// Joins the keys as quoted items separated by commas.
				racesToBetString += string.Format(i > 0 ? ", '{0}'" : "'{0}'", sportEventKeysToBet[i]);
			}
			text.text += string.Format("racesToBet[{0}] = {1}", sportEventKeysToBet.Count, string.Format("[{0}]", racesToBetString)) + Environment.NewLine;

			string stageRacesString = string.Empty;
			for (int i = 0; i < stageSportEventKeys.Count; ++i)
			{
				stageRacesString += string.Format(i > 0 ? ", '{0}'" : "'{0}'", stageSportEventKeys[i]);
			}
			// Shows the number of stage keys against RaceCount, e.g. "stageRaces[2/3]".
			text.text += string.Format("stageRaces[{0}/{1}] = {2}", stageSportEventKeys.Count, RaceCount, string.Format("[{0}]", stageRacesString)) + Environment.NewLine;

			string racesHisotryString = string.Empty;
			for (int i = 0; i < historySportEventKeys.Count; ++i)
			{
				racesHisotryString += i > 0 ? ", [" : "[";
				for (int j = 0; j < historySportEventKeys[i].Count; ++j)
				{
					racesHisotryString += string.Format(j > 0 ? ", '{0}'" : "'{0}'", historySportEventKeys[i][j]);
				}
				racesHisotryString += "]";
			}
			text.text += string.Format("historyRaces[{0}] = {1}", historySportEventKeys.Count, string.Format("[{0}]", racesHisotryString)) + Environment.NewLine;

			int lineWidth = Mathf.CeilToInt(GUI.skin.label.CalcSize(text).x);
			int lineHeight = Mathf.CeilToInt(GUI.skin.label.CalcSize(text).y);
			viewableArea.width = Mathf.Max(viewableArea.width, lineWidth);
			// viewableArea starts at zero, so this sets the height to the measured text height.
			viewableArea.height += Mathf.Max(viewableArea.height, lineHeight);

			guiSizeHint.x = Mathf.Max(200, viewableArea.width);
			guiSizeHint.y = Mathf.Max(300, viewableArea.height);

			float t = 0f;

			// Shifted down by 20 so the scroll view sits below the box title.
			scrollVector = GUI.BeginScrollView(new Rect(viewport.x, viewport.y + 20, viewportSize.x, viewportSize.y - 20), scrollVector, viewableArea);

			// GUI.skin is shared, so the label alignment is saved here and restored after drawing.
			TextAnchor alignmentTmp = GUI.skin.label.alignment;
			GUI.skin.label.alignment = TextAnchor.MiddleLeft;

			GUI.Label(new Rect(0, t, lineWidth, lineHeight), text.text);

			GUI.skin.label.alignment = alignmentTmp;
			GUI.EndScrollView();
		}
	}
}
