/*
 * Race record for trotting events, saved and loaded as a named section that wraps the base
 * record's own serialization.
 */
using UnityLibrary.Debuging;
using UnityLibrary.Serialization;

namespace BelnoRix
{
	public sealed class TrottingRaceRecord : RaceRecord<TrottingRaceRecord, TrottingRaceRecord.Info>, System.IComparable<TrottingRaceRecord>, IDataSerializable, IGuiDebug
	{
		private const string SerializationName = "TrottingRaceRecord";

		public class Info : RaceRecord<TrottingRaceRecord, TrottingRaceRecord.Info>.Info, System.IComparable<TrottingRaceRecord.Info>
		{
			public Info(TrottingRaceRecord record) : base(record)
			{
			}

			public new int CompareTo(TrottingRaceRecord.Info compareInfo)
			{
				return base.CompareTo(compareInfo);
			}
		}

		public TrottingRaceRecord()
		{
			// Every record owns an Info view bound to itself, created at construction.
			info = new Info(this);
		}

		// - IDataSerializable

		bool IDataSerializable.IsArray
		{
			get { return false; }
		}

		bool IDataSerializable.Save(IDataSerializer serializer)
		{
			// Nests the base Save output under the TrottingRaceRecord name; Load reads the same
			// name, so the two must match.
			return serializer.Save(SerializationName, s =>
			{
				bool saved = Save(serializer);
				return saved;
			});
		}

		bool IReadDataSerializable.Load(IReadDataSerializer serializer)
		{
			return serializer.Load(SerializationName, s =>
			{
				bool loaded = Load(serializer);
				return loaded;
			});
		}
	}
}
