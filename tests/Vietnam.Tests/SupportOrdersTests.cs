using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Vietnam.GameSystems;
using Vietnam.Terrain;
using Vietnam.UI;
using Vietnam.Units;
using VietnamHost;
using Xunit;

namespace Vietnam.Tests
{
    /// <summary>
    /// The support orders: engineers, transports, training, ambush and
    /// minesweeping, each given as a player gives it.
    /// </summary>
    public class SupportOrdersTests : GameTest
    {
        /// <summary>Buys a unit at the main base through its build menu; the new unit is selected.</summary>
        private static T Buy<T>(GameController game, SavableObjectType type) where T : USAUnit
        {
            OrdersPlay.SelectAtBase(game.USABase.CustomName);
            Run("press Build" + type);
            return (T)game.SelectedObject;
        }

        /// <summary>The tiles the current order may target, as the action overlay marks them, nearest by path first.</summary>
        private static List<MapTile> Marked(Unit unit)
        {
            return PlayableTiles().Where(t => Has(t, OverlayType.MoveRange) && Map.GetPath(unit, t.Position, false) != null)
                .OrderBy(t => Map.GetPath(unit, t.Position, false).Count).ToList();
        }

        /// <summary>Whether the unit reaches the tile this turn: it may take a last step while any moves are left.</summary>
        private static bool ReachableNow(USAUnit unit, MapTile tile)
        {
            var path = Map.GetPath(unit, tile.Position, false);
            int cost = 0;
            for (int i = 1; i < path.Count - 1; i++)
                cost += Map.GetMovementCost(unit, path[i - 1], path[i]);
            return cost < unit.MovesLeft;
        }

        /// <summary>Taps the tile and, if more than one thing there could be meant, picks this one from the list.</summary>
        private static void TapAndPick(MapTile tile, TileObject choice)
        {
            Tap(tile);
            if (GameUI.Instance.SelectionMenu.gameObject.activeSelf)
                Run("press " + choice.CustomName);
        }

        /// <summary>Selects a unit standing on a tile with others, as a tap and a pick from the list.</summary>
        private static void Select(Unit unit)
        {
            Run("rclick");
            TapAndPick(unit.ContainingTile, unit);
            Assert.Same(unit, GameController.Instance.SelectedObject);
        }

        // ---- Engineers ----

        [Fact]
        public void EngineersBuildBasesRoadsClearJungleRepairAndRefuel()
        {
            GameController game = NewGame.StartAtBase(seed: 5);
            MapTile baseTile = game.USABase.ContainingTile;

            // A firebase, free, on the nearest tile the rules allow.
            USAEngineer first = game.PlayerUnits.OfType<USAEngineer>().Single();
            OrdersPlay.SelectAtBase(first.CustomName);
            Run("key B");
            List<MapTile> allowed = Marked(first);
            Assert.All(allowed, t => Assert.True(t.ContainedBuilding == null && !Has(t, OverlayType.River) && !Has(t, OverlayType.Jungle)
                && t.Rocks == null && t.Rice == null));
            Assert.All(allowed, t => Assert.All(game.Villages, v => Assert.True(OrdersPlay.Distance(t, v.ContainingTile) >= 4)));
            MapTile fireTile = allowed.First();
            int steps = Map.GetPath(first, fireTile.Position, false).Count - 1;
            int money = game.Money;
            Tap(fireTile);
            OrdersPlay.Settle();
            Assert.Same(fireTile, game.FireBase.ContainingTile);
            Assert.Same(fireTile, first.ContainingTile);
            Assert.Equal(money - game.UnitMovementCost * steps, game.Money);
            Assert.True(first.HasActed);
            Assert.Equal(0, first.MovesLeft);

            // A forward base; only one firebase may stand, so B is no longer offered.
            USAEngineer second = Buy<USAEngineer>(game, SavableObjectType.Engineer);
            Assert.Equal(PopupOptions.None, GameUI.Instance.CurrentTools & PopupOptions.ConstructFireBase);
            Run("key F");
            MapTile forwardTile = Marked(second).First();
            steps = Map.GetPath(second, forwardTile.Position, false).Count - 1;
            money = game.Money;
            Tap(forwardTile);
            OrdersPlay.Settle();
            Assert.IsType<USAForwardBase>(forwardTile.ContainedBuilding);
            Assert.Contains(forwardTile.ContainedBuilding, game.ForwardBases);
            Assert.Equal(money - game.EngineerForwardBaseCost - game.UnitMovementCost * steps, game.Money);

            // A road on a tile next to a building or a road.
            USAEngineer third = Buy<USAEngineer>(game, SavableObjectType.Engineer);
            Run("key R");
            MapTile roadTile = Marked(third).First();
            Assert.False(Has(roadTile, OverlayType.Road));
            steps = Map.GetPath(third, roadTile.Position, false).Count - 1;
            money = game.Money;
            Tap(roadTile);
            OrdersPlay.Settle();
            Assert.True(Has(roadTile, OverlayType.Road));
            Assert.Equal(money - game.EngineerBuildRoadCost - game.UnitMovementCost * steps, game.Money);

            // Jungle cleared.
            USAEngineer fourth = Buy<USAEngineer>(game, SavableObjectType.Engineer);
            Run("key J");
            MapTile jungleTile = Marked(fourth).First(t => ReachableNow(fourth, t));
            Assert.True(Has(jungleTile, OverlayType.Jungle));
            steps = Map.GetPath(fourth, jungleTile.Position, false).Count - 1;
            money = game.Money;
            Tap(jungleTile);
            OrdersPlay.Settle();
            Assert.Same(jungleTile, fourth.ContainingTile);
            Assert.False(Has(jungleTile, OverlayType.Jungle));
            Assert.Equal(money - game.EngineerClearJungleCost - game.UnitMovementCost * steps, game.Money);

            // Armour steps off the base and loses a fight: wounded, and a turn in the field uses a supply.
            USAUnit armour = Buy<USAUnit>(game, SavableObjectType.Armour);
            MapTile field = baseTile.Position.GetNeighbors().Select(OrdersPlay.Tile).First(t => OrdersPlay.IsClear(t)
                && t.Position.GetNeighbors().Any(n => Map.IsPointOnPlayableMap(n) && OrdersPlay.IsClear(OrdersPlay.Tile(n)) && OrdersPlay.Distance(OrdersPlay.Tile(n), baseTile) == 2));
            Tap(field);
            OrdersPlay.Settle();
            MapTile enemyTile = field.Position.GetNeighbors().Select(OrdersPlay.Tile).First(t => OrdersPlay.IsClear(t) && OrdersPlay.Distance(t, baseTile) == 2);
            EnemyUnit nva = OrdersPlay.SpawnSeenEnemy(SavableObjectType.NVAInfantry, enemyTile);
            OrdersPlay.NextRoll(false, armour.GetCombatChance(nva, false, false));
            Tap(enemyTile);
            OrdersPlay.Settle();
            Assert.Same(field, armour.ContainingTile);
            Assert.Equal(armour.MaxHealth - 1, armour.Health);
            Run("key Space");  // no more attacks this turn
            OrdersPlay.EndTurn();
            Assert.Equal(armour.MaxSupply - 1, armour.Supply);

            // Next turn one engineer repairs it (H) and another refuels it (V), each from next to it.
            Select(first);
            Run("key H");
            money = game.Money;
            TapAndPick(field, armour);
            OrdersPlay.Settle();
            Assert.Equal(armour.MaxHealth, armour.Health);
            Assert.True(OrdersPlay.Distance(first.ContainingTile, field) <= 1);
            Assert.Equal(money - game.EngineerRepairCost - game.UnitMovementCost * OrdersPlay.Distance(first.ContainingTile, fireTile), game.Money);

            // With no money left it goes next to the armour but cannot pay, and keeps its turn.
            Select(second);
            Run("key V");
            money = game.Money;
            game.SpendMoney(money);
            TapAndPick(field, armour);
            OrdersPlay.Settle();
            Assert.Equal(armour.MaxSupply - 1, armour.Supply);
            Assert.False(second.HasActed);
            game.AddMoney(money);
            Select(second);
            Run("key V");
            TapAndPick(field, armour);
            OrdersPlay.Settle();
            Assert.Equal(armour.MaxSupply, armour.Supply);
            Assert.Equal(money - game.EngineerResupplyCost - game.UnitMovementCost * OrdersPlay.Distance(second.ContainingTile, forwardTile), game.Money);
        }

        // ---- Transports ----

        [Fact]
        public void TransportsCarryUnitsAndSuppliesAndUnloadOnLandingAtABase()
        {
            GameController game = NewGame.StartAtBase(seed: 5);
            MapTile baseTile = game.USABase.ContainingTile;

            // The Huey picks up infantry at the base (the base lists who may board) and drops it in the field.
            USATransportHelicopter huey = game.PlayerUnits.OfType<USATransportHelicopter>().Single();
            USAUnit infantry = game.PlayerUnits.First(u => u.CustomName == "1st Infantry");
            OrdersPlay.SelectAtBase(huey.CustomName);
            Run("key L");
            Tap(baseTile);
            List<string> boarding = GameUI.Instance.SelectionMenu.ScrollList.GetComponentsInChildren<SelectionMenuItem>().Select(i => i.Subtitle.Text).ToList();
            Assert.Contains("1st Infantry", boarding);
            Assert.DoesNotContain(huey.CustomName, boarding);
            Run("press 1st Infantry");
            OrdersPlay.Settle();
            Assert.Same(infantry, huey.CarriedUnit);
            Assert.False(infantry.Active);
            Assert.DoesNotContain(infantry, baseTile.ContainedUnits);

            MapTile drop = PlayableTiles().First(t => OrdersPlay.Distance(t, baseTile) == 3 && OrdersPlay.IsClear(t));
            Run("key L");
            Tap(drop);
            OrdersPlay.Settle();
            Assert.Null(huey.CarriedUnit);
            Assert.True(infantry.Active);
            Assert.Same(drop, infantry.ContainingTile);
            Assert.Same(drop, huey.ContainingTile);
            Assert.Equal(0, huey.ActionsLeft);

            // A Chinook loads ammunition at the base (A) and discards it (X).
            USATransportHelicopter chinook = Buy<USATransportHelicopter>(game, SavableObjectType.Chinook);
            Run("key A");
            Tap(baseTile);
            OrdersPlay.Settle();
            Assert.True(chinook.CarryingAmmunition);
            Select(chinook);
            Run("key X");
            OrdersPlay.Settle();
            Assert.False(chinook.CarryingAmmunition);
            Assert.Equal(0, chinook.ActionsLeft);

            // An APC boards the rangers, drives out and back: landing on the base unloads them.
            USAAPC apc = Buy<USAAPC>(game, SavableObjectType.MechInfantry);
            USAUnit rangers = game.PlayerUnits.Single(u => u.SaveData.ObjectType == SavableObjectType.Ranger);
            Run("key L");
            TapAndPick(baseTile, rangers);
            OrdersPlay.Settle();
            Assert.Same(rangers, apc.CarriedUnit);
            MapTile outside = baseTile.Position.GetNeighbors().Select(OrdersPlay.Tile).First(OrdersPlay.IsClear);
            Tap(outside);
            OrdersPlay.Settle();
            Assert.Same(outside, apc.ContainingTile);
            Assert.Same(rangers, apc.CarriedUnit);
            Tap(baseTile);
            OrdersPlay.Settle();
            Assert.Null(apc.CarriedUnit);
            Assert.True(rangers.Active);
            Assert.Same(baseTile, rangers.ContainingTile);

            // Next turn the dropped infantry is short of supply: the Huey fetches some from the base (S).
            OrdersPlay.EndTurn();
            Assert.Equal(infantry.MaxSupply - 1, infantry.Supply);
            Select(huey);
            Run("key S");
            Tap(drop);
            OrdersPlay.Settle();
            Assert.Equal(infantry.MaxSupply, infantry.Supply);
            Assert.False(huey.CarryingSupplies);
            Assert.Same(drop, huey.ContainingTile);
            Assert.Equal(0, huey.ActionsLeft);
        }

        // ---- Training ARVN ----

        /// <summary>The purchasable unit whose kind may train ARVN.</summary>
        private static SavableObjectType Trainer(GameController game)
        {
            return game.Units.Select(unit => unit.UnitType).First(type => SavablePrefabManager.Instance.GetPrefab(type) is USAUnit prefab && prefab.CanTrain);
        }

        [Fact]
        public void TrainingAtAForwardBaseRaisesAnARVNUnitEveryTrainTimeUpToTheLimit()
        {
            GameController game = NewGame.StartAtBase(seed: 5);

            USAEngineer engineer = game.PlayerUnits.OfType<USAEngineer>().Single();
            OrdersPlay.SelectAtBase(engineer.CustomName);
            Run("key F");
            MapTile forwardTile = Marked(engineer).First(t => ReachableNow(engineer, t));
            Tap(forwardTile);
            OrdersPlay.Settle();
            USAForwardBase forward = (USAForwardBase)forwardTile.ContainedBuilding;

            // Three trainers walk to the base; training needs a turn begun there with full moves.
            SavableObjectType kind = Trainer(game);
            List<USAUnit> trainers = new List<USAUnit>();
            for (int i = 0; i < forward.TrainTime; i++)
            {
                USAUnit trainer = Buy<USAUnit>(game, kind);
                Assert.Equal(PopupOptions.Train, GameUI.Instance.CurrentTools & PopupOptions.Train);
                Run("key T");
                Assert.Equal("TRAIN ARVN\nSelect a forward base", OrdersPlay.Hint);
                Tap(forwardTile);
                OrdersPlay.Settle();
                Assert.Same(forwardTile, trainer.ContainingTile);
                trainers.Add(trainer);
            }
            OrdersPlay.EndTurn();
            Assert.Equal(0, forward.NumARVN);

            // Each turn the trainers' missions go on when the turn is ended: three turns of
            // training make a unit; a trainer whose turn raised one is ordered again (T).
            int arvn = game.PlayerUnits.Count(u => u.SaveData.ObjectType == SavableObjectType.ARVNUnit);
            for (int turn = 1; turn <= forward.TrainLimit; turn++)
            {
                foreach (USAUnit trainer in trainers.Where(t => t.CurrentMission == null))
                {
                    Select(trainer);
                    Run("key T");
                    Assert.Equal(0, trainer.MovesLeft);
                }
                OrdersPlay.EndTurn();
                Assert.Equal(turn, forward.NumARVN);
                Assert.Equal(arvn + turn, game.PlayerUnits.Count(u => u.SaveData.ObjectType == SavableObjectType.ARVNUnit));
                Assert.Same(forwardTile, game.PlayerUnits.Last().ContainingTile);
            }

            // At the limit the base trains no more.
            Assert.False(forward.CanTrain());
            OrdersPlay.EndTurn();
            Assert.Equal(forward.TrainLimit, forward.NumARVN);
            USAUnit idle = trainers.First();
            Select(idle);
            Run("key T");
            Tap(forwardTile);
            OrdersPlay.Settle();
            Assert.Equal(forward.TrainLimit, forward.NumARVN);
            Assert.Equal(idle.MovementRange * 3, idle.MovesLeft);
        }

        // ---- Ambush and minesweep ----

        [Fact]
        public void AmbushFiresOnAnEnemyMovingNextToItAndTheSweepClearsMinesWithinTwo()
        {
            GameController game = NewGame.StartAtBase(seed: 5);
            MapTile baseTile = game.USABase.ContainingTile;

            // Mines two and three tiles out; the engineer sweeps from the base.
            List<MapTile> two = PlayableTiles().Where(t => OrdersPlay.Distance(t, baseTile) == 2 && OrdersPlay.IsClear(t)).ToList();
            MapTile three = PlayableTiles().First(t => OrdersPlay.Distance(t, baseTile) == 3 && OrdersPlay.IsClear(t));
            EnemyUnit near = (EnemyUnit)game.SpawnUnit(SavableObjectType.Mine, two[0].Position);
            EnemyUnit far = (EnemyUnit)game.SpawnUnit(SavableObjectType.Mine, three.Position);
            Village village = game.GetNearestVillage(baseTile.Position);
            int hm = village.HeartsAndMinds;
            USAEngineer engineer = game.PlayerUnits.OfType<USAEngineer>().Single();
            OrdersPlay.SelectAtBase(engineer.CustomName);
            Run("key S");
            OrdersPlay.Settle();
            Assert.True(near == null);
            Assert.True(far != null && !far.Visible);
            Assert.InRange(village.HeartsAndMinds, hm + 5, hm + 10);
            Assert.True(engineer.HasActed);

            // Infantry digs in by the base; an enemy walks up to it in the enemy turn and is ambushed.
            OrdersPlay.SelectAtBase("2nd Infantry");
            USAUnit infantry = (USAUnit)game.SelectedObject;
            Run("press Ambush");
            Assert.True(infantry.Ambushing);
            Assert.Equal(0, infantry.MovesLeft);
            MapTile start = PlayableTiles().First(t => OrdersPlay.Distance(t, baseTile) == 3 && OrdersPlay.IsClear(t) && t != three);
            MapTile next = baseTile.Position.GetNeighbors().Select(OrdersPlay.Tile).First(t => OrdersPlay.IsClear(t) && OrdersPlay.Distance(t, start) == 2);
            EnemyUnit vc = (EnemyUnit)game.SpawnUnit(SavableObjectType.VCUnit, start.Position);
            vc.CurrentMission = new MoveMission(vc, next.Position, false);
            int kills = game.VietcongKills, casualties = game.USCasualties;
            OrdersPlay.EndTurn();
            Assert.True(vc == null);
            Assert.Equal(1, game.VietcongKills - kills + game.USCasualties - casualties);
            Assert.Same(baseTile, infantry.ContainingTile);

            // The rangers are flown next to a village: no ambush there.
            USATransportHelicopter huey = game.PlayerUnits.OfType<USATransportHelicopter>().Single();
            USAUnit rangers = game.PlayerUnits.Single(u => u.SaveData.ObjectType == SavableObjectType.Ranger);
            OrdersPlay.SelectAtBase(huey.CustomName);
            Run("key L");
            TapAndPick(baseTile, rangers);
            OrdersPlay.Settle();
            Run("key L");
            MapTile byVillage = Marked(huey).First(t => game.Villages.Any(v => OrdersPlay.Distance(t, v.ContainingTile) == 1));
            Tap(byVillage);
            OrdersPlay.Settle();
            // The flight stops if it spots an enemy on the way; the order then goes on (C).
            for (int tries = 0; tries < 3 && huey.CarriedUnit != null; tries++)
            {
                Select(huey);
                Run("key C");
                OrdersPlay.Settle();
            }
            Assert.Same(byVillage, rangers.ContainingTile);
            Select(rangers);
            Run("press Ambush");
            Assert.False(rangers.Ambushing);
            Assert.Equal("Cannot ambush adjacent to villages", OrdersPlay.Hint);
        }
    }
}
