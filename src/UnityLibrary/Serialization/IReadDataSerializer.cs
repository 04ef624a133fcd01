using System;

namespace UnityLibrary.Serialization
{
    /// <summary>
    /// Reads a tree of named values through a cursor: GoInto enters a child object or array item,
    /// GoOut returns to the parent, and the Read* methods read values of the current object. A
    /// missing value fails the read (success becomes false) unless it is optional.
    /// </summary>
    public interface IReadDataSerializer : IDataSerializeTransactionHolder
    {
        /// <summary>
        /// Item count of the current array; 0 for a null value, -1 when the current value is no array.
        /// </summary>
        int ArrayLength { get; }

        bool ContainsKey(string name);
        bool ContainsNotNullValueForKey(string name);

        bool GoInto(string name);
        bool GoInto(int index, string debugName);
        bool GoOut(string debugName);

        T ReadFromSerializer<T>(string name, ref bool success, bool throwExceptionIfMissing = false);
        int ReadIntFromSerializer(string name, ref bool success, bool isOptional = false, int defaultValue = 0);
        uint ReadUIntFromSerializer(string name, ref bool success, bool isOptional = false, uint defaultValue = 0);
        long ReadLongFromSerializer(string name, ref bool success, bool isOptional = false, long defaultValue = 0);
        float ReadFloatFromSerializer(string name, ref bool success, bool isOptional = false, float defaultValue = 0);
        string ReadStringFromSerializer(string name, ref bool success, bool isOptional = false, string defaultValue = null);
        bool ReadBool(string name, ref bool success, bool isOptional = false, bool defaultValue = false);

        /// <summary>
        /// Runs load at the current position; name only labels the section.
        /// </summary>
        bool Load(string name, Func<IReadDataSerializer, bool> load);

        /// <summary>
        /// Loads serializable from the child name (a null name: from the current position).
        /// </summary>
        bool Load(IReadDataSerializable serializable, string name);

        bool LoadSerializable(string name, Func<IDataSerializer, bool> load);
        bool LoadSerializable(int index, Func<IDataSerializer, bool> load, string debugName);
    }
}
