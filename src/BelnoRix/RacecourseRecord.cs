/*
 * Racecourse row holding a string key, display name, country id and icon URL. Save and the
 * serializer Load map these to fixed field names: the key is stored under "id", and on load the
 * numeric id is rebuilt from it through IdGenerator.ConvertKeyToId. A second Load copies another
 * record's values, which RacecourseTable uses to refresh an existing row. Info exposes the fields
 * read-only, and the debug GUI looks up the country name in CountryTable.
 */
using UnityEngine;
using UnityLibrary.Serialization;
using UnityLibrary.Tables;

namespace BelnoRix
{
	public sealed class RacecourseRecord : BaseNamedRecord<RacecourseRecord, RacecourseRecord.Info>, IDataSerializable, UnityLibrary.Debuging.IGuiDebug, IReadDataSerializable
	{
		#region [Public methods]

		public RacecourseRecord() : base()
		{			
			info = new Info(this);
		}

		#endregion

		#region [Private methods]
		#endregion

		#region [IDataSerializable]

		private const string SerializationName = "RacecourseRecord";

		private const string IdName = "id";
		private const string NameName = "name";
		private const string CountryName = "country";
		private const string IconName = "iconUrl";

		bool IDataSerializable.IsArray { get { return false; } }

        bool IDataSerializable.Save(IDataSerializer serializer)
		{
			return DataSerializableHelper.Save(serializer, SerializationName, (s) =>
			{
				var tr_result = true;

				// The string key, not the numeric id, is written under IdName, and Load derives id
				// from it.
				serializer.WriteToSerializer(IdName, key, ref tr_result);
                	serializer.WriteToSerializer(NameName, name, ref tr_result);
				serializer.WriteToSerializer(CountryName, countryId, ref tr_result);
				serializer.WriteToSerializer(IconName, iconUrl, ref tr_result);

				return tr_result;
			});
		}

		public bool Load(RacecourseRecord sourceRecord)
		{
			// Every field is copied, including id, so the target takes on the source's identity. A
			// null source leaves the record untouched and returns false.
			if (sourceRecord == null) { return false; }

			id = sourceRecord.info.Id;
			key = sourceRecord.info.Key;
			name = sourceRecord.info.Name;
			countryId = sourceRecord.info.CountryId;
			iconUrl = sourceRecord.info.IconUrl;

			return true;
		}

		public bool Load(IReadDataSerializer serializer)
		{
			return DataSerializableHelper.Load(serializer, SerializationName, (s) =>
			{
				var tr_result = true;

				var temp_key = serializer.ReadFromSerializer<string>(IdName, ref tr_result, false);
                	var temp_name = serializer.ReadFromSerializer<string>(NameName, ref tr_result, false);
				// Country and icon are read against a separate flag, so a failure there does not
				// fail the load; tr_result covers only key and name. Whatever those two reads
				// returned is still assigned on success.
				var tmp_result = tr_result;
				var temp_countryId = serializer.ReadFromSerializer<string>(CountryName, ref tmp_result, false);
				var temp_iconUrl = serializer.ReadFromSerializer<string>(IconName, ref tmp_result, false);
				
				if (tr_result)
				{
					tr_result = serializer.AddTrSuccessHandler(() =>
					{
						id = UnityLibrary.Additions.IdGenerator.ConvertKeyToId(temp_key);
						key = temp_key;
                        	name = temp_name;
						countryId = temp_countryId;
						iconUrl = temp_iconUrl;
					});
				}

				return tr_result;
			});
		}

		#endregion [IDataSerializable]

		#region [IGuiDebug Methods]

		[SerializeField]
		private string key = string.Empty;
		/// <summary>
		/// These defaults hold until a load replaces them: an empty key and "-1" as the country id.
		/// </summary>
		[SerializeField]
		private string countryId = "-1";
		[SerializeField]
		private string iconUrl;

		Vector2 guiSizeHint = new Vector2(300, 20);
		Vector2 UnityLibrary.Debuging.IGuiDebug.GuiSizeHint { get { return guiSizeHint; } }

		void UnityLibrary.Debuging.IGuiDebug.UpdateGui(Rect viewport)
		{
			// A country missing from CountryTable is shown as "---" instead of stopping the draw.
			var tmp_country = TablesManagerBase<TablesManager>.Instance.GetRecord<CountryTable, IconKeyedRecord.Info>(countryId);

			var tmp_guiContent = new GUIContent();
			tmp_guiContent.text = string.Format("'{0}' > {1}) name = '{2}'; ",
					key, id, name);
			tmp_guiContent.text += string.Format("country('{0}') = '{1}'; iconUrl = '{2}'",
					countryId,
					tmp_country != null? tmp_country.Name : "---",
					iconUrl);
			guiSizeHint.x = Mathf.CeilToInt(GUI.skin.label.CalcSize(tmp_guiContent).x);

			GUI.Label(viewport, tmp_guiContent.text);
		}

		#endregion

		#region [Nested types]


		public class Info : BaseNamedRecord<RacecourseRecord, Info>.Info
		{
			public Info(RacecourseRecord record) : base(record) {}

			public string Key
			{
				get { return record.key; }
			}
			public string CountryId
			{
				get { return record.countryId; }
			}
			public string IconUrl
			{
				get { return record.iconUrl; }
			}
		}

		#endregion
	}
}
