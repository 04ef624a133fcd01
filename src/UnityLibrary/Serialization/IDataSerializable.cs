/*
 * An object that saves to a serializer, loads through its base, and reports IsArray.
 */
namespace UnityLibrary.Serialization
{
    public interface IDataSerializable : IReadDataSerializable
    {
        bool Save(IDataSerializer serializer);
        bool IsArray { get; }
    }
}
