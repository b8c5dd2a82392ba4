// Stand-in for the Unity engine: GameObject, a node of the scene holding a Transform and components.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum SendMessageOptions
    {
        DontRequireReceiver = 1
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal readonly long order;
        internal bool active = true;
        internal bool dontDestroyOnLoad;
        private readonly Transform ownTransform;

        public GameObject(string name)
        {
            this.name = name;
            order = Engine.NextOrder();
            Engine.objects.Add(this);
            ownTransform = new Transform();
            Engine.Attach(this, ownTransform);
        }

        public Transform transform
        {
            get { return ownTransform; }
        }

        public GameObject gameObject
        {
            get { return this; }
        }

        /// <summary>
        /// Any int is kept here, while Unity accepts only layers 0 to 31 and logs an error for any
        /// other value.
        /// </summary>
        public int layer { get; set; }

        public bool activeSelf
        {
            get { return active; }
        }

        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = ownTransform; !ReferenceEquals(t, null); t = t.parentTransform)
                {
                    if (!t.gameObject.active)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        public void SetActive(bool value)
        {
            if (active == value)
            {
                return;
            }
            bool wasActive = activeInHierarchy;
            active = value;
            Engine.ActiveChanged(this, wasActive);
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        // Adds first what the type's [RequireComponent] attributes ask for and the object lacks.
        private Component AddComponent(System.Type type)
        {
            foreach (RequireComponent required in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                if (required.RequiredType != null && !HasComponent(required.RequiredType))
                {
                    AddComponent(required.RequiredType);
                }
            }
            Component component = (Component)System.Activator.CreateInstance(type, true);
            Engine.Attach(this, component);
            if (activeInHierarchy)
            {
                Engine.Wake(component);
            }
            return component;
        }

        private bool HasComponent(System.Type type)
        {
            foreach (Component component in components)
            {
                if (!component.destroyed && type.IsInstanceOfType(component))
                {
                    return true;
                }
            }
            return false;
        }

        public T GetComponent<T>()
        {
            foreach (Component component in components)
            {
                if (!component.destroyed && component is T)
                {
                    return (T)(object)component;
                }
            }
            return default(T);
        }

        public T[] GetComponentsInChildren<T>()
        {
            return GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> found = new List<T>();
            if (includeInactive || activeInHierarchy)
            {
                foreach (GameObject go in Engine.Subtree(this, !includeInactive))
                {
                    foreach (Component component in go.components)
                    {
                        if (!component.destroyed && component is T)
                        {
                            found.Add((T)(object)component);
                        }
                    }
                }
            }
            return found.ToArray();
        }

        // The message goes to every component of this object and of its active children that has the method.
        public void BroadcastMessage(string methodName, SendMessageOptions options)
        {
            // The options argument is never read or passed on; of Unity's values only
            // DontRequireReceiver exists here, the one that skips the error when no component has
            // the method.
            foreach (Component component in GetComponentsInChildren<Component>(false))
            {
                if (!component.destroyed)
                {
                    Engine.Send(component, methodName);
                }
            }
        }
    }
}
