using System.Collections.Generic;
using System.Linq;
using Gamelogic.Grids;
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
    /// What the orders tests share: the map's tiles, taps on them, and runs of frames until the
    /// game waits for the player again.
    /// </summary>
    public static class OrdersPlay
    {
        public static MapTile Tile(PointyHexPoint point) => GameTest.Map.Grid[point];

        /// <summary>Open ground: no road, river, jungle, rice, rocks, building, unit or mine.</summary>
        public static bool IsClear(MapTile tile) => !GameTest.Has(tile, OverlayType.Road) && !GameTest.Has(tile, OverlayType.River) && !GameTest.Has(tile, OverlayType.Jungle)
            && tile.Rice == null && tile.Rocks == null && tile.ContainedBuilding == null && tile.ContainedUnits.Count == 0 && tile.ContainedHelicopters.Count == 0
            && tile.ContainedMine == null;

        public static int Distance(MapTile a, MapTile b) => a.Position.DistanceFrom(b.Position);

        /// <summary>Taps the main base and picks this object from the list of what stands there.</summary>
        public static void SelectAtBase(string name)
        {
            Driver.Execute("rclick");
            Driver.Execute("tap USABase(Clone)");
            Driver.Execute("press " + name);
        }

        /// <summary>
        /// Runs frames until the game waits for the player (or has ended) and every unit is idle
        /// again (a fight or a mission holds still for longer than the host's idle check waits).
        /// </summary>
        public static void Settle()
        {
            GameController game = GameController.Instance;
            for (int frame = 0; frame < 3000; frame++)
            {
                bool idle = (game.State == GameState.WaitingForPlayer || game.State == GameState.EndGame)
                    && game.PlayerUnits.All(u => u.State == UnitState.Idle) && game.EnemyUnits.All(u => u.State == UnitState.Idle);
                if (idle)
                    break;
                Engine.Step();
            }
            Driver.RunUntilIdle();
        }

        /// <summary>
        /// Ends the turn as the button does: a first press runs the units' pending missions,
        /// a warning asks for another; then the enemy plays, and the CIA map of the new turn, if
        /// it opened, is closed. Stops early if the game ends.
        /// </summary>
        public static void EndTurn()
        {
            GameController game = GameController.Instance;
            int turn = game.TurnNumber;
            int presses = 0;
            for (int frame = 0; frame < 6000 && game.State != GameState.EndGame
                && (game.TurnNumber == turn || game.State != GameState.WaitingForPlayer); frame++)
            {
                if (game.TurnNumber == turn && game.State == GameState.WaitingForPlayer && presses < 6)
                {
                    presses++;
                    Driver.Execute("press EndTurnButton");
                }
                else
                    Engine.Step();
            }
            Settle();
            CloseMap();
        }

        /// <summary>Closes the CIA map (M) if it is open.</summary>
        public static void CloseMap()
        {
            if (GameUI.Instance.CIAMapMode)
                Driver.Execute("key M");
        }

        /// <summary>
        /// Seeds the engine's generator so that a fight started by the next action comes out as
        /// a win or a loss for the attacker: its roll (Random.value against the chance) may come
        /// after a few other draws (a sound picks its clip by one), so the first dozen values
        /// all fall on the same side of the chance.
        /// </summary>
        public static void NextRoll(bool win, float chance)
        {
            for (int seed = 1; ; seed++)
            {
                Random.seed = seed;
                bool all = true;
                for (int draw = 0; draw < 12 && all; draw++)
                    all = (Random.value < chance) == win;
                if (all)
                {
                    Random.seed = seed;
                    return;
                }
            }
        }

        /// <summary>Spawns an enemy through the game's own spawning, seen by the player.</summary>
        public static EnemyUnit SpawnSeenEnemy(SavableObjectType type, MapTile tile)
        {
            EnemyUnit enemy = (EnemyUnit)GameController.Instance.SpawnUnit(type, tile.Position);
            enemy.OnDetect(false);
            Driver.RunUntilIdle();
            return enemy;
        }

        public static string Hint => GameUI.Instance.HintPanel.gameObject.activeSelf ? GameUI.Instance.HintLabel.Text : null;
    }

    public class OrdersTests : GameTest
    {
        // ---- Move ----

        [Fact]
        public void MoveWalksThePathWithinTheMovesAndTheRestGoesOnNextTurn()
        {
            GameController game = NewGame.StartAtBase(seed: 5);
            OrdersPlay.SelectAtBase("2nd Infantry");
            USAUnit unit = (USAUnit)game.SelectedObject;
            MapTile start = unit.ContainingTile;

            // Four clear steps (3 moves each) away: the 6 moves of a turn reach the second step.
            MapTile target = PlayableTiles().First(t => OrdersPlay.Distance(t, start) == 4 && Map.GetPath(unit, t.Position, false)?.Count == 5
                && Map.GetPath(unit, t.Position, false).Skip(1).All(p => OrdersPlay.IsClear(OrdersPlay.Tile(p))));
            PointList<PointyHexPoint> path = Map.GetPath(unit, target.Position, false);
            MapTile stop = OrdersPlay.Tile(path[2]);
            // A hidden enemy two tiles from that step, out of every unit's sight from the base.
            MapTile hidden = PlayableTiles().First(t => OrdersPlay.Distance(t, stop) == 2 && OrdersPlay.Distance(t, OrdersPlay.Tile(path[1])) > 2
                && OrdersPlay.Distance(t, start) > 3 && t.ContainedBuilding == null && !path.Contains(t.Position));
            EnemyUnit enemy = (EnemyUnit)game.SpawnUnit(SavableObjectType.VCUnit, hidden.Position);
            Assert.False(enemy.Visible);
            Assert.True(Has(hidden, OverlayType.Fog));
            int money = game.Money;

            Tap(target);
            OrdersPlay.Settle();

            Assert.Same(stop, unit.ContainingTile);
            Assert.Equal(0, unit.MovesLeft);
            Assert.Equal(money - 2 * game.UnitMovementCost, game.Money);
            Assert.True(enemy.Visible);
            Assert.False(Has(hidden, OverlayType.Fog));
            Assert.NotNull(unit.CurrentMission);

            // Next turn the unit, tapped, offers to continue; C walks the rest of the way.
            OrdersPlay.EndTurn();
            Tap(stop);
            Assert.Same(unit, game.SelectedObject);
            Assert.Equal(PopupOptions.ResumeMission, GameUI.Instance.CurrentTools & PopupOptions.ResumeMission);
            Run("key C");
            OrdersPlay.Settle();
            Assert.Same(target, unit.ContainingTile);
            Assert.Null(unit.CurrentMission);
        }

        // ---- Fight ----

        [Fact]
        public void MovingIntoAKnownEnemyFightsItByTheCombatChance()
        {
            GameController game = NewGame.StartAtBase(seed: 5);
            MapTile baseTile = game.USABase.ContainingTile;
            List<MapTile> around = baseTile.Position.GetNeighbors().Select(OrdersPlay.Tile).Where(OrdersPlay.IsClear).ToList();

            // A win: the enemy dies, pays its bonus, raises the nearest village and counts a kill.
            EnemyUnit vc = OrdersPlay.SpawnSeenEnemy(SavableObjectType.VCUnit, around[0]);
            Village village = game.GetNearestVillage(around[0].Position);
            int hm = village.HeartsAndMinds;
            int money = game.Money;
            OrdersPlay.SelectAtBase("1st Infantry");
            USAUnit first = (USAUnit)game.SelectedObject;
            OrdersPlay.NextRoll(true, first.GetCombatChance(vc, false, false));
            Tap(around[0]);
            OrdersPlay.Settle();
            Assert.True(vc == null);
            Assert.Equal(money + game.EnemyUnitCashBonus - game.UnitMovementCost, game.Money);
            Assert.InRange(village.HeartsAndMinds, hm + 5, hm + 10);
            Assert.Equal(1, game.VietcongKills);
            Assert.Same(around[0], first.ContainingTile);

            // Two losses against an enemy that holds its ground: a casualty, then the unit is lost.
            EnemyUnit nva = OrdersPlay.SpawnSeenEnemy(SavableObjectType.NVAInfantry, around[1]);
            OrdersPlay.SelectAtBase("2nd Infantry");
            USAUnit second = (USAUnit)game.SelectedObject;
            OrdersPlay.NextRoll(false, second.GetCombatChance(nva, false, false));
            Tap(around[1]);
            OrdersPlay.Settle();
            Assert.Equal(1, second.Health);
            Assert.Equal(1, game.USCasualties);
            Assert.Same(baseTile, second.ContainingTile);

            village = game.GetNearestVillage(baseTile.Position);
            hm = village.HeartsAndMinds;
            money = game.Money;
            Assert.Same(second, game.SelectedObject);
            OrdersPlay.NextRoll(false, second.GetCombatChance(nva, false, false));
            Tap(around[1]);
            OrdersPlay.Settle();
            Assert.True(second == null);
            Assert.DoesNotContain(second, game.PlayerUnits);
            Assert.Equal(2, game.USCasualties);
            Assert.Equal(money - second.UnitLossPenalty, game.Money);
            Assert.True(village.HeartsAndMinds <= hm - 5);
            Assert.True(nva != null);
        }

        [Fact]
        public void ArtilleryAttackFiresAtAnEnemyInRangeAndSpendsSupply()
        {
            GameController game = NewGame.StartAtBase(seed: 5);
            MapTile baseTile = game.USABase.ContainingTile;
            OrdersPlay.SelectAtBase(game.USABase.CustomName);
            Run("press BuildArtillery");
            USAUnit artillery = (USAUnit)game.SelectedObject;
            Assert.Equal(SavableObjectType.Artillery, artillery.SaveData.ObjectType);

            MapTile far = PlayableTiles().First(t => OrdersPlay.Distance(t, baseTile) == artillery.CombatRange + 1 && OrdersPlay.IsClear(t));
            MapTile near = PlayableTiles().First(t => OrdersPlay.Distance(t, baseTile) == 3 && OrdersPlay.IsClear(t));
            EnemyUnit outOfRange = OrdersPlay.SpawnSeenEnemy(SavableObjectType.VCUnit, far);
            EnemyUnit vc = OrdersPlay.SpawnSeenEnemy(SavableObjectType.VCUnit, near);
            int money = game.Money;

            Run("key A");
            Assert.Equal(PopupOptions.Attack, GameUI.Instance.State);
            Assert.True(Has(near, OverlayType.AttackRange));
            Assert.False(Has(far, OverlayType.AttackRange));
            Tap(far);
            Assert.Equal(artillery.MaxSupply, artillery.Supply);
            Assert.True(outOfRange != null && outOfRange.State == UnitState.Idle);

            Run("key A");
            OrdersPlay.NextRoll(true, artillery.GetCombatChance(vc, true, false));
            Tap(near);
            OrdersPlay.Settle();
            Assert.True(vc == null);
            Assert.Equal(artillery.MaxSupply - 1, artillery.Supply);
            Assert.Equal(money + game.EnemyUnitCashBonus, game.Money);
            Assert.Equal(1, game.VietcongKills);
            Assert.Same(baseTile, artillery.ContainingTile);
            Assert.True(artillery.HasAttacked);
        }

        // ---- Buy a unit ----

        [Fact]
        public void TheBaseBuildMenuSellsUnitsAtPricesThatRiseByTheirInflation()
        {
            GameController game = NewGame.StartAtBase(seed: 5);
            MapTile baseTile = game.USABase.ContainingTile;
            OrdersPlay.SelectAtBase(game.USABase.CustomName);
            BuildMenu menu = GameUI.Instance.BuildMenu;
            Assert.True(menu.gameObject.activeSelf);
            for (int i = 0; i < game.Units.Length; i++)
                Assert.Equal("\u00A0 " + game.Units[i].Cost.ToString("# ###").Trim(), menu.BuildButtons[i].PriceLabel.Text);

            UnitPurchaseInfo armour = game.Units.Single(u => u.UnitType == SavableObjectType.Armour);
            int units = game.PlayerUnits.Count;
            Run("press BuildArmour");
            Assert.False(menu.gameObject.activeSelf);
            Assert.Equal(12500 - armour.Cost, game.Money);
            Assert.Equal(units + 1, game.PlayerUnits.Count);
            USAUnit bought = game.PlayerUnits.Last();
            Assert.Equal(SavableObjectType.Armour, bought.SaveData.ObjectType);
            Assert.Same(baseTile, bought.ContainingTile);
            Assert.Same(bought, game.SelectedObject);

            OrdersPlay.SelectAtBase(game.USABase.CustomName);
            int index = System.Array.IndexOf(game.Units, armour);
            Assert.Equal("\u00A0 " + (armour.Cost + armour.CostInflation).ToString("# ###"), menu.BuildButtons[index].PriceLabel.Text);
            Run("press BuildArmour");
            Assert.Equal(12500 - 2 * armour.Cost - armour.CostInflation, game.Money);
        }

        [Fact]
        public void WithoutTheMoneyPurchasesAndAirOrdersAreRefusedWithTheHint()
        {
            GameSettings settings = NewGame.Normal();
            settings.StartingMoney = 400;
            GameController game = NewGame.StartAtBase(settings, 5);
            int units = game.PlayerUnits.Count;

            OrdersPlay.SelectAtBase(game.USABase.CustomName);
            Run("press BuildInfantry");
            Assert.Equal(400, game.Money);
            Assert.Equal(units, game.PlayerUnits.Count);
            Assert.Equal("Insufficient political support", OrdersPlay.Hint);

            Run("key Escape");
            Assert.Null(OrdersPlay.Hint);
            Assert.False(GameUI.Instance.AirStrikeButton.controlIsEnabled);
            Assert.False(GameUI.Instance.AirSupplyButton.controlIsEnabled);
            Run("key Alpha1");
            Assert.Equal("Insufficient political support", OrdersPlay.Hint);
            Run("key Alpha2");
            Assert.Null(game.SelectedObject);
            Assert.Equal(400, game.Money);
        }

        // ---- Air strike and air supply ----

        [Fact]
        public void AirStrikeEngagesEveryUnitOnTheTileAndAirSupplyRefillsAUnit()
        {
            GameController game = NewGame.StartAtBase(seed: 5);
            MapTile baseTile = game.USABase.ContainingTile;
            MapTile target = PlayableTiles().First(t => OrdersPlay.Distance(t, baseTile) == 2 && OrdersPlay.IsClear(t));
            EnemyUnit a = OrdersPlay.SpawnSeenEnemy(SavableObjectType.VCUnit, target);
            EnemyUnit b = OrdersPlay.SpawnSeenEnemy(SavableObjectType.VCUnit, target);
            int money = game.Money;

            Run("press AirStrikeButton");
            Assert.Equal("AIR STRIKE ($500)\nSelect any tile", OrdersPlay.Hint);
            Tap(baseTile);  // no visible enemy there: nothing happens
            Assert.Equal(money, game.Money);
            Tap(target);
            OrdersPlay.Settle();
            Assert.True(a == null && b == null);
            Assert.Equal(money - game.AirstrikeCost + 2 * game.EnemyUnitCashBonus, game.Money);
            Assert.Equal(game.AirStrikeMaxCooldown[0], game.AirStrikeCountdown);
            Assert.False(GameUI.Instance.AirStrikeButton.controlIsEnabled);
            Assert.Equal(game.AirStrikeMaxCooldown[0].ToString(), GameUI.Instance.AirStrikeCountdown.Text);

            // An infantry unit spends a turn off the base and uses a supply.
            OrdersPlay.SelectAtBase("1st Infantry");
            USAUnit infantry = (USAUnit)game.SelectedObject;
            MapTile field = baseTile.Position.GetNeighbors().Select(OrdersPlay.Tile).First(OrdersPlay.IsClear);
            Tap(field);
            OrdersPlay.Settle();
            OrdersPlay.EndTurn();
            Assert.Equal(infantry.MaxSupply - 1, infantry.Supply);
            Assert.Equal(game.AirStrikeMaxCooldown[0] - 1, game.AirStrikeCountdown);
            Run("key Alpha1");
            Assert.Null(game.SelectedObject);

            money = game.Money;
            Run("key Alpha2");
            Tap(baseTile.Position.GetNeighbors().Select(OrdersPlay.Tile).First(t => t != field && OrdersPlay.IsClear(t)));  // nobody to supply
            Assert.Equal(money, game.Money);
            Tap(field);
            Assert.Equal(infantry.MaxSupply, infantry.Supply);
            Assert.Equal(money - game.AirResupplyCost, game.Money);
            Assert.Equal(game.AirSupplyMaxCooldown, game.AirSupplyCountdown);
            Assert.False(GameUI.Instance.AirSupplyButton.controlIsEnabled);
        }

        // ---- Skip ----

        [Fact]
        public void SkipPassesTheUnitsTurnAndSelectsTheNextOne()
        {
            GameController game = NewGame.StartAtBase(seed: 5);
            OrdersPlay.SelectAtBase("1st Infantry");
            USAUnit first = (USAUnit)game.SelectedObject;
            Run("key Space");
            Assert.True(first.SkippedTurn);
            Assert.NotSame(first, game.SelectedObject);
            USAUnit next = (USAUnit)game.SelectedObject;
            Assert.False(next.SkippedTurn);

            Run("press PassTurnButton");
            Assert.True(next.SkippedTurn);
            // Cycling no longer stops at skipped units.
            for (int i = 0; i < game.PlayerUnits.Count; i++)
            {
                Run("key PageDown");
                Assert.NotSame(first, game.SelectedObject);
                Assert.NotSame(next, game.SelectedObject);
            }
        }
    }
}
