using System.Collections.Generic;
using System.Linq;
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
        /// The sounds the code plays by name (SoundBank.PlaySound and VOQueue.EnqueueSound with a
        /// literal name); each gets one silent clip.
        /// </summary>
        public static readonly List<string> SoundNames = new List<string>
        {
            "UIClick", "UIImportantClick", "UIError", "UIFailure", "UISuccess", "ClaymoreExplode", "ExplosionMedium",
            "VOAPCAmmo", "VOAPCDropoff", "VOAPCPickup", "VOAPCSupply", "VOAirstrike", "VOAirsupply", "VOAmbush", "VOAttack",
            "VOCantAmbush", "VOClearMines", "VODiscard", "VOEndTurnHint", "VOEngiClear", "VOEngiFirebase", "VOEngiForwardBase",
            "VOEngiRepair", "VOEngiRoad", "VOEngiSupply", "VOHeliAmmo", "VOHeliDropoff", "VOHeliPickup", "VOHeliSupply",
            "VOInsufficientPP", "VOInsufficientPPBuy", "VOInsufficientPPHeal", "VOMove", "VONeedAmmo", "VONeedAmmoCritical",
            "VONeedSupply", "VONeedSupplyCritical", "VONoIntel", "VONoVillageIntel", "VOResume", "VOSkip", "VOSweep",
            "VOTakeHit", "VOTrain", "VOTrainComplete", "VOTrainLimit", "VOUnitKilled", "VOUnitLost", "VOUnitsLeft",
            "VOUnitsWillDie", "AirStrike", "VODetectionGeneric",
        };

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
                    SoundBankPrefab().gameObject,
                    Prefab<VOQueue>("VOQueue").gameObject,
                    AchievementToastPrefab().gameObject,
                };
            }
            return PersistentPrefabs;
        }

        /// <summary>The sound bank: a base audio source for its pool and one entry per sound name.</summary>
        private static SoundBank SoundBankPrefab()
        {
            SoundBank bank = Engine.CreatePrefab("SoundBank").AddComponent<SoundBank>();
            bank.BaseAudioSource = MenuKit.Add<AudioSource>(bank.gameObject, "BaseAudioSource");
            bank.Sounds = SoundNames.Distinct().Select(name => new SoundInfo
            {
                Name = name,
                Clips = new[] { new ClipInfo { Clip = new AudioClip { name = name } } },
            }).ToArray();
            return bank;
        }

        /// <summary>The achievement toast: a panel holding the label it writes.</summary>
        private static AchievementToast AchievementToastPrefab()
        {
            AchievementToast toast = Engine.CreatePrefab("AchievementToast").AddComponent<AchievementToast>();
            toast.Panel = MenuKit.Add<UIPanel>(toast.gameObject, "Panel");
            toast.Label = MenuKit.Label(toast.Panel.gameObject, "Label", "");
            return toast;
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
