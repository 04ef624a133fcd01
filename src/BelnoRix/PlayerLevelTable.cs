/*
 * Player level table: it supplies the debug GUI title, and storage and serialization of
 * PlayerLevelRecord rows come from the generic table base.
 */
using UnityEngine;
using UnityLibrary.Serialization;
using UnityLibrary.Tables;

namespace BelnoRix
{
	public sealed class PlayerLevelTable : SerializableScriptableObjectTable<PlayerLevelRecord, PlayerLevelRecord.Info>
	{
		public PlayerLevelTable() : base() {}

		protected override string GuiTableName
		{
			get
			{
				return "Player Levels";
			}
		}
	}
}
