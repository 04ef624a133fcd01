/*
 * Holds a person's id, name and country id, and saves and loads them under a section name that
 * each subclass supplies. Load reads into temporaries and applies them only in a transaction
 * success handler. The debug GUI looks up the country in CountryTable to show its name, and Info
 * exposes CountryId.
 */
namespace BelnoRix
{
	using System;

	using UnityEngine;

	using UnityLibrary.Debuging;
	using UnityLibrary.Serialization;
	using UnityLibrary.Tables;

	/// <summary>
	/// Информация о человеке.
	/// </summary>
	[Serializable]
	public abstract class PersonRecord
		: BaseNamedRecord<PersonRecord, PersonRecord.Info>
		, IDataSerializable
		, IGuiDebug
		, IReadDataSerializable
	{
		#region const
		private const string IdName = "id";
		private const string NameName = "name";
		private const string CountryName = "countryId";
		#endregion

		#region Private Serializable Data
		/// <summary>
		/// Stored as a string key; "-1" is the unset default.
		/// </summary>
		[SerializeField]
		protected string countryId = "-1";
		#endregion

		public PersonRecord()
		{

			// Each record builds its own Info bound to itself.
			info = new Info(this);
		}

		protected abstract string SerializationName { get; }

		bool IDataSerializable.IsArray {
			get {
				return false;
			}
		}

		bool IDataSerializable.Save(IDataSerializer serializer)
		{
			// The helper wraps the key writes under SerializationName; the result of the lambda
			// holds all three writes' shared flag.
			return DataSerializableHelper.Save(serializer, SerializationName, (s) => {
				bool retVal = true;
				DataSerializableHelper.WriteToSerializer(serializer, IdName, this.id, ref retVal);
				DataSerializableHelper.WriteToSerializer(serializer, NameName, this.name, ref retVal);
				DataSerializableHelper.WriteToSerializer(serializer, CountryName, this.countryId, ref retVal);
				return retVal;
			});
		}

		bool IReadDataSerializable.Load(IReadDataSerializer serializer)
		{
			return DataSerializableHelper.Load(serializer, SerializationName, (s) => {
				bool retVal = true;

				int temp_id = DataSerializableHelper.ReadIntFromSerializer(serializer, IdName, ref retVal, false);
				string temp_name = DataSerializableHelper.ReadFromSerializer<string>(serializer, NameName, ref retVal, false);
				string temp_countryId = DataSerializableHelper.ReadFromSerializer<string>(serializer, CountryName, ref retVal, false);
				// The fields change only if all three reads succeeded and the transaction later
				// reports success.
				if (retVal) {
					retVal = serializer.AddTrSuccessHandler(() => {
						this.id = temp_id;
						this.name = temp_name;
						this.countryId = temp_countryId;
					});
				}

				return retVal;
			});
		}

		#region IGuiDebug
		private Vector2 guiSizeHint = new Vector2(300, 20);

		Vector2 IGuiDebug.GuiSizeHint {
			get {
				return guiSizeHint;
			}
		}

		void IGuiDebug.UpdateGui(Rect viewport)
		{
			// A null lookup result is shown as "---".
			IconKeyedRecord.Info countryInfo = TablesManager.Instance.GetRecord<CountryTable, IconKeyedRecord.Info>(this.countryId);

			GUIContent content = new GUIContent();
			content.text = string.Format("{0}) name = '{1}'; country('{2}') = '{3}'", this.id, this.name, this.countryId, (countryInfo == null) ? "---" : countryInfo.Name);

			// The width hint is the measured label width, rounded up; the height stays 20.
			this.guiSizeHint.x = Mathf.CeilToInt(GUI.skin.label.CalcSize(content).x);
			GUI.Label(viewport, content.text);
		}
		#endregion

		#region public class Info
		public class Info : BaseNamedRecord<PersonRecord, PersonRecord.Info>.Info
		{
			public Info(PersonRecord record)
				: base(record)
			{
			}

			public string CountryId {
				get {
					return record.countryId;
				}
			}
		}
		#endregion
	}
}
