/*
 * GUI table of RaceTypeRecord entries, read through NamedRecord.Info and listed under the name
 * "RaceTypes".
 */
using System;

namespace BelnoRix
{
	[Serializable]
	public sealed class RaceTypeTable : UnityLibrary.Tables.ScriptableObjectGUITable<RaceTypeRecord, NamedRecord.Info>
	{
		protected override string GuiTableName
		{
			get { return "RaceTypes"; }
		}
	}
}
