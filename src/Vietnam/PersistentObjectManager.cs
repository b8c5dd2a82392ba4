/*
 * Instantiates each listed prefab once per session under a shared root that survives scene loads,
 * so later managers reuse existing copies instead of spawning duplicates.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Vietnam
{
   public class PersistentObjectManager : MonoBehaviour
   {
      public GameObject[] Prefabs;
      
      /// <summary>
      /// Static, so entries are shared by every manager instance; keyed by prefab name, so two
      /// prefabs with the same name share one slot.
      /// </summary>
      private static Dictionary<string, GameObject> SpawnedObjects;
      private static GameObject RootObject;

      protected virtual void Awake()
      {
         if (SpawnedObjects == null)
            SpawnedObjects = new Dictionary<string, GameObject>();

         if(RootObject == null)
         {
            RootObject = new GameObject("Persistent");
            DontDestroyOnLoad(RootObject);
         }

         for(int PrefabIndex = 0; PrefabIndex < Prefabs.Length; ++PrefabIndex)
         {
            GameObject SpawnedPrefab = SpawnPrefab(Prefabs[PrefabIndex]);
            if (SpawnedPrefab != null)
               SpawnedObjects[Prefabs[PrefabIndex].name] = SpawnedPrefab;
         }
      }
      
      protected virtual GameObject SpawnPrefab(GameObject Prefab)
      {
         GameObject ExistingObject = null;
         // A stored object that has since been destroyed compares equal to null in Unity, so it is
         // replaced with a fresh instance.
         if(SpawnedObjects.TryGetValue(Prefab.name, out ExistingObject) && ExistingObject != null)
         {
            return ExistingObject;
         }

         ExistingObject = Instantiate(Prefab);
         if(ExistingObject != null && RootObject != null)
            ExistingObject.transform.parent = RootObject.transform;

         return ExistingObject;
      }
   }
}
