using System.Collections.Generic;
using System.Linq;
using Gamelogic.Grids;
using Vietnam.GameSystems;
using Vietnam.Terrain;
using Vietnam.UI;
using Vietnam.Units;
using VietnamHost;
using Xunit;

namespace Vietnam.Tests
{
    /// <summary>
    /// The rules the orders rest on: what a step costs by terrain, unit class and weather, the
    /// odds of a fight, and which orders each kind of unit offers.
    /// </summary>
    public class RulesTests : GameTest
    {
        /// <summary>A step onto a tile of this kind, from a neighbour off the road.</summary>
        private static (PointyHexPoint From, PointyHexPoint To) StepOnto(System.Func<MapTile, bool> kind)
        {
            MapTile to = PlayableTiles().First(t => kind(t) && !Has(t, OverlayType.Road)
                && t.Position.GetNeighbors().Any(n => Map.IsPointOnPlayableMap(n) && !Has(OrdersPlay.Tile(n), OverlayType.Road)));
            PointyHexPoint from = to.Position.GetNeighbors().First(n => Map.IsPointOnPlayableMap(n) && !Has(OrdersPlay.Tile(n), OverlayType.Road));
            return (from, to.Position);
        }

        /// <summary>Costs of a step onto clear ground, jungle and river, and along a road, for this unit.</summary>
        private static int[] Costs(USAUnit unit)
        {
            var clear = StepOnto(t => !Has(t, OverlayType.Jungle) && !Has(t, OverlayType.River));
            var jungle = StepOnto(t => Has(t, OverlayType.Jungle) && !Has(t, OverlayType.River));
            var river = StepOnto(t => Has(t, OverlayType.River));
            MapTile roadEnd = PlayableTiles().First(t => Has(t, OverlayType.Road)
                && t.Position.GetNeighbors().Any(n => Map.IsPointOnPlayableMap(n) && Has(OrdersPlay.Tile(n), OverlayType.Road)));
            PointyHexPoint roadStart = roadEnd.Position.GetNeighbors().First(n => Map.IsPointOnPlayableMap(n) && Has(OrdersPlay.Tile(n), OverlayType.Road));
            return new[]
            {
                Map.GetMovementCost(unit, clear.From, clear.To), Map.GetMovementCost(unit, jungle.From, jungle.To),
                Map.GetMovementCost(unit, river.From, river.To), Map.GetMovementCost(unit, roadStart, roadEnd.Position),
            };
        }

        [Fact]
        public void StepsCostByTerrainAndUnitClassAndRainMakesThemDearerAndGroundsTheAirStrike()
        {
            GameSettings settings = NewGame.Normal();
            settings.Weather = GameSettings.WeatherSettings.Typhoon;
            GameController game = NewGame.StartAtBase(settings, 1);
            USAUnit infantry = game.PlayerUnits.First(u => u.SaveData.ObjectType == SavableObjectType.Infantry);
            USAUnit engineer = game.PlayerUnits.First(u => u.SaveData.ObjectType == SavableObjectType.Engineer);
            USAUnit huey = game.PlayerUnits.First(u => u.SaveData.ObjectType == SavableObjectType.Huey);

            // Clear, jungle, river, road to road.
            Assert.Equal(new[] { 3, 5, 6, 2 }, Costs(infantry));
            Assert.Equal(new[] { 3, 6, 6, 2 }, Costs(engineer));
            Assert.Equal(new[] { 3, 3, 3, 3 }, Costs(huey));
            Assert.True(GameUI.Instance.AirStrikeButton.controlIsEnabled);

            // The first turn is always dry; a typhoon season brings rain within a few turns.
            while (RainController.Instance.GetWeatherForTurn(game.TurnNumber) != WeatherType.Raining && game.TurnNumber < 10)
                OrdersPlay.EndTurn();
            Assert.Equal(WeatherType.Raining, RainController.Instance.GetWeatherForTurn(game.TurnNumber));
            Assert.Equal(new[] { 4, 8, 8, 2 }, Costs(infantry));
            Assert.Equal(new[] { 5, 10, 10, 2 }, Costs(engineer));
            Assert.Equal(new[] { 4, 4, 4, 4 }, Costs(huey));

            // No air strike from the button while it rains; air supply is not grounded.
            Assert.False(GameUI.Instance.AirStrikeButton.controlIsEnabled);
            Run("press AirStrikeButton");
            Assert.Null(game.SelectedObject);
            Run("key Alpha1");
            Assert.Null(game.SelectedObject);
            Assert.True(GameUI.Instance.AirSupplyButton.controlIsEnabled);
        }

        [Fact]
        public void TheMoveRangeReachesEachTileByItsCheapestRoute()
        {
            GameController game = NewGame.StartAtBase(seed: 5);
            // From this jungle tile armour (9 moves) reaches the road tile two rows south for all its
            // moves through the jungle, but for 8 by the open tile and the road, so it may go one step on.
            PointyHexPoint start = new PointyHexPoint(-5, 13), jungle = new PointyHexPoint(-5, 14), road = new PointyHexPoint(-5, 15);
            USAUnit armour = (USAUnit)game.SpawnUnit(SavableObjectType.Armour, start);
            Assert.Equal(armour.MovesLeft, Map.GetMovementCost(armour, start, jungle) + Map.GetMovementCost(armour, jungle, road));
            Assert.Equal(4, Map.GetPath(armour, road, false).Count);
            game.SelectObject(armour);
            Assert.True(Has(Map.Grid[new PointyHexPoint(-5, 16)], OverlayType.MoveRange));
        }

        [Fact]
        public void TheOddsOfAFightWeighTerrainGarrisonSpottingAndIndirectFire()
        {
            GameController game = NewGame.StartAtBase(seed: 5);
            MapTile baseTile = game.USABase.ContainingTile;
            USAUnit infantry = game.PlayerUnits.First(u => u.CustomName == "1st Infantry");
            USAUnit rangers = game.PlayerUnits.Single(u => u.SaveData.ObjectType == SavableObjectType.Ranger);
            Assert.True(rangers.SpottingBonus);
            int strength = infantry.CombatStrength;

            // Out of the rangers' sight, the defender's terrain multiplies its strength (3 for the
            // Viet Cong): the first of road, river, rice, rocks, jungle that the tile has.
            bool Far(MapTile t) => OrdersPlay.Distance(t, baseTile) > rangers.GetDetectionRange(null) && t.ContainedBuilding == null && t.ContainedUnits.Count == 0;
            var terrains = new List<(System.Func<MapTile, bool> Kind, float Multiplier)>
            {
                (t => Has(t, OverlayType.Road), game.RoadTerrainBonus),
                (t => !Has(t, OverlayType.Road) && Has(t, OverlayType.River), game.RiverTerrainBonus),
                (t => !Has(t, OverlayType.Road) && !Has(t, OverlayType.River) && t.Rice != null, game.RiceTerrainBonus),
                (t => !Has(t, OverlayType.Road) && !Has(t, OverlayType.River) && t.Rice == null && t.Rocks != null, game.RocksTerrainBonus),
                (t => !Has(t, OverlayType.Road) && !Has(t, OverlayType.River) && t.Rice == null && t.Rocks == null && Has(t, OverlayType.Jungle), game.JungleTerrainBonus),
                (t => OrdersPlay.IsClear(t), game.ClearTerrainBonus),
            };
            int weighed = 0;
            foreach (var (kind, multiplier) in terrains)
            {
                MapTile tile = PlayableTiles().FirstOrDefault(t => Far(t) && kind(t));
                if (tile == null)
                    continue;
                weighed++;
                EnemyUnit vc = (EnemyUnit)game.SpawnUnit(SavableObjectType.VCUnit, tile.Position);
                float chance = infantry.GetCombatChance(vc, false, false, out CombatModifiers modifiers);
                Assert.Equal(strength / (3 * multiplier + strength), chance, 4);
                Assert.Equal(multiplier > 1 ? CombatModifiers.TerrainMinus : multiplier < 1 ? CombatModifiers.TerrainPlus : CombatModifiers.None, modifiers);
            }
            Assert.True(weighed >= 4);

            // Within the rangers' sight they spot for the attacker: a point more.
            MapTile seen = PlayableTiles().First(t => OrdersPlay.Distance(t, baseTile) == 2 && OrdersPlay.IsClear(t));
            EnemyUnit spotted = OrdersPlay.SpawnSeenEnemy(SavableObjectType.VCUnit, seen);
            Assert.Equal((strength + 1f) / (3 + strength + 1f), infantry.GetCombatChance(spotted, false, false, out CombatModifiers spotting), 4);
            Assert.Equal(CombatModifiers.Spotting, spotting);
            AirStrike strike = Find("Airstrike").GetComponent<AirStrike>();
            Assert.Equal((strike.Strength + 1f) / (3 + strike.Strength + 1f), strike.GetCombatChance(spotted, false, false), 4);
            // ... but not for themselves.
            Assert.Equal((float)rangers.CombatStrength / (3 + rangers.CombatStrength), rangers.GetCombatChance(spotted, false, false), 4);

            // Units in a base add its garrison bonus when attacked; helicopters never get one.
            Assert.Equal(3f / (strength + game.USABase.GarrisonBonus + 3), spotted.GetCombatChance(infantry, false, false, out CombatModifiers garrison), 4);
            Assert.Equal(CombatModifiers.TerrainMinus, garrison);
            USAUnit huey = game.PlayerUnits.Single(u => u.SaveData.ObjectType == SavableObjectType.Huey);
            Assert.Equal(3f / (huey.CombatStrength + 3), spotted.GetCombatChance(huey, false, false), 4);

            // Artillery fires indirectly at a reduced strength.
            OrdersPlay.SelectAtBase(game.USABase.CustomName);
            Run("press BuildArtillery");
            USAUnit artillery = (USAUnit)game.SelectedObject;
            float indirect = artillery.CombatStrength * artillery.IndirectFirePenalty + 1;
            Assert.Equal(indirect / (3 + indirect), artillery.GetCombatChance(spotted, true, false), 4);

            // The hover shows the odds of the attack that a tap would make.
            Run("key A");
            Driver.MoveTo(Driver.ScreenPointOf(seen.transform.position));
            Assert.Equal(((int)(100 * artillery.GetCombatChance(spotted, true, false))).ToString(), GameUI.Instance.HoverInfo.AttackChanceWidget.AttackChanceLabel.Text);

            // A dug-in unit fights at a quarter more strength.
            OrdersPlay.SelectAtBase("2nd Infantry");
            USAUnit ambusher = (USAUnit)game.SelectedObject;
            Run("press Ambush");
            Assert.Equal((int)((4 + ambusher.PromotionLevel) * 1.25f), ambusher.CombatStrength);
        }

        [Fact]
        public void EachKindOfUnitOffersTheOrdersItMayGive()
        {
            GameController game = NewGame.StartAtBase(seed: 5);
            MapTile baseTile = game.USABase.ContainingTile;
            PopupOptions ToolsOf(string name)
            {
                OrdersPlay.SelectAtBase(name);
                return GameUI.Instance.CurrentTools;
            }
            // The popup's buttons: Move is the state a selection starts in, not a button.
            const PopupOptions Fighter = PopupOptions.Attack;
            const PopupOptions Carrier = PopupOptions.Pickup | PopupOptions.Resupply | PopupOptions.ResupplyAmmunition;
            const PopupOptions Builder = PopupOptions.ConstructFireBase | PopupOptions.ConstructForwardBase | PopupOptions.ConstructRoad
                | PopupOptions.ClearJungle | PopupOptions.EngineerRepair | PopupOptions.EngineerResupply;

            USATransportHelicopter huey = game.PlayerUnits.OfType<USATransportHelicopter>().Single();
            USAEngineer engineer = game.PlayerUnits.OfType<USAEngineer>().Single();
            Assert.Equal(Fighter | PopupOptions.Ambush, ToolsOf("1st Infantry"));
            Assert.Equal(Fighter | Builder | PopupOptions.Minesweep, ToolsOf(engineer.CustomName));
            Assert.Equal(Fighter | Carrier, ToolsOf(huey.CustomName));

            OrdersPlay.SelectAtBase(game.USABase.CustomName);
            Assert.True(GameUI.Instance.BuildMenu.gameObject.activeSelf);
            Run("press BuildChinook");
            Assert.Equal(Carrier, GameUI.Instance.CurrentTools);
            Assert.Equal(PopupOptions.Move, GameUI.Instance.State);
            OrdersPlay.SelectAtBase(game.USABase.CustomName);
            Run("press BuildArmour");
            USAUnit armour = (USAUnit)game.SelectedObject;
            Assert.Equal(Fighter, GameUI.Instance.CurrentTools);

            // Armour cannot be airlifted: the Huey's list at the base leaves it out.
            ToolsOf(huey.CustomName);
            Run("key L");
            Tap(baseTile);
            List<string> boarding = GameUI.Instance.SelectionMenu.ScrollList.GetComponentsInChildren<SelectionMenuItem>().Select(i => i.Subtitle.Text).ToList();
            Assert.Contains("1st Infantry", boarding);
            Assert.DoesNotContain(armour.CustomName, boarding);
            Run("key Escape");

            // Artillery only ever moves between bases: off the base it has nowhere to go.
            OrdersPlay.SelectAtBase(game.USABase.CustomName);
            Run("press BuildArtillery");
            Assert.Equal(Fighter, GameUI.Instance.CurrentTools);
            Assert.Equal(new[] { baseTile }, PlayableTiles().Where(t => Has(t, OverlayType.MoveRange)));

            // Once the engineer has built, its building orders are gone for the turn.
            ToolsOf(engineer.CustomName);
            Run("key R");
            Tap(PlayableTiles().First(t => Has(t, OverlayType.MoveRange) && OrdersPlay.Distance(t, baseTile) == 1));
            OrdersPlay.Settle();
            Assert.True(engineer.HasActed);
            Run("rclick");
            Tap(engineer.ContainingTile);
            Assert.Equal(PopupOptions.None, GameUI.Instance.CurrentTools & (Builder | PopupOptions.Minesweep));
        }
    }
}
