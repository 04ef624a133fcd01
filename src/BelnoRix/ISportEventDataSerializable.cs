/*
 * Extends IDataSerializable with LoadForEvent, which loads for one event key and returns a bool.
 */
using UnityLibrary.Serialization;

namespace BelnoRix
{
    public interface ISportEventDataSerializable : IDataSerializable
    {
        bool LoadForEvent(IDataSerializer serializer, ISportEventKey eventKey);
    }
}
