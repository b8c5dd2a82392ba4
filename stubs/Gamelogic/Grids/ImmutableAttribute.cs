// Stand-in for the hex-grid library's missing part: the Immutable marker attribute for value types that never change.
using System;

namespace Gamelogic.Grids
{
    /// <summary>
    /// Marks a type whose values do not change after construction. It carries no behaviour.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
    public class ImmutableAttribute : Attribute
    {
    }
}
