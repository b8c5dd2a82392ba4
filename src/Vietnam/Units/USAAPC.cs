/*
 * Runs an armoured carrier that holds one load at a time: one carried unit, a load of supplies or
 * a load of ammunition. Player orders flow from GetSelectionUI to CanInteract and then Interact,
 * which start missions through the Do*Mission methods. CarrySupplies, SupplyUnit, LoadUnit,
 * OffloadUnit and DiscardCargo perform the transfers, and each spends one of the per-turn actions.
 * The cargo flags and ActionsLeft live in the APCSavableData record, so they are saved with the
 * unit. The carried unit is saved as a reference in OnPreSave and resolved again in OnPostLoad.
 */
using System;
using System.Collections.Generic;
using Gamelogic.Grids;
using Vietnam.Audio;
using Vietnam.GameSystems;
using Vietnam.Terrain;
using Vietnam.UI;

namespace Vietnam.Units {

    /// <summary>
    /// The one-load rule is enforced by checking all three of CarriedUnit, CarryingSupplies and
    /// CarryingAmmunition before anything new is taken on.
    /// </summary>
    public class USAAPC : USAUnit, ITransportUnit {

        /// <summary>
        /// Alternative meshes used by SetDisplayedMesh while the carried unit is damaged, chosen by
        /// the APC's own health.
        /// </summary>
        public UnityEngine.GameObject MedvacWoundedRoot;
        public UnityEngine.GameObject MedvacHealthyRoot;

        /// <summary>
        /// Scene objects that are shown only while a unit is carried; UpdateVisualState skips null
        /// entries.
        /// </summary>
        public UnityEngine.GameObject[] Passengers;

        public float OffloadTiming = 1.1f;
        public float OnloadTiming = 0.4f;
        public USAAPC() {

        }

        /// <summary>
        /// Stored in SaveData, cast to the APCSavableData that CreateSavableData creates, so the
        /// value survives save and load.
        /// </summary>
        public bool CarryingSupplies {
            get {
                return ((APCSavableData)SaveData).CarryingSupplies;
            }
            private set {
                ((APCSavableData)SaveData).CarryingSupplies = value;
            }
        }

        public bool CarryingAmmunition {
            get {
                return ((APCSavableData)SaveData).CarryingAmmunition;
            }
            private set {
                ((APCSavableData)SaveData).CarryingAmmunition = value;
            }
        }       

        /// <summary>
        /// Not held in SaveData; it is written out as an object reference in OnPreSave and rebuilt
        /// in OnPostLoad.
        /// </summary>
        public USAUnit CarriedUnit {
            get;
            private set;
        }

        /// <summary>
        /// Set to 2 at turn start and in the initial save data. Each transfer method takes one away
        /// without checking for zero first, so callers rely on GetSelectionUI and CanAct to stop
        /// further actions.
        /// </summary>
        public int ActionsLeft {

            get {
                return ((APCSavableData)SaveData).ActionsLeft;
            }
            private set {
                ((APCSavableData)SaveData).ActionsLeft = value;
            }
        }

        /// <summary>
        /// The APC needs both a spare action and a spare move to act; running out of either stops
        /// it.
        /// </summary>
        protected override bool CanAct {
            get {
                return ActionsLeft > 0 && MovesLeft > 0;
            }
        }

        public override void OnPlayerTurnStart() {
            base.OnPlayerTurnStart();
            // Restores the action budget after the base class has done its own turn-start work.
            ActionsLeft = 2;
        }

        protected override void UpdateObjectUI() {
            // The panel is shown only when there is something to report: damage, supply at 2 or
            // below, or any cargo. For example, an APC at full health with supply 5 and no cargo
            // hides its panel.
            bool shouldBeVisible =
                Supply >= 0
                && Health > 0
                && Active
                && Visible
                && (Health < MaxHealth || Supply <= 2 || CarryingAmmunition || CarryingSupplies || CarriedUnit != null);

            if (GameUI.InstanceExists) {
                if (GameUI.Instance.CIAMapMode) {
                    shouldBeVisible = true;
                }
                if (shouldBeVisible) {
                    // The panel is created once and then updated in place; once hidden, the
                    // reference is cleared so the next show creates a fresh panel.
                    if (InfoPanel == null) {
                        InfoPanel = GameUI.Instance.ShowInfoPanel(this);
                    } else {
                        InfoPanel.UpdateInfo(this);
                    }
                } else if (InfoPanel != null) {
                    GameUI.Instance.HideInfoPanel(InfoPanel);
                    InfoPanel = null;
                }
            }
        }

        /// <summary>
        /// Extra options appear only while actions remain. An empty APC offers pickup and both
        /// resupply kinds. A loaded one offers delivery of its own cargo type plus discard.
        /// Carrying a unit offers only drop-off.
        /// </summary>
        public override PopupOptions GetSelectionUI() {
            PopupOptions options = base.GetSelectionUI();

            if (ActionsLeft > 0) {
                if (CarriedUnit != null) {
                    options |= PopupOptions.DropOff;
                }
                if (!CarryingSupplies && CarriedUnit == null && !CarryingAmmunition) {
                    options |= PopupOptions.Resupply;
                    options |= PopupOptions.Pickup;
                    options |= PopupOptions.ResupplyAmmunition;
                }
                if (CarryingSupplies) {
                    options |= PopupOptions.Resupply;
                    options |= PopupOptions.DiscardItems;
                }
                if (CarryingAmmunition) {
                    options |= PopupOptions.ResupplyAmmunition;
                    options |= PopupOptions.DiscardItems;
                }
            }
            return options;
        }

        /// <summary>
        /// The chosen action is dispatched here first, and base.Interact is still called so the
        /// base class can handle its own options.
        /// </summary>
        public override void Interact(MapTile Tile, PopupOptions Action) {

            switch (Action) {
                case PopupOptions.DropOff:
                    // The voice line is queued before the mission is built, so it plays even if
                    // DoOffloadUnitMission rejects the order.
                    VOQueue.EnqueueSound("VOAPCDropoff");
                    DoOffloadUnitMission(Tile);
                    break;
                case PopupOptions.Resupply:
                    DoResupplyMission(Tile, false);
                    break;
                case PopupOptions.ResupplyAmmunition:
                    DoResupplyMission(Tile, true);
                    break;
                case PopupOptions.DiscardItems:
                    DiscardCargo();
                    break;
            }
            base.Interact(Tile, Action);
        }

        public override void Interact(TileObject TileObject, PopupOptions Action) {

            switch (Action) {
                case PopupOptions.Pickup:
                    VOQueue.EnqueueSound("VOAPCPickup");
                    DoLoadUnitMission(TileObject as USAUnit);
                    break;
            }
            base.Interact(TileObject, Action);
        }

        /// <summary>
        /// The result decides whether the UI treats the tile itself or the units on it as the
        /// target; any option not handled here goes to the base class.
        /// </summary>
        public override InteractionType CanInteract(MapTile Tile, PopupOptions Action) {

            switch (Action) {
                case PopupOptions.DropOff:
                    // Drop-off needs a carried unit and a tile that unit may enter, and villages
                    // are excluded.
                    if (CarriedUnit != null && MapManager.Instance.CanUnitEnterTile(CarriedUnit, Tile, true) && !(Tile.ContainedBuilding is Village)) {
                        return InteractionType.CanInteractWithTile;
                    }
                    return InteractionType.CannotInteract;

                case PopupOptions.Pickup:
                    // MoveNext only tests whether the lazy sequence has at least one unit, so the
                    // remaining units are never enumerated.
                    if (!(Tile.ContainedBuilding is Village) && GetInteractionUnits(Tile, Action).GetEnumerator().MoveNext()) {
                        return InteractionType.CanInteractWithUnitsOnTile;
                    } else {
                        return InteractionType.CannotInteract;
                    }

                case PopupOptions.Resupply:
                    // At an active base or firebase the order means loading supplies. That is
                    // refused if supplies are already aboard, even when units on the tile could be
                    // supplied. An inactive building falls through to the unit check.
                    if (Tile.ContainedBuilding is USABase || Tile.ContainedBuilding is USAFirebase) {
                        if (Tile.ContainedBuilding.Active) {
                            if (!CarryingSupplies) {
                                return InteractionType.CanInteractWithTile;
                            } else {
                                return InteractionType.CannotInteract;
                            }
                        }
                    }
                    if (GetInteractionUnits(Tile, Action).GetEnumerator().MoveNext()) {
                        return InteractionType.CanInteractWithTile;
                    } else {
                        return InteractionType.CannotInteract;
                    }

                case PopupOptions.ResupplyAmmunition:
                    // Ammunition can be loaded only at a USABase, not at a firebase.
                    if (Tile.ContainedBuilding is USABase && Tile.ContainedBuilding.Active) {
                        if (!CarryingAmmunition) {
                            return InteractionType.CanInteractWithTile;
                        } else {
                            return InteractionType.CannotInteract;
                        }
                    }
                    if (GetInteractionUnits(Tile, Action).GetEnumerator().MoveNext()) {
                        return InteractionType.CanInteractWithTile;
                    } else {
                        return InteractionType.CannotInteract;
                    }

                case PopupOptions.DiscardItems:
                    // Discarding is allowed on any tile, whatever the APC holds.
                    return InteractionType.CanInteractWithTile;
            }
            return base.CanInteract(Tile, Action);
        }

        /// <summary>
        /// Gets all units that this unit can interact with on the given tile
        /// </summary>
        public override IEnumerable<TileObject> GetInteractionUnits(MapTile Tile, PopupOptions Action) {

            // Lazy iterator. Ordinary units are offered for pickup and supplies, and artillery for
            // pickup and ammunition. The actions never overlap, so no unit is yielded twice for
            // one call.
            foreach (Unit UnitOnTile in Tile.ContainedUnits) {
                USAUnit USUnit = UnitOnTile as USAUnit;
                if (USUnit != null) {
                    if (Action == PopupOptions.Pickup && CanCarry(USUnit)) {
                        yield return UnitOnTile;
                    }
                    if (Action == PopupOptions.Resupply && CanSupply(USUnit, false)) {
                        yield return UnitOnTile;
                    }
                }
            }
            foreach (Unit UnitOnTile in Tile.ContainedArtillery) {
                USAUnit USUnit = UnitOnTile as USAUnit;
                if (USUnit != null) {
                    if (Action == PopupOptions.Pickup && CanCarry(USUnit)) {
                        yield return UnitOnTile;
                    }
                    if (Action == PopupOptions.ResupplyAmmunition && CanSupply(USUnit, true)) {
                        yield return UnitOnTile;
                    }
                }
            }
        }

        protected virtual bool CanCarry(USAUnit USUnit) {
            // Only an empty APC can carry, and the target itself must allow airlifting.
            return USUnit != null && !CarryingSupplies && CarriedUnit == null && !CarryingAmmunition && USUnit.CanBeAirlifted;
        }

        /// <summary>
        /// This does not check what the APC holds; SupplyUnit and DoResupplyMission check the cargo
        /// type separately.
        /// </summary>
        protected virtual bool CanSupply(USAUnit USUnit, bool Ammunition) {
            if (Ammunition) {
                // Ammunition goes only to artillery, and supplies only to Infantry or Engineers
                // units. Either way the APC must not be carrying a unit.
                return USUnit != null && USUnit.ResupplyBehaviour == UnitResupplyMode.Artillery && CarriedUnit == null;
            }
            return USUnit != null && (USUnit.ResupplyBehaviour == UnitResupplyMode.Infantry || USUnit.ResupplyBehaviour == UnitResupplyMode.Engineers) && CarriedUnit == null;
        }

        /// <summary>
        /// Supplies can come from a USABase or a USAFirebase, but ammunition only from a USABase.
        /// For example, a firebase with Ammunition true makes the condition true and the call is
        /// rejected.
        /// </summary>
        public void CarrySupplies(bool Ammunition) {
            Building BuildingOnTile = ContainingTile.ContainedBuilding;
            if (BuildingOnTile == null || (!(BuildingOnTile is USABase) && (!(BuildingOnTile is USAFirebase) || Ammunition))) {
                UnityEngine.Debug.LogError("Trying to carry supplies but not on a base tile");
                return;
            }
            if (!BuildingOnTile.Active) {
                UnityEngine.Debug.LogError("Trying to carry supplies but base is inactive");
                return;
            }
            if (CarryingSupplies || CarriedUnit != null || CarryingAmmunition) {
                UnityEngine.Debug.LogError("Trying to carry supplies but already carrying a unit");
                return;
            }
            if(Ammunition) {
                CarryingAmmunition = true;
            } else {
                CarryingSupplies = true;
            }
            // Loading spends an action, and the panel is refreshed so it shows the new cargo.
            ActionsLeft--;
            UpdateObjectUI();
        }

        /// <summary>
        /// Delivers whatever is aboard. CanSupply is given CarryingAmmunition so the target's kind
        /// must match the cargo. A distance of 0 or 1 counts as adjacent.
        /// </summary>
        public void SupplyUnit(USAUnit UnitToSupply) {
            if (!CarryingSupplies && !CarryingAmmunition) {
                UnityEngine.Debug.LogError("Trying to supply a unit when we're not carrying any supplies");
                return;
            }
            if (!CanSupply(UnitToSupply, CarryingAmmunition)) {
                UnityEngine.Debug.LogError("Trying to supply a unit that we can't");
                return;
            }
            if (UnitToSupply.ContainingTile.Position.DistanceFrom(ContainingTile.Position) > 1) {
                UnityEngine.Debug.LogError("Trying to supply a unit that's not adjacent");
                return;
            }
            if (CarryingSupplies) {
                // Besides the chosen target, every Infantry or Engineers unit on the target's tile
                // receives supplies from this one load.
                UnitToSupply.Resupply(true, false);

                // give supplies to "supply" units on tile
                for (int i = 0; i < UnitToSupply.ContainingTile.ContainedUnits.Count; i++) {
                    USAUnit USUnit = UnitToSupply.ContainingTile.ContainedUnits[i] as USAUnit;

                    if (USUnit != null) {
                        if (USUnit.ResupplyBehaviour == UnitResupplyMode.Infantry || USUnit.ResupplyBehaviour == UnitResupplyMode.Engineers) {
                            USUnit.Resupply(true, false);
                        }
                    }
                }
            } else if (CarryingAmmunition) {
                // With ammunition, the target and every artillery piece on its tile are
                // resupplied.
                UnitToSupply.Resupply(true, false);

                for (int i = 0; i < UnitToSupply.ContainingTile.ContainedArtillery.Count; i++) {
                    USAUnit USUnit = UnitToSupply.ContainingTile.ContainedArtillery[i] as USAUnit;

                    if (USUnit != null) {
                        USUnit.Resupply(true, false);
                    }
                }
            }

            // Both flags are cleared whichever branch ran, so one delivery empties the APC.
            CarryingSupplies = false;
            CarryingAmmunition = false;
            
            ActionsLeft--;
            UpdateObjectUI();
        }

        /// <summary>
        /// The checks run in order: the unit must be on the map, adjacent, the APC empty, and the
        /// unit carriable. The first one that fails logs an error and stops.
        /// </summary>
        public void LoadUnit(USAUnit UnitToCarry) {

            if (!UnitToCarry.Active || UnitToCarry.ContainingTile == null) {
                UnityEngine.Debug.LogError("Trying to load a unit that's not on the map");
                return;
            }
            if (UnitToCarry.ContainingTile.Position.DistanceFrom(ContainingTile.Position) > 1) {
                UnityEngine.Debug.LogError("Trying to load a unit that's not adjacent");
                return;
            }
            if (CarriedUnit != null || CarryingSupplies || CarryingAmmunition) {
                UnityEngine.Debug.LogError("Trying to carry a unit but we're already carrying something");
                return;
            }
            if (!CanCarry(UnitToCarry)) {
                UnityEngine.Debug.LogError("Trying to carry a unit that we can't");
                return;
            }

            CarriedUnit = UnitToCarry;
            // The passenger takes the APC's facing before OnPickedUp hands it over.
            CarriedUnit.transform.forward = transform.forward;
            CarriedUnit.OnPickedUp();

            UpdateObjectUI();
            // Refreshes the visuals so the Passengers objects become visible now that CarriedUnit
            // is set.
            UpdateVisualState();
            ActionsLeft--;
        }

        /// <summary>
        /// Destination must be within distance 1 of the APC and enterable by the carried unit. The
        /// grid lookup happens before the adjacency check.
        /// </summary>
        public void OffloadUnit(PointyHexPoint Destination) {
            if (CarriedUnit == null) {
                UnityEngine.Debug.LogError("Trying to offload a unit but we're not carrying anything");
                return;
            }
            if (!MapManager.InstanceExists) {
                UnityEngine.Debug.LogError("Trying to offload a unit without a map manager");
                return;
            }
            MapTile TargetTile = MapManager.Instance.Grid[Destination];

            if (ContainingTile.Position.DistanceFrom(Destination) > 1) {
                UnityEngine.Debug.LogError("Trying to offload a unit to a destination that's not adjacent");
                return;
            }

            if (!MapManager.Instance.CanUnitEnterTile(CarriedUnit, TargetTile, true)) {
                UnityEngine.Debug.LogError("Trying to offload a unit that cannot enter this tile");
                return;
            }

            CarriedUnit.transform.forward = transform.forward;
            // OnDroppedOff receives the target tile while CarriedUnit still points at the unit;
            // the field is cleared only afterwards.
            CarriedUnit.OnDroppedOff(TargetTile);
            CarriedUnit = null;
            UpdateObjectUI();
            UpdateVisualState();
            ActionsLeft--;
        }

        /// <summary>
        /// Drops supplies or ammunition but leaves any carried unit aboard. It also cancels the
        /// current mission and costs an action.
        /// </summary>
        public void DiscardCargo() {
            CarryingSupplies = false;
            CarryingAmmunition = false;
            CurrentMission = null;
            SetState(UnitState.OnMission);
            ActionsLeft--;
            UpdateObjectUI();
        }

        public override void Kill() {
            if (CarriedUnit != null) {
                // The passenger is notified through OnShotDown before the APC itself is killed.
                CarriedUnit.OnShotDown(this);
            }
            base.Kill();
        }

        protected override void SetState(UnitState NewState) {
            // OldState is read before base.SetState replaces State. After moving or fighting,
            // coming to idle on a base or firebase tile with a passenger starts an automatic
            // unload onto that same tile.
            UnitState OldState = State;
            base.SetState(NewState);
            if (OldState == UnitState.Moving || OldState == UnitState.Fighting) {
                if (NewState == UnitState.Idle) {
                    Building BuildingOnTile = ContainingTile.ContainedBuilding;
                    if (CarriedUnit != null && BuildingOnTile != null) {
                        if (BuildingOnTile is USABase || BuildingOnTile is USAFirebase) {
                            DoOffloadUnitMission(ContainingTile);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Passenger visuals follow CarriedUnit. Both LoadUnit and OffloadUnit call this after
        /// changing it.
        /// </summary>
        protected override void UpdateVisualState() {
            base.UpdateVisualState();
            for (int i = 0; i < Passengers.Length; ++i) {
                UnityEngine.GameObject passenger = Passengers[i];
                if (passenger != null) {
                    passenger.SetActive(CarriedUnit != null);
                }
            }
        }

        protected override UnityEngine.GameObject SetDisplayedMesh() {
            // Lifting means the passenger is damaged. For example, a passenger at 3 of 5 health in
            // an undamaged APC shows MedvacHealthyRoot. Each of the four roots is switched on or
            // off, so only one stays active.
            bool lifting = CarriedUnit != null && CarriedUnit.Health < CarriedUnit.MaxHealth;
            // If either medevac root is unassigned, the normal roots are left to the base class.
            if (MedvacHealthyRoot != null && MedvacWoundedRoot != null) {
                MedvacHealthyRoot.SetActive(lifting && Health == MaxHealth);
                MedvacWoundedRoot.SetActive(lifting && Health < MaxHealth);
                HealthyRoot.SetActive(!lifting && Health == MaxHealth);
                WoundedRoot.SetActive(!lifting && Health < MaxHealth);
                if (lifting && Health == MaxHealth) {
                    return MedvacHealthyRoot;
                }
                if (lifting && Health < MaxHealth) {
                    return MedvacWoundedRoot;
                }
                if (!lifting && Health == MaxHealth) {
                    return HealthyRoot;
                }
                if (!lifting && Health < MaxHealth) {
                    return WoundedRoot;
                }
            }
            
            return base.SetDisplayedMesh();
        }

        public override int GetDetectionRange(IDetectable unit) {
            // While carrying a unit, the APC detects only at range 1, whatever its usual range.
            if (CarriedUnit != null) {
                return 1;
            }
            return base.GetDetectionRange(unit);
        }

        /// <summary>
        /// Rejects a null target or an APC that already holds something. The mission starts running
        /// only if its CanContinue reports success.
        /// </summary>
        public void DoLoadUnitMission(USAUnit UnitToCarry) {
            if (UnitToCarry == null) {
                UnityEngine.Debug.LogError("Null unit to carry");
                return;
            }
            if (CarryingSupplies || CarryingAmmunition || CarriedUnit != null) {
                UnityEngine.Debug.LogError("Made to load a unit but we cannot. We are either already carrying a unit or carrying supplies");
                return;
            }

            CurrentMission = new LoadMission(this, UnitToCarry, true);
            if (CurrentMission.CanContinue()) {
                ResumeMission();
            }
        }

        /// <summary>
        /// The tile is checked for entry here as well as in OffloadUnit, so an impossible order is
        /// rejected before any mission is created.
        /// </summary>
        public void DoOffloadUnitMission(MapTile TargetTile) {
            if (CarriedUnit == null) {
                UnityEngine.Debug.LogError("Ordered to offload unit but not carrying any.");
                return;
            }
            if (!MapManager.Instance.CanUnitEnterTile(CarriedUnit, TargetTile, true)) {
                UnityEngine.Debug.LogError("Ordered unit cannot enter the given tile");
                return;
            }

            CurrentMission = new UnloadMission(this, TargetTile.Position, true);            
            if (CurrentMission.CanContinue()) {
                ResumeMission();
            }
        }

        /// <summary>
        /// Has two paths. On an active usable building the order loads cargo there. Otherwise the
        /// APC looks for a unit on the tile to supply, plus, when empty, the nearest supply
        /// building to fetch cargo from first.
        /// </summary>
        public void DoResupplyMission(MapTile TargetTile, bool Ammunition) {
            if ((Ammunition && CarryingSupplies) || (!Ammunition && CarryingAmmunition)) {
                UnityEngine.Debug.LogError("Mismatched supply type with carried ammo/supplies");
                return;
            }
            if (CarriedUnit != null) {
                UnityEngine.Debug.LogError("Issued resupply order, but we're carrying a unit.");
                return;
            }
            if (!GameController.InstanceExists) {
                UnityEngine.Debug.LogError("Trying to resupply without game controller");
                return;
            }
            // A firebase counts only for supplies; ammunition needs a USABase.
            if (TargetTile.ContainedBuilding is USABase || ((!Ammunition) && TargetTile.ContainedBuilding is USAFirebase)) {

                // this is a resupply base and we can use it
                if (TargetTile.ContainedBuilding.Active) {
                    // Holding the other cargo type was already refused above, so this only rejects
                    // loading the same type twice.
                    if ((Ammunition && CarryingAmmunition) || (!Ammunition && CarryingSupplies)) {
                        UnityEngine.Debug.LogError("Issued resupply order on a tile with a building, but we're already carrying supplies.");
                        return;
                    }
                    VOQueue.EnqueueSound("VOAPCPickup");                    
                    CurrentMission = new AdvancedSupplyMission(this, TargetTile.ContainedBuilding, Ammunition);
                    if (CurrentMission.CanContinue()) {
                        ResumeMission();
                    }
                    return;
                }
            }

            // try to find a supply building across the map
            Building SupplyBuilding = null;
            // SupplyBuilding stays null when cargo is already aboard, and the mission then
            // receives no building.
            if (!CarryingAmmunition && !CarryingSupplies) {
               SupplyBuilding = GameController.Instance.GetNearestSupplyBuilding(this, TargetTile.Position, Ammunition);
            }

            // find a viable the unit on the target tile to resupply            
            USAUnit UnitToSupply = null;
            // Only the first eligible unit on the tile becomes the target; supplies look in
            // ContainedUnits and ammunition in ContainedArtillery.
            if (!Ammunition) {
                if (TargetTile.ContainedUnits.Count > 0) {
                    foreach (Unit UnitOnTile in TargetTile.ContainedUnits) {
                        USAUnit USUnit = UnitOnTile as USAUnit;
                        if (USUnit != null && CanSupply(USUnit, Ammunition)) {
                            UnitToSupply = USUnit;
                            break;
                        }
                    }
                }
            }
            else if (Ammunition && TargetTile.ContainedArtillery.Count > 0) {
                foreach (Unit UnitOnTile in TargetTile.ContainedArtillery) {
                    USAUnit USUnit = UnitOnTile as USAUnit;
                    if (USUnit != null && CanSupply(USUnit, Ammunition)) {
                        UnitToSupply = USUnit;
                        break;
                    }
                }
            }
            // Without a target, no mission is created and no voice line plays.
            if (UnitToSupply == null) {
                UnityEngine.Debug.LogError("Couldn't find unit to resupply at target tile.");
                return;
            }
            if (Ammunition) {
                VOQueue.EnqueueSound("VOAPCAmmo");
            } else {
                VOQueue.EnqueueSound("VOAPCSupply");
            }
            // The trailing true is passed the same way as in the load and unload missions.
            CurrentMission = new AdvancedSupplyMission(this, SupplyBuilding, UnitToSupply, Ammunition, true);
            if (CurrentMission.CanContinue()) {
                ResumeMission();
            }

        }

        /// <summary>
        /// Every cast to APCSavableData in this class depends on this override supplying that type.
        /// </summary>
        protected override SavableObjectData CreateSavableData() {
            return new APCSavableData();
        }

        protected override void PopulateInitialSavableData(SavableObjectType ObjectType) {
            base.PopulateInitialSavableData(ObjectType);

            ((APCSavableData)SaveData).ActionsLeft = 2;
        }

        public override void OnPreSave(List<SavableObject> AllSavedObjects) {
            base.OnPreSave(AllSavedObjects);
            
            // The reference is built against the full list of saved objects; when nothing is
            // carried it is set to null so an earlier passenger is not saved.
            if (CarriedUnit != null) {
                ((APCSavableData)SaveData).CarriedUnit = new SavableObjectReference(CarriedUnit, AllSavedObjects);
            } else {
                ((APCSavableData)SaveData).CarriedUnit = null;
            }
        }

        public override void OnPostLoad(List<SavableObject> AllLoadedObjects) {
            base.OnPostLoad(AllLoadedObjects);

            SavableObjectReference CarriedUnitReference = ((APCSavableData)SaveData).CarriedUnit;
            // If the stored reference resolves to something other than a USAUnit, the error is
            // logged and CarriedUnit is left unchanged.
            if (CarriedUnitReference != null) {
                SavableObject LoadedObject = CarriedUnitReference.GetObject(AllLoadedObjects);
                USAUnit LoadedUnit = LoadedObject as USAUnit;

                if (LoadedUnit != null) {
                    CarriedUnit = LoadedUnit;
                } else {
                    UnityEngine.Debug.LogError("Couldn't restore carried unit. Our referenced object was " + LoadedObject);
                }
            }
        }

        /// <summary>
        /// Explicit interface member that exposes the inherited tile to ITransportUnit callers.
        /// </summary>
        MapTile ITransportUnit.ContainingTile {
            get {
                return ContainingTile;
            }
        }

    }

}
