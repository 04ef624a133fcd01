#region Header
/**
 * PropertyMetadata.cs
 *   Stores information about a JSON-related property or
 *   field inside a .Net class.
 **/
#endregion

using System;
using System.Reflection;

namespace LitJson
{
    /// <summary>
    /// IsField tells whether Info is a field or a property; Type is the member's type.
    /// </summary>
    internal struct PropertyMetadata
    {
        public MemberInfo Info;
        public bool       IsField;
        public Type       Type;
    }
}
