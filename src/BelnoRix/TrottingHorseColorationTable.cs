/*
 * Adds no members to CompetitorColorationRecord; the table stores these records in an atlas-backed
 * GUI table named "Trotting Horse Coloration".
 */
using System;
using UnityEngine;
using UnityLibrary.Additions;
using UnityLibrary.Tables;

namespace BelnoRix
{
	[Serializable]
	public class TrottingHorseColorationRecord : CompetitorColorationRecord
	{
	}

	public sealed class TrottingHorseColorationTable : ScriptableObjectGUITableWithAtlas<TrottingHorseColorationRecord, CompetitorColorationRecord.Info>
	{
		protected override string GuiTableName
		{
			get { return "Trotting Horse Coloration"; }
		}
	}
}
