// Stand-in for the Unity engine: the inspector attributes that the scripts put on their fields and classes.
using System;

namespace UnityEngine
{
    // Marks a non-public field as saved with its object (copied by Instantiate).
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class MultilineAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        // The component type that AddComponent must also add (read by the engine, not by scripts).
        internal readonly Type RequiredType;

        public RequireComponent(Type requiredComponent)
        {
            RequiredType = requiredComponent;
        }
    }
}
