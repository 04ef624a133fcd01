#region Header
/**
 * ExporterFunc.cs
 *   Delegate declarations for ToJson(object obj, JsonWriter writer)
 *   used in function JsonMapper.RegisterExporter(ExporterFunc exporter)
 **/
#endregion
namespace LitJson
{
    /// <summary>
    /// A version of the exporter that takes object, so it is not generic.
    /// </summary>
    internal delegate void ExporterFunc (object obj, JsonWriter writer);
}
