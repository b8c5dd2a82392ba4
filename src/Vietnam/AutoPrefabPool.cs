using System;
using System.Collections.Generic;
using UnityEngine;

namespace Vietnam
{
    /// <summary>
    /// A pool of copies of a prefab (a GameObject or a component). Free copies are kept inactive;
    /// Get activates a free copy, or makes a new one when none is free, and runs OnGet; Return runs
    /// OnPut and deactivates the copy. New copies run OnPut as they enter the pool.
    /// </summary>
    public class AutoPrefabPool<T> where T : UnityEngine.Object
    {
        private T Prefab;
        private Action<T> OnPut;
        private Action<T> OnGet;
        private List<T> Free = new List<T>();
        private List<T> InUse = new List<T>();

        public AutoPrefabPool(T Prefab, int Count)
            : this(Prefab, null, null, Count)
        {
        }

        public AutoPrefabPool(T Prefab, Action<T> OnPut, Action<T> OnGet)
            : this(Prefab, OnPut, OnGet, 0)
        {
        }

        public AutoPrefabPool(T Prefab, Action<T> OnPut, Action<T> OnGet, int Count)
        {
            this.Prefab = Prefab;
            this.OnPut = OnPut;
            this.OnGet = OnGet;
            for (int i = 0; i < Count; i++)
            {
                Put(MakeCopy());
            }
        }

        /// <summary>
        /// Null when the pool has no prefab.
        /// </summary>
        public T Get()
        {
            T Item = null;
            // Copies destroyed while free (with their parent, say) are dropped.
            while (Item == null && Free.Count > 0)
            {
                Item = Free[Free.Count - 1];
                Free.RemoveAt(Free.Count - 1);
            }
            if (Item == null)
            {
                Item = MakeCopy();
                if (Item == null)
                {
                    return null;
                }
            }
            InUse.Add(Item);
            GameObjectOf(Item).SetActive(true);
            if (OnGet != null)
            {
                OnGet(Item);
            }
            return Item;
        }

        public void Return(T Item)
        {
            InUse.Remove(Item);
            if (!Free.Contains(Item))
            {
                Put(Item);
            }
        }

        /// <summary>
        /// Takes back every copy handed out.
        /// </summary>
        public void ReturnAll()
        {
            List<T> Items = new List<T>(InUse);
            InUse.Clear();
            foreach (T Item in Items)
            {
                if (Item != null)
                {
                    Put(Item);
                }
            }
        }

        /// <summary>
        /// Whether the item is one of this pool's copies, free or handed out.
        /// </summary>
        public bool Contains(T Item)
        {
            return InUse.Contains(Item) || Free.Contains(Item);
        }

        private T MakeCopy()
        {
            if (Prefab == null)
            {
                return null;
            }
            return UnityEngine.Object.Instantiate(Prefab);
        }

        private void Put(T Item)
        {
            if (OnPut != null)
            {
                OnPut(Item);
            }
            GameObjectOf(Item).SetActive(false);
            Free.Add(Item);
        }

        private static GameObject GameObjectOf(T Item)
        {
            GameObject Obj = Item as GameObject;
            return Obj != null ? Obj : ((Component)(UnityEngine.Object)Item).gameObject;
        }
    }
}
