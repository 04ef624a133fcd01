/*
 * Internal enum of five context values for the JSON code, implicitly numbered 0 to 4.
 */
namespace LitJson
{
    internal enum Condition
    {
        InArray,
        InObject,
        NotAProperty,
        Property,
        Value
    }
}
