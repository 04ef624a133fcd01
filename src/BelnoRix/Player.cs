/*
 * Keeps the player's profile and coins, reads and writes them through a keyed serializer, and
 * draws them in a debug window. Bonus coins are first held as pending transactions in loans and
 * loanSumm. TotalCoins counts them until a signal callback commits or rolls them back. Load parses
 * into temporaries and applies them in the transaction holder's success handler. Markers set on
 * bonus collection or deal use let Load keep those local values for a short time.
 */
namespace BelnoRix
{
	using UnityEngine;

	using System;
	using System.Collections.Generic;
	using System.Linq;

	using UnityLibrary.Serialization;
	using UnityLibrary.Network;
	using UnityLibrary.Tables;
	using UnityLibrary.Debuging;
	using UnityLibrary.SocialService;
	using UnityLibrary.Additions;

	public class Player : IPlayer, IDataSerializable, IGuiDebug, IReadDataSerializable
	{
		public event Action Changed;
		public event Action<int, long, PlayerCoinsSource> CoinsAdded;
		public event Action<int> CoinsAddTransactionRollback;
		public event Action<long> LackOfCoins;

		/// <summary>
		/// Sum of the amounts held in loans; TotalCoins adds it to Coins.
		/// </summary>
		private long loanSumm = 0;
		/// <summary>
		/// Incremented before use, so the first id is 1 and -1 is never issued.
		/// </summary>
		private int addCoinTransactionId = 0;

		public static DateTime InvalidDateTime => invalidDateTime;
		/// <summary>
		/// E.g. with an interval of 60, a bonus collected at 12:34 is due after 13:34; the initial
		/// MinValue makes it due at once.
		/// </summary>
		public DateTime NextBonusCollectTime => BonusTime.AddMinutes(Constants.DailyBonusInterval);

		[Inject]
		public IHPTablesManager Tables { get; set; }

		[Inject]
		public Constants Constants { get; set; }

		[Inject]
		public CollectBonusSignal CollectBonusSignal { get; set; }

		[Inject]
		public CollectWelcomeBonusSignal CollectWelcomeBonusSignal { get; set; }

		[Inject]
		public CollectLikeBonusSignal CollectLikeBonusSignal { get; set; }

		[Inject]
		public IGuiSocialService SocialService { get; set; }

		[Inject]
		public IAnalyticsManager AnalyticsManager { get; set; }

		public string Id { get; private set; }

		/// <summary>
		/// Prefers a non-empty social service name while logged in, otherwise the stored name,
		/// which is '---' until Load sets it.
		/// </summary>
		public string Name
		{
			get
			{
				if (SocialService != null && SocialService.IsLoggedIn)
				{
					if (string.IsNullOrEmpty(SocialService.Name))
					{
						return name;
					}

					return !string.IsNullOrEmpty(SocialService.Name) ? SocialService.Name : defaultName;
				}

				return name;
			}
		}
		private long Coins { get; set; }
		public long TotalCoins
		{
			get
			{
				return Coins + loanSumm;
			}
		}

		public uint Level { get; private set; }
		public long Experience { get; private set; }
		public PlayerStatus PlayerStatus { get; private set; }
		public int BonusIndex { get; private set; }
		private DateTime BonusTime { get; set; }
		public DateTime DealOfTheDayEndTime { get; private set; }
		public long Version { get; private set; }

		public void AddCoins(long amount)
		{
			this.Coins += amount;
			EventSender.SendEvent(Changed);
		}

		/// <summary>
		/// Non-positive amounts return -1 and change nothing. Example: with Coins 1000, adding 500
		/// returns id 1 and TotalCoins becomes 1500 until the id is settled.
		/// </summary>
		public int AddCoinsTransaction(long coinsAmount, PlayerCoinsSource coinsSource)
		{
			if (coinsAmount <= 0)
			{
				return -1;
			}

			addCoinTransactionId++;

			loanSumm += coinsAmount;

			loans.Add(addCoinTransactionId, coinsAmount);

			EventSender.SendEvent(Changed);
			EventSender.SendEvent(CoinsAdded, addCoinTransactionId, coinsAmount, coinsSource);

			return addCoinTransactionId;
		}

		/// <summary>
		/// Goes through CommitAddCoinsTransaction and raises the rollback event only if the id was
		/// still pending.
		/// </summary>
		public void RollbackAddCoinsTransaction(int transactionId)
		{
			if (CommitAddCoinsTransaction(transactionId))
			{
				EventSender.SendEvent(CoinsAddTransactionRollback, transactionId);
			}
		}

		/// <summary>
		/// Drops the pending amount without adding it to Coins, so in the example TotalCoins
		/// returns to 1000. Unknown or settled ids, including -1, return false and raise nothing.
		/// </summary>
		public bool CommitAddCoinsTransaction(int transactionId)
		{
			if (loans.ContainsKey(transactionId))
			{
				loanSumm -= loans[transactionId];
				loans.Remove(transactionId);

				EventSender.SendEvent(Changed);

				return true;
			}

			return false;
		}

		/// <summary>
		/// Runs only when NextBonusCollectTime is strictly before the provider's UTC time and the
		/// current level has a table record.
		/// </summary>
		public void CollectBonus(IDateTimeProvider dateTimeProvider)
		{
			// With no signal or no clock no bonus is collected.
			if (CollectBonusSignal != null &&
				dateTimeProvider != null &&
				NextBonusCollectTime < dateTimeProvider.UtcNow)
			{
				PlayerLevelRecord.Info info = Tables.GetRecord<PlayerLevelRecord.Info>(Level);

				if (info != null)
				{
					BonusTime = dateTimeProvider.UtcNow;

					// Truncates to the minute, e.g. 12:34:56.789 becomes 12:34:00.000.
					BonusTime = BonusTime.AddSeconds(-BonusTime.Second);
					BonusTime = BonusTime.AddMilliseconds(-BonusTime.Millisecond);

					// Markers read by Load: who collected, the bonus time set here and the
					// realtime clock.
					collectedDailyBonusPlayerId = Id;
					collectedBonusTime = BonusTime;
					lastColletTime = Time.realtimeSinceStartup;

					EventSender.SendEvent(Changed);

					// AddCoinsTransaction raises Changed again, now with the pending coins in
					// TotalCoins.
					int trId = AddCoinsTransaction(info.DailyBonus, PlayerCoinsSource.DailyBonus);

					CollectBonusSignal.Dispatch(info.DailyBonus,
						() =>
						{
							CommitAddCoinsTransaction(trId);
						},
						(error) =>
						{
							// Failure removes the pending coins and clears the markers so the next
							// Load restores the stored bonus time.
							RollbackAddCoinsTransaction(trId);

							collectedDailyBonusPlayerId = "-1";
							collectedBonusTime = InvalidDateTime;
							lastColletTime = 0.0f;
						});
				}
				else
				{
					Debug.LogWarning(string.Format("Player failed to get PlayerLevelRecord '{0}'", Level));
				}
			}
		}

		/// <summary>
		/// Clears DealOfTheDayEndTime to MinValue and records markers so a Load shortly after keeps
		/// it cleared.
		/// </summary>
		public void MarkDealOfTheDayAsUsed(IDateTimeProvider dateTimeProvider)
		{
			ussedDealOfTheDayPlayerId = Id;
			ussedDealOfTheDayEndTime = DealOfTheDayEndTime;
			lastUssedDealOfTheDayTime = Time.realtimeSinceStartup;

			DealOfTheDayEndTime = DateTime.MinValue;

			EventSender.SendEvent(Changed);
		}

		public void CollectWellcomeBonus(long coinCount)
		{
			if (CollectWelcomeBonusSignal == null)
			{
				return;
			}

			int trId = AddCoinsTransaction(coinCount, PlayerCoinsSource.WelcomeBonus);

			CollectWelcomeBonusSignal.Dispatch(coinCount,
				() =>
				{
					CommitAddCoinsTransaction(trId);
				},
				(error) =>
				{
					RollbackAddCoinsTransaction(trId);
				});
		}

		/// <summary>
		/// Non-positive amounts succeed unchanged. The check counts pending grants in TotalCoins
		/// but subtracts from Coins alone, so Coins may go below zero while a grant is pending.
		/// </summary>
		public bool TakeCoins(long amount)
		{
			if (amount <= 0)
			{
				return true;
			}

			if (TotalCoins >= amount)
			{
				this.Coins -= amount;

				EventSender.SendEvent(Changed);

				return true;
			}

			Debug.LogWarning(string.Format("Player does not have {0} coins", amount));

			// E.g. TotalCoins 300 and amount 500 sends 200.
			EventSender.SendEvent(LackOfCoins, amount - TotalCoins);

			return false;
		}

		/// <summary>
		/// Clears both marker sets so the next Load takes the stored times; coins, level and id are
		/// kept.
		/// </summary>
		public void Reset()
		{
			PlayerStatus = BelnoRix.PlayerStatus.Invalid;

			collectedDailyBonusPlayerId = "-1";
			collectedBonusTime = InvalidDateTime;
			lastColletTime = 0.0f;

			ussedDealOfTheDayPlayerId = "-1";
			ussedDealOfTheDayEndTime = InvalidDateTime;
			lastUssedDealOfTheDayTime = 0.0f;

			EventSender.SendEvent(Changed);
		}

		#region IDataSerializable

		bool IDataSerializable.IsArray => false;

		bool IDataSerializable.Save(IDataSerializer serializer)
		{
			return DataSerializableHelper.Save(serializer, SerializationName,
				(s) =>
				{
					bool isOk = true;

					DataSerializableHelper.WriteToSerializer(serializer, IdName, Id, ref isOk);
					DataSerializableHelper.WriteToSerializer(serializer, NameName, Name, ref isOk);
					DataSerializableHelper.WriteToSerializer(serializer, CoinsName, Coins, ref isOk);
					DataSerializableHelper.WriteToSerializer(serializer, LevelName, Level, ref isOk);
					DataSerializableHelper.WriteToSerializer(serializer, ExperienceName, Experience, ref isOk);
					DataSerializableHelper.WriteToSerializer(serializer, PlayerStatusName, 0, ref isOk);
					DataSerializableHelper.WriteToSerializer(serializer, BonusIndexName, BonusIndex, ref isOk);

					{
						int date;
						int time;

						// Dates are stored as a date integer and a time integer written as
						// strings; Load converts them back with StringSecPairToDateTime.
						DataSerializableHelper.DateTimeToIntPair(BonusTime, out date, out time);

						DataSerializableHelper.WriteToSerializer(serializer, BonusDateName, date.ToString(), ref isOk);
						DataSerializableHelper.WriteToSerializer(serializer, BonusTimeName, time.ToString(), ref isOk);
					}

					{
						int date;
						int time;

						DataSerializableHelper.DateTimeToIntPair(DealOfTheDayEndTime, out date, out time);

						DataSerializableHelper.WriteToSerializer(serializer, DealOfTheDayDateName, date.ToString(), ref isOk);
						DataSerializableHelper.WriteToSerializer(serializer, DealOfTheDayTimeName, time.ToString(), ref isOk);
					}

					return isOk;
				}
			);
		}

		bool IReadDataSerializable.Load(IReadDataSerializer serializer)
		{
			// The read serializer doubles as the transaction holder, so it must implement that
			// interface too.
			return Load(serializer, serializer);
		}

		/// <summary>
		/// Only reads happen here; fields change when the holder runs the success handler, and
		/// Changed is raised in the committed handler. A failed read or conversion returns false
		/// with no handler added.
		/// </summary>
		public bool Load(IReadDataSerializer serializer, IDataSerializeTransactionHolder transactionHolder)
		{
			return DataSerializableHelper.Load(serializer, SerializationName,
				(s) =>
				{
					bool isOk = true;

					string temp_Id = DataSerializableHelper.ReadFromSerializer<string>(serializer, IdName, ref isOk);
					string temp_Name = DataSerializableHelper.ReadStringFromSerializer(serializer, NameName, ref isOk, true);

					long temp_Coins = DataSerializableHelper.ReadLongFromSerializer(serializer, CoinsName, ref isOk, false, 0);

					uint temp_Level = DataSerializableHelper.ReadUIntFromSerializer(serializer, LevelName, ref isOk);
					long temp_Experience = DataSerializableHelper.ReadLongFromSerializer(serializer, ExperienceName, ref isOk);

					string strDate = DataSerializableHelper.ReadStringFromSerializer(serializer, BonusDateName, ref isOk, true);
					string strTime = DataSerializableHelper.ReadStringFromSerializer(serializer, BonusTimeName, ref isOk, true);

					DateTime temp_bonusDateTime = DateTime.UtcNow;

					if (isOk && !DataSerializableHelper.StringSecPairToDateTime(strDate, strTime, out temp_bonusDateTime))
					{
						isOk = false;
					}

					// Deal keys are optional; a missing key leaves null and the conversion below
					// decides isOk.
					string strDate_ = isOk && DataSerializableHelper.ContainsKey(serializer, DealOfTheDayDateName) ? DataSerializableHelper.ReadStringFromSerializer(serializer, DealOfTheDayDateName, ref isOk, true) : null;
					string strTime_ = isOk && DataSerializableHelper.ContainsKey(serializer, DealOfTheDayTimeName) ? DataSerializableHelper.ReadStringFromSerializer(serializer, DealOfTheDayTimeName, ref isOk, true) : null;

					DateTime temp_dealOfTheDayTime = DateTime.UtcNow;

					if (isOk && !DataSerializableHelper.StringSecPairToDateTime(strDate_, strTime_, out temp_dealOfTheDayTime))
					{
						isOk = false;
					}

					if (isOk)
					{
						isOk = transactionHolder.AddTrSuccessHandler(
								() =>
								{
									// Compared before Id is replaced, so analytics hears only of a
									// new id.
									bool trackNewId = Id != temp_Id;

									Id = temp_Id;

									name = temp_Name;

									Coins = temp_Coins;

									Level = temp_Level;
									Experience = temp_Experience;

									// Takes the stored bonus time if another player collected
									// locally, if the stored time is a minute or more later, or if
									// over 30 realtime seconds have passed. Example: collected
									// 12:34 at realtime 100; a load at 110 carrying 12:00 keeps
									// 12:34, while the same load at 140 takes 12:00.
									if (collectedDailyBonusPlayerId != Id ||
										(temp_bonusDateTime - collectedBonusTime).TotalMinutes >= 1.0f ||
										(Time.realtimeSinceStartup - lastColletTime) > COLLECTED_BONUS_TIME_LIMIT)
									{
										// Markers are cleared only when stale or for another
										// player; a newer stored time alone keeps them.
										if (collectedDailyBonusPlayerId != Id ||
											(Time.realtimeSinceStartup - lastColletTime) > COLLECTED_BONUS_TIME_LIMIT)
										{
											collectedDailyBonusPlayerId = "-1";
											collectedBonusTime = InvalidDateTime;
											lastColletTime = 0.0f;
										}

										BonusTime = temp_bonusDateTime;
									}

									// Same rule for the deal end time, checked against the one
									// recorded on use.
									if (ussedDealOfTheDayPlayerId != Id ||
										(temp_dealOfTheDayTime - ussedDealOfTheDayEndTime).TotalMinutes >= 1.0f ||
										(Time.realtimeSinceStartup - lastUssedDealOfTheDayTime) > COLLECTED_BONUS_TIME_LIMIT)
									{
										if (ussedDealOfTheDayPlayerId != Id ||
											(Time.realtimeSinceStartup - lastUssedDealOfTheDayTime) > COLLECTED_BONUS_TIME_LIMIT)
										{
											ussedDealOfTheDayPlayerId = "-1";
											ussedDealOfTheDayEndTime = InvalidDateTime;
											lastUssedDealOfTheDayTime = 0.0f;
										}

										DealOfTheDayEndTime = temp_dealOfTheDayTime;
									}

									PlayerStatus = PlayerStatus.Valid;

									if (trackNewId)
									{
										TrackId(Id);
									}
								}
							);

						isOk = isOk && transactionHolder.AddTrCommitedHandler(
							() =>
								{
									EventSender.SendEvent(Changed);
								}
							);
					}

					return isOk;
				}
			);
		}

		#endregion //IDataSerializable

		#region IGuiDebug

		Vector2 IGuiDebug.GuiSizeHint => guiSizeHint;

		/// <summary>
		/// Sets the shared label font size and keeps the viewport size for GuiWindowFunction.
		/// </summary>
		void IGuiDebug.UpdateGui(Rect viewport)
		{
			GUI.skin.label.fontSize = 13;

			viewportSize = viewport.size;

			GUI.Window(100, viewport, GuiWindowFunction, "Player:");
		}

		/// <summary>
		/// Builds one line from the current fields and shows it in a scroll view below the window
		/// title.
		/// </summary>
		private void GuiWindowFunction(int windowID)
		{
			NamedRecord.Info statusInfo = Tables.GetRecord<PlayerStatusTable, NamedRecord.Info>((int)PlayerStatus);

			GUIContent guiText = new GUIContent();

			guiText.text = string.Format("'{0}') name = '{1}'; coins = {2}; level = {3}; exp = {4}; bonusIndex = {5}; loanSumm = {6};", Id, Name, Coins, Level, Experience, BonusIndex, loanSumm);

			guiText.text += string.Format(" bonusTime = {0};", BonusTime.ToString("yyyy/MM/dd HH:mm:ss"));
			guiText.text += string.Format(" dealOfTheDayEndTime = {0};", DealOfTheDayEndTime.ToString("yyyy/MM/dd HH:mm:ss"));
			guiText.text += string.Format(" playerStatus({0}) = '{1}';", (int)PlayerStatus, statusInfo != null ? statusInfo.Name : "---");

			guiText.text += string.Format(" version = {0}", Version != -1 ? Version.ToString() : "---");

			// Content is as wide as the measured text and 20 pixels high, so long text scrolls
			// sideways.
			Rect textClipping = new Rect(0, 0, Mathf.CeilToInt(GUI.skin.label.CalcSize(guiText).x), 20);

			scrollVector = GUI.BeginScrollView(new Rect(2, 20, viewportSize.x - 4, viewportSize.y - 20 - 2), scrollVector, textClipping);

			guiSizeHint.x = Mathf.Max(200, textClipping.x + 4);

			GUI.Label(textClipping, guiText.text);

			GUI.EndScrollView();
		}

		#endregion //IGuiDebug

		/// <summary>
		/// Skips when there is no manager or the id is null, empty or '-1'.
		/// </summary>
		private void TrackId(string id)
		{
			if (AnalyticsManager == null || string.IsNullOrEmpty(id) || id == "-1")
			{
				return;
			}

			AnalyticsManager.SetUserID(id);
		}

		/// <summary>
		/// Realtime seconds during which Load prefers a local collection or deal use.
		/// </summary>
		private const float
			COLLECTED_BONUS_TIME_LIMIT = 30.0f;

		private const string
			SerializationName = "player",
			IdName = "customerID",
			NameName = "name",
			CoinsName = "coins",
			LevelName = "level",
			ExperienceName = "experience",
			PlayerStatusName = "playerStatusId",
			BonusIndexName = "bonusIndex",
			BonusDateName = "bonusDate",
			BonusTimeName = "bonusTime",
			DealOfTheDayDateName = "dailyDealEndDate",
			DealOfTheDayTimeName = "dailyDealEndTime",
			VersionName = "revision";

		private static DateTime invalidDateTime = DateTime.MinValue;

		private string
			defaultName = "---",
			name = "---";

		/// <summary>
		/// Pending transaction amounts by id, removed on commit or rollback.
		/// </summary>
		private Dictionary<int, long> loans = new Dictionary<int, long>();

		/// <summary>
		/// '-1' and InvalidDateTime here mean no local marker.
		/// </summary>
		private string collectedDailyBonusPlayerId = "-1";
		private DateTime collectedBonusTime = InvalidDateTime;
		private string ussedDealOfTheDayPlayerId = "-1";
		private DateTime ussedDealOfTheDayEndTime = InvalidDateTime;

		private Vector2
			guiSizeHint = new Vector2(200, 60),
			scrollVector = Vector2.zero,
			viewportSize = Vector2.zero;

		private float
			lastColletTime = 0.0f,
			lastUssedDealOfTheDayTime = 0.0f;

		/// <summary>
		/// Starts invalid with id '-1' and MinValue times, so the daily bonus is due at once.
		/// </summary>
		public Player()
		{
			Id = "-1";
			name = "---";
			Level = 0;
			Coins = 0;
			BonusTime = InvalidDateTime;
			DealOfTheDayEndTime = InvalidDateTime;
			PlayerStatus = PlayerStatus.Invalid;
		}
	}
}
