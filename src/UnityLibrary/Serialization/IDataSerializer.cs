using System;
using System.Collections.Generic;

namespace UnityLibrary.Serialization
{
    /// <summary>
    /// Adds writing to the read serializer: values go into the current object, Save(name, save)
    /// runs save at the current position, and Save(serializables, name) turns the current value
    /// into an array with one item per serializable.
    /// </summary>
    public interface IDataSerializer : IReadDataSerializer, IDataSerializeTransactionHolder
    {
        bool WriteToSerializer<T>(string name, T value, ref bool success);
        bool Save(string name, Func<IDataSerializer, bool> save);
        bool Save(IEnumerable<IDataSerializable> serializables, string name);
    }
}
