/*
 * RaceStatusRecord is a named record with two serialized flags, p1 and p2, exposed read-only
 * through Info; RaceStatusTable only names its base GUI table "RaceStatuses".
 */
using System;
using UnityEngine;
using UnityLibrary.Debuging;
using UnityLibrary.Tables;

namespace BelnoRix
{
	[Serializable]
	public class RaceStatusRecord : BaseNamedRecord<RaceStatusRecord, RaceStatusRecord.Info>, IGuiDebug
	{
		public class Info : BaseNamedRecord<RaceStatusRecord, Info>.Info
		{
			public bool P1
			{
				get { return record.p1;	}
			}

			public bool P2
			{
				get { return record.p2;	}
			}

			public Info(RaceStatusRecord record) : base(record)
			{
			}
		}

		[SerializeField]
		protected bool p1;
		[SerializeField]
		protected bool p2;

		private Vector2 guiSizeHint = new Vector2(300, 20);

		public RaceStatusRecord()
		{
			info = new Info(this);
		}

		#region IGuiDebug implementation

		Vector2 IGuiDebug.GuiSizeHint
		{
			get { return guiSizeHint; }
		}

		void IGuiDebug.UpdateGui(Rect viewport)
		{
			GUIContent guiText = new GUIContent();
			// The debug row shows only id and name; the p1 and p2 flags are not printed.
			guiText.text = string.Format("{0}) name = '{1}'", id, name);
			// Stores the measured text width so that GuiSizeHint follows the latest label; the
			// height stays 20.
			guiSizeHint.x = Mathf.CeilToInt(GUI.skin.label.CalcSize(guiText).x);
			GUI.Label(viewport, guiText.text);
		}

		#endregion
	}

	[Serializable]
	public sealed class RaceStatusTable : ScriptableObjectGUITable<RaceStatusRecord, RaceStatusRecord.Info>
	{
		protected override string GuiTableName
		{
			get { return "RaceStatuses"; }
		}
	}
}
