using System.Collections.Generic;
using UnityEngine;
using Vietnam;
using Vietnam.Audio;
using Vietnam.GameSystems;
using Vietnam.UI;

namespace VietnamHost
{
    public static partial class Scenes
    {
        private static GameObject[] PersistentPrefabs;

        /// <summary>
        /// Every scene holds a PersistentObjectManager with the prefabs that live across scenes; the
        /// first one to wake spawns them, the others find them spawned.
        /// </summary>
        private static void AddPersistentObjects()
        {
            Root<PersistentObjectManager>("PersistentObjectManager").Prefabs = GetPersistentPrefabs();
        }

        private static GameObject[] GetPersistentPrefabs()
        {
            if (PersistentPrefabs == null || PersistentPrefabs[0] == null)
            {
                PersistentPrefabs = new[]
                {
                    Prefab<UIManager>("UIManager").gameObject,
                    Prefab<OptionsManager>("OptionsManager").gameObject,
                    Prefab<PlayerStats>("PlayerStats").gameObject,
                    Prefab<Achievements>("Achievements").gameObject,
                    Prefab<SoundBank>("SoundBank").gameObject,
                    Prefab<VOQueue>("VOQueue").gameObject,
                    Prefab<AchievementToast>("AchievementToast").gameObject,
                };
            }
            return PersistentPrefabs;
        }

        /// <summary>A prefab carrying T, its empty inspector fields wired as a scene's would be.</summary>
        public static T Prefab<T>(string name) where T : Component
        {
            T component = Engine.CreatePrefab(name).AddComponent<T>();
            Wiring.Fill(component, 0, new List<Component>());
            return component;
        }
    }
}
