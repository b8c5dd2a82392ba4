/*
 * Drives an enemy unit's visibility, ambushes, combat side effects and mission chain. OnDetect and
 * OnVanish switch all child renderers and record the last sighting; UpdateObjectUI turns that
 * sighting into an intel pin in CIA map mode for IntelDuration turns. On arrival at each tile, or
 * when CheckForInterception is called, the unit compares US units against its AmbushSettings. On a
 * match it ambushes, either by firing indirectly or by moving onto the target with MovingToAmbush
 * set; that flag drops the target's defensive bonus and is cleared at mission end, at the end of
 * fighting and at the end of the player turn. PrimeDirective and FallbackMission hold the mission
 * chain, which is written to and read back from EnemyUnitSavableData around saves.
 */
using UnityEngine;
using System.Collections.Generic;
using Vietnam.Audio;
using Gamelogic.Grids;
using Vietnam.GameSystems;
using Vietnam.Terrain;
using Vietnam.UI;

namespace Vietnam.Units
{
    /// <summary>
    /// Persisted per-unit state. A LastDetectedTurnNumber of -1, set on spawn and on death, marks a
    /// unit with no current sighting.
    /// </summary>
    public class EnemyUnitSavableData : UnitSavableData
    {
        public UnitMission PrimeDirective;
        public UnitMission FallbackMission;
        public bool DestroyAfterMission;
        public SavableObjectType AmbushPrefab;
        public PointyHexPoint LastDetectedPosition;
        public int LastDetectedTurnNumber;
        public bool DetectedForTurn;
    }

    /// <summary>
    /// One ambush trigger: a US unit of TargetClass whose distance (the grid Magnitude of the
    /// position difference) is at most Distance sets it off. Indirect attacks from range instead of
    /// closing in.
    /// </summary>
    [System.Serializable]
    public class AmbushSettings
    {
        public int Distance;
        public UnitClass TargetClass;
        public bool Indirect;
        public string AmbushSound;
    }

    public class EnemyUnit : Unit, IDetectable
    {
        public SubFaction SubFaction;
        public bool RetreatsAfterCombat = true;
        public bool DestroyAfterRetreat = true;
        public AmbushSettings[] AmbushSettings;
        public bool AmbushWhileMoving = false;
        public bool DetectWhenAmbushing = true;
        public bool DestructionAffectsProvinceHM = false;
        public float HeartsAndMindsModifier = 1f;
        public bool IgnoreCovert = false;

        /// <summary>
        /// True while closing on an ambush target. While set, the unit skips detection checks and
        /// contact events on each tile, and Engage drops the target's defensive bonus.
        /// </summary>
        private bool MovingToAmbush = false;

        public string DetectionSound;
        public string IntelSound;
        public int IntelDuration = 3;
        public IntelligenceEventType IntelligenceEventType;

        [SerializeField]
        private bool permanentlyDetected;

        public bool DestroyAfterMission
        {
            get
            {
                return ((EnemyUnitSavableData)SaveData).DestroyAfterMission;
            }
            set
            {
                ((EnemyUnitSavableData)SaveData).DestroyAfterMission = value;
            }
        }

        /// <summary>
        /// The live mission chain; the copy in EnemyUnitSavableData is written only in OnPreSave
        /// and read only in OnPostLoad.
        /// </summary>
        public UnitMission PrimeDirective
        {
            get;
            protected set;
        }

        public UnitMission FallbackMission
        {
            get;
            protected set;
        }

        public SavableObjectType AmbushPrefab
        {
            get
            {
                return ((EnemyUnitSavableData)SaveData).AmbushPrefab;
            }
            set
            {
                ((EnemyUnitSavableData)SaveData).AmbushPrefab = value;
            }
        }

        public PointyHexPoint LastDetectedPosition
        {
            get
            {
                return ((EnemyUnitSavableData)SaveData).LastDetectedPosition;
            }
            private set
            {
                ((EnemyUnitSavableData)SaveData).LastDetectedPosition = value;
            }
        }

        public int LastDetectedTurnNumber
        {
            get
            {
                return ((EnemyUnitSavableData)SaveData).LastDetectedTurnNumber;
            }
            private set
            {
                ((EnemyUnitSavableData)SaveData).LastDetectedTurnNumber = value;
            }
        }

        public bool PermanentlyDetected
        {
            get
            {
                return permanentlyDetected;
            }
        }

        public bool DetectedForTurn
        {
            get
            {
                return ((EnemyUnitSavableData)SaveData).DetectedForTurn;
            }
            private set
            {
                ((EnemyUnitSavableData)SaveData).DetectedForTurn = value;
            }
        }

        public UI.IntelPins IntelPin
        {
            get;
            protected set;
        }

        /// <summary>
        /// Visible comes from save data and is false for new units, so a hidden unit starts with
        /// every renderer switched off, including those on inactive children.
        /// </summary>
        public override void Initialize(MapTile StartTile)
        {
            base.Initialize(StartTile);

            Renderer[] Renderers = GetComponentsInChildren<Renderer>(true);

            foreach (Renderer Rend in Renderers)
            {
                Rend.enabled = Visible;
            }
        }

        /// <summary>
        /// Setting -1 keeps UpdateObjectUI from showing a pin until the unit is actually detected;
        /// the detection check then runs from the spawn tile.
        /// </summary>
        public override void OnSpawn(MapTile StartTile)
        {
            base.OnSpawn(StartTile);

            LastDetectedTurnNumber = -1;
            this.CheckDetected();
        }

        /// <summary>
        /// A fleeing unit ignores detection entirely. The camera pan, the recorded sighting and the
        /// controller notification happen only on the change from hidden to visible. Renderers are
        /// re-enabled and the UI refreshed on every call. IntelDetection also marks the unit as
        /// detected for this turn and logs a contact event.
        /// </summary>
        public void OnDetect(bool IntelDetection)
        {
            if (State == UnitState.Fleeing)
            {
                return;
            }

            if (Visible == false)
            {                
                // With no controller, visibility still changes but no contact event or sighting is
                // recorded.
                GameController Controller = GameController.InstanceExists ? GameController.Instance : null;
                
                Visible = true;

                if (CameraController.InstanceExists)
                {
                    CameraController.Instance.StopTracking();
                    CameraController.Instance.PanTo(transform.position);
                }

                if (IntelDetection)
                {
                    DetectedForTurn = true;

                    if (Controller != null)
                    {
                        Controller.RegisterContactEvent(ContainingTile.Position, IntelligenceEventType);
                    }
                }

                if (Controller != null)
                {
                    LastDetectedTurnNumber = Controller.TurnNumber;
                    LastDetectedPosition = ContainingTile.Position;
                    Controller.OnUnitDetected(this);   
                }
            }

            Renderer[] Renderers = GetComponentsInChildren<Renderer>(true);

            foreach (Renderer Rend in Renderers)
            {
                Rend.enabled = true;
            }

            UpdateObjectUI();
        }

        /// <summary>
        /// Renderers are switched off even if the unit was already invisible. The last sighting is
        /// kept, so UpdateObjectUI can still show a pin.
        /// </summary>
        public void OnVanish()
        {
            if (Visible)
            {
                Visible = false;
            }

            Renderer[] Renderers = GetComponentsInChildren<Renderer>(true);

            foreach (Renderer Rend in Renderers)
            {
                Rend.enabled = false;
            }

            UpdateObjectUI();
        }

        /// <summary>
        /// Returns false when the unit should stop on this tile: either base movement says it
        /// cannot continue, or AmbushWhileMoving finds a US unit in range and starts an ambush.
        /// While the unit is visible, the sighting is refreshed on every tile, but contact events
        /// are skipped while ambushing or fleeing.
        /// </summary>
        protected override bool ArrivedAtNewTile()
        {
            bool CanStart = true;

            if (!MovingToAmbush)
            {
                this.CheckDetected();
            }

            if (Visible)
            {
                if (GameController.InstanceExists)
                {
                    LastDetectedTurnNumber = GameController.Instance.TurnNumber;
                    LastDetectedPosition = ContainingTile.Position;

                    if (!MovingToAmbush && State != UnitState.Fleeing)
                    {
                        GameController.Instance.RegisterContactEvent(ContainingTile.Position, IntelligenceEventType);
                    }
                }
            }

            bool CannotMove = !base.ArrivedAtNewTile();

            if (CannotMove == false && MovingToAmbush == false && State != UnitState.Fleeing)
            {
                //Only stop if we are within ambush range and we want to ambush faster
                if (AmbushWhileMoving)
                {
                    CanStart = !CheckForUSUnitsInAmbushRange();
                }
            }

            return !CannotMove && CanStart;
        }

        /// <summary>
        /// Unseen units move three times faster, and unseen fleeing units 300 times faster. For
        /// example, a base speed of 2 becomes 6 when hidden and 600 when hidden and fleeing.
        /// </summary>
        protected override float GetMovementSpeed()
        {
            float MovementSpeed = base.GetMovementSpeed();

            if (Visible == false)
            {
                MovementSpeed *= 3f;

                //Move quickly off-screen
                if (State == UnitState.Fleeing)
                {
                    MovementSpeed *= 100f;
                }
            }

            return MovementSpeed;
        }

        /// <summary>
        /// Checks a single US unit. Only an idle unit that has not attacked can intercept, and
        /// covert targets are ignored unless IgnoreCovert is set. Settings are tried in array
        /// order, and the first with a matching class and a Distance at least the hex distance
        /// triggers Ambush. For example, a distance of 2 matches a setting with Distance 3 but not
        /// one with Distance 1.
        /// </summary>
        public bool CheckForInterception(USAUnit Unit)
        {
            if (AmbushSettings == null)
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

            if (Unit.Covert && !IgnoreCovert)
            {
                return false;
            }

            float Distance = (ContainingTile.Position - Unit.ContainingTile.Position).Magnitude();

            for (int i = 0; i < AmbushSettings.Length; ++i)
            {
                AmbushSettings Settings = AmbushSettings[i];

                if (Unit.UnitClass == Settings.TargetClass &&
                    Distance <= Settings.Distance)
                {
                    Ambush(Unit, Settings);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Scans every player unit in list order, skipping covert units (unless IgnoreCovert),
        /// inactive units and dying units. The first unit and setting pair in range triggers Ambush
        /// and ends the scan. Unlike CheckForInterception, this does not require the Idle state.
        /// </summary>
        protected virtual bool CheckForUSUnitsInAmbushRange()
        {
            List<USAUnit> AllUsaUnits = GameController.Instance.PlayerUnits;

            if (HasAttacked)
            {
                return false;
            }

            for (int i = 0; i < AllUsaUnits.Count; ++i)
            {
                USAUnit Unit = AllUsaUnits[i];

                if (Unit.Covert && !IgnoreCovert)
                {
                    continue;
                }

                for (int j = 0; j < AmbushSettings.Length; ++j)
                {
                    AmbushSettings Settings = AmbushSettings[j];

                    if (Unit.UnitClass == Settings.TargetClass &&
                        Unit.Active && Unit.State != UnitState.Dying)
                    {
                        float Distance = (ContainingTile.Position 
                            - Unit.ContainingTile.Position).Magnitude();

                        if (Distance <= Settings.Distance)
                        {
                            Ambush(Unit, Settings);
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Detection can reveal the unit before the sound is queued. Indirect settings attack at
        /// once. Direct settings set MovingToAmbush before MoveTo, so ArrivedAtNewTile skips
        /// detection on the way and Engage later drops the defensive bonus.
        /// </summary>
        protected virtual void Ambush(USAUnit Unit, AmbushSettings Settings)
        {
            if (DetectWhenAmbushing)
            {
                OnDetect(false);
            }

            if (!string.IsNullOrEmpty(Settings.AmbushSound))
            {
                VOQueue.EnqueueSound(Settings.AmbushSound);
            }

            if (Settings.Indirect)
            {
                Engage(Unit, true, true);
            }
            else
            {
                MovingToAmbush = true;
                MoveTo(Unit.ContainingTile.Position, true);
            }
        }

        /// <summary>
        /// Any attack made while MovingToAmbush ignores the target's defensive bonus, whatever the
        /// caller passed.
        /// </summary>
        public override void Engage(Vietnam.GameSystems.ITargetable Target, bool Indirect, bool NoDefensiveBonus)
        {
            base.Engage(Target, Indirect, NoDefensiveBonus || MovingToAmbush);
        }

        /// <summary>
        /// A victory over anything except an engineer lowers the nearest village's hearts and minds
        /// by Random.Range(-5, -1), an integer from -5 to -2. Victory is then cleared when the
        /// target is not a USAUnit or its Health equals 2, before base combat runs. The contact
        /// event is logged before base combat, and detection (if DetectWhenAmbushing) is applied
        /// after it.
        /// </summary>
        public override void EnterCombat(CombatInfo Info)
        {
            if (Info.Victorious && !(Info.TargetUnit is USAEngineer))
            {
                GameController.Instance.AffectHeartsAndMindsOfNearestVillage(ContainingTile.Position, 
                    UnityEngine.Random.Range(-5, -1));
            }

            USAUnit UsaUnit = Info.TargetUnit as USAUnit;
            if (UsaUnit == null || UsaUnit.Health == 2)
            {
                Info.Victorious = false;
            }

            if (GameController.InstanceExists)
            {
                GameController.Instance.RegisterContactEvent(ContainingTile.Position, IntelligenceEventType);
            }

            base.EnterCombat(Info);

            if (DetectWhenAmbushing)
            {
                OnDetect(false);
            }
        }

        /// <summary>
        /// Any single hit kills an enemy unit outright.
        /// </summary>
        public override void TakeHit()
        {
            Die();
        }

        /// <summary>
        /// The per-turn flags are cleared before base end-of-turn processing runs.
        /// </summary>
        public override void OnPlayerTurnEnd()
        {
            MovingToAmbush = false;

            DetectedForTurn = false;

            base.OnPlayerTurnEnd();
        }

        /// <summary>
        /// Clearing the sighting removes the pin. Only kills in direct combat can yield
        /// intelligence. For Vietcong, the chance is the nearest village's HeartsAndMinds as a
        /// percentage; for example, 40 gives Random.value &lt; 0.4, a 40% chance. For NVA, the
        /// chance uses the controller's overall HeartsAndMinds. Other sub-factions yield nothing.
        /// </summary>
        protected override void OnKilled()
        {
            base.OnKilled();

            VOQueue.EnqueueSound("VOUnitKilled");

            GameController Controller = GameController.Instance;

            LastDetectedTurnNumber = -1;

            if(!CombatInfo.IndirectCombat)
            { 
                switch(SubFaction)
                {
                case SubFaction.Vietcong:
                {
                    int Chance = Controller.GetNearestVillage(ContainingTile.Position).HeartsAndMinds;

                    if (Random.value < Chance / 100f)
                    {
                        Controller.GetIntelligence(ContainingTile.Position, IntelligenceType.VC);
                        Debug.Log("Getting intelligence from VC unit kill");
                    }

                    break;
                }
                case SubFaction.NVA:
                {
                    float Chance = Controller.HeartsAndMinds;

                    if (Random.value < Chance / 100f)
                    {
                        Controller.GetIntelligence(ContainingTile.Position, IntelligenceType.NVA);
                        Debug.Log("Getting intelligence from NVA unit kill");
                    }

                    break;
                }
                }
            }
        }

        /// <summary>
        /// MovingToAmbush is cleared before the detection check so that the check runs normally at
        /// the mission's final tile.
        /// </summary>
        protected override void OnEndMission()
        {
            MovingToAmbush = false;

            this.CheckDetected();

            base.OnEndMission();
        }

        /// <summary>
        /// A surviving unit with RetreatsAfterCombat retreats before base end-of-fighting
        /// processing runs.
        /// </summary>
        protected override void OnEndFighting()
        {
            MovingToAmbush = false;

            if (State != UnitState.Dying)
            {
                if (RetreatsAfterCombat)
                {
                    Retreat();
                }
            }

            base.OnEndFighting();
        }

        protected override void OnEndFleeing()
        {
            base.OnEndFleeing();

            this.CheckDetected();
        }

        /// <summary>
        /// Disbanding ends in removal through Kill.
        /// </summary>
        protected override void OnEndDisbanding()
        {
            base.OnEndDisbanding();

            Kill();
        }

        /// <summary>
        /// With DestroyAfterRetreat, the unit drops its mission and disbands, playing the Flee clip
        /// if it exists and is not already running; this leads on to OnEndDisbanding and Kill.
        /// Otherwise the unit plans a short westward flight.
        /// </summary>
        protected virtual void Retreat()
        {
            DetectedForTurn = false;

            if (DestroyAfterRetreat)
            {
                CurrentMission = null;
                SetState(UnitState.Disbanding);

                if (CurrentAnimation.GetClip("Flee") != null && CurrentAnimation.IsPlaying("Flee") == false)
                {
                    PlayAnimation("Flee");
                }
            }
            else
            {
                // Random.Range with int arguments excludes the maximum, so 4 or 5 steps are tried.
                // Each step picks West, NorthWest or SouthWest with equal odds, and the step is
                // skipped if its tile is off the playable map or cannot be entered. The final tile
                // can therefore be anywhere from 0 to 5 steps away.
                int Remaining = Random.Range(4, 6);
                PointyHexPoint TargetTile = ContainingTile.Position;

                while (Remaining > 0)
                {
                    Remaining--;

                    PointyHexPoint NewTargetTile;

                    switch (Random.Range(0, 3))
                    {
                        case 0:
                        default:
                            NewTargetTile = PointyHexPoint.West;
                            break;
                        case 1:
                            NewTargetTile = PointyHexPoint.NorthWest;
                            break;
                        case 2:
                            NewTargetTile = PointyHexPoint.SouthWest;
                            break;
                    }

                    NewTargetTile = TargetTile + NewTargetTile;

                    if (MapManager.Instance.IsPointOnPlayableMap(NewTargetTile) &&
                        MapManager.Instance.CanUnitEnterTile(this, MapManager.Instance.Grid[NewTargetTile], false))
                    {
                        TargetTile = NewTargetTile;
                    }
                }

                // If every step was rejected, the unit stays put with no mission; otherwise it
                // flees along a FleeMission with MovingForFree set.
                if (TargetTile != ContainingTile.Position)
                {
                    MovingForFree = true;
                    CurrentMission = new FleeMission(this, TargetTile, false);
                    ResumeMission();
                }
            }
        }	

        /// <summary>
        /// True while either mission in the chain still has steps left.
        /// </summary>
        public bool HasMoreMissions()
        {
            return (PrimeDirective != null && PrimeDirective.HasMoreSteps()) ||
                   (FallbackMission != null && FallbackMission.HasMoreSteps());
        }

        /// <summary>
        /// When the prime mission is missing or finished, the fallback replaces it as both prime
        /// and current mission, so the chain advances one link per exhausted mission. MovingForFree
        /// is cleared, undoing the free movement that Retreat grants.
        /// </summary>
        public void ResumePrimeDirective()
        {
            if (PrimeDirective == null || !PrimeDirective.HasMoreSteps())
            {
                CurrentMission = PrimeDirective = FallbackMission;
            }
            else
            {
                CurrentMission = PrimeDirective;
            }

            MovingForFree = false;
            ResumeMission();
        }

        /// <summary>
        /// Each Do...Mission method builds a two-part CombinedMission (an approach move followed by
        /// the action) and makes it both prime and current mission. None of these methods calls
        /// ResumeMission itself.
        /// </summary>
        public void DoHeartsAndMindsMission(Village Village)
        {
            EvasiveMoveMission EvasiveMission = new EvasiveMoveMission(
                this, true, Village.ContainingTile.Position, true);
            HeartsAndMindsMission HAMMission = new HeartsAndMindsMission(this, Village.ContainingTile.Position);
            PrimeDirective = CurrentMission = new CombinedMission(this, new UnitMission[] { EvasiveMission, HAMMission });
        }

        public void DoMinesMission(PointyHexPoint Target)
        {
            EvasiveMoveMission EvasiveMission = new EvasiveMoveMission(
                this, false, Target, false);
            MinesMission MinesMission = new MinesMission(this);
            PrimeDirective = CurrentMission = new CombinedMission(this, new UnitMission[] { EvasiveMission, MinesMission });
        }

        public void DoRPGMission(PointyHexPoint Target)
        {
            EvasiveMoveMission EvasiveMission = new EvasiveMoveMission(
                this, false, Target, false);
            RPGMission RPGMission = new RPGMission(this);
            PrimeDirective = CurrentMission = new CombinedMission(this, new UnitMission[] { EvasiveMission, RPGMission });
        }

        public void DoNVAAmbushMission(PointyHexPoint Target)
        {
            EvasiveMoveMission EvasiveMission = new EvasiveMoveMission(
                this, false, Target, false);
            AmbushMission AmbushMission = new AmbushMission(this);
            PrimeDirective = CurrentMission = new CombinedMission(this, new UnitMission[] { EvasiveMission, AmbushMission });
        }

        /// <summary>
        /// Order matters here. The ambush mission is built first through DoNVAAmbushMission, moved
        /// into FallbackMission, and then replaced as prime by the base attack. Once the attack has
        /// no more steps, ResumePrimeDirective switches the unit to the ambush.
        /// </summary>
        public void DoNVABaseAssaultMission()
        {
            DoNVAAmbushMission(AI.AIController.GetAmbushPosition());
            FallbackMission = PrimeDirective;
            PrimeDirective = CurrentMission = new BaseAttackMission(this);
        }

        public void DoNVABaseMission(PointyHexPoint Target, Village Village)
        {
            MoveMission MoveMission = new MoveMission(this, Target, false);
            BaseCreationMission BaseMission = new BaseCreationMission(this, Village);
            PrimeDirective = CurrentMission = new CombinedMission(this, new UnitMission[] { MoveMission, BaseMission });
        }

        /// <summary>
        /// A pin shows only in CIA map mode, for a hidden unit with a recorded sighting (turn
        /// number above 0) that is still fresh. For example, a unit seen on turn 5 with
        /// IntelDuration 3 satisfies 5 + 3 &gt; turn on turns 5 to 7, so the pin disappears on turn
        /// 8. An IntelDuration of 0 keeps the pin indefinitely. An existing pin is updated in place
        /// rather than recreated.
        /// </summary>
        protected override void UpdateObjectUI()
        {
            base.UpdateObjectUI();

            bool ShowPin = false;
            if (LastDetectedTurnNumber > 0)
            {
                if (IntelDuration == 0 ||
                    LastDetectedTurnNumber + IntelDuration > GameController.Instance.TurnNumber)
                {
                    if (!Visible)
                    {                        
                        ShowPin = true;
                    }
                }
            }

            if (GameUI.InstanceExists)
            {
                if (GameUI.Instance.CIAMapMode && ShowPin)
                {
                    if (IntelPin == null)
                    {
                        IntelPin = GameUI.Instance.ShowIntelPins(IntelligenceEventType, LastDetectedPosition);
                    }
                    else
                    {
                        IntelPin.UpdateInfo(IntelligenceEventType, LastDetectedPosition);
                    }
                }
                else
                {
                    if (IntelPin != null)
                    {
                        GameUI.Instance.HideIntelPins(IntelPin);
                        IntelPin = null;
                    }
                }
            }
        }

        protected override SavableObjectData CreateSavableData()
        {
            return new EnemyUnitSavableData();
        }

        /// <summary>
        /// Enemy units start hidden until they are detected.
        /// </summary>
        protected override void PopulateInitialSavableData(SavableObjectType ObjectType)
        {
            base.PopulateInitialSavableData(ObjectType);

            ((TileObjectSavableData)SaveData).Visible = false;
        }

        /// <summary>
        /// PrimeDirective is stored only when it differs from CurrentMission, and FallbackMission
        /// only when it differs from both. OnPostLoad reads a missing PrimeDirective as meaning it
        /// was the current mission.
        /// </summary>
        public override void OnPreSave(List<SavableObject> AllSavedObjects)
        {
            base.OnPreSave(AllSavedObjects);

            EnemyUnitSavableData EnemysaveData = (EnemyUnitSavableData)SaveData;

            if (PrimeDirective != null && (PrimeDirective != CurrentMission))
            {
                PrimeDirective.OnPreSave(AllSavedObjects);
                EnemysaveData.PrimeDirective = PrimeDirective;
            }
            else
            {
                EnemysaveData.PrimeDirective = null;
            }

            if (FallbackMission != null &&
                FallbackMission != PrimeDirective &&
                FallbackMission != CurrentMission)
            {
                FallbackMission.OnPreSave(AllSavedObjects);
                EnemysaveData.FallbackMission = FallbackMission;
            }
            else
            {
                EnemysaveData.FallbackMission = null;
            }
        }

        /// <summary>
        /// A null saved prime directive is restored as CurrentMission, reversing the omission in
        /// OnPreSave. Saved missions are re-linked to this unit through their own OnPostLoad.
        /// </summary>
        public override void OnPostLoad(List<SavableObject> AllLoadedObjects)
        {
            base.OnPostLoad(AllLoadedObjects);

            EnemyUnitSavableData EnemysaveData = (EnemyUnitSavableData)SaveData;

            if (EnemysaveData.PrimeDirective != null)
            {
                PrimeDirective = EnemysaveData.PrimeDirective;
                PrimeDirective.OnPostLoad(this, AllLoadedObjects);
            }
            else
            {
                PrimeDirective = CurrentMission;
            }

            if (EnemysaveData.FallbackMission != null)
            {
                FallbackMission = EnemysaveData.FallbackMission;
                FallbackMission.OnPostLoad(this, AllLoadedObjects);
            }
        }

        /// <summary>
        /// The explicit IDetectable members forward to the unit's own tile, visibility and object
        /// class.
        /// </summary>
        MapTile IDetectable.ContainingTile
        {
            get
            {
                return ContainingTile;
            }
        }

        bool IDetectable.Visible
        {
            get
            {
                return Visible;
            }
        }

        TileObjectClass IDetectable.ObjectClass
        {
            get
            {
                return ObjectClass;
            }
        }
    }
}
