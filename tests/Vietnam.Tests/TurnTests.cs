using System.Collections.Generic;
using System.Linq;
using System.Reflection;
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
    /// The turn cycle (issue 12): ending the turn, upkeep, the enemy's turn, weather, intelligence,
    /// fog and detection, and the end of the game.
    /// </summary>
    public class TurnTests : GameTest
    {
        private static MapManager Map => MapManager.Instance;

        private static IEnumerable<MapTile> PlayableTiles()
        {
            for (int x = 0; x < Map.PlayableMapWidth; x++)
                for (int y = 0; y < Map.PlayableMapHeight; y++)
                    yield return Map.Grid[Map.RectToHexSpace(x, y)];
        }

        private static bool Has(MapTile tile, OverlayType overlay) => tile.Overlays[(int)overlay].OverlayActive;

        private static bool Clear(MapTile tile) => !Has(tile, OverlayType.Road) && !Has(tile, OverlayType.River)
            && !Has(tile, OverlayType.Jungle) && tile.Rice == null && tile.Rocks == null && tile.ContainedBuilding == null
            && tile.ContainedUnits.Count == 0 && tile.ContainedMine == null;

        /// <summary>A tile a unit may stand on: land with nothing on it.</summary>
        private static bool Open(MapTile tile) => !Has(tile, OverlayType.River) && tile.Rocks == null && tile.ContainedBuilding == null
            && tile.ContainedUnits.Count == 0 && tile.ContainedMine == null && Map.IsPointOnPlayableMap(tile.Position);

        private static void Tap(MapTile tile) => Driver.Click(Driver.ScreenPointOf(tile.transform.position), 0);

        private static string Hint() => GameUI.Instance.HintPanel.gameObject.activeSelf ? GameUI.Instance.HintLabel.Text : "";

        /// <summary>A new game with the CIA map closed and the view on the main base.</summary>
        private static GameController StartAtBase(GameSettings settings = null, int seed = 1)
        {
            GameController game = NewGame.Start(settings, seed);
            Run("key M");
            Run("key Home");
            return game;
        }

        /// <summary>Selects the next unit of this type (PageDown), as the player cycles through them.</summary>
        private static T Next<T>(GameController game, SavableObjectType type) where T : USAUnit
        {
            for (int i = 0; i < game.PlayerUnits.Count + 1; i++)
            {
                Run("key PageDown");
                if (game.SelectedObject is T unit && unit.SaveData.ObjectType == type)
                    return unit;
            }
            throw new Xunit.Sdk.XunitException("No " + type + " to select");
        }

        /// <summary>A clear tile this far from the unit that it reaches by clear steps only.</summary>
        private static MapTile ClearTileAt(Unit unit, int distance)
        {
            return PlayableTiles().First(t => Clear(t) && t.Position.DistanceFrom(unit.ContainingTile.Position) == distance
                && Map.GetPath(unit, t.Position, false)?.Count == distance + 1
                && Map.GetPath(unit, t.Position, false).Skip(1).All(p => Clear(Map.Grid[p])));
        }

        /// <summary>Ends the turn as the player does: Return, confirming the warning if one shows; the CIA map that opens is closed.</summary>
        private static void EndTurn(GameController game)
        {
            int turn = game.TurnNumber;
            Run("key Return");
            if (game.TurnNumber == turn && game.State == GameState.WaitingForPlayer)
                Run("key Return");
            if (GameUI.Instance.CIAMapMode)
                Run("key M");
        }

        // ---- 1. End turn ----

        [Fact]
        public void EndTurnWarnsOnceThenEndsAndFirstPlaysOnUnfinishedMissions()
        {
            GameController game = StartAtBase();
            USAUnit infantry = Next<USAUnit>(game, SavableObjectType.Infantry);
            MapTile far = ClearTileAt(infantry, 4);
            Tap(far);
            Assert.Equal(2, infantry.ContainingTile.Position.DistanceFrom(far.Position));
            Assert.NotNull(infantry.CurrentMission);

            Run("key Return");
            Assert.Equal(1, game.TurnNumber);
            Assert.Contains("Some units have not acted", Hint());
            Run("click GameUI.EndTurn");
            Assert.Equal(2, game.TurnNumber);
            Assert.True(GameUI.Instance.CIAMapMode);
            Run("key M");

            // The unit with the unfinished move is played on first; the turn does not end.
            Assert.Contains(infantry, game.MissionUnits);
            Run("key Return");
            Assert.Same(far, infantry.ContainingTile);
            Assert.Null(infantry.CurrentMission);
            Assert.Equal(2, game.TurnNumber);
            Assert.Equal(GameState.WaitingForPlayer, game.State);
        }

        // ---- 2. End of the player's turn ----

        [Fact]
        public void EndingTheTurnChargesUpkeepAndRecordsTheHeartsAndMinds()
        {
            GameController game = StartAtBase();
            USAUnit infantry = Next<USAUnit>(game, SavableObjectType.Infantry);
            MapTile field = ClearTileAt(infantry, 2);
            Tap(field);
            Assert.Same(field, infantry.ContainingTile);
            Assert.Equal(12500 - 2 * game.UnitMovementCost, game.Money);
            USAUnit ranger = game.PlayerUnits.First(u => u.SaveData.ObjectType == SavableObjectType.Ranger);

            EndTurn(game);

            // Out in the field a unit spends a supply; on the main base it is kept full.
            Assert.Equal(infantry.MaxSupply - 1, infantry.Supply);
            Assert.Equal(ranger.MaxSupply, ranger.Supply);
            Assert.Equal(new[] { 50f, 50f }, game.HistoricalHeartsAndMinds);
            Assert.Equal(0, game.NegativePPTurns);
        }

        private static void SetSupply(USAUnit unit, int supply) => ((USAUnitSavableData)unit.SaveData).Supply = supply;

        [Fact]
        public void UnitsOutOfSupplyAreWarnedOfAndDieWhileBasesHealForTheirCostWhenItCanBePaid()
        {
            GameController game = StartAtBase();
            USAUnit infantry = Next<USAUnit>(game, SavableObjectType.Infantry);
            Tap(ClearTileAt(infantry, 1));
            USAUnit ranger = Next<USAUnit>(game, SavableObjectType.Ranger);
            Tap(ClearTileAt(ranger, 1));
            USAUnit wounded = game.PlayerUnits.First(u => u.SaveData.ObjectType == SavableObjectType.Infantry && u != infantry);
            SetSupply(infantry, 0);
            SetSupply(ranger, 1);
            wounded.TakeHit();
            Village nearest = game.GetNearestVillage(infantry.ContainingTile.Position);
            int hm = nearest.HeartsAndMinds;
            int money = game.Money;

            Run("key Return");
            Assert.Contains("Some units will run out of supply", Hint());
            Assert.Equal(1, game.TurnNumber);
            Run("key Return");

            // The unit with no supply left dies; the one with a last supply lives on it.
            Assert.DoesNotContain(infantry, game.PlayerUnits);
            Assert.InRange(nearest.HeartsAndMinds, hm - 6, hm - 3);
            Assert.Contains(ranger, game.PlayerUnits);
            Assert.Equal(0, ranger.Supply);
            Assert.Equal(wounded.MaxHealth, wounded.Health);
            Assert.Equal(money - infantry.UnitLossPenalty - wounded.UnitRepairCost, game.Money);
            Run("key M");

            // In debt the base cannot heal, and the turn counts as a negative one; out of debt the count starts again.
            game.SpendMoney(game.Money + 1000);
            wounded.TakeHit();
            EndTurn(game);
            Assert.Equal(1, game.NegativePPTurns);
            Assert.Equal(1, wounded.Health);
            game.AddMoney(2000);
            EndTurn(game);
            Assert.Equal(0, game.NegativePPTurns);
            Assert.Equal(wounded.MaxHealth, wounded.Health);
        }

        // ---- 3. The enemy's turn ----

        [Fact]
        public void TheEnemyTurnSpawnsAndPlaysItsMissionsThenTheNextTurnStarts()
        {
            GameController game = StartAtBase();
            USAUnit infantry = Next<USAUnit>(game, SavableObjectType.Infantry);
            Tap(ClearTileAt(infantry, 2));
            Assert.Equal(0, infantry.MovesLeft);
            Run("key Alpha2");
            Tap(infantry.ContainingTile);
            Assert.Equal(1, game.AirSupplyCountdown);
            int logStart = Engine.LogLines.Count;

            Run("key Return");
            Run("key Return");

            List<string> log = Engine.LogLines.Skip(logStart).ToList();
            Assert.Contains(log, l => l.EndsWith("mission launched"));
            Assert.NotEmpty(game.EnemyUnits);
            Assert.Equal(2, game.TurnNumber);
            Assert.Equal(GameState.WaitingForPlayer, game.State);
            Assert.Equal(infantry.MovementRange * 3, infantry.MovesLeft);
            Assert.Equal(0, game.AirSupplyCountdown);
            Assert.True(GameUI.Instance.CIAMapMode);
            Assert.Equal(1, GameUI.Instance.CIAMap.EnemiesButton.StateNum);
            string save = System.IO.File.ReadAllText(System.IO.Path.Combine(DataPath, "saves", "auto.sav"));
            Assert.Contains("- Turn 2", save);
        }

        // ---- 4. Weather ----

        [Fact]
        public void RainIsForecastOnTheMapThenRaisesMoveCostsAndGroundsTheAirStrike()
        {
            GameSettings settings = NewGame.Normal();
            settings.Weather = GameSettings.WeatherSettings.Typhoon;
            GameController game = NewGame.Start(settings, 1);
            RainController rain = RainController.Instance;

            // Turn 1 is clear; the map shows the next turns' weather, one stamp each.
            Assert.Equal(WeatherType.Clear, rain.GetWeatherForTurn(1));
            string[] forecast = Engine.AllGameObjects.Where(g => g.activeInHierarchy && g.name.EndsWith("Stamp(Clone)")).Select(g => g.name).ToArray();
            string[] expected = Enumerable.Range(2, 5).Select(t => rain.GetWeatherForTurn(t) switch
            {
                WeatherType.Raining => "RainStamp(Clone)", WeatherType.Cloudy => "CloudStamp(Clone)", _ => "SunStamp(Clone)",
            }).ToArray();
            Assert.Equal(expected, forecast);
            Assert.Contains("RainStamp(Clone)", forecast);

            Run("key M");
            while (rain.GetWeatherForTurn(game.TurnNumber) != WeatherType.Raining)
                EndTurn(game);
            Run("key Home");
            Assert.False(GameUI.Instance.AirStrikeButton.controlIsEnabled);
            Assert.Equal(1f, rain.RainSound.volume);

            USAUnit infantry = Next<USAUnit>(game, SavableObjectType.Infantry);
            Tap(ClearTileAt(infantry, 1));
            Assert.Equal(infantry.MovementRange * 3 - 4, infantry.MovesLeft);
        }

        // ---- 7. The end of the game ----

        [Fact]
        public void AfterItsLastTurnTheGameEndsAndATapShowsTheResultThenTheUniform()
        {
            GameSettings settings = NewGame.Normal();
            settings.Mode = GameSettings.GameMode.Veteran;
            settings.AI = GameSettings.AISetting.Hard;
            settings.GameLength = 2;
            GameController game = StartAtBase(settings);
            PlayerStats stats = PlayerStats.Instance;

            EndTurn(game);
            Assert.Equal(2, game.TurnNumber);
            Run("key Return");
            Run("key Return");

            Assert.Equal(GameState.EndGame, game.State);
            Assert.True(game.HeartsAndMinds >= 50f && game.HeartsAndMinds < 60f);
            Assert.True(game.EndGameState.Victory);
            Assert.False(game.EndGameState.Decisive);
            Assert.Equal(1, stats.GlobalStats.Stat[(int)GlobalStatType.GamesCompleted].Value);
            Assert.Equal(1, stats.GlobalStats.Stat[(int)GlobalStatType.GameVictories].VeteranValue);
            int rank = game.NVAKills + game.VietcongKills - game.USCasualties + (int)(game.HeartsAndMinds * 0.1f) + 10;
            Assert.Equal(rank, stats.GlobalStats.Stat[(int)GlobalStatType.Rank].Value);
            // A first veteran victory earns the service medal, and the toast says so.
            Assert.Equal(1, Achievements.Instance[Achievements.VSM].Level);
            Assert.Contains("You have been awarded\nVietnam Service Medal", Driver.Look().Replace(" / ", "\n"));

            Run("tap 640 360");
            VictoryScreen screen = GameUI.Instance.VictoryScreen;
            Assert.True(screen.gameObject.activeSelf);
            Assert.True(screen.Victory.activeSelf);
            Assert.False(screen.Defeat.activeSelf);
            Run("tap 640 360");
            Assert.Equal("GameScene", Application.loadedLevelName);
            Run("wait 1");
            Run("tap 640 360");
            Assert.Equal("Uniform", Application.loadedLevelName);
        }

        // ---- 5. Intelligence and hearts and minds ----

        [Fact]
        public void RangersInAVillageGatherIntelligenceOnANearbyEnemyAndLiftTheVillage()
        {
            GameController game = StartAtBase();
            USAUnit ranger = Next<USAUnit>(game, SavableObjectType.Ranger);
            Village village = game.Villages.OrderBy(v => Map.GetPath(ranger, v.ContainingTile.Position, true)?.Count ?? 99).First();
            List<PointyHexPoint> path = Map.GetPath(ranger, village.ContainingTile.Position, true).ToList();
            // A hidden enemy within the village's intelligence radius but out of the rangers' sight.
            MapTile hideout = PlayableTiles().First(t => Clear(t) && t.Position.DistanceFrom(village.ContainingTile.Position) <= game.VillageIntelligenceRadius
                && path.All(p => p.DistanceFrom(t.Position) > 4) && game.Detectors.All(d => d.ContainingTile.Position.DistanceFrom(t.Position) > 4));
            EnemyUnit enemy = (EnemyUnit)game.SpawnUnit(SavableObjectType.VCUnit, hideout.Position);
            Assert.False(enemy.Visible);

            Tap(village.ContainingTile);
            while (ranger.ContainingTile != village.ContainingTile)
            {
                EndTurn(game);
                Run("key Return");
            }

            Assert.True(enemy.Visible);
            Assert.True(enemy.DetectedForTurn);
            Assert.Equal(1, hideout.HasContactEvent(IntelligenceEventType.VCUnit));
            Assert.InRange(village.HeartsAndMinds, 51, 55);
            Assert.Equal(village.HeartsAndMinds, village.LastKnownHeartsAndMinds);
            Assert.Equal(village.IntelligenceRecharge, village.IntelligenceCountdown);
            Assert.Equal(Mathf.FloorToInt(game.HeartsAndMinds).ToString(), GameUI.Instance.HeartsAndMindsScoreLabel.Text);

            // The map shows the contact on its tile.
            Run("key M");
            ContactPins pins = (ContactPins)typeof(MapTile).GetField("Pins", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(hideout);
            Assert.True(pins.gameObject.activeInHierarchy);
            Assert.True(pins.ContactVC.activeSelf);
        }

        // ---- 6. Fog of war and detection ----

        /// <summary>Whether a unit or base of the player's sees this tile.</summary>
        private static bool Seen(GameController game, MapTile tile) => game.Detectors.Any(d => d.Active && d.HasDetection
            && d.ContainingTile != null && d.ContainingTile.Position.DistanceFrom(tile.Position) <= d.GetDetectionRange(null));

        [Fact]
        public void UnitsClearTheFogRevealEnemiesInRangeAndAreAmbushedUnlessCovert()
        {
            GameController game = StartAtBase(seed: 7);
            USAUnit infantry = Next<USAUnit>(game, SavableObjectType.Infantry);
            MapTile field = ClearTileAt(infantry, 2);
            Tap(field);
            Assert.Same(field, infantry.ContainingTile);
            Assert.All(PlayableTiles(), t => Assert.Equal(Seen(game, t), !Has(t, OverlayType.Fog)));

            // An enemy that walks into the infantry's sight is revealed.
            MapTile start = PlayableTiles().First(t => Open(t) && !Seen(game, t) && t.Position.DistanceFrom(field.Position) == 4);
            EnemyUnit scout = (EnemyUnit)game.SpawnUnit(SavableObjectType.VCUnit, start.Position);
            Assert.False(scout.Visible);
            scout.MoveTo(field.Position.GetNeighbors().Select(p => Map.Grid[p]).OrderBy(t => t.Position.DistanceFrom(start.Position)).First(Open).Position, true);
            Driver.RunUntilIdle();
            Assert.True(scout.Visible);

            // An ambush lies in wait by two tiles the base's units can reach: the rangers pass it, the infantry is attacked.
            MapTile baseTile = game.USABase.ContainingTile;
            USAUnit second = game.PlayerUnits.First(u => u.SaveData.ObjectType == SavableObjectType.Infantry && u != infantry);
            bool Reachable(MapTile t) => Open(t) && t.Position.DistanceFrom(baseTile.Position) == 2
                && Map.GetPath(second, t.Position, false)?.Count == 3;
            MapTile lair = PlayableTiles().First(t => Open(t) && t.Position.DistanceFrom(baseTile.Position) == 3
                && t.Position.DistanceFrom(field.Position) > 2 && t.Position.DistanceFrom(scout.ContainingTile.Position) > 2
                && t.Position.GetNeighbors().Count(p => Map.IsPointOnPlayableMap(p) && Reachable(Map.Grid[p])) >= 2);
            MapTile[] posts = lair.Position.GetNeighbors().Where(p => Map.IsPointOnPlayableMap(p)).Select(p => Map.Grid[p]).Where(Reachable).ToArray();
            EnemyUnit ambush = (EnemyUnit)game.SpawnUnit(SavableObjectType.NVAAmbush, lair.Position);

            USAUnit ranger = Next<USAUnit>(game, SavableObjectType.Ranger);
            Tap(posts[0]);
            Assert.Same(posts[0], ranger.ContainingTile);
            Assert.False(ambush.HasAttacked);

            Assert.Same(second, Next<USAUnit>(game, SavableObjectType.Infantry));
            Tap(posts[1]);
            Assert.True(ambush.HasAttacked);
            Assert.True(ambush.Visible);
            Assert.Equal(1, second.ContainingTile.Position.DistanceFrom(lair.Position));
        }

        [Fact]
        public void WithTheAlternateDefeatThreeTurnsInDebtLoseTheGameWhateverTheHeartsAndMinds()
        {
            GameSettings settings = NewGame.Normal();
            settings.AlternateDefeat = true;
            GameController game = StartAtBase(settings);
            game.SpendMoney(game.Money + 5000);

            EndTurn(game);
            EndTurn(game);
            Assert.Equal(2, game.NegativePPTurns);
            Assert.Equal(GameState.WaitingForPlayer, game.State);
            Run("key Return");
            Run("key Return");

            Assert.Equal(GameState.EndGame, game.State);
            Assert.True(game.HeartsAndMinds >= 50f);
            Assert.False(game.EndGameState.Victory);
            Assert.False(game.EndGameState.Decisive);
            // Rank points: kills less losses, a tenth of the hearts and minds, no victory bonus, halved on Easy.
            int rank = (Mathf.Max(0, game.NVAKills + game.VietcongKills - game.USCasualties) + (int)(game.HeartsAndMinds * 0.1f)) / 2;
            Assert.Equal(rank, PlayerStats.Instance.GlobalStats.Stat[(int)GlobalStatType.Rank].Value);
            Assert.Equal(0, PlayerStats.Instance.GlobalStats.Stat[(int)GlobalStatType.GameVictories].Value);
            Run("tap 640 360");
            Assert.True(GameUI.Instance.VictoryScreen.Defeat.activeSelf);
            Assert.False(GameUI.Instance.VictoryScreen.Victory.activeSelf);
        }
    }
}
