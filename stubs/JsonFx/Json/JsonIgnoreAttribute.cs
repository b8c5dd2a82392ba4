// Stand-in for the JSON library's missing part: the attribute that keeps a field or property out of the JSON.
using System;

namespace JsonFx.Json
{
    /// <summary>
    /// A field or property marked with this is neither written nor read.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class JsonIgnoreAttribute : Attribute
    {
    }
}
