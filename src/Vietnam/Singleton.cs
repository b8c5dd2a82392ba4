using UnityEngine;

namespace Vietnam
{
    /// <summary>
    /// A MonoBehaviour of which one instance is live at a time: the last one to wake is the Instance.
    /// A destroyed instance reads as null, so InstanceExists is false once its scene is unloaded.
    /// </summary>
    public class Singleton<T> : MonoBehaviour where T : Singleton<T>
    {
        private static T instance;

        public static T Instance
        {
            get { return instance != null ? instance : null; }
        }

        public static bool InstanceExists
        {
            get { return instance != null; }
        }

        protected virtual void Awake()
        {
            instance = (T)this;
        }
    }
}
