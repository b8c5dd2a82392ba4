/*
 * Drives a player-side unit on the hex map. It keeps supply, health, promotion, ambush and
 * acted-this-turn state inside its savable data object, and turns those values into selection
 * options, combat strength, animations, meshes, a smoke trail, a status panel and a looping sound.
 * The turn hooks run the supply cycle: OnPlayerTurnStart clears the per-turn flags, and
 * OnPlayerTurnEnd resupplies from the building on the tile, charges supply, kills the unit when
 * supply goes negative and pays for repairs. Popup actions reach Interact: Ambush and Minesweep
 * spend the unit's moves at once, while training goes through a TrainARVNMission. Hidden enemy
 * units and buildings are checked for on spawn, on each tile arrival, and whenever a mission or
 * fight leaves the unit idle.
 */
using System.Collections;
using System.Collections.Generic;
using Gamelogic.Grids;
using UnityEngine;
using Vietnam.Audio;
using Vietnam.Effects;
using Vietnam.GameSystems;
using Vietnam.Terrain;
using Vietnam.UI;

namespace Vietnam.Units
{
    /// <summary>
    /// Implements IDetector, with ContainingTile and Active forwarded explicitly at the end of the
    /// class. Supply, Health, HasActed, PromotionLevel and Ambushing all live in SaveData, which
    /// CreateSavableData makes a USAUnitSavableData.
    /// </summary>
    public class USAUnit : Unit, IDetector
    {
        public bool CanBeAirlifted = true;
        /// <summary>
        /// Health ceiling. Heal and PopulateInitialSavableData set Health to this value, and any
        /// Health below it counts as wounded for animations, meshes, smoke, speed and the cargo
        /// icon.
        /// </summary>
        public int MaxHealth;
        /// <summary>
        /// Supply ceiling, used by a full resupply and by the starting data. Resupply never lowers
        /// a value that is already at or above it.
        /// </summary>
        public int MaxSupply;
        /// <summary>
        /// Cap for PromotionLevel, which EnterCombat raises by one per victory. Each level adds one
        /// to CombatStrength.
        /// </summary>
        public int MaxPromotionLevel = 4;
        public UnitClass UnitClass;
        /// <summary>
        /// Selects which building resupply modes refill this unit, which effect a full resupply
        /// emits, whether turn end charges supply, and whether attacking costs supply.
        /// </summary>
        public UnitResupplyMode ResupplyBehaviour;
        /// <summary>
        /// Money spent at turn end when a healing building repairs the unit.
        /// </summary>
        public int UnitRepairCost;
        public int UnitLossPenalty;
        public bool Covert = false;
        public bool CanTrain = false;
        public bool CanAmbush = false;
        public bool CanSweep = false;
        public Animation WoundedAnimation;
        public GameObject WoundedRoot;
        public GameObject HealthyRoot;
        /// <summary>
        /// Shown only while the Minesweep clip plays, with Weapons hidden at the same time; see
        /// PlayAnimation.
        /// </summary>
        public GameObject[] Minesweepers;
        public GameObject[] Weapons;
        public GameObject WreckPrefab;
        public ParticleSystem SmokeTrail;
        public string SmokeParent;
        /// <summary>
        /// Looping sound. Update fades its volume toward DefaultVolume, SelectedLoopVolume or
        /// ActingLoopVolume, depending on state and selection.
        /// </summary>
        public AudioSource LoopSound;
        public float DefaultVolume = 0.2f;
        public float SelectedLoopVolume = 0.5f;
        public float ActingLoopVolume = 1f;
        /// <summary>
        /// Multiplier on base movement speed while Health is below MaxHealth. At 0.6, a speed of 5
        /// becomes 3.
        /// </summary>
        public float WoundedUnitMoveModifier = 0.6f;
        /// <summary>
        /// Delay in seconds between a sweep and the first detonation in WaitForDetonate.
        /// </summary>
        public float MineDetonateTiming = 0.4f;
        /// <summary>
        /// Base gap between later detonations. Each gap is scaled by a random factor from 0.5 to 1.
        /// </summary>
        public float MineDetonateInterval = 0.05f;

        #region SerializeFields

        /// <summary>
        /// Hex radius for spotting hidden enemies. GetDetectionRange returns it, and at 0
        /// CanDetectEnemy is false unless a subclass overrides the range.
        /// </summary>
        [SerializeField]
        private int DetectionRange = 0;
        /// <summary>
        /// Icon reported by GetCargoIcon at full health; the next field is used when the unit is
        /// wounded.
        /// </summary>
        [SerializeField]
        private UI.UICargoTypes CargoIcon = UI.UICargoTypes.Infantry;
        [SerializeField]
        private UI.UICargoTypes WoundedCargoIcon = UI.UICargoTypes.WoundedInfantry;

        #endregion

        /// <summary>
        /// Volume that Update moves the loop sound toward each frame.
        /// </summary>
        private float TargetLoopVolume = 0.2f;
        /// <summary>
        /// List handed to WaitForDetonate, which removes each entry as it detonates the mine.
        /// </summary>
        private List<EnemyUnit> TempMineDetonateList;

        /// <summary>
        /// Only idle units can be selected, so a unit that is moving, fighting or on a mission
        /// cannot be picked.
        /// </summary>
        public override bool CanSelect
        {
            get
            {
                return State == UnitState.Idle;
            }
        }

        /// <summary>
        /// Supply is held in the savable data, so it travels with saves. The cast assumes SaveData
        /// exists and is a USAUnitSavableData.
        /// </summary>
        public int Supply
        {
            get
            {
                return ((USAUnitSavableData)SaveData).Supply;
            }
            protected set
            {
                ((USAUnitSavableData)SaveData).Supply = value;
            }
        }

        /// <summary>
        /// Health also lives in the savable data. TakeHit lowers it by one and kills the unit only
        /// when it reaches exactly 0.
        /// </summary>
        public int Health
        {
            get
            {
                return ((USAUnitSavableData)SaveData).Health;
            }
            protected set
            {
                ((USAUnitSavableData)SaveData).Health = value;
            }
        }

        /// <summary>
        /// Set by TrainAtForwardBase, Ambush and Minesweep, and cleared by OnPlayerTurnStart. It
        /// gates those options in GetSelectionUI and in CanActThisTurn.
        /// </summary>
        public bool HasActed
        {
            get
            {
                return ((USAUnitSavableData)SaveData).HasActed;
            }
            protected set
            {
                ((USAUnitSavableData)SaveData).HasActed = value;
            }
        }

        /// <summary>
        /// Wounded units use WoundedAnimation when one is assigned. At full health, or when none is
        /// assigned, the base animation is used.
        /// </summary>
        public override Animation CurrentAnimation
        {
            get
            {
                if (Health == MaxHealth || WoundedAnimation == null)
                {
                    return base.CurrentAnimation;
                }
                return WoundedAnimation;
            }
        }

        /// <summary>
        /// True when the unit has at least one special action and still has moves left.
        /// CanActThisTurn combines this with HasActed and an empty mission.
        /// </summary>
        protected virtual bool CanAct
        {
            get
            {
                return (CanTrain || CanAmbush || CanSweep) && MovesLeft > 0;
            }
        }

        /// <summary>
        /// Adds the promotion level to base strength, multiplies by 1.25 while ambushing, then
        /// truncates. Base 5 at level 2 gives 7 normally, or 8.75 and so 8 when ambushing.
        /// </summary>
        public override int CombatStrength
        {
            get
            {
                float combatstrength = base.CombatStrength + PromotionLevel;
                if (Ambushing)
                {
                    combatstrength *= 1.25f;
                }
                return (int)combatstrength;
            }
        }

        /// <summary>
        /// Unlike Supply and Health, the getter returns 0 when SaveData is null, so CombatStrength
        /// can be read before the data exists. The setter still needs the data.
        /// </summary>
        public int PromotionLevel
        {
            get
            {
                return SaveData != null ? ((USAUnitSavableData)SaveData).PromotionLevel : 0;
            }
            protected set
            {
                ((USAUnitSavableData)SaveData).PromotionLevel = value;
            }
        }

        /// <summary>
        /// The getter also returns false when SaveData is null. Ambush sets this flag; MoveTo,
        /// OnEndMoving, Minesweep and OnPickedUp clear it.
        /// </summary>
        public bool Ambushing
        {
            get
            {
                return SaveData != null ? ((USAUnitSavableData)SaveData).AmbushMode : false;
            }
            protected set
            {
                ((USAUnitSavableData)SaveData).AmbushMode = value;
            }
        }

        /// <summary>
        /// Limits the low-supply voice line in OnSelect to once per player turn; OnPlayerTurnStart
        /// clears it.
        /// </summary>
        public bool HasPlayedResupplyWarning { get; private set; }

        /// <summary>
        /// Always true here. It is virtual, so subclasses can report that they have no detection.
        /// </summary>
        public virtual bool HasDetection
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Starts from the base options and adjusts them. Artillery with no supply loses Attack.
        /// Train, Minesweep and Ambush are added only when the matching ability is set and the unit
        /// has not acted. Minesweep and Ambush also need moves left, and Ambush is not offered
        /// while the unit is already ambushing.
        /// </summary>
        public override PopupOptions GetSelectionUI()
        {
            var action = base.GetSelectionUI();
            if (ResupplyBehaviour == UnitResupplyMode.Artillery && Supply <= 0)
            {
                action &= ~PopupOptions.Attack;
            }
            if (CanTrain && !HasActed)
            {
                action |= PopupOptions.Train;
            }
            if (CanSweep && !HasActed && MovesLeft > 0)
            {
                action |= PopupOptions.Minesweep;
            }
            if (CanAmbush && !HasActed && !Ambushing && MovesLeft > 0)
            {
                action |= PopupOptions.Ambush;
            }
            return action;
        }

        /// <summary>
        /// Starts training, ambush or minesweeping for those three options. It then passes every
        /// action, those three included, on to the base handler.
        /// </summary>
        public override void Interact(Vietnam.Terrain.MapTile Tile, PopupOptions Action)
        {
            switch (Action)
            {
                case PopupOptions.Train:
                    {
                        DoTrainMission(Tile);
                        break;
                    }
                case PopupOptions.Ambush:
                    {
                        Ambush();
                        break;
                    }
                case PopupOptions.Minesweep:
                    {
                        Minesweep();
                        break;
                    }
            }
            base.Interact(Tile, Action);
        }

        /// <summary>
        /// Training needs a USAForwardBase on the tile whose CanTrain allows it. Minesweep and
        /// ambush accept any tile, and other actions defer to the base.
        /// </summary>
        public override InteractionType CanInteract(Vietnam.Terrain.MapTile Tile, PopupOptions Action)
        {
            switch (Action)
            {
                case PopupOptions.Train:
                    {
                        USAForwardBase ForwardBase = Tile.ContainedBuilding as USAForwardBase;
                        if (ForwardBase != null && ForwardBase.CanTrain())
                        {
                            return InteractionType.CanInteractWithTile;
                        }
                        else
                        {
                            return InteractionType.CannotInteract;
                        }
                    }
                case PopupOptions.Minesweep:
                    {
                        return InteractionType.CanInteractWithTile;
                    }
                case PopupOptions.Ambush:
                    {
                        return InteractionType.CanInteractWithTile;
                    }
            }
            return base.CanInteract(Tile, Action);
        }

        /// <summary>
        /// Clears the per-turn flags after the base hook, so the unit can act and warn about supply
        /// again.
        /// </summary>
        public override void OnPlayerTurnStart()
        {
            base.OnPlayerTurnStart();
            HasActed = false;
            HasPlayedResupplyWarning = false;
        }

        /// <summary>
        /// Decides whether OnPlayerTurnEnd charges one supply. Inactive units, artillery-mode units
        /// and units on an active building flagged NoSupplyCost pay nothing; all others pay.
        /// ContainingTile is read before those checks, so an active unit must have a tile.
        /// </summary>
        public bool WillCostSupplyThisTurn()
        {
            if (!Active)
            {
                return false;
            }
            Building BuildingOnTile = ContainingTile.ContainedBuilding;
            if (ResupplyBehaviour == UnitResupplyMode.Artillery)
            {
                // Units with ORSAS already pay for themselves when they fire
                return false;
            }
            if (BuildingOnTile != null && BuildingOnTile.NoSupplyCost && BuildingOnTile.Active)
            {
                // Free architecture
                return false;
            }
            return true;
        }

        /// <summary>
        /// Resupply runs before the supply charge. A unit at 0 on a Partial building therefore goes
        /// to 1 and back to 0 instead of dying. Off any building, it goes from 0 to -1 and is
        /// killed.
        /// </summary>
        public override void OnPlayerTurnEnd()
        {
            base.OnPlayerTurnEnd();
            if (Active)
            {
                Building BuildingOnTile = ContainingTile.ContainedBuilding;

                bool costsupply = WillCostSupplyThisTurn();

                // If we are on a supply tile, get resupplied
                if ((BuildingOnTile != null) && BuildingOnTile.Active)
                {
                    // A FullWithArtillery building fully refills every unit type. A Full building
                    // refills everything except artillery, and a Partial building adds one supply,
                    // but only to units whose mode is Infantry.
                    if ((BuildingOnTile.Resupply == BuildingResupplyMode.FullWithArtillery) ||
                       ((BuildingOnTile.Resupply == BuildingResupplyMode.Full) && (ResupplyBehaviour != UnitResupplyMode.Artillery)))
                    {
                        // Example: with MaxSupply 5 and supply 2 on a Full building that still
                        // costs supply, the unit is refilled to 5 and then charged one, ending the
                        // turn at 4.
                        Resupply(true, false);
                    }
                    if ((BuildingOnTile.Resupply == BuildingResupplyMode.Partial) && (ResupplyBehaviour == UnitResupplyMode.Infantry))
                    {
                        Resupply(false, false);
                    }
                }

                // Lose supply
                if (costsupply)
                {
                    // The unit dies only when supply falls below 0; reaching exactly 0 is
                    // survivable. OnKilled runs before Kill.
                    this.Supply--;
                    if (this.Supply < 0)
                    {
                        OnKilled();
                        Kill();
                    }
                }

                // If we are at a repair facility, and it is repar time, heal
                if (GameController.InstanceExists)
                {
                    var game = GameController.Instance;
                    // Stays true unless a repair was due and could not be paid for, so the voice
                    // line below plays only in that case.
                    bool HealedWhenLowOnFunds = true;
                    // Repairs happen only when Health is below 2. With MaxHealth 3, a unit at 2 is
                    // left alone, while a unit at 1 pays UnitRepairCost and returns to 3.
                    if ((BuildingOnTile != null) && BuildingOnTile.Active && BuildingOnTile.HealsUnits && (Health < 2))
                    {
                        if (game.CanAfford(UnitRepairCost))
                        {
                            game.SpendMoney(UnitRepairCost);
                            Heal();
                            // The infantry heal stat is raised only for infantry data, with a flag
                            // saying whether the AI is set to Hard.
                            if (SaveData.ObjectType == SavableObjectType.Infantry && PlayerStats.InstanceExists)
                            {
                                PlayerStats.Instance.ModifyGlobalValue(GlobalStatType.InfantryHeals, 1, GameController.Instance.AIDifficulty == GameSettings.AISetting.Hard);
                            }
                        }
                        else
                        {
                            HealedWhenLowOnFunds = false;
                        }
                    }
                    if (!HealedWhenLowOnFunds)
                    {
                        VOQueue.EnqueueSound("VOInsufficientPPHeal");
                    }
                }

                // Refreshes the status panel after the supply and health changes above.
                UpdateObjectUI();
            }
        }

        /// <summary>
        /// Mutes the loop sound so Update can fade it in, and rebuilds the mesh and smoke from
        /// health. Every renderer, including those on inactive children, is set to match Visible.
        /// The object is activated only when the unit is active.
        /// </summary>
        public override void Initialize(MapTile StartTile)
        {
            base.Initialize(StartTile);
            if (LoopSound != null)
            {
                LoopSound.volume = 0;
            }
            UpdateVisualState();
            foreach (var renderer in GetComponentsInChildren<Renderer>(true))
            {
                renderer.enabled = Visible;
            }
            gameObject.SetActive(Active);
        }

        /// <summary>
        /// Clears smoke left from earlier use and stops emission. An idle unit looks for hidden
        /// enemies at once. A building on the spawn tile refreshes which units it shows, with null
        /// passed in.
        /// </summary>
        public override void OnSpawn(MapTile StartTile)
        {
            base.OnSpawn(StartTile);
            if (SmokeTrail != null)
            {
                SmokeTrail.Clear();
                SmokeTrail.enableEmission = false;
            }
            if (State == UnitState.Idle)
            {
                CheckDetection();
            }
            if (ContainingTile.ContainedBuilding != null)
            {
                ContainingTile.ContainedBuilding.UpdateUnitVisibility(null);
            }
        }

        /// <summary>
        /// Leaves supply unchanged when it is already at MaxSupply or above. With Max, supply
        /// refills to MaxSupply and, unless NoEffect is set, emits a supply, fuel or ammo effect by
        /// resupply mode; otherwise supply rises by one. The UI is refreshed either way.
        /// </summary>
        public virtual void Resupply(bool Max, bool NoEffect)
        {
            if (Supply < MaxSupply)
            {
                if (Max)
                {
                    if (!NoEffect && EffectsManager.InstanceExists)
                    {
                        if ((ResupplyBehaviour == UnitResupplyMode.Engineers) || (ResupplyBehaviour == UnitResupplyMode.Infantry))
                        {
                            EffectsManager.Instance.Emit("Supply", transform.position);
                        }
                        else if (ResupplyBehaviour == UnitResupplyMode.Helicopter || (ResupplyBehaviour == UnitResupplyMode.Armour))
                        {
                            EffectsManager.Instance.Emit("SupplyFuel", transform.position);
                        }
                        else if (ResupplyBehaviour == UnitResupplyMode.Artillery)
                        {
                            EffectsManager.Instance.Emit("SupplyAmmo", transform.position);
                        }
                    }
                    Supply = MaxSupply;
                }
                else
                {
                    Supply++;
                }
            }
            UpdateObjectUI();
        }

        /// <summary>
        /// Restores full health even from 0, then rebuilds the mesh and smoke so they no longer
        /// show the unit as wounded.
        /// </summary>
        public override void Heal()
        {
            Health = MaxHealth;
            if (EffectsManager.InstanceExists)
            {
                EffectsManager.Instance.Emit("Heal", transform.position);
            }
            UpdateObjectUI();
            UpdateVisualState();
        }

        /// <summary>
        /// Returns false when the base reports no arrival. It also returns false when arriving
        /// revealed a hidden enemy, so the caller sees a discovery the same way as a failed
        /// arrival.
        /// </summary>
        protected override bool ArrivedAtNewTile()
        {
            bool Arrived = base.ArrivedAtNewTile();
            if (!Arrived)
            {
                return Arrived;
            }
            return !CheckDetection();
        }

        /// <summary>
        /// Any positive CombatStrength lets the unit attack; the enemy argument is not used here.
        /// </summary>
        public virtual bool CanAttackEnemy(EnemyUnit enemy)
        {
            return CombatStrength > 0;
        }

        /// <summary>
        /// Only units and buildings can be spotted this way, which leaves mines to Minesweep. A
        /// range of 0 rules out any detection.
        /// </summary>
        public virtual bool CanDetectEnemy(IDetectable enemy)
        {
            return (GetDetectionRange(enemy) > 0) && ((enemy.ObjectClass == TileObjectClass.Unit) || (enemy.ObjectClass == TileObjectClass.Building));
        }

        /// <summary>
        /// Uses the same range for every target here; subclasses can vary it per target.
        /// </summary>
        public virtual int GetDetectionRange(IDetectable unit)
        {
            return DetectionRange;
        }

        /// <summary>
        /// Tests every enemy unit and reports whether any became detected. The first detection
        /// queues that enemy's own sound; a second one switches to the generic detection line, so
        /// several finds still play a single line. Inactive units, or a missing game controller,
        /// detect nothing.
        /// </summary>
        public virtual bool CheckDetection()
        {
            if (!Active)
            {
                return false;
            }
            if (!GameController.InstanceExists)
            {
                Debug.LogError("Can't check for detection without game controller");
                return false;
            }
            List<EnemyUnit> enemies = GameController.Instance.EnemyUnits;
            bool Detected = false;
            string DetectionSound = null;
            foreach (EnemyUnit enemy in enemies)
            {
                bool NewDetection = CheckObjectDetection(enemy);
                Detected |= NewDetection;
                if (NewDetection)
                {
                    if (DetectionSound == null)
                    {
                        DetectionSound = enemy.DetectionSound;
                    }
                    else
                    {
                        DetectionSound = "VODetectionGeneric";
                    }
                }
            }
            if (Detected && !string.IsNullOrEmpty(DetectionSound))
            {
                VOQueue.EnqueueSound(DetectionSound);
            }
            return Detected;
        }

        /// <summary>
        /// Skips targets that are already visible, so each hidden enemy is detected once. Distance
        /// is the hex magnitude between the two tiles. With range 2, an enemy two tiles away is
        /// revealed, but one three tiles away is not.
        /// </summary>
        private bool CheckObjectDetection(IDetectable Detectable)
        {
            if (Detectable != null && !Detectable.Visible && CanDetectEnemy(Detectable))
            {
                var DetectionRange = GetDetectionRange(Detectable);
                int Distance = (Detectable.ContainingTile.Position - ContainingTile.Position).Magnitude();
                if (Distance <= DetectionRange)
                {
                    Detectable.OnDetect(false);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Every hit counts as a US casualty, even when the unit survives. Health drops by one; at
        /// exactly 0 Die is called, otherwise the hit voice and the Hit clip play. UI and visuals
        /// are rebuilt either way, so a first hit switches the unit to its wounded mesh and smoke.
        /// </summary>
        public override void TakeHit()
        {
            if (GameController.InstanceExists)
            {
                GameController.Instance.USCasualties++;
            }
            Health--;
            if (Health == 0)
            {
                Die();
            }
            else
            {
                VOQueue.EnqueueSound("VOTakeHit");
                if ((CurrentAnimation != null) && (CurrentAnimation.GetClip("Hit") != null))
                {
                    PlayAnimation("Hit");
                }
            }
            UpdateObjectUI();
            UpdateVisualState();
        }

        /// <summary>
        /// Polls each frame until every particle has finished, then destroys the emitter's object.
        /// </summary>
        private IEnumerator DestroyParticles(ParticleSystem system)
        {
            while (system.IsAlive())
            {
                yield return null;
            }
            Destroy(system.gameObject);
        }

        /// <summary>
        /// Detaches the smoke trail and stops new particles, so existing ones can fade out. The
        /// cleanup coroutine runs on the GameController, so it keeps going even if this unit's
        /// object is deactivated; GameController.Instance must exist here. When a wreck prefab is
        /// set, the smoke is moved onto the wreck, 0.25 above its origin.
        /// </summary>
        protected override void OnKilled()
        {
            base.OnKilled();
            VOQueue.EnqueueSound("VOUnitLost");
            if (SmokeTrail != null)
            {
                SmokeTrail.transform.parent = null;
                SmokeTrail.enableEmission = false;
                GameController.Instance.StartCoroutine(DestroyParticles(SmokeTrail));
            }
            if (WreckPrefab != null)
            {
                GameObject newWrecK = GameObject.Instantiate(WreckPrefab);
                newWrecK.transform.position = transform.position;
                newWrecK.transform.localRotation = transform.rotation;
                if (SmokeTrail != null)
                {
                    SmokeTrail.transform.parent = newWrecK.transform;
                    SmokeTrail.transform.localPosition = new Vector3(0, 0.25f, 0);
                }
            }
        }

        /// <summary>
        /// Records promotion and stats using the incoming Victorious value. It may then force
        /// Victorious to true before the base handles the fight.
        /// </summary>
        public override void EnterCombat(CombatInfo Info)
        {
            // Promote on victory
            if (Info.Victorious)
            {
                // Promotion rises by one per victory and stops at MaxPromotionLevel. At level 4
                // with the default cap, it stays at 4.
                PromotionLevel = Mathf.Min(MaxPromotionLevel, PromotionLevel + 1);
            }

            // Update player stats
            if (PlayerStats.InstanceExists)
            {
                // Consecutive-win counters go up on a win and reset to 0 on a loss. Global stats
                // carry a flag saying whether the AI is set to Hard.
                if (Info.Victorious)
                {
                    PlayerStats.Instance.ModifyLocalValue(LocalStatType.ConsecutiveVictories, 1);
                }
                else
                {
                    PlayerStats.Instance.SetLocalValue(LocalStatType.ConsecutiveVictories, 0);
                }

                // Update artillery stats
                if (SaveData.ObjectType == SavableObjectType.Artillery)
                {
                    if (Info.Victorious)
                    {
                        PlayerStats.Instance.ModifyGlobalValue(GlobalStatType.ArtilleryVictories, 1, GameController.Instance.AIDifficulty == GameSettings.AISetting.Hard);
                    }
                }

                // Update mech infantry stats
                if (SaveData.ObjectType == SavableObjectType.MechInfantry)
                {
                    if (Info.Victorious)
                    {
                        PlayerStats.Instance.ModifyGlobalValue(GlobalStatType.MechInfantryVictories, 1, GameController.Instance.AIDifficulty == GameSettings.AISetting.Hard);
                    }
                }

                // Update armour stats
                if (SaveData.ObjectType == SavableObjectType.Armour)
                {
                    if (Info.Victorious)
                    {
                        PlayerStats.Instance.ModifyGlobalValue(GlobalStatType.ArmourVictories, 1, GameController.Instance.AIDifficulty == GameSettings.AISetting.Hard);
                    }
                }

                // Update infantry stats, if we're an infantry unit	
                if (SaveData.ObjectType == SavableObjectType.Infantry)
                {
                    if (Info.Victorious)
                    {
                        PlayerStats.Instance.ModifyLocalValue(LocalStatType.ConsecutiveInfantryVictories, 1);
                        PlayerStats.Instance.ModifyGlobalValue(GlobalStatType.InfantryVictories, 1, GameController.Instance.AIDifficulty == GameSettings.AISetting.Hard);
                    }
                    else
                    {
                        PlayerStats.Instance.SetLocalValue(LocalStatType.ConsecutiveInfantryVictories, 0);
                    }

                    // Update infantry stats vs. NVA
                    EnemyUnit Enemy = Info.TargetUnit as EnemyUnit;
                    if (Enemy != null && Enemy.SubFaction == SubFaction.NVA)
                    {
                        if (Info.Victorious)
                        {
                            PlayerStats.Instance.ModifyLocalValue(LocalStatType.ConsecutiveNVAKillsByInfantry, 1);
                        }
                        else
                        {
                            PlayerStats.Instance.SetLocalValue(LocalStatType.ConsecutiveNVAKillsByInfantry, 0);
                        }
                    }
                    // Update infantry stats vs. VC
                    else if (Enemy != null && Enemy.SubFaction == SubFaction.Vietcong)
                    {
                        if (Info.Victorious)
                        {
                            PlayerStats.Instance.ModifyLocalValue(LocalStatType.ConsecutiveVCKillsByInfantry, 1);
                        }
                        else
                        {
                            PlayerStats.Instance.SetLocalValue(LocalStatType.ConsecutiveVCKillsByInfantry, 0);
                        }
                    }
                }

                if (SaveData.ObjectType == SavableObjectType.ARVNUnit)
                {
                    if (Info.Victorious)
                    {
                        PlayerStats.Instance.ModifyLocalValue(LocalStatType.ConsecutiveARVNVictories, 1);
                        PlayerStats.Instance.ModifyLocalValue(LocalStatType.ARVNVictories, 1);
                    }
                    else
                    {
                        PlayerStats.Instance.SetLocalValue(LocalStatType.ConsecutiveARVNVictories, 0);
                    }
                }

                if (SaveData.ObjectType == SavableObjectType.Gunship)
                {
                    if (Info.Victorious)
                    {
                        PlayerStats.Instance.ModifyLocalValue(LocalStatType.ConsecutiveCobraStrikes, 1);
                    }
                    else
                    {
                        PlayerStats.Instance.SetLocalValue(LocalStatType.ConsecutiveCobraStrikes, 0);
                    }
                }

                if (SaveData.ObjectType == SavableObjectType.Ranger)
                {
                    if (Info.Victorious)
                    {
                        PlayerStats.Instance.ModifyLocalValue(LocalStatType.RangerKills, 1);
                    }
                }
            }

            // If the enemy does not retreat, we have won the fight
            EnemyUnit EnemyCombatant = Info.TargetUnit as EnemyUnit;
            // Victory is forced when the target is not an EnemyUnit or when it retreats after
            // combat. This runs after the stats above, so a fight turned victorious here does not
            // count as a win in them.
            if ((EnemyCombatant == null) || EnemyCombatant.RetreatsAfterCombat)
            {
                Info.Victorious = true;
            }

            // Lets a building on this tile refresh which units it shows, with this unit passed in.
            if (ContainingTile.ContainedBuilding != null)
            {
                ContainingTile.ContainedBuilding.UpdateUnitVisibility(this);
            }

            // Lose supply when being attacked, if we are artillery
            if (!Info.Defending && (ResupplyBehaviour == UnitResupplyMode.Artillery))
            {
                // Artillery pays one supply for each attack it starts, and defending costs
                // nothing. This charge replaces the turn-end charge that WillCostSupplyThisTurn
                // spares artillery.
                Supply--;
            }

            base.EnterCombat(Info);
            // Set after the base call, so a wounded unit uses the ShootWounded attack animation
            // whatever value the base left there.
            if (Health < MaxHealth)
            {
                CombatInfo.AttackAnimation = "ShootWounded";
            }
        }

        /// <summary>
        /// Movement cost is delegated to MapManager with this unit passed in, so terrain rules can
        /// differ by unit.
        /// </summary>
        public override int GetMovementCost(PointyHexPoint StartPoint, PointyHexPoint DestinationPoint)
        {
            return MapManager.Instance.GetMovementCost(this, StartPoint, DestinationPoint);
        }

        /// <summary>
        /// A unit that ends its mission idle looks for hidden enemies from its new position.
        /// </summary>
        protected override void OnEndMission()
        {
            base.OnEndMission();
            if (State == UnitState.Idle)
            {
                CheckDetection();
            }
        }

        /// <summary>
        /// Runs the same detection check when a fight leaves the unit idle.
        /// </summary>
        protected override void OnEndFighting()
        {
            base.OnEndFighting();
            if (State == UnitState.Idle)
            {
                CheckDetection();
            }
        }

        /// <summary>
        /// Refreshes the panel once the unit has left its tile.
        /// </summary>
        protected override void OnRemovedFromTile()
        {
            base.OnRemovedFromTile();
            UpdateObjectUI();
        }

        /// <summary>
        /// Boards a transport. The unit goes inactive first, so fog of war and enemy detection are
        /// recomputed without it; it then leaves its tile and plays Onload if it has one, and a
        /// coroutine disables the object when that clip ends. It is made visible so it reappears on
        /// drop-off, loses its mission, skip and ambush, and enters OnMission. Requires
        /// GameController.Instance.
        /// </summary>
        public virtual void OnPickedUp()
        {
            Active = false;
            GameController.Instance.UpdateFogOfWar(this);
            GameController.Instance.UpdateEnemyDetection();
            OnRemovedFromTile();
            if ((CurrentAnimation != null) && (CurrentAnimation.GetClip("Onload") != null))
            {
                PlayAnimation("Onload");
            }
            StartCoroutine(WaitForOnloadAnimationThenDisable());
            ShowFromBuilding();
            CurrentMission = null;
            SkippedTurn = false;
            Ambushing = false;
            SetState(UnitState.OnMission);
            UpdateObjectUI();
        }

        /// <summary>
        /// Reactivates the object before moving, because pickup disabled it. It then places the
        /// unit on the new tile, snaps it to the tile position and plays Offload if present.
        /// </summary>
        public virtual void OnDroppedOff(MapTile NewPosition)
        {
            gameObject.SetActive(true);
            Active = true;
            MoveToTile(NewPosition);
            transform.position = NewPosition.transform.position;
            if ((CurrentAnimation != null) && (CurrentAnimation.GetClip("Offload") != null))
            {
                PlayAnimation("Offload");
            }
            SetState(UnitState.OnMission);
            UpdateObjectUI();
        }

        /// <summary>
        /// On selection, a building on the tile refreshes what it shows and the mission path is
        /// drawn. Low supply gives one warning per turn: the normal line at 2 or 1, the critical
        /// line at 0, with ammo lines for artillery mode.
        /// </summary>
        public override void OnSelect()
        {
            base.OnSelect();
            if (ContainingTile.ContainedBuilding != null)
            {
                ContainingTile.ContainedBuilding.UpdateUnitVisibility(this);
            }
            if (CurrentMission != null)
            {
                CurrentMission.ShowPath();
            }
            if ((Supply <= 2) && !HasPlayedResupplyWarning)
            {
                if (ResupplyBehaviour == UnitResupplyMode.Artillery)
                {
                    if (Supply == 0)
                    {
                        VOQueue.EnqueueSound("VONeedAmmoCritical");
                    }
                    else
                    {
                        VOQueue.EnqueueSound("VONeedAmmo");
                    }
                }
                else
                {
                    if (Supply == 0)
                    {
                        VOQueue.EnqueueSound("VONeedSupplyCritical");
                    }
                    else
                    {
                        VOQueue.EnqueueSound("VONeedSupply");
                    }
                }
                HasPlayedResupplyWarning = true;
            }
        }

        /// <summary>
        /// The panel shows for a live, active, visible unit whose supply is not below 0 and that is
        /// wounded or has 2 or fewer supply. At full health, supply 3 hides it and supply 2 shows
        /// it; CIA map mode always shows it. The panel is created once, updated afterwards, and
        /// released when hidden.
        /// </summary>
        protected override void UpdateObjectUI()
        {
            bool ShowPanel = (Supply >= 0) && (Health > 0) && Active && Visible && ((Health < MaxHealth) || !(Supply > 2));
            if (GameUI.InstanceExists)
            {
                if (GameUI.Instance.CIAMapMode)
                {
                    ShowPanel = true;
                }
                if (ShowPanel)
                {
                    if (InfoPanel == null)
                    {
                        InfoPanel = GameUI.Instance.ShowInfoPanel(this);
                    }
                    else
                    {
                        InfoPanel.UpdateInfo(this);
                    }
                }
                else
                {
                    if (InfoPanel != null)
                    {
                        GameUI.Instance.HideInfoPanel(InfoPanel);
                        InfoPanel = null;
                    }
                }
            }
        }

        /// <summary>
        /// Picks replacement clips: an ambushing idle unit uses DigInIdle, and a wounded one uses
        /// MoveWounded or IdleWounded. A clip that is already playing is not restarted. When the
        /// clip is missing, or the state has no override, the base choice is used. Ambush is
        /// checked first, so a wounded ambusher idles dug in.
        /// </summary>
        protected override bool PlayAnimationForState(AnimationType Animation)
        {
            if (CurrentAnimation != null)
            {
                if (Ambushing)
                {
                    switch (Animation)
                    {
                        case AnimationType.Idle:
                            {
                                if (CurrentAnimation.GetClip("DigInIdle") != null)
                                {
                                    if (!CurrentAnimation.IsPlaying("DigInIdle"))
                                    {
                                        PlayAnimation("DigInIdle");
                                    }
                                    return true;
                                }
                                break;
                            }
                    }
                }

                if (Health < MaxHealth)
                {
                    switch (Animation)
                    {
                        case AnimationType.Moving:
                            {
                                if (CurrentAnimation.GetClip("MoveWounded") != null)
                                {
                                    if (!CurrentAnimation.IsPlaying("MoveWounded"))
                                    {
                                        PlayAnimation("MoveWounded");
                                    }
                                    return true;
                                }
                                break;
                            }
                        case AnimationType.Idle:
                            {
                                if (CurrentAnimation.GetClip("IdleWounded") != null)
                                {
                                    if (!CurrentAnimation.IsPlaying("IdleWounded"))
                                    {
                                        PlayAnimation("IdleWounded");
                                    }
                                    return true;
                                }
                                break;
                            }
                    }
                }
            }
            return base.PlayAnimationForState(Animation);
        }

        /// <summary>
        /// Hides the unit inside a building, including renderers on inactive children. It does
        /// nothing when the unit is already hidden.
        /// </summary>
        public void HideInBuilding()
        {
            if (Visible)
            {
                Visible = false;
                foreach (var renderer in GetComponentsInChildren<Renderer>(true))
                {
                    renderer.enabled = false;
                }
                UpdateObjectUI();
            }
        }

        /// <summary>
        /// Reverses HideInBuilding and acts only on a change. It refreshes the panel because
        /// Visible is one of the panel's conditions.
        /// </summary>
        public void ShowFromBuilding()
        {
            if (!Visible)
            {
                Visible = true;
                foreach (var renderer in GetComponentsInChildren<Renderer>(true))
                {
                    renderer.enabled = true;
                }
                UpdateObjectUI();
            }
        }

        /// <summary>
        /// Any move ends an ambush before the base move starts.
        /// </summary>
        public override void MoveTo(PointyHexPoint Position, bool FreeMove)
        {
            Ambushing = false;
            base.MoveTo(Position, FreeMove);
        }

        /// <summary>
        /// Logs an error and stops if the tile has no forward base. Otherwise the voice line plays
        /// and a training mission is created, which is resumed right away only if it reports it can
        /// continue.
        /// </summary>
        private void DoTrainMission(MapTile Tile)
        {
            // Sanity check
            USAForwardBase Base = Tile.ContainedBuilding as USAForwardBase;
            if (Base == null)
            {
                Debug.LogError("Trying to train at a tile with no base");
                return;
            }

            VOQueue.EnqueueSound("VOTrain");
            CurrentMission = new TrainARVNMission(this, Base);
            if (CurrentMission.CanContinue())
            {
                ResumeMission();
            }
        }

        /// <summary>
        /// Needs a base on the unit's own tile. It uses up moves and marks the unit as acted, then
        /// keeps a training mission only when Base.Train succeeds. It returns true whenever the
        /// checks pass.
        /// </summary>
        public bool TrainAtForwardBase(USAForwardBase Base)
        {
            // Sanity checks
            if (Base == null)
            {
                Debug.LogError("Trying to train at a null base.");
                return false;
            }
            if (Base.ContainingTile != ContainingTile)
            {
                Debug.LogError("Trying to train at a base that's not on our tile.");
                return false;
            }

            // Hack to cause skip turn until missions are used more widely
            MovesLeft = 0;

            HasActed = true;
            if (Base.Train())
            {
                CurrentMission = new TrainARVNMission(this, Base);
            }
            return true;
        }

        /// <summary>
        /// Uses up moves, marks the unit as acted, switches ambush on and drops any mission. It
        /// then plays DigIn and the ambush effect and enters OnMission. Ambushing raises
        /// CombatStrength by 25% until a move or a sweep clears it.
        /// </summary>
        public bool Ambush()
        {
            // Hack to cause skip turn until missions are used more widely
            MovesLeft = 0;
            HasActed = true;
            Ambushing = true;
            CurrentMission = null;
            VOQueue.EnqueueSound("VOAmbush");
            if ((CurrentAnimation != null) && (CurrentAnimation.GetClip("DigIn") != null))
            {
                PlayAnimation("DigIn");
            }
            if (EffectsManager.InstanceExists && ContainingTile != null)
            {
                EffectsManager.Instance.Emit("Ambush", ContainingTile.transform.position);
            }
            SetState(UnitState.OnMission);
            return true;
        }

        /// <summary>
        /// Springs only for an idle ambusher that has not attacked, against an enemy on the same
        /// tile or an adjacent one (distance 1 or less). It then plays the explosion sound and
        /// effect at the enemy and engages it.
        /// </summary>
        public bool CheckForAmbush(EnemyUnit Unit)
        {
            if (!Ambushing)
            {
                return false;
            }
            if (State != UnitState.Idle)
            {
                return false;
            }
            if (HasAttacked)
            {
                return false;
            }

            float Distance = (ContainingTile.Position - Unit.ContainingTile.Position).Magnitude();
            if (Distance <= 1)
            {
                SoundBank.PlaySound("ClaymoreExplode", Unit.transform.position);
                if (EffectsManager.InstanceExists)
                {
                    EffectsManager.Instance.Emit("MineHit", Unit.transform.position);
                }
                Engage(Unit, false, true);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Clears ambush, uses up moves and marks the unit as acted. It then reveals every mine
        /// within two hexes, counting each one for stats and shifting the nearest village's hearts
        /// and minds. WaitForDetonate detonates the found mines later, after the sweep animation,
        /// effect and voice have started.
        /// </summary>
        public bool Minesweep()
        {
            // Hack to cause skip turn until missions are used more widely
            MovesLeft = 0;
            HasActed = true;
            Ambushing = false;

            List<EnemyUnit> Enemies = GameController.Instance.EnemyUnits;
            // Usually, only one mine will be in any given tile. So we don't incur an allocation, store the mines that need to be detonated here
            if (TempMineDetonateList == null)
            {
                TempMineDetonateList = new List<EnemyUnit>();
            }
            else
            {
                TempMineDetonateList.Clear();
            }
            foreach (EnemyUnit Enemy in Enemies)
            {
                if (Enemy.ObjectClass == TileObjectClass.Mine)
                {
                    int Distance = (Enemy.ContainingTile.Position - ContainingTile.Position).Magnitude();
                    if (Distance <= 2)
                    {
                        Enemy.OnDetect(false);
                        if (PlayerStats.InstanceExists)
                        {
                            PlayerStats.Instance.ModifyGlobalValue(GlobalStatType.MinesCleared, 1, GameController.Instance.AIDifficulty == GameSettings.AISetting.Hard);
                        }

                        TempMineDetonateList.Add(Enemy);
                        if (GameController.InstanceExists)
                        {
                            // Random.Range with int arguments excludes the upper bound, so the
                            // change is 5 to 10.
                            int Modification = Random.Range(5, 11);
                            GameController.Instance.AffectHeartsAndMindsOfNearestVillage(ContainingTile.Position, Modification);
                        }
                    }
                }
            }
            if ((CurrentAnimation != null) && (CurrentAnimation.GetClip("Minesweep") != null))
            {
                PlayAnimation("Minesweep");
            }
            SetState(UnitState.OnMission);

            if (EffectsManager.InstanceExists && ContainingTile != null)
            {
                EffectsManager.Instance.Emit("Minesweep", ContainingTile.transform.position);
            }
            VOQueue.EnqueueSound("VOSweep");
            StartCoroutine(WaitForDetonate(TempMineDetonateList));

            return true;
        }

        /// <summary>
        /// Waits MineDetonateTiming, then kills mines one at a time from the end of the list, each
        /// with its hit effect and sound. Between mines it pauses MineDetonateInterval times a
        /// random 0.5 to 1; at 0.05 that is 0.025 to 0.05 seconds. UI and visuals are refreshed
        /// once the list is empty.
        /// </summary>
        private IEnumerator WaitForDetonate(List<EnemyUnit> Mines)
        {
            yield return new WaitForSeconds(MineDetonateTiming);
            while (Mines.Count > 0)
            {
                // Go through the list backwards, since we remove elements
                int index = Mines.Count - 1;
                var mine = Mines[index];
                Mines.RemoveAt(index);
                mine.Kill();
                if (EffectsManager.InstanceExists && !string.IsNullOrEmpty(mine.EnemyHitEffectName))
                {
                    EffectsManager.Instance.Emit(mine.EnemyHitEffectName, mine.transform.position);
                }
                SoundBank.PlaySound(mine.EnemyHitSoundName, mine.transform.position);
                yield return new WaitForSeconds(MineDetonateInterval * (Random.value * 0.5f + 0.5f));
            }
            UpdateObjectUI();
            UpdateVisualState();
        }

        /// <summary>
        /// Full health uses the normal icon; any damage switches to the wounded icon.
        /// </summary>
        public UICargoTypes GetCargoIcon()
        {
            if (Health == MaxHealth)
            {
                return CargoIcon;
            }
            else
            {
                return WoundedCargoIcon;
            }
        }

        /// <summary>
        /// A MoveThenActMission that needs full movement blocks acting once some moves are spent.
        /// Otherwise the unit can act if the base says so, or if it has not acted, has a special
        /// action with moves left, and has no mission.
        /// </summary>
        public override bool CanActThisTurn()
        {
            MoveThenActMission MovementMission = CurrentMission as MoveThenActMission;
            if (MovementMission != null)
            {
                if (MovementMission.NeedsFullMovement && !FullMoves)
                {
                    return false;
                }
            }
            return base.CanActThisTurn() || (!HasActed && CanAct && (CurrentMission == null));
        }

        /// <summary>
        /// Puts the unit back on the transport's tile and registers it there before killing it, so
        /// the death is handled on a real tile.
        /// </summary>
        public void OnShotDown(ITransportUnit Transport)
        {
            // Move back to previous tile, ignoring all remaining movement points.
            ContainingTile = Transport.ContainingTile;
            transform.position = Transport.ContainingTile.transform.position;
            OnAddedToTile();

            // Kill me
            OnKilled();
            Kill();
        }

        /// <summary>
        /// Wounded units move at WoundedUnitMoveModifier times the base speed.
        /// </summary>
        protected override float GetMovementSpeed()
        {
            if (Health < MaxHealth)
            {
                return base.GetMovementSpeed() * WoundedUnitMoveModifier;
            }
            else
            {
                return base.GetMovementSpeed();
            }
        }

        /// <summary>
        /// Queues the skip voice line before the base skip runs.
        /// </summary>
        public override void SkipTurn()
        {
            VOQueue.EnqueueSound("VOSkip");
            base.SkipTurn();
        }

        /// <summary>
        /// Acts only when both roots are assigned: it shows the healthy root at full health and the
        /// wounded root below it, and returns the shown root. Otherwise it returns null and leaves
        /// the meshes alone.
        /// </summary>
        protected virtual GameObject SetDisplayedMesh()
        {
            if (HealthyRoot != null && WoundedRoot != null)
            {
                HealthyRoot.SetActive(Health == MaxHealth);
                WoundedRoot.SetActive(Health < MaxHealth);
                if (Health == MaxHealth)
                {
                    return HealthyRoot;
                }
                else if (Health < MaxHealth)
                {
                    return WoundedRoot;
                }
            }
            return null;
        }

        /// <summary>
        /// Rebuilds the mesh and smoke from health. Smoke emits only while wounded and is moved
        /// under the shown root, or under its child named by SmokeParent, keeping its local offset;
        /// if no parent is found, it stays where it is. The playing clip is then restarted and set
        /// back to its saved point, so the swap does not jump the animation.
        /// </summary>
        protected virtual void UpdateVisualState()
        {
            // SetDisplayedMesh will change the animation, so store the normalized time of the current playing animation before anything changes
            float normalizedAnimationTime = -1f;
            if (CurrentlyPlayingAnimationState != null)
            {
                normalizedAnimationTime = CurrentlyPlayingAnimationState.normalizedTime;
            }
            var MeshRoot = SetDisplayedMesh();

            if (SmokeTrail != null)
            {
                SmokeTrail.enableEmission = Health < MaxHealth;
                Transform NewParent = MeshRoot != null ? MeshRoot.transform : null;
                if (!string.IsNullOrEmpty(SmokeParent) && MeshRoot != null)
                {
                    NewParent = MeshRoot.transform.Find(SmokeParent);
                }
                Vector3 Pos = SmokeTrail.transform.localPosition;
                if (NewParent != null)
                {
                    SmokeTrail.transform.parent = NewParent;
                    SmokeTrail.transform.localPosition = Pos;
                }
            }

            // HACK: Make sure that the animation time gets correctly reset after everything else is reset
            if (CurrentlyPlayingAnimationState != null)
            {
                if (PlayAnimation(CurrentlyPlayingAnimationState.clip.name))
                {
                    CurrentlyPlayingAnimationState.normalizedTime = normalizedAnimationTime;
                }
            }
        }

        /// <summary>
        /// An ambusher that starts approaching fights from its own tile, because the target tile is
        /// set to it before the base changes state.
        /// </summary>
        protected override void ChangeCombatState(CombatInfo.State NewState)
        {
            if ((Ambushing) && (NewState == CombatInfo.State.Approaching))
            {
                CombatInfo.TargetTile = ContainingTile;
            }
            base.ChangeCombatState(NewState);
        }

        /// <summary>
        /// The Minesweep clip shows the minesweeper objects and hides the weapons. Any other clip
        /// does the reverse, so the weapons return with the next animation.
        /// </summary>
        protected override bool PlayAnimation(string animName)
        {
            bool Minesweeping = animName == "Minesweep";

            if (Weapons != null)
            {
                for (int i = 0; i < Weapons.Length; i++)
                {
                    Weapons[i].SetActive(!Minesweeping);
                }
            }

            if (Minesweepers != null)
            {
                for (int i = 0; i < Minesweepers.Length; i++)
                {
                    Minesweepers[i].SetActive(Minesweeping);
                }
            }
            return base.PlayAnimation(animName);
        }

        /// <summary>
        /// Ambush ends whenever movement finishes, before the base handles it.
        /// </summary>
        protected override void OnEndMoving()
        {
            Ambushing = false;
            base.OnEndMoving();
        }

        /// <summary>
        /// Waits one frame first, then polls until Onload stops playing, and deactivates the
        /// object. With no animation, it deactivates after that one frame.
        /// </summary>
        private IEnumerator WaitForOnloadAnimationThenDisable()
        {
            yield return null;
            while (CurrentAnimation != null && CurrentAnimation.IsPlaying("Onload"))
            {
                yield return null;
            }
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Chooses a target loop volume: acting states use ActingLoopVolume, an idle unit uses
        /// SelectedLoopVolume when selected and DefaultVolume otherwise, and an inactive or hidden
        /// unit goes silent. Volume rises at 4 per second and falls at 0.5 per second without
        /// passing the target. Going from 0.2 to 1 takes 0.2 s; going from 1 back to 0.2 takes 1.6
        /// s.
        /// </summary>
        protected override void Update()
        {
            base.Update();
            if (LoopSound != null && GameController.InstanceExists)
            {
                if (Active && Visible)
                {
                    GameController Game = GameController.Instance;
                    switch (State)
                    {
                        case UnitState.Moving:
                        case UnitState.OnMission:
                        case UnitState.Fighting:
                        case UnitState.Fleeing:
                            TargetLoopVolume = ActingLoopVolume;
                            break;
                        case UnitState.Idle:
                            if (Game.SelectedObject == this)
                            {
                                TargetLoopVolume = SelectedLoopVolume;
                            }
                            else
                            {
                                TargetLoopVolume = DefaultVolume;
                            }
                            break;
                    }
                }
                else
                {
                    TargetLoopVolume = 0;
                }

                if (LoopSound.volume < TargetLoopVolume)
                {
                    LoopSound.volume = Mathf.Min(LoopSound.volume + Time.deltaTime * 4, TargetLoopVolume);
                }
                else if (LoopSound.volume > TargetLoopVolume)
                {
                    LoopSound.volume = Mathf.Max(LoopSound.volume - Time.deltaTime * 0.5f, TargetLoopVolume);
                }
            }
        }

        /// <summary>
        /// Supplies the USAUnitSavableData type that every cast in this class relies on.
        /// </summary>
        protected override SavableObjectData CreateSavableData()
        {
            return new USAUnitSavableData();
        }

        /// <summary>
        /// New units start with full supply, full health and visible.
        /// </summary>
        protected override void PopulateInitialSavableData(SavableObjectType ObjectType)
        {
            base.PopulateInitialSavableData(ObjectType);
            ((USAUnitSavableData)SaveData).Supply = MaxSupply;
            ((USAUnitSavableData)SaveData).Health = MaxHealth;
            ((USAUnitSavableData)SaveData).Visible = true;
        }

        /// <summary>
        /// Explicit IDetector members that forward to the unit's own tile and its active flag.
        /// </summary>
        MapTile IDetector.ContainingTile
        {
            get
            {
                return ContainingTile;
            }
        }
        bool IDetector.Active
        {
            get
            {
                return Active;
            }
        }
    }
}
