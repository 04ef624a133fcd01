/*
 * Holds one racecourse context row: a key, country, scene, asset bundle path, icon path, version,
 * flyover flag and sport event type, plus a bundle size and hash exposed through Info. Load reads
 * the values through the table serializer into temporaries and applies them only in a success
 * handler; there it also derives the numeric id from key, country and sport type. Save writes the
 * same values back under the same key names. The nested Info gives read access and builds the
 * AssetBundleKey that RacecourseContextsManager uses to register and keep bundles. UpdateGui draws
 * a debug row and resolves the country name through CountryTable.
 */
using System;
using UnityEngine;
using UnityLibrary.Serialization;
using UnityLibrary.Tables;

namespace BelnoRix
{
	public sealed class RacecourseContextRecord : BaseRecord<RacecourseContextRecord, RacecourseContextRecord.Info>, IDataSerializable, UnityLibrary.Debuging.IGuiDebug, IReadDataSerializable
	{
		#region [Public methods]

		public RacecourseContextRecord() : base()
		{			
			info = new Info(this);
		}

		#endregion

		#region [Private methods]
		#endregion

		#region [IDataSerializable]

		private const string SerializationName = "RacecourseContextRecord";
		private const string KeyName = "key";
		private const string CountryIdName = "countryId";
		private const string SceneNameName = "sceneName";
		private const string AccetBundlePathName = "assetBundlePath";
		private const string IconPathName = "iconPath";
		private const string VersionName = "version";
		private const string IsFlyoverEnabledName = "isFlyoverEnabled";
		private const string SportEventTypeName = "sportEventType";


		bool IDataSerializable.IsArray { get { return false; } }

        bool IDataSerializable.Save(IDataSerializer serializer)
		{
			// tr_result is passed by ref to every write, so a single failed write makes the whole
			// save report false. Each write is still called.
			return DataSerializableHelper.Save(serializer, SerializationName, (s) =>
			{
				var tr_result = true;

				serializer.WriteToSerializer(KeyName, key, ref tr_result);
				serializer.WriteToSerializer(CountryIdName, countryId, ref tr_result);
				serializer.WriteToSerializer(SceneNameName, sceneName, ref tr_result);
				serializer.WriteToSerializer(AccetBundlePathName, assetBundlePath, ref tr_result);
				serializer.WriteToSerializer(IconPathName, iconPath, ref tr_result);
				serializer.WriteToSerializer(VersionName, version, ref tr_result);
				serializer.WriteToSerializer(IsFlyoverEnabledName, isFlyoverEnadled, ref tr_result);

				// The sport type is stored as its integer value; Load turns it back into the enum.
				serializer.WriteToSerializer(SportEventTypeName, (int)sportEventType, ref tr_result);

				return tr_result;
			});
		}

		public bool Load(IReadDataSerializer serializer)
		{
			return DataSerializableHelper.Load(serializer, SerializationName, (s) =>
			{
				var tr_result = true;

				// Add checking serializer.ContainsKey to not mandatory element
				var temp_key = serializer.ReadFromSerializer<string>(
					KeyName, ref tr_result, false);
				// Each optional field is read only while tr_result is still true and its key
				// exists. Otherwise it takes a default: countryId '-1' (the any-country value the
				// manager matches), empty strings, version 0 and flyover false.
				var temp_countryId = tr_result && serializer.ContainsKey(CountryIdName)? 
						serializer.ReadFromSerializer<string>(CountryIdName, ref tr_result, false) :
						"-1";
				var temp_sceneName = tr_result && serializer.ContainsKey(SceneNameName)? 
						serializer.ReadFromSerializer<string>(SceneNameName, ref tr_result, false) :
						string.Empty;
				var temp_accetBundlePath = tr_result && serializer.ContainsKey(AccetBundlePathName)? 
						serializer.ReadFromSerializer<string>(AccetBundlePathName, ref tr_result, false) :
						string.Empty;
				var temp_iconPath = tr_result && serializer.ContainsKey(IconPathName)? 
						serializer.ReadFromSerializer<string>(IconPathName, ref tr_result, false) :
						string.Empty;
				var temp_version = tr_result && serializer.ContainsKey(VersionName)? 
						serializer.ReadUIntFromSerializer(VersionName, ref tr_result, false) :
						0;
				var temp_isFlyoveEnabled = tr_result && serializer.ContainsKey(IsFlyoverEnabledName) && serializer.ReadBool(IsFlyoverEnabledName, ref tr_result, false);

				// A missing key gives -1, which then goes through the same IsDefined check as any
				// stored number.
				var temp_sportEventType = tr_result && serializer.ContainsKey(SportEventTypeName)?
						serializer.ReadIntFromSerializer(SportEventTypeName, ref tr_result, false, 0) :
					-1;
				
				if (tr_result)
				{
						// Nothing is written to the record until the serializer invokes this
						// handler. Until then, the values read above wait in the temporaries.
						tr_result = serializer.AddTrSuccessHandler(() =>
						{
							// Numbers that SportEventType does not define become Undefined. This
							// step runs before the id is built, because the id string includes the
							// resolved enum name.
							sportEventType = Enum.IsDefined(typeof(SportEventType), temp_sportEventType) ?
								(SportEventType)temp_sportEventType :
								SportEventType.Undefined;
							key = temp_key;
							// Key, country and sport type together form the string that becomes
							// the id. For example, 'Ascot (GB, HorseRacing)' and 'Ascot (GB,
							// Jumping)' are converted from different strings, so one key can
							// appear per country and sport.
							id = UnityLibrary.Additions.IdGenerator.ConvertKeyToId($"{key} ({temp_countryId}, {sportEventType})");
							countryId = temp_countryId;
							sceneName = temp_sceneName;
							assetBundlePath = temp_accetBundlePath;
							iconPath = temp_iconPath;
							version = temp_version;
							isFlyoverEnadled = temp_isFlyoveEnabled;
						});
				}

					return tr_result;
			});
		}

		#endregion [IDataSerializable]

		#region [Fields]

		/// <summary>
		/// The country table is fetched on the first UpdateGui call and cached. It is not
		/// serialized.
		/// </summary>
		private CountryTable countryTable;

		private const uint DefaultVersion = 0;
		[SerializeField]
		private uint version;
		[SerializeField]
		private int accetBundleSize;
		[SerializeField]
		private bool isFlyoverEnadled;

		#endregion

		#region [IGuiDebug Methods]

		[SerializeField]
		private string key = string.Empty;
		[SerializeField]
		private string countryId = string.Empty;
		[SerializeField]
		private string sceneName = string.Empty;
		[SerializeField]
		private string assetBundlePath = string.Empty;
		[SerializeField]
		private string iconPath = string.Empty;
		[SerializeField]
		private string accetBundleHash = string.Empty;
		[SerializeField]
		private SportEventType sportEventType = SportEventType.Undefined;

		Vector2 guiSizeHint = new Vector2(300, 20);
		Vector2 UnityLibrary.Debuging.IGuiDebug.GuiSizeHint { get { return guiSizeHint; } }

		void UnityLibrary.Debuging.IGuiDebug.UpdateGui(Rect viewport)
		{
			if (countryTable == null)
			{
				countryTable = TablesManagerBase<TablesManager>.Instance.GetTable<CountryTable>();
			}

			// A countryId of '-1' means no country and is shown as '---'. Any other value is
			// turned into an id with the same IdGenerator and looked up. A value the table does
			// not contain also shows '---'.
			var tmp_country = countryId != "-1"? countryTable.Get(UnityLibrary.Additions.IdGenerator.ConvertKeyToId(countryId)) : null;

			var tmp_guiContent = new GUIContent();
			tmp_guiContent.text = string.Format("'{0}' > {1}) country = '{2}''; ",
					key, id,
					tmp_country != null? tmp_country.Name : "---");
			tmp_guiContent.text += string.Format("sceneName = '{0}'; assetBundlePath = '{1}'; iconPath = '{2}'; ",
					sceneName, assetBundlePath, iconPath);
			tmp_guiContent.text += string.Format("version = {0}; accetBundleSize = {1}; accetBundleHash = '{2}'; isFlyoverEnadled = {3}",
					version, accetBundleSize, accetBundleHash, isFlyoverEnadled);
			guiSizeHint.x = Mathf.CeilToInt(GUI.skin.label.CalcSize(tmp_guiContent).x);

			GUI.Label(viewport, tmp_guiContent.text);
		}

		#endregion

		#region [Nested types]

		public class Info : BaseRecord<RacecourseContextRecord, Info>.Info
		{
			public Info(RacecourseContextRecord record) : base(record) {}

			public string Key
			{
				get { return record.key; }
			}
			public string CountryId
			{
				get { return record.countryId; }
			}
			public string SceneName
			{
				get { return record.sceneName; }
			}
			public string AssetBundlePath
			{
				get { return record.assetBundlePath; }
			}
			public string IconPath
			{
				get { return record.iconPath; }
			}
			public uint Version
			{
				get { return record.version; }
			}
			public int AccetBundleSize
			{
				get { return record.accetBundleSize; }
			}
			public string AccetBundleHash
			{
				get { return record.accetBundleHash; }
			}
			public bool IsFlyoverEnabled
			{
				get { return record.isFlyoverEnadled; }
			}
			public SportEventType SportEventType
			{
				get { return record.sportEventType; }
			}
			public string AssetBundleKey
			{
				get
				{
					// Path and version are combined so each bundle version gets its own key; for
					// example, path '/ascot' with version 3 gives '/ascot (v3)'. Without a path
					// the key is the string '-1'.
					return !string.IsNullOrEmpty(record.assetBundlePath)? $"{record.assetBundlePath} (v{record.version})" : "-1";
				}
			}
		}

		#endregion
	}
}
