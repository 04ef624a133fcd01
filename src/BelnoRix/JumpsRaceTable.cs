/*
 * Jump race table: it gives the debug GUI title and tags its events as SportEventType.Jumping, and
 * everything else comes from RaceTable.
 */
using UnityEngine;
using UnityLibrary.Serialization;
using UnityLibrary.Tables;

namespace BelnoRix
{
	public sealed class JumpsRaceTable : RaceTable<JumpsRaceRecord, JumpsRaceRecord.Info>
	{
		public JumpsRaceTable() : base() {}

		protected override string GuiTableName
		{
			get
			{
				return "Jumping Races";
			}
		}

		protected override SportEventType SportEventType
		{
			get
			{
				return SportEventType.Jumping;
			}
		}
	}
}
