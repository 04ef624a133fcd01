namespace UnityLibrary.Serialization
{
    /// <summary>
    /// A table that loads as a whole (Load) or adds or updates one record from the current object.
    /// </summary>
    public interface ITableDataSerializable : IReadDataSerializable
    {
        bool LoadRecord(IReadDataSerializer serializer);
    }
}
