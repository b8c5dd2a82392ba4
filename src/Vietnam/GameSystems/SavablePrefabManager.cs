/*
 * Spawns savable game objects from prefabs registered per SavableObjectType, either as new objects
 * or from loaded save data. Awake builds the lookup from the Prefabs array filled in the editor,
 * so spawning before Awake runs fails on a null dictionary. Each spawn instantiates a prefab
 * chosen by GetPrefab, then gives the copy either fresh data or the loaded data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Vietnam.GameSystems
{
    public class SavablePrefabManager : Singleton<SavablePrefabManager>
    {
        public SavablePrefabInfo[] Prefabs;

        private Dictionary<SavableObjectType, SavablePrefabInfo> PrefabDictionary;

        public SavablePrefabManager()
        {
        }

        public SavableObject SpawnNewPrefab(SavableObjectType ObjectType)
        {
            SavableObject prefab = GetPrefab(ObjectType);
            SavableObject newWorldObject = GameObject.Instantiate(prefab);
            newWorldObject.InitializeSavableData(ObjectType);
            return newWorldObject;
        }

        public SavableObject SpawnFromSaveData(SavableObjectData SaveData)
        {
            SavableObject prefab = GetPrefab(SaveData.ObjectType);
            SavableObject newWorldObject = GameObject.Instantiate(prefab);
            newWorldObject.InitializeFromSavableData(SaveData);
            return newWorldObject;
        }

        
        public SavableObject GetPrefab(SavableObjectType ObjectType)
        {
            SavablePrefabInfo foundPrefab;
            if ( PrefabDictionary.TryGetValue(ObjectType, out foundPrefab) )
            {
                // Random.Range with int arguments excludes the maximum, so with 3 prefabs the
                // index is 0, 1 or 2, picking one variant at random.
                return foundPrefab.Prefabs[UnityEngine.Random.Range(0, foundPrefab.Prefabs.Length)];
            }
            throw new InvalidOperationException("No prefab of type " + ObjectType.ToString() + " registered in our dictionary");
        }

        protected override void Awake()
        {
            base.Awake();

            PrefabDictionary = new Dictionary<SavableObjectType, SavablePrefabInfo>();
            // build our dictionary from the structure array we set up in editor
            for (int i = 0; i < Prefabs.Length; i++)
            {
                SavablePrefabInfo info = Prefabs[i];
                // Entries with no prefabs are skipped so GetPrefab never indexes an empty array; a
                // repeated ObjectType makes Add throw.
                if (info.Prefabs.Length > 0)
                {
                    PrefabDictionary.Add(info.ObjectType, info);
                }
            }
        }
    }
}
