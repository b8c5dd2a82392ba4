// Stand-in for the Unity engine: Component and Behaviour, the parts attached to a GameObject.
namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject owner;
        internal long order;
        internal bool awoken;
        internal bool enableCalled;
        internal bool started;
        internal bool queued;

        public GameObject gameObject
        {
            get { return owner; }
        }

        public Transform transform
        {
            get { return ReferenceEquals(owner, null) ? null : owner.transform; }
        }

        public T GetComponent<T>()
        {
            return ReferenceEquals(owner, null) ? default(T) : owner.GetComponent<T>();
        }

        public T GetComponentInChildren<T>()
        {
            T[] found = GetComponentsInChildren<T>(false);
            return found.Length > 0 ? found[0] : default(T);
        }

        public T[] GetComponentsInChildren<T>()
        {
            return GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            return ReferenceEquals(owner, null) ? new T[0] : owner.GetComponentsInChildren<T>(includeInactive);
        }

        // Active in the hierarchy and, for a Behaviour, enabled: what receives the frame messages.
        internal bool IsLive
        {
            get
            {
                if (destroyed || ReferenceEquals(owner, null) || !owner.activeInHierarchy)
                {
                    return false;
                }
                Behaviour behaviour = this as Behaviour;
                return behaviour == null || behaviour.isEnabled;
            }
        }
    }

    public class Behaviour : Component
    {
        internal bool isEnabled = true;

        public bool enabled
        {
            get { return isEnabled; }
            set
            {
                if (isEnabled == value)
                {
                    return;
                }
                isEnabled = value;
                // On a destroyed component the stub only stores the flag and sends nothing, where
                // Unity throws a MissingReferenceException for any use of a destroyed object's
                // enabled.
                if (destroyed || !awoken || ReferenceEquals(owner, null) || !owner.activeInHierarchy)
                {
                    return;
                }
                if (value)
                {
                    Engine.Enable(this);
                }
                else
                {
                    Engine.Disable(this);
                }
            }
        }
    }
}
