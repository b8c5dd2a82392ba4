// Stand-in for the Unity engine: Object, the base of every engine object (destroyed objects compare equal to null).
using System;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        private string objectName = "";

        public string name
        {
            get
            {
                Component component = this as Component;
                if (component != null && !ReferenceEquals(component.gameObject, null))
                {
                    return component.gameObject.name;
                }
                return objectName;
            }
            set
            {
                Component component = this as Component;
                if (component != null && !ReferenceEquals(component.gameObject, null))
                {
                    component.gameObject.name = value;
                    return;
                }
                objectName = value;
            }
        }

        public HideFlags hideFlags { get; set; }

        public static T Instantiate<T>(T original) where T : Object
        {
            if (IsNull(original))
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            return (T)Engine.Clone(original);
        }

        public static void Destroy(Object obj)
        {
            if (!IsNull(obj))
            {
                Engine.pendingDestroys.Add(obj);
            }
        }

        public static void DestroyObject(Object obj)
        {
            Destroy(obj);
        }

        public static void DestroyImmediate(Object obj)
        {
            if (!IsNull(obj))
            {
                Engine.DestroyNow(obj);
            }
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject;
            Component component = target as Component;
            if (component != null)
            {
                go = component.gameObject;
            }
            if (!IsNull(go))
            {
                // Any object is marked here, child or root, while Unity acts only on root objects
                // and warns about the others.
                go.dontDestroyOnLoad = true;
            }
        }

        // A copy of an object that is neither a GameObject nor a Component (a material, a clip...).
        internal Object CloneAsset()
        {
            Object copy = (Object)MemberwiseClone();
            copy.destroyed = false;
            copy.objectName = objectName + "(Clone)";
            return copy;
        }

        internal static bool IsNull(Object obj)
        {
            return ReferenceEquals(obj, null) || obj.destroyed;
        }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = IsNull(a);
            bool bNull = IsNull(b);
            if (aNull || bNull)
            {
                return aNull && bNull;
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public static implicit operator bool(Object obj)
        {
            return !IsNull(obj);
        }

        public override bool Equals(object other)
        {
            if (ReferenceEquals(other, null))
            {
                return destroyed;
            }
            return ReferenceEquals(this, other);
        }

        public override int GetHashCode()
        {
            return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);
        }

        public override string ToString()
        {
            return name + " (" + GetType().FullName + ")";
        }
    }
}
