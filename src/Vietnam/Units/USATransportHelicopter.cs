/*
 * Gives a transport helicopter its cargo logic. It holds one airliftable unit, a supply load or an
 * ammunition load, and spends one of its two per-turn actions on each load, unload, supply
 * delivery, supply pickup or discard. Popup choices pass through GetSelectionUI and CanInteract
 * into Interact, which starts Load, Unload or AdvancedSupply missions. LoadUnit, OffloadUnit,
 * CarrySupplies and SupplyUnit check and apply each cargo change. The cargo flags and action count
 * live in the save data, while the carried unit is saved as an object reference and rebound after
 * loading. The mesh and animation switch to the Medvac variants while the passenger is hurt.
 */
using System;
using Gamelogic.Grids;
using Vietnam.Effects;
using Vietnam.GameSystems;
using Vietnam.Terrain;
using Vietnam.UI;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Vietnam.Audio;

namespace Vietnam.Units
{
    public class USATransportHelicopter : USAHelicopter, ITransportUnit
    {
        /// <summary>
        /// Seconds the unload coroutine waits after the descent starts before the carried unit is
        /// put on the tile.
        /// </summary>
        public float OffloadTiming = 1.1f;
        /// <summary>
        /// Seconds the load coroutine waits before the unit becomes CarriedUnit; until then
        /// CarriedUnit stays null.
        /// </summary>
        public float OnloadTiming = 0.4f;
        /// <summary>
        /// Name of the effect emitted at the helicopter's position on each landing; a null or empty
        /// name skips the effect.
        /// </summary>
        public string LandEffect = null;

        /// <summary>
        /// Alternate mesh roots and animations used while the carried unit is hurt; both roots must
        /// be set for any of them to be used.
        /// </summary>
        public GameObject MedvacWoundedRoot;
        public GameObject MedvacHealthyRoot;
        public Animation MedvacWoundedAnimation;
        public Animation MedvacHealthyAnimation;

        /// <summary>
        /// Backed by the save data, so the flag survives a save and load. The loading methods
        /// refuse to start a new load while any cargo is held.
        /// </summary>
        public bool CarryingSupplies
        {
            get { return ((TransportHelicopterSavableData)this.SaveData).CarryingSupplies; }
            private set { ((TransportHelicopterSavableData)this.SaveData).CarryingSupplies = value; }
        }

        public bool CarryingAmmunition
        {
            get { return ((TransportHelicopterSavableData)this.SaveData).CarryingAmmunition; }
            private set { ((TransportHelicopterSavableData)this.SaveData).CarryingAmmunition = value; }
        }
        /// <summary>
        /// Not stored in the save data directly; OnPreSave and OnPostLoad convert it to and from an
        /// object reference.
        /// </summary>
        public USAUnit CarriedUnit { get; private set; }
        /// <summary>
        /// Set to 2 at creation and at each player turn start; every load, unload, delivery, supply
        /// pickup and discard spends one.
        /// </summary>
        public int ActionsLeft
        {
            get { return ((TransportHelicopterSavableData)this.SaveData).ActionsLeft; }
            private set { ((TransportHelicopterSavableData)this.SaveData).ActionsLeft = value; }
        }

        /// <summary>
        /// Needs both a spare action and movement left, so a helicopter with moves but 0 actions
        /// cannot act.
        /// </summary>
        protected override bool CanAct
        {
            get { return ActionsLeft > 0 && MovesLeft > 0; }
        }

        public override Animation CurrentAnimation
        {
            get
            {
                // Medvac mode is on only while the passenger is below full health; the
                // helicopter's own health then picks the wounded or healthy clip, and a missing
                // clip falls back to the base animation.
                bool medvacActive = CarriedUnit != null && CarriedUnit.Health < CarriedUnit.MaxHealth;
                if (medvacActive && MedvacHealthyRoot != null && MedvacWoundedRoot != null)
                {
                    //Wounded
                    if (Health < MaxHealth && MedvacWoundedAnimation != null)
                        return MedvacWoundedAnimation;

                    //Healthy
                    if (Health == MaxHealth && MedvacHealthyAnimation != null)
                        return MedvacHealthyAnimation;
                }
                return base.CurrentAnimation;
            }
        }

        public override bool HasDetection
        {
            get { return false; } //Helicopters are too high up to detect VC for now
        }

        public override void OnPlayerTurnStart()
        {
            base.OnPlayerTurnStart();

            // Two cargo actions per turn, counted apart from MovesLeft.
            ActionsLeft = 2;
        }

        protected override void UpdateObjectUI()
        {
            // The panel shows when there is something to report: damage, supply of 2 or less, or
            // any cargo. Example: full health, Supply 3 and an empty hold give false and hide an
            // open panel. Negative supply, zero health, or an inactive or hidden unit keep it
            // hidden unless CIA map mode forces it on.
            bool showInfoPanel = Supply >= 0 && Health > 0 && Active && Visible &&
                (Health < MaxHealth || Supply <= 2 || CarryingAmmunition || CarryingSupplies || CarriedUnit != null);

            if (GameUI.InstanceExists)
            {
                if (GameUI.Instance.CIAMapMode)
                    showInfoPanel = true;

                if (showInfoPanel)
                {
                    // Created once and then refreshed in place; hiding it and nulling the
                    // reference lets the next show create a new one.
                    if (InfoPanel == null)
                        InfoPanel = GameUI.Instance.ShowInfoPanel(this);
                    else
                        InfoPanel.UpdateInfo(this);
                }
                else if (InfoPanel != null)
                {
                    GameUI.Instance.HideInfoPanel(InfoPanel);

                    InfoPanel = null;
                }
            }
        }

        public override PopupOptions GetSelectionUI()
        {
            var options = base.GetSelectionUI();

            // With no actions left only the base options remain. An empty helicopter is offered
            // pickup and both resupply kinds. A loaded one is offered only the delivery for its
            // cargo plus discard, or drop-off for a unit.
            if (ActionsLeft > 0)
            {
                if (CarriedUnit != null)
                {
                    options |= PopupOptions.DropOff;
                }

                if (!CarryingSupplies && CarriedUnit == null && !CarryingAmmunition)
                {
                    options |= PopupOptions.Resupply;
                    options |= PopupOptions.Pickup;
                    options |= PopupOptions.ResupplyAmmunition;
                }

                if (CarryingSupplies)
                {
                    options |= PopupOptions.Resupply;
                    options |= PopupOptions.DiscardItems;
                }

                if (CarryingAmmunition)
                {
                    options |= PopupOptions.ResupplyAmmunition;
                    options |= PopupOptions.DiscardItems;
                }
            }

            return options;
        }

        public override void Interact(MapTile Tile, PopupOptions Action)
        {
            // Each case only starts a mission or discards; base.Interact still runs for every
            // action, including the ones handled here.
            switch (Action)
            {
                case PopupOptions.DropOff:
                    VOQueue.EnqueueSound("VOHeliDropoff");
                    DoOffloadUnitMission(Tile);
                    break;

                case PopupOptions.Resupply:
                    DoResupplyMission(Tile, false);
                    break;

                case PopupOptions.ResupplyAmmunition:
                    DoResupplyMission(Tile, true);
                    break;

                case PopupOptions.DiscardItems:
                    VOQueue.EnqueueSound("VODiscard");
                    DiscardCargo();
                    break;
            }

            base.Interact(Tile, Action);
        }

        public override void Interact(TileObject TileObject, PopupOptions Action)
        {
            switch (Action)
            {
                case PopupOptions.Pickup:
                    VOQueue.EnqueueSound("VOHeliPickup");
                    // A target that is not a USAUnit becomes null here, which DoLoadUnitMission
                    // rejects with an error.
                    DoLoadUnitMission(TileObject as USAUnit);
                    break;
            }

            base.Interact(TileObject, Action);
        }

        public override InteractionType CanInteract(MapTile Tile, PopupOptions Action)
        {
            switch (Action)
            {
                case PopupOptions.DropOff:
                    // CanUnitEnterTile is asked about the carried unit, not the helicopter, so the
                    // tile must suit the passenger as well as pass the landing-zone tests below.
                    if (CarriedUnit != null && MapManager.Instance.CanUnitEnterTile(CarriedUnit, Tile, true))
                    {
                        // The drop zone is rejected when a river or jungle is present without a
                        // road. Villages, rocks and rice paddies also block it.
                        if (!((Tile.Overlays[(int)OverlayType.River].OverlayActive || Tile.Overlays[(int)OverlayType.Jungle].OverlayActive) &&
                            !Tile.Overlays[(int)OverlayType.Road].OverlayActive))
                        {
                            //No villages or rocks or rice paddies!
                            if (!(Tile.ContainedBuilding is Village || Tile.Rocks != null || Tile.Rice != null))
                                return InteractionType.CanInteractWithTile;
                        }
                    }
                    return InteractionType.CannotInteract;

                case PopupOptions.Pickup:
                    // Same landing-zone test as drop-off, then at least one carriable unit must be
                    // on the tile; only the first element of the lazy sequence is pulled.
                    if (!((Tile.Overlays[(int)OverlayType.River].OverlayActive || Tile.Overlays[(int)OverlayType.Jungle].OverlayActive) &&
                            !Tile.Overlays[(int)OverlayType.Road].OverlayActive) &&
                        !(Tile.ContainedBuilding is Village || Tile.Rocks != null || Tile.Rice != null))
                    {
                        if (GetInteractionUnits(Tile, Action).GetEnumerator().MoveNext())
                            return InteractionType.CanInteractWithUnitsOnTile;
                    }
                    return InteractionType.CannotInteract;

                case PopupOptions.Resupply:
                    // An active base or firebase is a pickup point, allowed only while supplies
                    // are not already held. An inactive one, or no building, falls through to the
                    // check for a unit to supply. Example: holding supplies over an active
                    // firebase gives CannotInteract even if infantry stand there.
                    if (Tile.ContainedBuilding is USABase || Tile.ContainedBuilding is USAFirebase)
                    {
                        if (Tile.ContainedBuilding.Active)
                        {
                            if (!CarryingSupplies)
                                return InteractionType.CanInteractWithTile;
                            return InteractionType.CannotInteract;
                        }
                    }

                    if (GetInteractionUnits(Tile, Action).GetEnumerator().MoveNext())
                        return InteractionType.CanInteractWithTile;
                    return InteractionType.CannotInteract;

                case PopupOptions.ResupplyAmmunition:
                    // Ammunition comes only from an active USABase, not a firebase; on any other
                    // tile there must be an artillery unit that can take ammunition.
                    if (Tile.ContainedBuilding is USABase && Tile.ContainedBuilding.Active)
                    {
                        if (!CarryingAmmunition)
                            return InteractionType.CanInteractWithTile;
                        return InteractionType.CannotInteract;
                    }
                    else
                    {
                        if (GetInteractionUnits(Tile, Action).GetEnumerator().MoveNext())
                            return InteractionType.CanInteractWithTile;
                    }
                    return InteractionType.CannotInteract;

                case PopupOptions.DiscardItems:
                    // Discarding is always allowed here; GetSelectionUI offers it only when cargo
                    // is held.
                    return InteractionType.CanInteractWithTile;
            }
            return base.CanInteract(Tile, Action);
        }

        /// <summary>
        /// Lazily yields matches. Pickup checks both ContainedUnits and ContainedArtillery,
        /// Resupply checks only ContainedUnits, and ResupplyAmmunition checks only
        /// ContainedArtillery. Other actions yield nothing.
        /// </summary>
        public override IEnumerable<TileObject> GetInteractionUnits(MapTile Tile, PopupOptions Action)
        {
            foreach (var unit in Tile.ContainedUnits)
            {
                var usUnit = unit as USAUnit;
                if (usUnit != null)
                {
                    if (Action == PopupOptions.Pickup && CanCarry(usUnit))
                        yield return unit;

                    if (Action == PopupOptions.Resupply && CanSupply(usUnit, false))
                        yield return unit;
                }
            }

            foreach (var unit in Tile.ContainedArtillery)
            {
                var usUnit = unit as USAUnit;
                if (usUnit != null)
                {
                    if (Action == PopupOptions.Pickup && CanCarry(usUnit))
                        yield return unit;

                    if (Action == PopupOptions.ResupplyAmmunition && CanSupply(usUnit, true))
                        yield return unit;
                }
            }
        }

        protected virtual bool CanCarry(USAUnit USUnit)
        {
            // Any cargo already held blocks a pickup, and the unit itself must allow airlifting.
            return USUnit != null && !CarryingSupplies && CarriedUnit == null && !CarryingAmmunition && USUnit.CanBeAirlifted;
        }

        protected virtual bool CanSupply(USAUnit USUnit, bool Ammunition)
        {
            // Ammunition suits only artillery-mode units and supplies suit only infantry or
            // engineers; neither is possible while a unit is aboard.
            if (Ammunition)
                return USUnit != null && USUnit.ResupplyBehaviour == UnitResupplyMode.Artillery && CarriedUnit == null;

            return USUnit != null &&
                (USUnit.ResupplyBehaviour == UnitResupplyMode.Infantry || USUnit.ResupplyBehaviour == UnitResupplyMode.Engineers) &&
                CarriedUnit == null;
        }

        public void CarrySupplies(bool Ammunition)
        {
            // Supplies come from a USABase or a USAFirebase, ammunition only from a USABase. The
            // building must be active and the hold empty. Each failure logs and returns without
            // spending an action.
            var building = ContainingTile.ContainedBuilding;
            if (building == null || !(building is USABase || (building is USAFirebase && !Ammunition)))
            {
                Debug.LogError("Trying to carry supplies but not on a base tile");
                return;
            }

            if (!building.Active)
            {
                Debug.LogError("Trying to carry supplies but base is inactive");
                return;
            }

            if (CarryingSupplies || CarriedUnit != null || CarryingAmmunition)
            {
                Debug.LogError("Trying to carry supplies but already carrying a unit");
                return;
            }

            // The descend clip plays only if the current animation has one; the effect needs both
            // an EffectsManager and a LandEffect name.
            if (CurrentAnimation != null && CurrentAnimation.GetClip("DescendVertical") != null)
            {
                PlayAnimation("DescendVertical");
            }

            if (EffectsManager.InstanceExists && !string.IsNullOrEmpty(LandEffect))
            {
                EffectsManager.Instance.Emit(LandEffect, this.transform.position, this.transform.rotation);
            }

            if (Ammunition)
                CarryingAmmunition = true;
            else
                CarryingSupplies = true;

            // Unlike loading a unit, the cargo flag is set at once, with no delay.
            ActionsLeft--;

            UpdateObjectUI();
        }

        public void SupplyUnit(USAUnit UnitToSupply)
        {
            // The unit must suit the cargo: CanSupply is asked in ammunition mode whenever
            // ammunition is held.
            if (!CarryingSupplies && !CarryingAmmunition)
            {
                Debug.LogError("Trying to supply a unit when we're not carrying any supplies");
                return;
            }
            if (!CanSupply(UnitToSupply, CarryingAmmunition))
            {
                Debug.LogError("Trying to supply a unit that we can't");
                return;
            }
            if (UnitToSupply.ContainingTile != ContainingTile)
            {
                Debug.LogError("Trying to supply a unit that's not in our tile.");
                return;
            }

            // One delivery uses the whole load. After the chosen unit, every infantry or engineer
            // unit on the same tile is resupplied too, the chosen one included, and then both
            // flags are cleared.
            if (CarryingSupplies)
            {
                //Supply this unit first
                UnitToSupply.Resupply(true, false);
                //Also try to supply any other units so as not t waste the delivery
                for (int i = 0; i < UnitToSupply.ContainingTile.ContainedUnits.Count; i++)
                {
                    var targetUnit = UnitToSupply.ContainingTile.ContainedUnits[i] as USAUnit;
                    if (targetUnit != null)
                    {
                        if (targetUnit.ResupplyBehaviour == UnitResupplyMode.Infantry ||
                            targetUnit.ResupplyBehaviour == UnitResupplyMode.Engineers)
                        {
                            targetUnit.Resupply(true, false);
                        }
                    }
                }
            }
            else if (CarryingAmmunition)
            {
                UnitToSupply.Resupply(true, false);
                // Ammunition goes to every artillery entry on the tile, with no check on
                // ResupplyBehaviour.
                for (int i = 0; i < UnitToSupply.ContainingTile.ContainedArtillery.Count; i++)
                {
                    var targetUnit = UnitToSupply.ContainingTile.ContainedArtillery[i] as USAUnit;
                    if (targetUnit != null)
                    {
                        targetUnit.Resupply(true, false);
                    }
                }
            }

            CarryingSupplies = false;
            CarryingAmmunition = false;
            ActionsLeft--;

            UpdateObjectUI();
        }

        public void LoadUnit(USAUnit UnitToCarry)
        {
            // Checks run in order: on the map, on the same tile, empty hold, then CanCarry. The
            // first failure logs and returns without spending an action.
            if (!UnitToCarry.Active || UnitToCarry.ContainingTile == null)
            {
                Debug.LogError("Trying to load a unit that's not on the map");
                return;
            }

            if (UnitToCarry.ContainingTile != ContainingTile)
            {
                Debug.LogError("Trying to carry a unit that's not in our tile.");
                return;
            }

            if (CarriedUnit != null || CarryingSupplies || CarryingAmmunition)
            {
                Debug.LogError("Trying to carry a unit but we're already carrying something");
                return;
            }

            if (!CanCarry(UnitToCarry))
            {
                Debug.LogError("Trying to carry a unit that we can't");
                return;
            }

            if (CurrentAnimation != null && CurrentAnimation.GetClip("DescendVertical") != null)
            {
                PlayAnimation("DescendVertical");
            }

            if (EffectsManager.InstanceExists && !string.IsNullOrEmpty(LandEffect))
            {
                EffectsManager.Instance.Emit(LandEffect, this.transform.position, this.transform.rotation);
            }

            // The pickup finishes after OnloadTiming seconds but the action is spent now; until
            // the coroutine runs, CarriedUnit is still null.
            StartCoroutine(WaitForDescendThenPickup(UnitToCarry));

            ActionsLeft--;
        }

        public void OffloadUnit(PointyHexPoint Destination)
        {
            if (CarriedUnit == null)
            {
                Debug.LogError("Trying to offload a unit but we're not carrying anything");
                return;
            }
            if (!MapManager.InstanceExists)
            {
                Debug.LogError("Trying to offload a unit without a map manager");
                return;
            }
            var map = MapManager.Instance.Grid;
            // The destination must be the tile the helicopter is over and one the passenger can
            // enter.
            var tile = map[Destination];
            if (ContainingTile != tile)
            {
                Debug.LogError("Trying to offload a unit to a destination that we're not over");
                return;
            }
            if (!MapManager.Instance.CanUnitEnterTile(CarriedUnit, tile, true))
            {
                Debug.LogError("Trying to offload a unit that cannot enter this tile");
                return;
            }

            if (CurrentAnimation != null && CurrentAnimation.GetClip("DescendVertical") != null)
            {
                PlayAnimation("DescendVertical");
            }

            if (EffectsManager.InstanceExists && !string.IsNullOrEmpty(LandEffect))
            {
                EffectsManager.Instance.Emit(LandEffect, this.transform.position, this.transform.rotation);
            }

            // The unit is released after OffloadTiming seconds into whatever tile the helicopter
            // is in then; the action is spent at once.
            StartCoroutine(WaitForDescendThenOffload());

            ActionsLeft--;
        }

        public void DiscardCargo()
        {
            // Clears the current mission and sets the OnMission state along with the flags; the
            // action is spent whether or not anything was held.
            CarryingSupplies = false;
            CarryingAmmunition = false;
            CurrentMission = null;
            SetState(UnitState.OnMission);
            ActionsLeft--;

            UpdateObjectUI();
        }

        public override void Kill()
        {
            // The passenger is told it was shot down before the helicopter itself is killed.
            if (CarriedUnit != null)
            {
                CarriedUnit.OnShotDown(this);
            }

            base.Kill();
        }

        protected override void SetState(UnitState NewState)
        {
            // Read before base.SetState changes State, so the old and new states can be compared.
            var oldState = State;
            base.SetState(NewState);

            // When a move or fight ends over a USABase or USAFirebase with a unit aboard, the
            // unload mission starts by itself.
            if ((oldState == UnitState.Moving || oldState == UnitState.Fighting) && NewState == UnitState.Idle)
            {
                var tile = this.ContainingTile;
                var b = tile.ContainedBuilding;
                if (CarriedUnit != null && b != null)
                {
                    if (b is USABase || b is USAFirebase)
                    {
                        DoOffloadUnitMission(tile);
                    }
                }
            }
        }

        protected override GameObject SetDisplayedMesh()
        {
            //MEDVac helicopter!
            var medvacActive = CarriedUnit != null && CarriedUnit.Health < CarriedUnit.MaxHealth;
            // The four roots are switched by two facts: whether the passenger is hurt and whether
            // the helicopter is at full health. Example: a hurt passenger in an undamaged
            // helicopter shows only MedvacHealthyRoot. If the Medvac roots are unset, the base
            // class chooses.
            if (MedvacHealthyRoot != null && MedvacWoundedRoot != null)
            {
                MedvacHealthyRoot.SetActive(medvacActive && Health == MaxHealth);
                MedvacWoundedRoot.SetActive(medvacActive && Health < MaxHealth);
                HealthyRoot.SetActive(!medvacActive && Health == MaxHealth);
                WoundedRoot.SetActive(!medvacActive && Health < MaxHealth);

                if (medvacActive && Health == MaxHealth)
                    return MedvacHealthyRoot;
                else if (medvacActive && Health < MaxHealth)
                    return MedvacWoundedRoot;
                else if (!medvacActive && Health == MaxHealth)
                    return HealthyRoot;
                else if (!medvacActive && Health < MaxHealth)
                    return WoundedRoot;
            }

            return base.SetDisplayedMesh();
        }

        IEnumerator WaitForDescendThenOffload()
        {
            yield return new WaitForSeconds(OffloadTiming);
            // The passenger is turned to the helicopter's heading; ContainingTile is read now, not
            // when the order was given.
            CarriedUnit.transform.forward = this.transform.forward;
            CarriedUnit.OnDroppedOff(ContainingTile);
            CarriedUnit = null;
            UpdateObjectUI();
            UpdateVisualState();

            if (GameController.InstanceExists)
            {
                var gc = GameController.Instance;
                // Dropping a unit advances the tutorial while it is on the infantry transport
                // step.
                if (gc.TutorialState == TutorialState.TransportInfantry)
                {
                    gc.AdvanceTutorial();
                }
            }
        }

        IEnumerator WaitForDescendThenPickup(USAUnit UnitToCarry)
        {
            yield return new WaitForSeconds(OnloadTiming);
            // CarriedUnit is set only now, after the delay.
            CarriedUnit = UnitToCarry;
            CarriedUnit.transform.forward = this.transform.forward;
            CarriedUnit.OnPickedUp();
            UpdateObjectUI();
            UpdateVisualState();
        }

        public void DoLoadUnitMission(USAUnit UnitToCarry)
        {
            if (UnitToCarry == null)
            {
                Debug.LogError("Null unit to carry");
                return;
            }

            if (CarryingSupplies || CarryingAmmunition || CarriedUnit != null)
            {
                Debug.LogError("Made to load a unit but we cannot. We are either already carrying a unit or carrying supplies");
                return;
            }

            // Only builds the mission and resumes it if it can continue; the cargo change itself
            // is not made here.
            CurrentMission = new LoadMission(this, UnitToCarry, false);

            if (CurrentMission.CanContinue())
            {
                ResumeMission();
            }
        }

        public void DoOffloadUnitMission(MapTile TargetTile)
        {
            if (CarriedUnit == null)
            {
                Debug.LogError("Ordered to offload unit but not carrying any.");
                return;
            }
            // Both checks log and return without creating a mission, leaving any current mission
            // in place.
            if (!MapManager.Instance.CanUnitEnterTile(CarriedUnit, TargetTile, true))
            {
                Debug.LogError("Ordered unit cannot enter the given tile");
                return;
            }

            // The mission takes the tile's grid position.
            CurrentMission = new UnloadMission(this, TargetTile.Position, false);

            if (CurrentMission.CanContinue())
            {
                ResumeMission();
            }
        }

        public void DoResupplyMission(MapTile TargetTile, bool Ammunition)
        {
            // An order for the other cargo kind than the one held is refused; an empty hold
            // accepts either kind.
            if ((Ammunition && CarryingSupplies) || (!Ammunition && CarryingAmmunition))
            {
                Debug.LogError("Mismatched supply type with carried ammo/supplies");
                return;
            }

            if (CarriedUnit != null)
            {
                Debug.LogError("Issued resupply order, but we're carrying a unit.");
                return;
            }
            if (!GameController.InstanceExists)
            {
                Debug.LogError("Trying to resupply without game controller");
                return;
            }

            // The target is a pickup point when it holds an active base, or an active firebase for
            // supplies. The mission then flies there to load, and already holding that cargo is an
            // error. Any other target falls through to delivering to a unit.
            if (TargetTile.ContainedBuilding is USABase ||
                (!Ammunition && TargetTile.ContainedBuilding is USAFirebase))
            {
                if (TargetTile.ContainedBuilding.Active)
                {
                    if ((Ammunition && CarryingAmmunition) || (!Ammunition && CarryingSupplies))
                    {
                        Debug.LogError("Issued resupply order on a tile with a building, but we're already carrying supplies.");
                        return;
                    }

                    CurrentMission = new AdvancedSupplyMission(this, TargetTile.ContainedBuilding, Ammunition);

                    if (CurrentMission.CanContinue())
                    {
                        ResumeMission();
                    }
                    return;
                }
            }

            //All right, we're picking up supplies from some unit, but we need to find a base to fly back from
            Building SupplyBase = null;
            // When the hold is empty the mission also needs the nearest supply building to fetch
            // from first; with cargo already held, SupplyBase stays null.
            if (!CarryingAmmunition && !CarryingSupplies)
            {
                SupplyBase = Singleton<GameController>.Instance.GetNearestSupplyBuilding(this, TargetTile.Position, Ammunition: Ammunition);
            }

            USAUnit UnitToSupply = null;
            // The first suitable unit on the tile becomes the target, from ContainedUnits for
            // supplies or ContainedArtillery for ammunition.
            if (!Ammunition)
            {
                if (TargetTile.ContainedUnits.Count > 0)
                {
                    foreach (var unit in TargetTile.ContainedUnits)
                    {
                        var usUnit = unit as USAUnit;

                        if (usUnit != null && CanSupply(usUnit, Ammunition))
                        {
                            UnitToSupply = usUnit;
                            break;
                        }
                    }
                }
            }
            else
            {
                if (Ammunition && TargetTile.ContainedArtillery.Count > 0)
                {
                    foreach (var unit in TargetTile.ContainedArtillery)
                    {
                        var usUnit = unit as USAUnit;
                        if (usUnit != null && CanSupply(usUnit, Ammunition))
                        {
                            UnitToSupply = usUnit;
                            break;
                        }
                    }
                }
            }

            if (UnitToSupply == null)
            {
                Debug.LogError("Couldn't find unit to resupply at target tile.");
                return;
            }

            // The voice line plays only once a target unit has been found, before the mission
            // starts.
            if (Ammunition)
                VOQueue.EnqueueSound("VOHeliAmmo");
            else
                VOQueue.EnqueueSound("VOHeliSupply");

            CurrentMission = new AdvancedSupplyMission(this, SupplyBase, UnitToSupply, Ammunition, false);

            if (CurrentMission.CanContinue())
            {
                ResumeMission();
            }
        }

        protected override SavableObjectData CreateSavableData()
        {
            // Provides the derived save-data type that every cast to
            // TransportHelicopterSavableData in this class relies on.
            return new TransportHelicopterSavableData();
        }

        protected override void PopulateInitialSavableData(SavableObjectType ObjectType)
        {
            // ActionsLeft starts at 2 after the base setup, matching the per-turn reset.
            base.PopulateInitialSavableData(ObjectType);
            ((TransportHelicopterSavableData)this.SaveData).ActionsLeft = 2;
        }

        public override void OnPreSave(List<SavableObject> AllSavedObjects)
        {
            base.OnPreSave(AllSavedObjects);
            // The reference is resolved against the full list of saved objects; an empty hold
            // writes null so no earlier reference is kept.
            if (CarriedUnit != null)
            {
                ((TransportHelicopterSavableData)this.SaveData).CarriedUnit = new SavableObjectReference(CarriedUnit, AllSavedObjects);
            }
            else
            {
                ((TransportHelicopterSavableData)this.SaveData).CarriedUnit = null;
            }
        }

        public override void OnPostLoad(List<SavableObject> AllLoadedObjects)
        {
            base.OnPostLoad(AllLoadedObjects);

            // Runs after all objects are loaded, so the reference can be looked up in the loaded
            // list; a result that is not a USAUnit is logged and CarriedUnit stays unset.
            var carriedUnitRef = ((TransportHelicopterSavableData)this.SaveData).CarriedUnit;
            if (carriedUnitRef != null)
            {
                var carriedObject = carriedUnitRef.GetObject(AllLoadedObjects);
                var carriedUnit = carriedObject as USAUnit;
                if (carriedUnit != null)
                {
                    CarriedUnit = carriedUnit;
                }
                else
                {
                    Debug.LogError("Couldn't restore carried unit. Our referenced object was " + carriedObject);
                }
            }
        }

        /// <summary>
        /// Explicit interface member that exposes the inherited ContainingTile through
        /// ITransportUnit.
        /// </summary>
        MapTile ITransportUnit.ContainingTile
        {
            get { return ContainingTile; }
        }
    }
}
