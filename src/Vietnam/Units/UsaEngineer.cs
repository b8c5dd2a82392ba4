/*
 * A US engineer unit that offers construction and support actions in its menu, checks whether each
 * action is allowed on a given tile or object, and carries it out. The two Interact overloads
 * queue a voice line and hand off to a Do...Mission method. Each of those methods validates its
 * target, replaces CurrentMission, and resumes the mission only when it reports it can continue.
 * The immediate-action methods (ResupplyUnit, RepairObject, BuildFirebase, BuildForwardBase,
 * ClearJungle, BuildRoad) require the engineer to be on the target tile or adjacent to it. All but
 * BuildFirebase charge a GameController cost, and on success they end the engineer's turn by
 * setting HasActed and zeroing MovesLeft. Engineers also detect mines and clear them in combat
 * without taking a hit.
 */
using System.Collections.Generic;
using Gamelogic.Grids;
using Vietnam.Audio;
using Vietnam.GameSystems;
using Vietnam.Terrain;
using Vietnam.UI;
using UnityEngine;

namespace Vietnam.Units
{
    /// <summary>
    /// US engineer unit, capable of performing a number of construction tasks.
    /// </summary>
    public class USAEngineer : USAUnit
    {
        /// <summary>
        /// Used by GetDetectionRange only for mines; every other target falls through to the base
        /// range.
        /// </summary>
        public int MineDetectionRange = 1;

        /// <summary>
        /// Here, acting depends only on having moves left; every successful action zeroes
        /// MovesLeft.
        /// </summary>
        protected override bool CanAct { get { return MovesLeft > 0; } }

        public override PopupOptions GetSelectionUI()
        {
            PopupOptions options = base.GetSelectionUI();
            
            // The construction and support options appear only before the engineer has acted this
            // turn.
            if (!HasActed)
            {
                options |= PopupOptions.ConstructForwardBase;
                options |= PopupOptions.EngineerResupply; //engineers can resupply armour
                options |= PopupOptions.EngineerRepair; //engineers can repair mechanised units (Helos and tanks)
                options |= PopupOptions.ConstructRoad;//engineers can build roads
                options |= PopupOptions.ClearJungle; //engineers can clear jungle
                // The firebase option is offered only when a GameController exists and has no
                // firebase yet.
                if (Singleton<GameController>.InstanceExists && Singleton<GameController>.Instance.FireBase == null)
                    options |= PopupOptions.ConstructFireBase;
            }

            return options;
        }

        /// <summary>
        /// A lazy iterator, so callers that stop early, such as CanInteract, evaluate only as far
        /// as the first match. Only the repair and resupply actions yield anything; every other
        /// action yields an empty sequence.
        /// </summary>
        public override IEnumerable<TileObject> GetInteractionUnits(MapTile Tile, PopupOptions Action)
        {
            switch(Action)
            {
                
                // Repair candidates, in order: other armour or engineer units on the tile, then
                // this engineer itself, then helicopters, then a damaged building.
                case PopupOptions.EngineerRepair:
                    // Look for US armour and engineers on the tile
                    foreach (var unit in Tile.ContainedUnits)
                    {
                        var usUnit = unit as USAUnit;
                        // Other engineers on the tile count as repair targets, but this engineer
                        // is excluded here and handled by the check below.
                        if (usUnit != null && usUnit != this)//can't repair your own armour
                        {
                            if (usUnit.ResupplyBehaviour == UnitResupplyMode.Armour || usUnit.ResupplyBehaviour == UnitResupplyMode.Engineers)
                                yield return usUnit;
                        }
                        // The engineer offers itself as a repair target only while standing in a
                        // USABase, USAFirebase or USAForwardBase.
                        if(usUnit==this && usUnit.ContainingTile.ContainedBuilding!=null){
                            if( usUnit.ContainingTile.ContainedBuilding is USABase ||
                                usUnit.ContainingTile.ContainedBuilding is USAFirebase ||
                                usUnit.ContainingTile.ContainedBuilding is USAForwardBase)
                                yield return usUnit;
                        }
                    }
                    // Now look for any US helicopters on the Tile
                    foreach (var unit in Tile.ContainedHelicopters)
                    {
                        var usUnit = unit as USAUnit;
                        // Helicopters qualify only while their tile holds one of the three US base
                        // building types.
                        if (usUnit != null && usUnit.ResupplyBehaviour == UnitResupplyMode.Helicopter && usUnit.ContainingTile.ContainedBuilding != null)
                        {
                            if( usUnit.ContainingTile.ContainedBuilding is USABase ||
                                usUnit.ContainingTile.ContainedBuilding is USAFirebase ||
                                usUnit.ContainingTile.ContainedBuilding is USAForwardBase)
                                yield return usUnit;
                        }
                    }
                    // Now look for a damaged US building on the Tile
                    var targetableBuilding = Tile.ContainedBuilding as USATargetableBuilding;

                    // Only buildings below MaxHealth are offered; a building at full health yields
                    // nothing.
                    if (targetableBuilding != null && targetableBuilding.Health < targetableBuilding.MaxHealth)
                        yield return targetableBuilding;
                    break;

                // Unlike repair, resupply accepts armour only among ground units; engineers and
                // the engineer itself are not listed.
                case PopupOptions.EngineerResupply:
                    // Look for US armour on the tile
                    foreach (var unit in Tile.ContainedUnits)
                    {
                        var usUnit = unit as USAUnit;
                        if (usUnit != null && usUnit.ResupplyBehaviour == UnitResupplyMode.Armour)
                        {
                            yield return usUnit;
                        }
                    }
                    // Now look for any US helicopters on the Tile
                    foreach (var unit in Tile.ContainedHelicopters)
                    {
                        var usUnit = unit as USAUnit;
                        if (usUnit != null && usUnit.ResupplyBehaviour == UnitResupplyMode.Helicopter && usUnit.ContainingTile.ContainedBuilding != null)
                        {
                            if( usUnit.ContainingTile.ContainedBuilding is USABase ||
                                usUnit.ContainingTile.ContainedBuilding is USAFirebase ||
                                usUnit.ContainingTile.ContainedBuilding is USAForwardBase)
                                yield return usUnit;
                        }
                    }

                    break;
            }
        }

        public override InteractionType CanInteract(MapTile Tile, PopupOptions Action)
        {
            switch (Action)
            {
                // Possible only if GetInteractionUnits yields at least one target; a single
                // MoveNext means the search stops at the first match.
                case PopupOptions.EngineerResupply:
                case PopupOptions.EngineerRepair:

                    // Check we can actually interact with something
                    if (GetInteractionUnits(Tile, Action).GetEnumerator().MoveNext())
                        return InteractionType.CanInteractWithUnitsOnTile;
                    else
                        return InteractionType.CannotInteract;
                // Both base types share the same terrain and village-distance rules.
                case PopupOptions.ConstructForwardBase:
                case PopupOptions.ConstructFireBase:
                    // Both base types need an empty tile with no river, jungle, rocks or
                    // rice.
                    if (Tile.ContainedBuilding != null ||
                        Tile.Overlays[(int)OverlayType.River].OverlayActive ||
                        Tile.Overlays[(int)OverlayType.Jungle].OverlayActive ||
                        Tile.Rocks != null ||
                        Tile.Rice != null)
                    {
                        return InteractionType.CannotInteract;
                    }

                    // Bases must be at least 4 hexes from every village. For example, a distance
                    // of 3 to any village rejects the tile, while 4 or more passes.
                    var villages = Singleton<GameController>.Instance.Villages;

                    for (int i = 0; i < villages.Count; i++)
                    {
                        if (Tile.Position.DistanceFrom(villages[i].ContainingTile.Position) < 4)
                            return InteractionType.CannotInteract;
                    }

                    return InteractionType.CanInteractWithTile;
                    
                // Clearing needs only an active jungle overlay on the tile.
                case PopupOptions.ClearJungle:
                    if (Tile.Overlays[(int)OverlayType.Jungle].OverlayActive)
                        return InteractionType.CanInteractWithTile;
                    else
                        return InteractionType.CannotInteract;

                // For road building, there needs to be
                //   * no jungle, rocks, rice, buildings, roads
                //   * at least one play area neighbour with a road OR base with no base
                case PopupOptions.ConstructRoad:
                    // These terrain checks run first; if any fails, the method falls through to
                    // CannotInteract.
                    if (!Tile.Overlays[(int)OverlayType.Jungle].OverlayActive &&
                        !Tile.Overlays[(int)OverlayType.Road].OverlayActive &&
                        Tile.Rocks == null &&
                        Tile.Rice == null &&
                        Tile.ContainedBuilding == null)
                    {
                        var mapManager = Singleton<MapManager>.Instance;
                        var gridObject = mapManager.Grid;
                        // If this tile has a river, every connecting neighbour must be checked
                        // for a river, so the loop cannot stop at the first match.
                        var tileHasRiver = Tile.Overlays[(int)OverlayType.River].OverlayActive;
                        // Set when at least one on-map neighbour has a road or a building; without
                        // such a neighbour, the road is refused.
                        var foundPlayableNeighbour = false;

                        foreach (var neighbour in Tile.Position.GetNeighbors())
                        {
                            // Neighbours outside the playable map are ignored, so they neither
                            // connect nor block the road.
                            if (!mapManager.IsPointOnPlayableMap(neighbour))
                                continue;

                            var neighbourTile = gridObject[neighbour];

                            if (neighbourTile.Overlays[(int)OverlayType.Road].OverlayActive ||
                                neighbourTile.ContainedBuilding != null)
                            {
                                foundPlayableNeighbour = true;

                                // If this tile has no river, one road or building neighbour is
                                // enough and the search can end early.
                                if (!tileHasRiver)
                                    break;
                                else if (neighbourTile.Overlays[(int)OverlayType.River].OverlayActive)
                                {
                                    // Both ourselves and our neighbour tiles have a river.
                                    // It's not possible to link this tile in without causing an overlap.
                                    return InteractionType.CannotInteract;
                                }
                            }
                        }

                        // Example: a river tile with two road neighbours, neither of which has a
                        // river, is accepted. If any connecting neighbour has a river, the tile is
                        // rejected. A tile without a river is accepted at the first connecting
                        // neighbour.
                        if (foundPlayableNeighbour)
                            return InteractionType.CanInteractWithTile;
                    }

                    return InteractionType.CannotInteract;
                

                // Any action not handled here, such as movement or attack, is decided by the base
                // unit.
                default:
                    return base.CanInteract(Tile, Action);
            }
        }

        /// <summary>
        /// Handles actions aimed at a tile: each queues its voice line and then starts the matching
        /// mission.
        /// </summary>
        public override void Interact(MapTile Tile, PopupOptions Action)
        {
            switch (Action)
            {

                case PopupOptions.ConstructFireBase:
                    VOQueue.EnqueueSound("VOEngiFirebase");
                    DoConstructFirebaseMisison(Tile);
                    break;

                case PopupOptions.ConstructForwardBase:
                    VOQueue.EnqueueSound("VOEngiForwardBase");
                    DoConstructForwardBaseMission(Tile);
                    break;

                case PopupOptions.ClearJungle:
                    VOQueue.EnqueueSound("VOEngiClear");
                    DoClearJungleMission(Tile);
                    break;

                case PopupOptions.ConstructRoad:
                    VOQueue.EnqueueSound("VOEngiRoad");
                    DoBuildRoadMission(Tile);
                    break;

            }

            // Unlike the TileObject overload, base.Interact runs after every tile action,
            // including the four handled above.
            base.Interact(Tile, Action);
        }

        /// <summary>
        /// Handles actions aimed at a unit or building. The as casts give null for the wrong type,
        /// and the Do methods log and return in that case.
        /// </summary>
        public override void Interact(TileObject TileObject, PopupOptions Action)
        {
            switch (Action)
            {
                case PopupOptions.EngineerRepair:
                    VOQueue.EnqueueSound("VOEngiRepair");
                    DoRepairMission(TileObject as ITargetable);
                    break;

                case PopupOptions.EngineerResupply:
                    VOQueue.EnqueueSound("VOEngiSupply");
                    DoResupplyMission(TileObject as USAUnit);
                    break;
            }
        }
    
        /// <summary>
        /// A null target or a non-mine uses the base detection range.
        /// </summary>
        public override int GetDetectionRange(IDetectable unit)
        {
            if(unit!=null && unit.ObjectClass == TileObjectClass.Mine)
                return MineDetectionRange;
            return base.GetDetectionRange(unit);
        }
        public override bool CanDetectEnemy(IDetectable enemy)
        {
            // Mines are always reported as detectable by an engineer; other enemies follow the
            // base rules.
            if(enemy.ObjectClass == TileObjectClass.Mine)
                return true;
            return base.CanDetectEnemy(enemy);
        }
        /// <summary>
        /// Combat against a mine is turned into clearing it: the engineer takes no hit, the
        /// cleared-mines stat increases, and the nearest village is influenced. The base combat
        /// logic still runs afterwards.
        /// </summary>
        public override void EnterCombat(CombatInfo Info){
            if(Info.TargetUnit is Mine)
            {
                Info.WillTakeHit = false;

                if (PlayerStats.InstanceExists)
                {
                    // The third argument is true only when the AI difficulty is Hard.
                    PlayerStats.Instance.ModifyGlobalValue(GlobalStatType.MinesCleared, 1, GameController.Instance.AIDifficulty == GameSettings.AISetting.Hard);
                }

                VOQueue.EnqueueSound("VOClearMines");

                if (GameController.InstanceExists)
                {
                    // Random.Range with integer arguments excludes the upper bound, so the impact
                    // is between 5 and 10 inclusive.
                    int Impact = UnityEngine.Random.Range(5, 11);
                    GameController.Instance.AffectHeartsAndMindsOfNearestVillage(ContainingTile.Position, Impact);
                }
            }
            base.EnterCombat(Info);
        }

        /// <summary>
        /// The checks run in this order: null, supply mode, helicopter base, then adjacency. Each
        /// failure logs and leaves the turn unspent. Money is taken and the turn ended only when
        /// the cost can be paid.
        /// </summary>
        public void ResupplyUnit(USAUnit Target)
        {
            if (Target == null)
            {
                Debug.LogError("Trying to resupply a null unit");
                return;
            }

            // Only armour or helicopters can be resupplied; engineers cannot, although they can be
            // repaired.
            if (Target.ResupplyBehaviour != UnitResupplyMode.Armour && Target.ResupplyBehaviour != UnitResupplyMode.Helicopter)
            {
                Debug.LogError("Trying to resupply a non-armour/non-helicopter unit as an engineer");
                return;
            }
            if (Target.ResupplyBehaviour == UnitResupplyMode.Helicopter)
            {
                // A helicopter must be sitting in a USABase, USAFirebase or USAForwardBase to be
                // resupplied.
                if( Target.ContainingTile.ContainedBuilding==null ||
                    !(Target.ContainingTile.ContainedBuilding is USABase || 
                      Target.ContainingTile.ContainedBuilding is USAFirebase||
                      Target.ContainingTile.ContainedBuilding is USAForwardBase))
                {
                    Debug.LogError("Trying to resupply a helicopter that is not in a base");
                    return;
                }
            }

            // Distance 0 (same tile) and 1 (neighbour) are allowed; anything further is rejected.
            if (Target.ContainingTile.Position.DistanceFrom(ContainingTile.Position) > 1)
            {
                Debug.LogError("Trying to resupply a unit that's not adjacent");
                return;
            }

            // Without a GameController, nothing is paid or done and the turn is not spent.
            if (GameController.InstanceExists)
            {
                var controller = GameController.Instance;

                if (controller.CanAfford(controller.EngineerResupplyCost))
                {
                    controller.SpendMoney(controller.EngineerResupplyCost);
                    Target.Resupply(true, false);

                    HasActed = true;
                    MovesLeft = 0;
                }
                else
                {
                    // When the cost is unaffordable, the player gets a UI hint and a voice line,
                    // and the engineer keeps its moves.
                    if (GameUI.InstanceExists)
                        GameUI.Instance.ShowInsufficientPPHint();
                    VOQueue.EnqueueSound("VOInsufficientPP");
                }
            }
        }

        /// <summary>
        /// Repairs a unit or damaged US building within one hex. As in ResupplyUnit, the turn is
        /// spent only if the repair was paid for.
        /// </summary>
        public void RepairObject(ITargetable Target)
        {
            if (Target == null)
            {
                Debug.LogError("Trying to repair a null unit");
                return;
            }

            // Target may be a US unit, a US building, or neither; the checks below branch on which
            // cast succeeded.
            var unit = Target as USAUnit;
            var building = Target as USATargetableBuilding;

            // Armour, engineer and helicopter units can be repaired; any other supply mode is
            // refused.
            if (unit != null && unit.ResupplyBehaviour != UnitResupplyMode.Armour && unit.ResupplyBehaviour != UnitResupplyMode.Engineers && unit.ResupplyBehaviour != UnitResupplyMode.Helicopter)
            {
                Debug.LogError("Trying to repair a non-mechanical unit as an engineer");
                return;
            }

            if (unit != null && unit.ResupplyBehaviour == UnitResupplyMode.Helicopter){
                if( unit.ContainingTile.ContainedBuilding==null ||
                    !(unit.ContainingTile.ContainedBuilding is USABase || 
                      unit.ContainingTile.ContainedBuilding is USAFirebase||
                      unit.ContainingTile.ContainedBuilding is USAForwardBase))
                {
                    Debug.LogError("Trying to repair a helicopter that is not in a base");
                    return;
                }
            }

            // A building at or above MaxHealth is refused, matching the filter in
            // GetInteractionUnits.
            if (building != null && building.Health >= building.MaxHealth)
            {
                Debug.LogError("Trying to repair a building that is not damaged");
                return;
            }

            // This catches targets that are neither a USAUnit nor a USATargetableBuilding.
            if (building == null && unit == null)
            {
                Debug.LogError("Trying to repair something that is neither a building nor a US unit");
                return;
            }

            if (Target.ContainingTile.Position.DistanceFrom(ContainingTile.Position) > 1)
            {
                Debug.LogError("Trying to repair a unit that's not adjacent");
                return;
            }

            if (GameController.InstanceExists)
            {
                var controller = GameController.Instance;

                if (controller.CanAfford(controller.EngineerRepairCost))
                {
                    controller.SpendMoney(controller.EngineerRepairCost);
                    // Heal is called through the ITargetable interface, so units and buildings
                    // each apply their own healing.
                    Target.Heal();

                    HasActed = true;
                    MovesLeft = 0;
                }
                else
                {
                    if (GameUI.InstanceExists)
                        GameUI.Instance.ShowInsufficientPPHint();
                    VOQueue.EnqueueSound("VOInsufficientPP");
                }
            }
        }
        /// <summary>
        /// Requires the engineer to be on the target tile and no firebase to exist yet. Unlike the
        /// other build actions, it charges no cost here.
        /// </summary>
        public void BuildFirebase(PointyHexPoint Target)
        {
            if (!GameController.InstanceExists || !MapManager.InstanceExists)
            {
                Debug.LogError("Trying to build a firebase but we have no GameController or MapManager");
                return;
            }

            GameController controller = GameController.Instance;

            if (ContainingTile.Position != Target)
            {
                Debug.LogError("Trying to build a firebase on a tile that we're not on");
                return;
            }

            if (controller.FireBase != null)
            {
                Debug.LogError("Trying to build a firebase but we have one already");
                return;
            }

            controller.BuildUSFireBase(MapManager.Instance.Grid[Target]);
            HasActed = true;
            MovesLeft = 0;

            // Hook for Tutorials
            if (controller.TutorialState == TutorialState.BuildFirebase)
            {
                controller.AdvanceTutorial();
            }
        }

        /// <summary>
        /// Requires the engineer to be on the target tile, then pays EngineerForwardBaseCost before
        /// building; nothing is built if the cost is unaffordable.
        /// </summary>
        public void BuildForwardBase(PointyHexPoint Target)
        {
            if (!GameController.InstanceExists || !MapManager.InstanceExists)
            {
                Debug.LogError("Trying to build a forward base but we have no GameController or MapManager");
                return;
            }
            if (ContainingTile.Position != Target)
            {
                Debug.LogError("Trying to build a forward base on a tile that we're not on");
                return;
            }
            GameController controller = GameController.Instance;

            if (controller.CanAfford(controller.EngineerForwardBaseCost))
            {
                controller.SpendMoney(controller.EngineerForwardBaseCost);
                controller.BuildUSForwardBase(MapManager.Instance.Grid[Target]);
                HasActed = true;
                MovesLeft = 0;
            }
            else
            {
                if (GameUI.InstanceExists)
                    GameUI.Instance.ShowInsufficientPPHint();
                VOQueue.EnqueueSound("VOInsufficientPP");
            }

        }

        /// <summary>
        /// Requires the engineer to be on a jungle tile. Paying EngineerClearJungleCost calls
        /// tile.Clear and ends the turn.
        /// </summary>
        public void ClearJungle(PointyHexPoint Target)
        {
            if (ContainingTile.Position != Target)
            {
                Debug.LogError("Trying to clear a tile that we're not on");
                return;
            }
            else
            {
                // Unlike the build methods, this uses MapManager.Instance without first checking
                // that it exists.
                var mapManager = MapManager.Instance;
                var grid = mapManager.Grid;
                var tile = grid[Target];

                if (!tile.Overlays[(int)OverlayType.Jungle].OverlayActive)
                {
                    Debug.LogError("Trying to clear a tile that doesn't have any jungle");
                    return;
                }
                else
                {
                    if (GameController.InstanceExists)
                    {
                        var controller = GameController.Instance;

                        if (controller.CanAfford(controller.EngineerClearJungleCost))
                        {
                            controller.SpendMoney(controller.EngineerClearJungleCost);
                            tile.Clear();
                            HasActed = true;
                            MovesLeft = 0;
                        }
                        else
                        {
                            if (GameUI.InstanceExists)
                                GameUI.Instance.ShowInsufficientPPHint();
                            VOQueue.EnqueueSound("VOInsufficientPP");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Checks only the engineer's position and that no road exists yet. The neighbour and
        /// terrain rules are enforced by CanInteract before the action is offered.
        /// </summary>
        public void BuildRoad(PointyHexPoint Target)
        {
            //Try Build Road on the tile that we are on 
            if (ContainingTile.Position != Target)
            {
                Debug.LogError("Trying to build a road on a tile that we're not on");
                return;

            }

            //Check to see if there is already a road here.
            var mapManager = MapManager.Instance;
            var grid = mapManager.Grid;
            var tile = grid[Target];

            if (tile.Overlays[(int)OverlayType.Road].OverlayActive)
            {
                Debug.LogError("Trying to build a road where there is already one.");
                return;
            }

            if (GameController.InstanceExists)
            {
                var controller = GameController.Instance;

                if (controller.CanAfford(controller.EngineerBuildRoadCost))
                {
                    controller.SpendMoney(controller.EngineerBuildRoadCost);
                    controller.BuildRoad(tile);
                    HasActed = true;
                    MovesLeft = 0;
                }
                else
                {
                    if (GameUI.InstanceExists)
                        GameUI.Instance.ShowInsufficientPPHint();
                    VOQueue.EnqueueSound("VOInsufficientPP");
                }
            }
        }

        /// <summary>
        /// Runs the same target checks as RepairObject, except for adjacency and cost; payment is
        /// not made here.
        /// </summary>
        public void DoRepairMission(ITargetable ObjectToRepair)
        {
            if (ObjectToRepair == null)
            {
                Debug.LogError("Null unit to repair");
                return;
            }

            var unit = ObjectToRepair as USAUnit;
            var building = ObjectToRepair as USATargetableBuilding;

            if (unit != null && unit.ResupplyBehaviour != UnitResupplyMode.Armour && unit.ResupplyBehaviour != UnitResupplyMode.Engineers && unit.ResupplyBehaviour != UnitResupplyMode.Helicopter)
            {
                Debug.LogError("Trying to repair a non-mechanical unit as an engineer");
                return;
            }

            if (unit != null && unit.ResupplyBehaviour == UnitResupplyMode.Helicopter){
                if( unit.ContainingTile.ContainedBuilding==null ||
                    !(unit.ContainingTile.ContainedBuilding is USABase || 
                      unit.ContainingTile.ContainedBuilding is USAFirebase||
                      unit.ContainingTile.ContainedBuilding is USAForwardBase))
                {
                    Debug.LogError("Trying to repair a helicopter that is not in a base");
                    return;
                }
            }

            if (building != null && building.Health >= building.MaxHealth)
            {
                Debug.LogError("Trying to repair a building that is not damaged");
                return;
            }

            if (building == null && unit == null)
            {
                Debug.LogError("Trying to repair something that is neither a building nor a US unit");
                return;
            }

            // CurrentMission is replaced even when the new mission cannot continue yet, which
            // discards any previous mission.
            CurrentMission = new RepairArmourMission(this, ObjectToRepair);

            if (CurrentMission.CanContinue())
            {
                ResumeMission();
            }
        }

        /// <summary>
        /// Runs the same target checks as ResupplyUnit, without adjacency or cost, and then starts
        /// a resupply mission.
        /// </summary>
        public void DoResupplyMission(USAUnit UnitToResupply)
        {
            if (UnitToResupply == null)
            {
                Debug.LogError("Null unit to resupply");
                return;
            }
            if (UnitToResupply.ResupplyBehaviour != UnitResupplyMode.Armour && UnitToResupply.ResupplyBehaviour != UnitResupplyMode.Helicopter)
            {
                Debug.LogError("Trying to resupply a non-armour/non-helicopter unit as an engineer");
                return;
            }
            if (UnitToResupply.ResupplyBehaviour == UnitResupplyMode.Helicopter)
            {
                if( UnitToResupply.ContainingTile.ContainedBuilding==null ||
                    !(UnitToResupply.ContainingTile.ContainedBuilding is USABase || 
                      UnitToResupply.ContainingTile.ContainedBuilding is USAFirebase||
                      UnitToResupply.ContainingTile.ContainedBuilding is USAForwardBase))
                {
                    Debug.LogError("Trying to resupply a helicopter that is not in a base");
                    return;
                }
            }

            CurrentMission = new ResupplyArmourMission(this, UnitToResupply);

            if (CurrentMission.CanContinue())
            {
                ResumeMission();
            }
        }

        /// <summary>
        /// The only check here is for an existing building; terrain and village distance are
        /// validated in CanInteract.
        /// </summary>
        public void DoConstructForwardBaseMission(MapTile TargetTile)
        {
            if (TargetTile.ContainedBuilding != null)
            {
                Debug.LogError("Trying to build a forward base on a tile with a building.");
                return;
            }
            CurrentMission = new ForwardBaseMission(this, TargetTile.Position);

            if (CurrentMission.CanContinue())
            {
                ResumeMission();
            }
        }

        public void DoConstructFirebaseMisison(MapTile TargetTile)
        {
            if (TargetTile.ContainedBuilding != null)
            {
                Debug.LogError("Trying to build a fire base on a tile with a building.");
                return;
            }

            // A missing GameController is treated the same as an existing firebase and blocks the
            // mission.
            if (!GameController.InstanceExists || GameController.Instance.FireBase != null)
            {
                Debug.LogError("Trying to build a firebase but we have one already");
                return;
            }

            CurrentMission = new FirebaseMission(this, TargetTile.Position);

            if (CurrentMission.CanContinue())
            {
                ResumeMission();
            }
        }

        /// <summary>
        /// Refuses tiles without jungle, then starts a clear-jungle mission aimed at the tile's
        /// position.
        /// </summary>
        public void DoClearJungleMission(MapTile TargetTile)
        {
            if (!TargetTile.Overlays[(int)OverlayType.Jungle].OverlayActive)
            {
                Debug.LogError("Trying to clear jungle on a tile that doesn't have any.");
                return;
            }

            CurrentMission = new ClearJungleMission(this, TargetTile.Position);

            if (CurrentMission.CanContinue())
            {
                ResumeMission();
            }
        }

        /// <summary>
        /// Refuses tiles that already have a road, then starts a road-building mission aimed at the
        /// tile's position.
        /// </summary>
        public void DoBuildRoadMission(MapTile TargetTile)
        {
            if (TargetTile.Overlays[(int)OverlayType.Road].OverlayActive)
            {
                Debug.LogError("Trying to build a road on a tile that already has one");
                return;
            }

            CurrentMission = new BuildRoadMission(this, TargetTile.Position);

            if (CurrentMission.CanContinue())
            {
                ResumeMission();
            }
        }
    }
}
