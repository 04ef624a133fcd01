#region Header
/**
 * ImporterFunc.cs
 *   Delegate declaration for internal usage to bridge
 *   generic ImporterFunc<TJson,TValue> with object-based one.
 **/
#endregion

namespace LitJson
{
    /// <summary>
    /// A version that takes object, used to connect to the generic importer.
    /// </summary>
    internal delegate object ImporterFunc (object input);
}
