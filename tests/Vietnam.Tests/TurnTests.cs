/*
 * Plays whole turns of a seeded game through simulated keys, taps and frame steps, then checks the
 * game controller, the UI, the log and the save file. Each test starts a game, selects units by
 * cycling with PageDown and gives orders by tapping tiles. It ends the turn with Return, where the
 * first press may only warn and a second one confirms. It then lets the engine run until idle
 * before asserting. The helpers choose tiles by openness, sight and path length, so each scenario
 * is built from the map its seed produces rather than from fixed coordinates. To reach a case
 * quickly, some tests also set supply, money, hearts and minds or enemies directly.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Gamelogic.Grids;
using UnityEngine;
using Vietnam.AI;
using Vietnam.GameSystems;
using Vietnam.Terrain;
using Vietnam.UI;
using Vietnam.Units;
using VietnamHost;
using Xunit;

namespace Vietnam.Tests
{
    /// <summary>
    /// The turn cycle: ending the turn, upkeep, the enemy's turn, weather, intelligence,
    /// fog and detection, and the end of the game.
    /// </summary>
    public class TurnTests : GameTest
    {
        /// <summary>A tile a unit may stand on: land with nothing on it.</summary>
        private static bool Open(MapTile tile) => !Has(tile, OverlayType.River) && tile.Rocks == null && tile.ContainedBuilding == null
            && tile.ContainedUnits.Count == 0 && tile.ContainedMine == null && Map.IsPointOnPlayableMap(tile.Position);

        /// <summary>Whether a unit or base of the player's sees this tile.</summary>
        private static bool Seen(GameController game, MapTile tile) => game.Detectors.Any(d => d.Active && d.HasDetection
            && d.ContainingTile != null && d.ContainingTile.Position.DistanceFrom(tile.Position) <= d.GetDetectionRange(null));

        /// <summary>Selects the next unit of this type (PageDown), as the player cycles through them.</summary>
        private static T Next<T>(GameController game, SavableObjectType type) where T : USAUnit
        {
            // The loop allows one press more than there are player units, so the selection can go
            // all the way round before the test gives up.
            for (int i = 0; i < game.PlayerUnits.Count + 1; i++)
            {
                Run("key PageDown");
                // Both the C# type and the saved object type are checked, because Infantry and
                // Ranger are both asked for as USAUnit, and the type pattern alone would not tell
                // them apart.
                if (game.SelectedObject is T unit && unit.SaveData.ObjectType == type)
                    return unit;
            }
            // Throwing an xUnit exception fails the test with the wanted type in the message
            // instead of handing a null to the caller.
            throw new Xunit.Sdk.XunitException("No " + type + " to select");
        }

        /// <summary>A clear tile this far from the unit that it reaches by clear steps only.</summary>
        private static MapTile ClearTileAt(Unit unit, int distance)
        {
            // A path that reaches a tile `distance` away in exactly distance + 1 points is a
            // straight route of single steps. For example, a distance of 2 needs a path of 3
            // points. Skip(1) leaves out the unit's own tile, which is not clear because the unit
            // stands on it. An unreachable tile gives a null path, which fails the Count test, and
            // First throws if no tile qualifies.
            return PlayableTiles().First(t => OrdersPlay.IsClear(t) && t.Position.DistanceFrom(unit.ContainingTile.Position) == distance
                && Map.GetPath(unit, t.Position, false)?.Count == distance + 1
                && Map.GetPath(unit, t.Position, false).Skip(1).All(p => OrdersPlay.IsClear(Map.Grid[p])));
        }

        // ---- End turn ----

        [Fact]
        public void EndTurnWarnsOnceThenEndsAndFirstPlaysOnUnfinishedMissions()
        {
            // The seed fixes the map and the rolls, so the tiles the helpers pick are the same on
            // every run.
            GameController game = NewGame.StartAtBase(seed: 7);
            USAUnit infantry = Next<USAUnit>(game, SavableObjectType.Infantry);
            // The target is four clear steps away.
            MapTile far = ClearTileAt(infantry, 4);
            Tap(far);
            // The unit covers only two of the four steps this turn, and the rest of the move stays
            // on as its mission.
            Assert.Equal(2, infantry.ContainingTile.Position.DistanceFrom(far.Position));
            Assert.NotNull(infantry.CurrentMission);
            USAUnit second = Next<USAUnit>(game, SavableObjectType.Infantry);
            // The second infantry's target is four steps away by a five-point path and more than
            // two tiles from the first unit's target.
            MapTile farther = PlayableTiles().First(t => Open(t) && t.Position.DistanceFrom(second.ContainingTile.Position) == 4
                && t.Position.DistanceFrom(far.Position) > 2 && Map.GetPath(second, t.Position, true)?.Count == 5);
            Tap(farther);

            // The first Return only warns: the turn number stays at 1 and the hint names the units
            // that have not acted.
            Run("key Return");
            Assert.Equal(1, game.TurnNumber);
            Assert.Contains("Some units have not acted", OrdersPlay.Hint);
            // Clicking the End Turn button confirms and ends the turn.
            Run("click GameUI.EndTurn");
            OrdersPlay.Settle();
            Assert.Equal(2, game.TurnNumber);
            // The new turn opens on the CIA map. The test presses M to get past it before play
            // goes on.
            Assert.True(GameUI.Instance.CIAMapMode);
            Run("key M");

            // The units with unfinished moves are played on first, one after the other; the turn does not end.
            Assert.Equal(2, game.MissionUnits.Count);
            Assert.Contains(infantry, game.MissionUnits);
            Assert.Contains(second, game.MissionUnits);
            // Here Return plays the pending missions rather than ending turn 2. After settling,
            // both units stand on their targets with no mission left.
            Run("key Return");
            OrdersPlay.Settle();
            Assert.Same(far, infantry.ContainingTile);
            Assert.Same(farther, second.ContainingTile);
            Assert.Null(infantry.CurrentMission);
            Assert.Null(second.CurrentMission);
            Assert.Equal(2, game.TurnNumber);
            Assert.Equal(GameState.WaitingForPlayer, game.State);
        }

        // ---- End of the player's turn ----

        [Fact]
        public void EndingTheTurnChargesUpkeepAndRecordsTheHeartsAndMinds()
        {
            GameController game = NewGame.StartAtBase(seed: 1);
            USAUnit infantry = Next<USAUnit>(game, SavableObjectType.Infantry);
            MapTile field = ClearTileAt(infantry, 2);
            Tap(field);
            Assert.Same(field, infantry.ContainingTile);
            // Moving charges money per tile. From the 12500 the game starts with, two tiles cost 2
            // × UnitMovementCost.
            Assert.Equal(12500 - 2 * game.UnitMovementCost, game.Money);
            // This ranger was not moved, so it is still on the main base.
            USAUnit ranger = game.PlayerUnits.First(u => u.SaveData.ObjectType == SavableObjectType.Ranger);

            OrdersPlay.EndTurn();

            // Out in the field a unit spends a supply; on the main base it is kept full.
            Assert.Equal(infantry.MaxSupply - 1, infantry.Supply);
            Assert.Equal(ranger.MaxSupply, ranger.Supply);
            // The history holds the value at the start and the value recorded at this turn's end,
            // and both are 50.
            Assert.Equal(new[] { 50f, 50f }, game.HistoricalHeartsAndMinds);
            // The money never went below zero, so no negative turn is counted.
            Assert.Equal(0, game.NegativePPTurns);
        }

        /// <summary>
        /// Writes supply straight into the save data, so a unit can be put one turn from running
        /// out without playing those turns.
        /// </summary>
        private static void SetSupply(USAUnit unit, int supply) => ((USAUnitSavableData)unit.SaveData).Supply = supply;

        [Fact]
        public void UnitsOutOfSupplyAreWarnedOfAndDieWhileBasesHealForTheirCostWhenItCanBePaid()
        {
            GameController game = NewGame.StartAtBase(seed: 1);
            USAUnit infantry = Next<USAUnit>(game, SavableObjectType.Infantry);
            // Both units are moved one tile off the base, into the field where supply is spent.
            Tap(ClearTileAt(infantry, 1));
            USAUnit ranger = Next<USAUnit>(game, SavableObjectType.Ranger);
            Tap(ClearTileAt(ranger, 1));
            // The other infantry stays on the base, where the healing is checked.
            USAUnit wounded = game.PlayerUnits.First(u => u.SaveData.ObjectType == SavableObjectType.Infantry && u != infantry);
            SetSupply(infantry, 0);
            SetSupply(ranger, 1);
            // One hit leaves the unit short of full health, so the base's repair can be seen.
            wounded.TakeHit();
            // The village nearest the doomed unit and the money are noted now, to measure what the
            // unit's loss costs.
            Village nearest = game.GetNearestVillage(infantry.ContainingTile.Position);
            int hm = nearest.HeartsAndMinds;
            int money = game.Money;

            // With a unit at zero supply, the first Return warns and does not end the turn. The
            // second Return confirms.
            Run("key Return");
            Assert.Contains("Some units will run out of supply", OrdersPlay.Hint);
            Assert.Equal(1, game.TurnNumber);
            Run("key Return");
            OrdersPlay.Settle();

            // The unit with no supply left dies; the one with a last supply lives on it.
            Assert.DoesNotContain(infantry, game.PlayerUnits);
            // The loss of a unit costs the nearest village between 3 and 6 points of hearts and
            // minds.
            Assert.InRange(nearest.HeartsAndMinds, hm - 6, hm - 3);
            Assert.Contains(ranger, game.PlayerUnits);
            Assert.Equal(0, ranger.Supply);
            Assert.Equal(wounded.MaxHealth, wounded.Health);
            // The turn's only money changes are the penalty for the lost unit and the repair of
            // the wounded one.
            Assert.Equal(money - infantry.UnitLossPenalty - wounded.UnitRepairCost, game.Money);
            Run("key M");

            // In debt the base cannot heal, and the turn counts as a negative one; out of debt the count starts again.
            game.SpendMoney(game.Money + 1000);
            wounded.TakeHit();
            OrdersPlay.EndTurn();
            Assert.Equal(1, game.NegativePPTurns);
            // In debt the repair is skipped, so the wounded unit keeps the 1 health left by the
            // hit.
            Assert.Equal(1, wounded.Health);
            // Adding 2000 takes the balance from -1000 to about +1000, before this turn's charges.
            // That is enough to reset the count and pay for the repair.
            game.AddMoney(2000);
            OrdersPlay.EndTurn();
            Assert.Equal(0, game.NegativePPTurns);
            Assert.Equal(wounded.MaxHealth, wounded.Health);
        }

        // ---- The enemy's turn ----

        [Fact]
        public void TheEnemyTurnSpawnsAndPlaysItsMissionsThenTheNextTurnStarts()
        {
            GameController game = NewGame.StartAtBase(seed: 1);
            USAUnit infantry = Next<USAUnit>(game, SavableObjectType.Infantry);
            Tap(ClearTileAt(infantry, 2));
            // Two steps have used up every move the infantry had.
            Assert.Equal(0, infantry.MovesLeft);
            // Key 2 followed by a tap on the unit's own tile starts the air supply countdown, at
            // 1.
            Run("key Alpha2");
            Tap(infantry.ContainingTile);
            Assert.Equal(1, game.AirSupplyCountdown);
            // The log length is noted so that only the lines written from here on are searched.
            int logStart = Engine.LogLines.Count;

            // The first Return warns of the unit that has not acted, and the second ends the turn.
            Run("key Return");
            Run("key Return");
            OrdersPlay.Settle();

            List<string> log = Engine.LogLines.Skip(logStart).ToList();
            Assert.Contains(log, l => l.EndsWith("mission launched"));
            Assert.NotEmpty(game.EnemyUnits);
            Assert.Equal(2, game.TurnNumber);
            Assert.Equal(GameState.WaitingForPlayer, game.State);
            // On the new turn the unit's moves are refilled to MovementRange × 3.
            Assert.Equal(infantry.MovementRange * 3, infantry.MovesLeft);
            // The air supply countdown runs from 1 down to 0 across the turn change.
            Assert.Equal(0, game.AirSupplyCountdown);
            Assert.True(GameUI.Instance.CIAMapMode);
            Assert.Equal(1, GameUI.Instance.CIAMap.EnemiesButton.StateNum);
            // The autosave written at the start of the turn is read from disk and names the new
            // turn.
            string save = System.IO.File.ReadAllText(System.IO.Path.Combine(DataPath, "saves", "auto.sav"));
            Assert.Contains("- Turn 2", save);
        }

        /// <summary>Ends the turn a frame at a time, noting the tile each new enemy appears on.</summary>
        private static List<(EnemyUnit Unit, MapTile Tile)> EndTurnNotingSpawns(GameController game)
        {
            // Enemies already on the map go into the set, so that later `known.Add` returns true
            // only for units that have just appeared.
            HashSet<EnemyUnit> known = new HashSet<EnemyUnit>(game.EnemyUnits);
            List<(EnemyUnit, MapTile)> spawns = new List<(EnemyUnit, MapTile)>();
            // Return is pressed once through the driver, and then held for one frame by hand. From
            // then on the frames are stepped one at a time instead of running until idle, so that
            // each new enemy is caught on the tile where it appears, before it moves.
            Run("key Return");
            Engine.SetKey(KeyCode.Return, true);
            Engine.Step();
            Engine.SetKey(KeyCode.Return, false);
            // The loop stops once the player's turn has come back, or after MaxFrames frames at
            // most.
            for (int frame = 0; frame < Driver.MaxFrames && game.State != GameState.WaitingForPlayer; frame++)
            {
                // Where(known.Add) both filters and records new units. ToList runs the query
                // before the loop body, so the set is not changed during enumeration.
                foreach (EnemyUnit unit in game.EnemyUnits.Where(known.Add).ToList())
                    spawns.Add((unit, unit.ContainingTile));
                Engine.Step();
            }
            // Anything still running after the loop is let to finish before the spawns are
            // returned.
            Driver.RunUntilIdle();
            return spawns;
        }

        [Fact]
        public void EnemiesSpawnAtTunnelsOrTheWestEdgeAsTheirChancesSayNVABasesCostUpkeepAndOldIntelExpires()
        {
            GameController game = NewGame.StartAtBase(seed: 1);
            // These tiles are open and unseen, and lie more than two columns in from the west
            // edge. Column 0 is where NVA units are later asserted to arrive.
            MapTile[] hidden = PlayableTiles().Where(t => Open(t) && !Seen(game, t) && Map.HexToRectSpace(t.Position).X > 2).ToArray();
            // An NVA base on the map is charged upkeep at the end of the turn.
            game.SpawnUnit(SavableObjectType.NVABase, hidden[0].Position);
            // A village falling under 40 calls for an NVA guard.
            game.Villages[0].ModifyHeartsAndMinds(-20);
            Assert.True(game.Villages[0].HeartsAndMinds < 40);
            // Two enemies seen this turn, then gone: one leaves intelligence for a turn, the other for two.
            EnemyUnit brief = (EnemyUnit)game.SpawnUnit(SavableObjectType.VCUnit, hidden[10].Position);
            EnemyUnit lasting = (EnemyUnit)game.SpawnUnit(SavableObjectType.VCUnit, hidden[20].Position);
            brief.IntelDuration = 1;
            lasting.IntelDuration = 2;
            brief.OnDetect(true);
            lasting.OnDetect(true);
            brief.Kill();
            lasting.Kill();
            Driver.RunUntilIdle();
            // Each of the two units left one intelligence event.
            Assert.Equal(2, game.IntelEvents.Count);
            int money = game.Money;

            List<(EnemyUnit Unit, MapTile Tile)> spawns = EndTurnNotingSpawns(game);

            // The NVA base's cost is the only money charged this turn.
            Assert.Equal(money - game.NVABaseCost, game.Money);
            Assert.Contains("NVABases: 1", Driver.Look());
            // The event that lasted one turn has expired. Only the one with a duration of 2 is
            // left.
            Assert.Equal(new[] { 2 }, game.IntelEvents.Select(e => e.IntelDuration));
            // The map that opens marks where the enemy was seen while the intelligence lasts.
            Assert.Contains(Driver.ActiveComponents<IntelPins>(), pin => pin.IntelVC.activeSelf);
            // The village that fell under 40 is guarded by the NVA infantry that spawned this
            // turn.
            Assert.Same(spawns.First(s => s.Unit.SaveData.ObjectType == SavableObjectType.NVAInfantry).Unit, game.Villages[0].GuardingUnit);
            // No armour yet: hearts and minds have fallen for only one turn.
            Assert.DoesNotContain(spawns, s => s.Unit.SaveData.ObjectType == SavableObjectType.NVAArmour);

            // Hearts and minds falling three turns running bring on the armour offensive.
            for (int turn = 2; turn <= 3; turn++)
            {
                Run("key M");
                game.Villages[1].ModifyHeartsAndMinds(-10);
                spawns.AddRange(EndTurnNotingSpawns(game));
            }
            // The offensive brings exactly one armoured unit.
            Assert.Single(spawns, s => s.Unit.SaveData.ObjectType == SavableObjectType.NVAArmour);
            Assert.Contains(spawns, s => s.Unit.SaveData.ObjectType == SavableObjectType.VCUnit);
            // Every VC unit that arrived did so on a tile with a tunnel.
            Assert.All(spawns.Where(s => s.Unit.SaveData.ObjectType == SavableObjectType.VCUnit), s => Assert.True(AIController.Instance.TileHasTunnel(s.Tile)));
            // NVA infantry and armour arrive only in rectangular column 0, the west edge.
            Assert.All(spawns.Where(s => s.Unit.SaveData.ObjectType == SavableObjectType.NVAInfantry || s.Unit.SaveData.ObjectType == SavableObjectType.NVAArmour),
                s => Assert.Equal(0, Map.HexToRectSpace(s.Tile.Position).X));
        }

        // ---- Weather ----

        [Fact]
        public void RainIsForecastOnTheMapThenRaisesMoveCostsAndGroundsTheAirStrike()
        {
            GameSettings settings = NewGame.Normal();
            // Typhoon weather is chosen so that rain comes within the forecast shown.
            settings.Weather = GameSettings.WeatherSettings.Typhoon;
            GameController game = NewGame.Start(settings, 1);
            RainController rain = RainController.Instance;

            // Turn 1 is clear; the map shows the next turns' weather, one stamp each.
            Assert.Equal(WeatherType.Clear, rain.GetWeatherForTurn(1));
            // Stamps are taken in scene order from active objects whose names end in
            // "Stamp(Clone)". The expected list covers turns 2 to 6.
            string[] forecast = Engine.AllGameObjects.Where(g => g.activeInHierarchy && g.name.EndsWith("Stamp(Clone)")).Select(g => g.name).ToArray();
            // The switch maps each weather to its stamp, and any other weather, Clear among them,
            // to the sun stamp.
            string[] expected = Enumerable.Range(2, 5).Select(t => rain.GetWeatherForTurn(t) switch
            {
                WeatherType.Raining => "RainStamp(Clone)", WeatherType.Cloudy => "CloudStamp(Clone)", _ => "SunStamp(Clone)",
            }).ToArray();
            Assert.Equal(expected, forecast);
            // The forecast is checked to hold rain, so the loop below is sure to reach a raining
            // turn.
            Assert.Contains("RainStamp(Clone)", forecast);

            Run("key M");
            // Turns are ended until the current turn is a raining one.
            while (rain.GetWeatherForTurn(game.TurnNumber) != WeatherType.Raining)
                OrdersPlay.EndTurn();
            Run("key Home");
            // In the rain the air strike button is disabled and the rain sound plays at full
            // volume.
            Assert.False(GameUI.Instance.AirStrikeButton.controlIsEnabled);
            Assert.Equal(1f, rain.RainSound.volume);

            USAUnit infantry = Next<USAUnit>(game, SavableObjectType.Infantry);
            MapTile step = ClearTileAt(infantry, 1);
            Tap(step);
            // In the rain a single clear step costs 4 of the unit's MovementRange × 3 moves.
            Assert.Equal(infantry.MovementRange * 3 - 4, infantry.MovesLeft);

            // A unit whose fire suffers in the rain (none of the scene's do: the flag is set here) is marked weaker.
            infantry.WeatherAttackPenalty = true;
            // The enemy is put on a clear, playable tile next to the infantry.
            MapTile next = step.Position.GetNeighbors().Select(p => Map.Grid[p]).First(t => OrdersPlay.IsClear(t) && Map.IsPointOnPlayableMap(t.Position));
            EnemyUnit enemy = (EnemyUnit)game.SpawnUnit(SavableObjectType.VCUnit, next.Position);
            // Detecting the enemy and hovering over its tile brings up the attack chance widget,
            // whose weather marker is then checked.
            enemy.OnDetect(false);
            Driver.MoveTo(Driver.ScreenPointOf(next.transform.position));
            Assert.True(GameUI.Instance.HoverInfo.AttackChanceWidget.Weather.activeSelf);
            // The same chance is worked out with the flag on and off, and the one with the flag on
            // must be lower.
            float weakened = infantry.GetCombatChance(enemy, false, false);
            infantry.WeatherAttackPenalty = false;
            Assert.True(weakened < infantry.GetCombatChance(enemy, false, false));
        }

        [Fact]
        public void EachWeatherSettingGivesClearSpellsThenACloudyTurnThenRainOfItsLength()
        {
            NewGame.Start(null, 1);
            RainController rain = RainController.Instance;
            foreach (GameSettings.WeatherSettings setting in System.Enum.GetValues(typeof(GameSettings.WeatherSettings)))
            {
                WeatherSettingsConfiguration config = rain.Settings[(int)setting];
                // The weather is prepared for 45 turns under each setting in turn, so turn 46
                // falls outside the plan and reads as Clear.
                rain.PrepareWeather(45, setting);
                List<WeatherType> turns = Enumerable.Range(1, 45).Select(rain.GetWeatherForTurn).ToList();
                Assert.Equal(WeatherType.Clear, rain.GetWeatherForTurn(46));
                // The spells, as (weather, length): the first clear one holds turn 1 too, the last may be cut short.
                List<(WeatherType Weather, int Length)> spells = new List<(WeatherType, int)>();
                // Runs of equal weather are merged into spells. For example, Clear, Clear, Cloudy,
                // Raining, Raining becomes (Clear, 2), (Cloudy, 1), (Raining, 2).
                foreach (WeatherType weather in turns)
                {
                    if (spells.Count > 0 && spells[spells.Count - 1].Weather == weather)
                        spells[spells.Count - 1] = (weather, spells[spells.Count - 1].Length + 1);
                    else
                        spells.Add((weather, 1));
                }
                Assert.Equal(WeatherType.Clear, spells[0].Weather);
                // The first spell counts turn 1 on top of its planned length, so its range is
                // shifted up by one.
                Assert.InRange(spells[0].Length, 1 + config.MinClearTime, 1 + config.MaxClearTime);
                // The first and last spells are skipped, because the last may have been cut off at
                // turn 45.
                for (int i = 1; i < spells.Count - 1; i++)
                {
                    (WeatherType weather, int length) = spells[i];
                    if (weather == WeatherType.Cloudy)
                        Assert.Equal(1, length);
                    else if (weather == WeatherType.Raining)
                    {
                        Assert.Equal(WeatherType.Cloudy, spells[i - 1].Weather);
                        // A spell lasts at least one turn, so a minimum rain time of 0 is raised
                        // to 1.
                        Assert.InRange(length, System.Math.Max(1, config.MinRainTime), config.MaxRainTime);
                    }
                    else
                        Assert.InRange(length, config.MinClearTime, config.MaxClearTime);
                }
            }
        }

        // ---- Intelligence and hearts and minds ----

        [Fact]
        public void RangersInAVillageGatherIntelligenceOnANearbyEnemyAndLiftTheVillage()
        {
            GameController game = NewGame.StartAtBase(seed: 3);
            USAUnit ranger = Next<USAUnit>(game, SavableObjectType.Ranger);
            // Villages are ordered by the length of the ranger's path to them. An unreachable
            // village counts as 99, so it sorts last.
            Village village = game.Villages.OrderBy(v => Map.GetPath(ranger, v.ContainingTile.Position, true)?.Count ?? 99).First();
            List<PointyHexPoint> path = Map.GetPath(ranger, village.ContainingTile.Position, true).ToList();
            // A hidden enemy within the village's intelligence radius but out of the rangers' sight.
            MapTile hideout = PlayableTiles().First(t => OrdersPlay.IsClear(t) && t.Position.DistanceFrom(village.ContainingTile.Position) <= game.VillageIntelligenceRadius
                && path.All(p => p.DistanceFrom(t.Position) > 4) && game.Detectors.All(d => d.ContainingTile.Position.DistanceFrom(t.Position) > 4));
            EnemyUnit enemy = (EnemyUnit)game.SpawnUnit(SavableObjectType.VCUnit, hideout.Position);
            Assert.False(enemy.Visible);

            // The tap sends the ranger towards the village. Each pass of the loop ends a turn and
            // then plays the mission on with Return, until the ranger arrives.
            Tap(village.ContainingTile);
            while (ranger.ContainingTile != village.ContainingTile)
            {
                OrdersPlay.EndTurn();
                Run("key Return");
                OrdersPlay.Settle();
            }

            // The village's intelligence reveals the enemy for this turn.
            Assert.True(enemy.Visible);
            Assert.True(enemy.DetectedForTurn);
            // One VC contact event is recorded on the hideout tile.
            Assert.Equal(1, hideout.HasContactEvent(IntelligenceEventType.VCUnit));
            // The visit lifts the village from its starting 50 to between 51 and 55.
            Assert.InRange(village.HeartsAndMinds, 51, 55);
            Assert.Equal(village.HeartsAndMinds, village.LastKnownHeartsAndMinds);
            // Giving intelligence resets the village's countdown to its full recharge.
            Assert.Equal(village.IntelligenceRecharge, village.IntelligenceCountdown);
            // The score label shows the game's average hearts and minds rounded down.
            Assert.Equal(Mathf.FloorToInt(game.HeartsAndMinds).ToString(), GameUI.Instance.HeartsAndMindsScoreLabel.Text);

            // The map shows the contact on its tile.
            Run("key M");
            // The tile's pins are in a non-public field, so they are read by reflection.
            ContactPins pins = (ContactPins)typeof(MapTile).GetField("Pins", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(hideout);
            Assert.True(pins.gameObject.activeInHierarchy);
            Assert.True(pins.ContactVC.activeSelf);
        }

        [Fact]
        public void VillageIntelligenceGoesWithTheVillagesSupportAndRechargesAndKillsCanRevealMore()
        {
            GameController game = NewGame.StartAtBase(seed: 1);
            // The first player unit that can gather intelligence is used for the direct calls
            // below.
            USAUnit ranger = game.PlayerUnits.First(u => u.CanGatherIntelligence);
            Village village = game.Villages.OrderBy(v => v.ContainingTile.Position.DistanceFrom(game.USABase.ContainingTile.Position)).First();
            MapTile baseTile = game.USABase.ContainingTile;
            // The hideout is unseen by any detector, closer to the base than the intelligence
            // radius, and within that radius of the village.
            MapTile hideout = PlayableTiles().First(t => Open(t) && !Seen(game, t) && t.Position.DistanceFrom(baseTile.Position) < game.VillageIntelligenceRadius
                && t.Position.DistanceFrom(village.ContainingTile.Position) <= game.VillageIntelligenceRadius);
            EnemyUnit enemy = (EnemyUnit)game.SpawnUnit(SavableObjectType.VCUnit, hideout.Position);

            // A village that has lost all support tells nothing, but is won over a little by the visit.
            village.ModifyHeartsAndMinds(-100);
            village.GatherIntelligence(ranger.IntelligenceChanceModifier);
            Assert.False(enemy.Visible);
            Assert.Equal(village.IntelligenceRecharge, village.IntelligenceCountdown);
            Assert.InRange(village.HeartsAndMinds, 1, 5);
            Assert.Equal(village.HeartsAndMinds, village.LastKnownHeartsAndMinds);
            // The wait lets the village's flag update before it is checked.
            Run("wait 1.1");
            Assert.True(village.NVAFlag.activeSelf);
            Assert.False(village.VietnamFlag.activeSelf);

            // While it recharges, a visit only updates what the player knows of it.
            village.ModifyHeartsAndMinds(100);
            // The countdown set by the last visit is still running, so this visit reveals nothing.
            village.GatherIntelligence(ranger.IntelligenceChanceModifier);
            Assert.Equal(100, village.HeartsAndMinds);
            Assert.Equal(100, village.LastKnownHeartsAndMinds);
            Assert.False(enemy.Visible);
            Run("wait 1.1");
            Assert.True(village.USAFlag.activeSelf);
            Assert.False(village.NVAFlag.activeSelf);
            Assert.Equal(Mathf.FloorToInt(game.HeartsAndMinds).ToString(), GameUI.Instance.HeartsAndMindsScoreLabel.Text);
            OrdersPlay.EndTurn();
            // The countdown drops by one with each turn.
            Assert.Equal(village.IntelligenceRecharge - 1, village.IntelligenceCountdown);

            // Killing a VC unit in a fight may bring intelligence on another, as likely as its nearest village supports us.
            // The base's units attack one after another until one wins its fight.
            Run("key Home");
            int logStart = Engine.LogLines.Count;
            MapTile next = null;
            // Each of up to three unit types in turn attacks a VC unit put next to the base.
            foreach (SavableObjectType type in new[] { SavableObjectType.Infantry, SavableObjectType.Ranger, SavableObjectType.Engineer })
            {
                // A clear neighbour of the base is chosen again on each pass, since the last fight
                // may have changed which tiles are clear.
                next = baseTile.Position.GetNeighbors().Select(p => Map.Grid[p]).First(OrdersPlay.IsClear);
                // The nearest village is raised to full support, which gives the kill the best
                // chance of bringing intelligence.
                game.GetNearestVillage(next.Position).ModifyHeartsAndMinds(100);
                EnemyUnit target = (EnemyUnit)game.SpawnUnit(SavableObjectType.VCUnit, next.Position);
                Next<USAUnit>(game, type);
                Tap(next);
                OrdersPlay.Settle();
                // The target is asserted gone after every fight. The loop stops at the first fight
                // that added a VC kill.
                Assert.True(target == null);
                if (game.VietcongKills > 0)
                    break;
            }
            Assert.Equal(1, game.VietcongKills);
            Assert.Contains("Getting intelligence from VC unit kill", Engine.LogLines.Skip(logStart));
            // Some enemy within the intelligence radius of the fight's tile is detected for the
            // turn.
            Assert.Contains(game.EnemyUnits, e => e.DetectedForTurn && e.ContainingTile.Position.DistanceFrom(next.Position) <= game.VillageIntelligenceRadius);
        }

        // ---- Fog of war and detection ----

        [Fact]
        public void UnitsClearTheFogRevealEnemiesInRangeAndAreAmbushedUnlessCovert()
        {
            GameController game = NewGame.StartAtBase(seed: 7);
            USAUnit infantry = Next<USAUnit>(game, SavableObjectType.Infantry);
            MapTile field = ClearTileAt(infantry, 2);
            Tap(field);
            Assert.Same(field, infantry.ContainingTile);
            // Every playable tile is fogged exactly when no detector sees it.
            Assert.All(PlayableTiles(), t => Assert.Equal(Seen(game, t), !Has(t, OverlayType.Fog)));

            // An enemy that walks into the infantry's sight is revealed.
            MapTile start = PlayableTiles().First(t => Open(t) && !Seen(game, t) && t.Position.DistanceFrom(field.Position) == 4);
            EnemyUnit scout = (EnemyUnit)game.SpawnUnit(SavableObjectType.VCUnit, start.Position);
            Assert.False(scout.Visible);
            // The scout walks to the open neighbour of the infantry's tile that is nearest its
            // start.
            scout.MoveTo(field.Position.GetNeighbors().Select(p => Map.Grid[p]).OrderBy(t => t.Position.DistanceFrom(start.Position)).First(Open).Position, true);
            Driver.RunUntilIdle();
            Assert.True(scout.Visible);

            // An ambush lies in wait by two tiles the base's units can reach: the rangers pass it, the infantry is attacked.
            MapTile baseTile = game.USABase.ContainingTile;
            USAUnit second = game.PlayerUnits.First(u => u.SaveData.ObjectType == SavableObjectType.Infantry && u != infantry);
            // A reachable tile is open, two tiles from the base, and reached by a three-point
            // path.
            bool Reachable(MapTile t) => Open(t) && t.Position.DistanceFrom(baseTile.Position) == 2
                && Map.GetPath(second, t.Position, false)?.Count == 3;
            // The lair is three tiles from the base and more than two from the infantry and the
            // scout, with at least two reachable neighbours to serve as posts.
            MapTile lair = PlayableTiles().First(t => Open(t) && t.Position.DistanceFrom(baseTile.Position) == 3
                && t.Position.DistanceFrom(field.Position) > 2 && t.Position.DistanceFrom(scout.ContainingTile.Position) > 2
                && t.Position.GetNeighbors().Count(p => Map.IsPointOnPlayableMap(p) && Reachable(Map.Grid[p])) >= 2);
            MapTile[] posts = lair.Position.GetNeighbors().Where(p => Map.IsPointOnPlayableMap(p)).Select(p => Map.Grid[p]).Where(Reachable).ToArray();
            EnemyUnit ambush = (EnemyUnit)game.SpawnUnit(SavableObjectType.NVAAmbush, lair.Position);

            // The rangers stop on one post beside the lair, and the ambush does not attack them.
            USAUnit ranger = Next<USAUnit>(game, SavableObjectType.Ranger);
            Tap(posts[0]);
            Assert.Same(posts[0], ranger.ContainingTile);
            Assert.False(ambush.HasAttacked);

            // The next infantry selected is the one still on the base.
            Assert.Same(second, Next<USAUnit>(game, SavableObjectType.Infantry));
            Tap(posts[1]);
            Assert.True(ambush.HasAttacked);
            Assert.True(ambush.Visible);
            // The ambush attacks the infantry, which ends up beside the lair.
            Assert.Equal(1, second.ContainingTile.Position.DistanceFrom(lair.Position));
        }

        [Fact]
        public void AnRPGTeamFiresOnAHelicopterThatStopsBesideIt()
        {
            GameController game = NewGame.StartAtBase(seed: 5);
            MapTile baseTile = game.USABase.ContainingTile;
            USAUnit huey = game.PlayerUnits.Single(u => u.SaveData.ObjectType == SavableObjectType.Huey);
            // A possible lair is a clear tile four tiles from the base.
            bool Lair(MapTile t) => OrdersPlay.IsClear(t) && OrdersPlay.Distance(t, baseTile) == 4;
            // The landing is a clear tile three tiles from the base with a lair tile next to it.
            MapTile landing = PlayableTiles().First(t => OrdersPlay.IsClear(t) && OrdersPlay.Distance(t, baseTile) == 3
                && t.Position.GetNeighbors().Any(n => Map.IsPointOnPlayableMap(n) && Lair(OrdersPlay.Tile(n))));
            MapTile lair = landing.Position.GetNeighbors().Where(Map.IsPointOnPlayableMap).Select(OrdersPlay.Tile).First(Lair);
            EnemyUnit rpg = (EnemyUnit)game.SpawnUnit(SavableObjectType.RPGUnit, lair.Position);
            int health = huey.Health;

            // The Huey halts where it first sees the team; sent on, it stops beside it and is hit.
            OrdersPlay.SelectAtBase(huey.CustomName);
            // The first tap sends the Huey off, but it halts when it first sees the team, and
            // there is no attack.
            Tap(landing);
            OrdersPlay.Settle();
            Assert.False(rpg.HasAttacked);
            // The next combat roll is set to succeed at the team's chance against the Huey.
            OrdersPlay.NextRoll(true, rpg.GetCombatChance(huey, true, true));
            Tap(landing);
            Run("wait 2");
            OrdersPlay.Settle();
            Assert.True(rpg.HasAttacked);
            // The hit costs the Huey exactly one point of health.
            Assert.Equal(health - 1, huey.Health);
        }

        // ---- The end of the game ----

        [Fact]
        public void AfterItsLastTurnTheGameEndsAndATapShowsTheResultThenTheUniform()
        {
            GameSettings settings = NewGame.Normal();
            settings.Mode = GameSettings.GameMode.Veteran;
            settings.AI = GameSettings.AISetting.Hard;
            // A two-turn game ends when turn 2 ends.
            settings.GameLength = 2;
            GameController game = NewGame.StartAtBase(settings, 1);
            PlayerStats stats = PlayerStats.Instance;

            OrdersPlay.EndTurn();
            Assert.Equal(2, game.TurnNumber);
            // The two Returns end the last turn.
            Run("key Return");
            Run("key Return");
            OrdersPlay.Settle();

            Assert.Equal(GameState.EndGame, game.State);
            // A final value from 50 up to, but not including, 60 gives a victory that is not
            // decisive.
            Assert.True(game.HeartsAndMinds >= 50f && game.HeartsAndMinds < 60f);
            Assert.True(game.EndGameState.Victory);
            Assert.False(game.EndGameState.Decisive);
            Assert.Equal(1, stats.GlobalStats.Stat[(int)GlobalStatType.GamesCompleted].Value);
            Assert.Equal(1, stats.GlobalStats.Stat[(int)GlobalStatType.GameVictories].VeteranValue);
            // Rank points are the kill balance plus a tenth of the hearts and minds, truncated,
            // plus 10 for the victory. For example, no kills or losses and a value of 50 give 0 +
            // 5 + 10 = 15.
            int rank = game.NVAKills + game.VietcongKills - game.USCasualties + (int)(game.HeartsAndMinds * 0.1f) + 10;
            Assert.Equal(rank, stats.GlobalStats.Stat[(int)GlobalStatType.Rank].Value);
            // A first veteran victory earns the service medal, and the toast says so.
            Assert.Equal(1, Achievements.Instance[Achievements.VSM].Level);
            // The toast's lines show up in Look separated by " / ", so they are turned back into
            // line breaks before matching.
            Assert.Contains("You have been awarded\nVietnam Service Medal", Driver.Look().Replace(" / ", "\n"));

            // The first tap on the end screen opens the victory screen.
            Run("tap 640 360");
            VictoryScreen screen = GameUI.Instance.VictoryScreen;
            Assert.True(screen.gameObject.activeSelf);
            Assert.True(screen.Victory.activeSelf);
            Assert.False(screen.Defeat.activeSelf);
            // After the next tap the scene is still GameScene. One more tap after a second's wait
            // loads the Uniform scene.
            Run("tap 640 360");
            Assert.Equal("GameScene", Application.loadedLevelName);
            Run("wait 1");
            Run("tap 640 360");
            Assert.Equal("Uniform", Application.loadedLevelName);
        }

        [Fact]
        public void WithTheAlternateDefeatThreeTurnsInDebtLoseTheGameWhateverTheHeartsAndMinds()
        {
            GameSettings settings = NewGame.Normal();
            settings.AlternateDefeat = true;
            GameController game = NewGame.StartAtBase(settings, 1);
            // Spending the balance plus 5000 leaves the player 5000 in debt.
            game.SpendMoney(game.Money + 5000);
            // Two villages are raised by 30, keeping the average at 50 or above, so the defeat
            // below comes from the debt alone.
            game.Villages[0].ModifyHeartsAndMinds(30);
            game.Villages[1].ModifyHeartsAndMinds(30);

            OrdersPlay.EndTurn();
            OrdersPlay.EndTurn();
            // After two turns in debt the game goes on. Ending a third turn in debt ends it.
            Assert.Equal(2, game.NegativePPTurns);
            Assert.Equal(GameState.WaitingForPlayer, game.State);
            Run("key Return");
            Run("key Return");
            OrdersPlay.Settle();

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

        [Fact]
        public void InTheHeartsAndMindsModeTheGameEndsOnceTheAverageReaches65OrFallsBelow35()
        {
            GameSettings settings = NewGame.Normal();
            settings.VictoryMode = GameSettings.VictorySetting.HM;
            settings.StartingHM = 60;
            GameController game = NewGame.StartAtBase(settings, 1);
            // Every village starts at the chosen value, and so does the history.
            Assert.All(game.Villages, v => Assert.Equal(60, v.HeartsAndMinds));
            Assert.Equal(new[] { 60f }, game.HistoricalHeartsAndMinds);

            OrdersPlay.EndTurn();
            Assert.Equal(GameState.WaitingForPlayer, game.State);
            // Plus 40 takes both villages from 60 to 100.
            game.Villages[0].ModifyHeartsAndMinds(40);
            game.Villages[1].ModifyHeartsAndMinds(40);
            Run("key Return");
            Run("key Return");
            OrdersPlay.Settle();
            Assert.Equal(GameState.EndGame, game.State);
            Assert.True(game.EndGameState.Victory);
            // Reaching the upper threshold gives a decisive victory.
            Assert.True(game.EndGameState.Decisive);
            // Two villages won over completely at the end of a turn earn the civil action citation.
            Assert.Equal(1, Achievements.Instance[Achievements.RVCAC].Level);

            // A second game starts every village at 45. Minus 20 leaves each at 25, so the average
            // is below 35.
            settings.StartingHM = 45;
            game = NewGame.StartAtBase(settings, 1);
            foreach (Village village in game.Villages)
                village.ModifyHeartsAndMinds(-20);
            Assert.True(game.HeartsAndMinds < 35f);
            // Ending the turn with the average under 35 loses the game, and the loss is not
            // decisive.
            Run("key Return");
            Run("key Return");
            OrdersPlay.Settle();
            Assert.Equal(GameState.EndGame, game.State);
            Assert.False(game.EndGameState.Victory);
            Assert.False(game.EndGameState.Decisive);
        }
    }
}
