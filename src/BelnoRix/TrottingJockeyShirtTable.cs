/*
 * Atlas-backed GUI table of JockeyShirtRecord entries whose Free also frees every Info in Data
 * after the base table has been freed.
 */
using UnityEngine;
using UnityLibrary.Additions;
using UnityLibrary.Tables;

namespace BelnoRix
{
	public sealed class TrottingJockeyShirtTable : ScriptableObjectGUITableWithAtlas<JockeyShirtRecord, JockeyShirtRecord.Info>
	{
		protected override string GuiTableName
		{
			get { return "Trotting Jockey Shirts"; }
		}

		public override void Free()
		{
			base.Free();

			foreach(JockeyShirtRecord.Info info in Data)
			{
				info.Free();
			}
		}
	}
}
