#region Header
/**
 * ImporterFunc.cs
 *   Delegate declaration for function that deserializes 
 *   JsonData to objects of custom types.
 **/
#endregion

namespace LitJson
{
    /// <summary>
    /// Turns the JSON input into a value of a custom type.
    /// </summary>
    public delegate TValue ImporterFunc<TJson,TValue>(TJson input);
}
