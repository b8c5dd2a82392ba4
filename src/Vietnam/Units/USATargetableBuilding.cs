/*
 * A building that can be hit in combat and that spots hidden enemy units next to it. Its health is
 * kept in its save record, so it persists with the save. Each hit lowers health and plays effects,
 * and reaching zero destroys the building and any artillery on its tile. After every health
 * change, UpdateVisualState swaps which of the three state roots is shown.
 */
using System.Collections;
using System.Collections.Generic;
using Vietnam.Audio;
using Vietnam.Effects;
using Vietnam.GameSystems;
using Vietnam.Terrain;
using UnityEngine;

namespace Vietnam.Units
{
    public class USATargetableBuilding : Building, IDetector, ITargetable
    {
        public GameObject MainStateRoot;
        public GameObject DamagedStateRoot;
        public GameObject DestroyedStateRoot;

        [SerializeField]
        private Faction faction;

        [SerializeField]
        private int combatStrength;
        /// <summary>
        /// With the default of 2, the first hit leaves 1 health and shows the damaged root, and the
        /// second hit reaches 0 and destroys the building.
        /// </summary>
        public int MaxHealth = 2;
        public float HitTime = 1f;

        MapTile ITargetable.ContainingTile { get { return ContainingTile; } }

        TileObjectClass ITargetable.ObjectClass { get { return ObjectClass; } }

        Texture2D ITargetable.Thumbnail { get { return Thumbnail; } }

        public Faction Faction { get { return faction; } }

        public int CombatStrength { get { return combatStrength; } }

        public string EnemyHitEffectName { get { return null; } }
        public string EnemyHitSoundName { get { return null; } }

        /// <summary>
        /// The cast needs SaveData to be the record built by CreateSavableData. Otherwise the
        /// getter and setter both throw.
        /// </summary>
        public int Health { get { return ((TargetableBuildingSavableData)SaveData).Health; }
				                   protected set { ((TargetableBuildingSavableData)SaveData).Health = value; }}

        public bool Alive { get { return Health > 0; } }

        public GameObject CurrentlyVisibleState { get; protected set; }

        MapTile IDetector.ContainingTile { get { return ContainingTile; } }

        bool IDetector.Active { get { return Active; } }

        public virtual bool HasDetection { get { return true; } }

        public override void Initialize(MapTile StartTile)
        {
            base.Initialize(StartTile);

            CurrentlyVisibleState = MainStateRoot;

            UpdateVisualState();
        }

        /// <summary>
        /// When the combat does not wait for a projectile, the hit lands after HitTime seconds
        /// through a coroutine rather than at once.
        /// </summary>
        public virtual void EnterCombat(CombatInfo Info)
        {
            // only if projectiles are not enabled do we fire combat effects from here
            if (!Info.WaitForProjectile)
            {
                StartCoroutine(WaitThenTakeHit(HitTime));
            }
        }

        public virtual void TakeHit()
        {
            // Health keeps dropping on later hits, so it can go below zero. Alive only tests for a
            // value above zero.
            Health--;

            SoundBank.PlaySound("ExplosionMedium", transform.position);

            if (Health <= 0)
            {
                // OnWillDie runs before the visual update, so a killed building can already show
                // its destroyed root on this same call.
                OnWillDie();
                Singleton<EffectsManager>.Instance.Emit("ExplodeHitSmoke", transform.position);
            }
            else
            {
                Singleton<EffectsManager>.Instance.Emit("ExplodeHit", transform.position);
            }

            UpdateVisualState();
        }

        /// <summary>
        /// Both overloads give a chance of zero for any target, so the building never wins an
        /// attack roll itself.
        /// </summary>
        public virtual float GetCombatChance(ITargetable Target, bool Indirect, bool NoDefensiveBonus)
        {
            return 0f;
        }

        public virtual float GetCombatChance(ITargetable Target, bool Indirect, bool NoDefensiveBonus, out CombatModifiers ActiveModifiers)
        {
            ActiveModifiers = CombatModifiers.None;

            return 0f;
        }

        public virtual float GetDefensiveCombatStrength(ref CombatModifiers ActiveModifiers, bool NoDefensiveBonus)
        {
            return 0f;
        }

        public virtual void HitByProjectile()
        {
            TakeHit();
        }

        public virtual void Heal()
        {
            Health = MaxHealth;

            // The effect is skipped when no EffectsManager exists. Health is still restored either
            // way.
            if (Singleton<EffectsManager>.InstanceExists)
            {
                Singleton<EffectsManager>.Instance.Emit("Heal", transform.position);
            }

            UpdateVisualState();
        }

        protected virtual void OnWillDie()
        {
            Kill();
        }

        public override void Kill()
        {
            // Going from the last index down keeps the loop valid if a killed unit leaves
            // ContainedArtillery during its own Kill.
            for (int i = ContainingTile.ContainedArtillery.Count - 1; i >= 0; i--)
            {
                Unit artillery = ContainingTile.ContainedArtillery[i];
                artillery.Kill();
            }

            base.Kill();
        }

        protected virtual void UpdateVisualState()
        {
            // The checks run in order, so destroyed overrides damaged. A missing damaged or
            // destroyed root falls back to the state chosen so far.
            GameObject newState = MainStateRoot;

            if (Health < MaxHealth && DamagedStateRoot != null)
            {
                newState = DamagedStateRoot;
            }

            if (!Active && DestroyedStateRoot != null)
            {
                newState = DestroyedStateRoot;
            }

            // The old root is hidden before the new one is shown. When both are the same object,
            // it simply stays active.
            if (CurrentlyVisibleState != null)
            {
                CurrentlyVisibleState.SetActive(false);
            }

            CurrentlyVisibleState = newState;
            CurrentlyVisibleState.SetActive(true);
        }

        IEnumerator WaitThenTakeHit(float WaitTime)
        {
            yield return new WaitForSeconds(WaitTime);

            TakeHit();
        }

        public virtual bool CanDetectEnemy(IDetectable enemy)
        {
            return enemy.ObjectClass == TileObjectClass.Unit;
        }

        public virtual int GetDetectionRange(IDetectable unit)
        {
            return 1;
        }

        public void CheckDetection()
        {
            // Inactive buildings never reveal anything.
            if (!Active)
                return;

            if (!Singleton<GameController>.InstanceExists)
            {
                Debug.LogError("Can't check for detection without game controller");

                return;
            }

            List<EnemyUnit> enemies = Singleton<GameController>.Instance.EnemyUnits;

            foreach (EnemyUnit unit in enemies)
            {
                // Each enemy is tested on its own, and the result is not used here.
                CheckObjectDetection(unit);

            }

        }

        private bool CheckObjectDetection(IDetectable Detectable)
        {
            // Enemies that are already visible are skipped, so OnDetect fires only for units that
            // are still hidden and in range.
            if (Detectable != null && !Detectable.Visible && CanDetectEnemy(Detectable))
            {
                int dist = GetDetectionRange(Detectable);

                // The tile offset's Magnitude is compared to the range. With the default range of
                // 1, a unit on the same tile (offset 0) is revealed.
                if ((Detectable.ContainingTile.Position - ContainingTile.Position).Magnitude() <= dist)
                {
                    Detectable.OnDetect(false);
                    return true;
                }
            }

            return false;
        }

        protected override SavableObjectData CreateSavableData()
        {
            return new TargetableBuildingSavableData();
        }

        // put any initialization-related savable data code here
        protected override void PopulateInitialSavableData(SavableObjectType ObjectType)
        {
            // Health starts full, so a new building begins in its main state.
            base.PopulateInitialSavableData(ObjectType);

            ((TargetableBuildingSavableData)SaveData).Health = MaxHealth;
        }

    }
}
