/*
 * Brackets serializer use: BeginReading takes the StreamReader, while only EndWriting receives the
 * StreamWriter.
 */
using System.IO;

namespace UnityLibrary.Serialization
{
    public interface IControlledDataSerializer : IDataSerializer
    {
        bool BeginReading(StreamReader reader);
        void EndReading();

        bool BeginWriting();
        bool EndWriting(StreamWriter writer);
    }
}
