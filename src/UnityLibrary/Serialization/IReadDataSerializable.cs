/*
 * An object that loads itself from an IReadDataSerializer and reports success as a bool.
 */
namespace UnityLibrary.Serialization
{
    public interface IReadDataSerializable
    {
        bool Load(IReadDataSerializer serializer);
    }
}
