#region Header
/**
 * ExporterFunc.cs
 *   Delegate declarations for ToJson<T>(T obj, JsonWriter writer)
 *   used in function JsonMapper.RegisterExporter<T>(ExporterFunc<T> exporter)
 **/
#endregion
namespace LitJson
{
    /// <summary>
    /// Writes a value of type T to JSON.
    /// </summary>
    public delegate void ExporterFunc<T>(T obj, JsonWriter writer);
}
