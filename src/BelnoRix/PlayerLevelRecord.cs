/*
 * Per-level player settings: experience, daily and level bonuses, and a list of allowed stakes.
 * Save writes these under fixed field names. Load reads them into temporaries and copies them into
 * the record only from a transaction success handler, so a failed read leaves the record as it
 * was. The nested Info exposes the values read-only and turns the unordered stake list into
 * minimum, maximum, next, previous and rounded stakes for stepping a bet. A debug GUI hook prints
 * the record on one line and widens its size hint to fit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityLibrary.Serialization;

namespace BelnoRix
{
	[Serializable]
	public class PlayerLevelRecord : BaseNamedRecord<PlayerLevelRecord, PlayerLevelRecord.Info>, IDataSerializable, UnityLibrary.Debuging.IGuiDebug, IReadDataSerializable
	{
		#region [Public methods]

		public PlayerLevelRecord() : base()
		{			
			info = new Info(this);
		}
	
		#endregion

		#region [Private methods]
		#endregion

		#region [IDataSerializable]

		private const string SerializationName = "PlayerLevelRecord";

		private const string IdName = "level";
		private const string XpName = "experience";
		private const string DailyBonusName = "dailyBonus";
		private const string LevelBonusName = "levelBonus";
		private const string StakesName = "stakeOptions";

		bool IDataSerializable.IsArray { get { return false; } }

        bool IDataSerializable.Save(IDataSerializer serializer)
		{
			return DataSerializableHelper.Save(serializer, SerializationName, (s) =>
			{

				var tr_result = true;

				// Every write reports into the shared tr_result flag. The stake list is written as
				// an array, the same long[] type Load reads back.
				serializer.WriteToSerializer(IdName, id, ref tr_result);
				serializer.WriteToSerializer(XpName, xp, ref tr_result);
				serializer.WriteToSerializer(DailyBonusName, dailyBonus, ref tr_result);
				serializer.WriteToSerializer(LevelBonusName, levelBonus, ref tr_result);
				serializer.WriteToSerializer(StakesName, stakes.ToArray(), ref tr_result);

				return tr_result;
			});
		}

		bool IReadDataSerializable.Load(IReadDataSerializer serializer)
		{
			return DataSerializableHelper.Load(serializer, SerializationName, (s) =>
			{
				var tr_result = true;

				var tmp_id = serializer.ReadUIntFromSerializer(IdName, ref tr_result, false);
				var tmp_xp = serializer.ReadUIntFromSerializer(XpName, ref tr_result, false);
				var tmp_dailyBonus = serializer.ReadUIntFromSerializer(DailyBonusName, ref tr_result, false);
				var tmp_levelBonus = serializer.ReadUIntFromSerializer(LevelBonusName, ref tr_result, false);
				var tmp_stakes = serializer.ReadFromSerializer<long[]>(StakesName, ref tr_result, false);

				// Fields are assigned only if the flag is still true after all five reads, and
				// then only once the transaction reports success.
				if (tr_result)
				{
					tr_result = serializer.AddTrSuccessHandler(() =>
					{
						id = tmp_id;
						xp = tmp_xp;
						dailyBonus = tmp_dailyBonus;
						levelBonus = tmp_levelBonus;

						stakes.Clear();
						stakes = tmp_stakes.ToList();
					});
				}

				return tr_result;
			});
		}

		#endregion [IDataSerializable]

		#region [IGuiDebug Methods]

		[SerializeField]
		protected long dailyBonus;
		[SerializeField]
		protected long levelBonus;
		/// <summary>
		/// xp starts at 1 rather than 0. stakes starts as an empty list, which the Info helpers
		/// turn into 0 or a floor of 1.
		/// </summary>
		[SerializeField]
		protected long xp = 1;
		[SerializeField]
		protected List<long> stakes = new List<long>();
		Vector2 guiSizeHint = new Vector2(300, 20);
		Vector2 UnityLibrary.Debuging.IGuiDebug.GuiSizeHint { get { return guiSizeHint; } }

		void UnityLibrary.Debuging.IGuiDebug.UpdateGui(Rect viewport)
		{
			var tmp_guiContent = new GUIContent();
			tmp_guiContent.text = string.Format("{0}) xp = {1}; dailyBonus = {2}; levelBonus = {3}; ", id, xp, dailyBonus, levelBonus);

			var tmp_stakesText = string.Empty;
			for (int i = 0; i < stakes.Count(); i++)
			{
				tmp_stakesText += stakes[i].ToString();
				if (i < (stakes.Count() - 1))
				{
					tmp_stakesText += ", ";
				}
			}
			tmp_guiContent.text += string.Format("stakes = [ {0} ] ", tmp_stakesText);

			// The text is measured with the label style and the width rounded up, so GuiSizeHint
			// follows the last drawn line while the height stays 20.
			guiSizeHint.x = Mathf.CeilToInt(GUI.skin.label.CalcSize(tmp_guiContent).x);
			GUI.Label(viewport, tmp_guiContent.text);
		}

		#endregion

		#region [Nested types]


		public class Info : BaseNamedRecord<PlayerLevelRecord, Info>.Info
		{
			public Info(PlayerLevelRecord record) : base(record) {}

			public long Xp
			{
				get { return record.xp; }
			}
			public long DailyBonus
			{
				get { return record.dailyBonus; }
			}
			public long LevelBonus
			{
				get { return record.levelBonus; }
			}
			public long MaxStake
			{
				get
				{
					// Starting at 0 means only positive stakes can win; for example [5, 20, 10]
					// gives 20, while an empty or all non-positive list gives 1.
					var tmp_max = 0L;
					foreach (var stake in record.stakes)
					{
						if (stake > tmp_max)
						{
							tmp_max = stake;
						}
					}
					return Math.Max(1, tmp_max);
				}
			}
			public long MinStake
			{
				get
				{
					// The first stake is always taken. A later one replaces it if it is smaller or
					// while the held value is not positive; for example [20, 5, 10] gives 5, and
					// an empty list gives 1.
					var tmp_min = 0L;
					foreach (var stake in record.stakes)
					{
						if ((tmp_min <= 0) || (stake < tmp_min))
						{
							tmp_min = stake;
						}
					}
					return Math.Max(1, tmp_min);
				}
			}

			/// <summary>
			/// Returns closest greater stake, otherwise the current stake
			/// </summary>
			/// <param name="currentStake">Current stake</param>
			public long GetNextStake(long currentStake)
			{
				// With no stakes the result is 0. Otherwise a non-positive currentStake is lifted
				// to 1 before comparing.
				if (record.stakes.Count <= 0) { return 0; }
				currentStake = Math.Max(1, currentStake);

				// A candidate equal to currentStake means nothing has been found yet. With [10,
				// 50, 25] and 20, 50 replaces 20, then 25 ≤ 50 replaces it, giving 25; with 60
				// nothing is larger, so 60 is returned.
				var tmp_nextStake = currentStake;

				for (int i = 0; i < record.stakes.Count; i++)
				{
					if (record.stakes.ElementAt(i) > currentStake)
					{
						if ((tmp_nextStake <= currentStake) || (record.stakes.ElementAt(i) <= tmp_nextStake))
						{
							tmp_nextStake = record.stakes.ElementAt(i);
						}
					}
				}
				return tmp_nextStake;
			}

			/// <summary>
			/// Returns closest lower stake, otherwise the current stake
			/// </summary>
			/// <param name="currentStake">Current stake</param>
			public long GetPrevStake(long currentStake)
			{
				if (record.stakes.Count <= 0) { return 0; }
				currentStake = Math.Max(1, currentStake);

				// This mirrors GetNextStake. With [10, 50, 25] and 30, 10 is taken, 50 is skipped,
				// and 25 ≥ 10 replaces it, giving 25.
				var tmp_prevStake = currentStake;

				for (int i = 0; i < record.stakes.Count; i++)
				{
					if (record.stakes.ElementAt(i) < currentStake)
					{
						if ((tmp_prevStake >= currentStake) || (record.stakes.ElementAt(i) >= tmp_prevStake))
						{
							tmp_prevStake = record.stakes.ElementAt(i);
						}
					}
				}
				return tmp_prevStake;
			}

			/// <summary>
			/// Returns closest lower or equal stake, otherwise <see cref="MinStake"/>
			/// </summary>
			/// <param name="currentStake">Current stake</param>
			public long RoundStake(long currentStake)
			{
				if (record.stakes.Count <= 0) { return 0; }

				currentStake = Math.Max(1, currentStake);
				// 0 marks that nothing was found. Because currentStake is at least 1, only
				// positive stakes at or below it qualify. With [10, 50, 25], 30 gives 25; with 5
				// none qualify, so MinStake gives 10.
				var tmp_roundNextStake = 0L;
				for (int i = 0; i < record.stakes.Count; i++)
				{
					if ((record.stakes.ElementAt(i) <= currentStake) &&
						(record.stakes.ElementAt(i) > tmp_roundNextStake))
					{
						tmp_roundNextStake = record.stakes.ElementAt(i);
					}
				}
				if (tmp_roundNextStake == 0)
				{
					tmp_roundNextStake = MinStake;
				}
				return tmp_roundNextStake;
			}
		}

		#endregion
	}
}
