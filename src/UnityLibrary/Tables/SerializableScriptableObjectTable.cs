/*
 * Adds saving to the readable table: Save writes a section named SerializationName holding all
 * current records from the work data as an array. IsArray reports the table as an array to the
 * serializer.
 */
using System;
using System.Linq;
using BelnoRix;
using UnityEngine;
using UnityLibrary.Debuging;
using UnityLibrary.Additions;
using UnityLibrary.Serialization;
namespace UnityLibrary.Tables
{
	[Serializable]
	public abstract class SerializableScriptableObjectTable<TRecord, TInfo> : ReadSerializableScriptableObjectTable<TRecord, TInfo>, IDataSerializable
		where TRecord : class, IRecord<TInfo>, IDataSerializable, new()
	{
        bool IDataSerializable.Save(IDataSerializer serializer)
		{
			return DataSerializableHelper.Save(serializer, SerializationName, s =>
			{
				var successSaved = DataSerializableHelper.Save(serializer, Records.ToArray(), SerializationName);
				return successSaved;
			});
		}

		bool IDataSerializable.IsArray
		{
			get { return true; }
		}
	}
}
