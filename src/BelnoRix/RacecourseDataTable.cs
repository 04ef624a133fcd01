/*
 * RacecourseDataRecord stores a country id, a racecourse name, a scene name and enabled and
 * flyover flags, all exposed read-only through Info; RacecourseDataTable only names its
 * atlas-backed GUI table. The record's debug row resolves the country name by fetching
 * CountryTable from TablesManager on first use and caching it in the record.
 */
using System;
using UnityEngine;
using UnityLibrary.Tables;
using UnityLibrary.Debuging;
using UnityLibrary.Additions;

namespace BelnoRix
{
	[Serializable]
	public class RacecourseDataRecord : BaseRecord<RacecourseDataRecord, RacecourseDataRecord.Info>, IGuiDebug
	{
		public class Info : BaseRecord<RacecourseDataRecord, RacecourseDataRecord.Info>.Info
		{
			public string CountryId
			{
				get { return record.countryId; }
			}

			public string RacecourseName
			{
				get { return record.racecourseName; }
			}

			public bool IsEnabled
			{
				get { return record.isEnabled; }
			}

			public String SceneName
			{
				get { return record.sceneName; }
			}

			public bool IsFlyoverEnabled
			{
				get { return record.isFlyoverEnabled; }
			}

			public Info(RacecourseDataRecord record) : base(record)
			{
			}
		}

		[SerializeField]
		private bool isEnabled;
		[SerializeField]
		private bool isFlyoverEnabled;
		[SerializeField]
		private string countryId = string.Empty;
		[SerializeField]
		private string racecourseName = string.Empty;
		[SerializeField]
		private string sceneName = string.Empty;

		/// <summary>
		/// Cached on the first UpdateGui call and reused afterwards; as a private field without
		/// SerializeField it is not serialized.
		/// </summary>
		private CountryTable countryTable;

		private Vector2 guiSizeHint = new Vector2(300, 20);

		public RacecourseDataRecord()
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
			if(countryTable == null)
			{
				countryTable = TablesManager.Instance.GetTable<CountryTable>();
			}

			// A countryId of "-1" means no country and prints ---; any other string is turned into
			// a numeric id with IdGenerator.ConvertKeyToId, and a null lookup result also prints
			// ---.
			CountryRecord.Info countryInfo = countryId != "-1" ? countryTable.Get(IdGenerator.ConvertKeyToId(countryId)) : null;

			GUIContent guiText = new GUIContent();
			// racecourseName fills both the leading quoted label and the racecourseName field, so
			// it appears twice.
			guiText.text = string.Format("'{0}' > {1}) country = {2}'; racecourseName = '{3}'; sceneName = '{4}'; isEnabled = {5}; isFlyoverEnabled = {6}", racecourseName, id, countryInfo != null ? countryInfo.Name : "---",
				racecourseName, sceneName, isEnabled, isFlyoverEnabled);
			guiSizeHint.x = Mathf.CeilToInt(GUI.skin.label.CalcSize(guiText).x);
			GUI.Label(viewport, guiText.text);
		}

		#endregion
	}

	[Serializable]
	public sealed class RacecourseDataTable : ScriptableObjectGUITableWithAtlas<RacecourseDataRecord, RacecourseDataRecord.Info>
	{
		protected override string GuiTableName
		{
			get { return "Racecourses Data"; }
		}
	}
}
