/*
 * Jump race record: a RaceRecord specialisation. Its interface Save and Load wrap the inherited
 * Save and Load in a block named "JumpsRaceRecord", and its Info orders entries by the base
 * comparison rule.
 */
using System;
using UnityEngine;
using UnityLibrary.Serialization;

namespace BelnoRix
{
	public sealed class JumpsRaceRecord : RaceRecord<JumpsRaceRecord, JumpsRaceRecord.Info>, IComparable<JumpsRaceRecord>, IDataSerializable, UnityLibrary.Debuging.IGuiDebug, IReadDataSerializable
	{

		#region [Public methods]

		public JumpsRaceRecord() : base()
		{			
			// Each record owns one Info bound back to itself; it is created after the base
			// constructor has run.
			info = new Info(this);
		}

		#endregion

		#region [Private methods]
		#endregion

		#region [IDataSerializable]

		private const string SerializationName = "JumpsRaceRecord";

		bool IDataSerializable.IsArray { get { return false; } }

		bool IDataSerializable.Save(IDataSerializer serializer)
		{
			// An explicit interface member cannot be called by its bare name, so the unqualified
			// Save inside the lambda resolves to the inherited method. The helper frames the named
			// block around that call.
			return DataSerializableHelper.Save(serializer, SerializationName, (s) =>
			{
				var tr_result = Save(serializer);
				return tr_result;
			});
		}		

		bool UnityLibrary.Serialization.IReadDataSerializable.Load(IReadDataSerializer serializer)
		{
			return DataSerializableHelper.Load(serializer, SerializationName, (s) =>
			{
				var tr_result = Load(serializer);
				return tr_result;
			});
		}

		#endregion

		#region [Nested types]

		public class Info : RaceRecord<JumpsRaceRecord, Info>.Info, IComparable<Info>
		{
			public Info(JumpsRaceRecord record) : base(record) {}

			public int CompareTo(Info compareInfo)
			{
				return base.CompareTo(compareInfo);
			}
		}

		#endregion

	}
}
