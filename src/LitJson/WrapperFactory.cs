#region Header
/**
 * WrapperFactory.cs
 *   Delegate for an object wrapper factory used by JsonMapper.
 **/
#endregion
namespace LitJson
{
    /// <summary>
    /// Creates a wrapper for JsonMapper to fill in.
    /// </summary>
    public delegate IJsonWrapper WrapperFactory ();
}
