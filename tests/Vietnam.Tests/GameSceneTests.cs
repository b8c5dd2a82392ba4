/*
 * Drives the game scene end to end. Most tests start a game through NewGame, optionally with
 * settings or a seed, then feed input as Run commands or as raw Engine mouse presses and frame
 * steps. They check the controller's state, tile overlays read through Has, UI labels, the text
 * dump from Driver.Look and the camera. Tile scans mostly go through PlayableTiles from GameTest,
 * so tile counts and the MapText string follow its column-by-column order. MapText turns a map
 * into one character a tile so two starts can be compared as strings, and the last test loads the
 * separate TestHexGrid scene instead of a game.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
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
    public class GameSceneTests : GameTest
    {
        /// <summary>The map's terrain, villages and base, one character a tile.</summary>
        private static string MapText(GameController game)
        {
            StringBuilder text = new StringBuilder();
            // The checks run in a fixed priority: village, any other building, river, road, rice,
            // rocks, jungle, else '.'. A tile with both road and jungle therefore reads '=', and
            // only the first matching feature shows.
            foreach (MapTile tile in PlayableTiles())
                text.Append(tile.ContainedBuilding is Village ? 'V' : tile.ContainedBuilding != null ? 'B' : Has(tile, OverlayType.River) ? '~'
                    : Has(tile, OverlayType.Road) ? '=' : tile.Rice != null ? 'r' : tile.Rocks != null ? 'o' : Has(tile, OverlayType.Jungle) ? 'J' : '.');
            return text.ToString();
        }

        /// <summary>
        /// Unlike Tap, this only moves the pointer to the tile's screen point, for tests that need
        /// hover feedback rather than a click.
        /// </summary>
        private static void Hover(MapTile tile) => Driver.MoveTo(Driver.ScreenPointOf(tile.transform.position));

        [Fact]
        public void NewGameBuildsTheMapSpawnsTheUnitsAndStartsTurnOne()
        {
            GameController game = NewGame.Start();

            Assert.Equal("GameScene", Application.loadedLevelName);
            Assert.Equal(1, game.TurnNumber);
            Assert.Equal(GameState.WaitingForPlayer, game.State);
            List<MapTile> tiles = PlayableTiles().ToList();
            // Each playable tile is yielded once, so the count must equal the host's grid width
            // times its height, with no tiles missing or repeated.
            Assert.Equal(Scenes.GameGridWidth * Scenes.GameGridHeight, tiles.Count);
            Assert.Contains(tiles, t => Has(t, OverlayType.River));
            Assert.Contains(tiles, t => Has(t, OverlayType.Jungle));
            Assert.Contains(tiles, t => Has(t, OverlayType.Road));
            Assert.Contains(Map.Grid, p => Map.Grid[p].Rocks != null);
            Assert.Equal(8, game.Villages.Count);
            MapTile baseTile = game.USABase.ContainingTile;
            Assert.False(Has(baseTile, OverlayType.Jungle));

            // The fixed starting units, on the base; the money is untouched.
            Assert.Equal(game.StartingUnits, game.PlayerUnits.Select(u => u.SaveData.ObjectType));
            Assert.All(game.PlayerUnits, u => Assert.Same(baseTile, u.ContainingTile));
            // With the fixed starting units nothing is spent, so the money stays at 12500; the
            // random-units test below builds on this figure.
            Assert.Equal(12500, game.Money);

            // Fog beyond the units' sight, none on the base; tunnels placed.
            Assert.False(Has(baseTile, OverlayType.Fog));
            // Fog is checked by hex distance only one way: every tile more than 3 steps from the
            // base must be fogged, while tiles within 3 are not checked here.
            Assert.True(tiles.Where(t => t.Position.DistanceFrom(baseTile.Position) > 3).All(t => Has(t, OverlayType.Fog)));
            Assert.Contains(tiles, t => AIController.Instance.TileHasTunnel(t));

            // The label groups thousands with a space, so 12500 reads "12 500".
            Assert.Equal("12 500", GameUI.Instance.MoneyLabel.Text);
            Assert.Equal("50", GameUI.Instance.HeartsAndMindsScoreLabel.Text);
            // The autosave lands in this test's own data folder, since GameTest points
            // VIETNAM_DATA_PATH at DataPath.
            Assert.True(File.Exists(Path.Combine(DataPath, "saves", "auto.sav")));
            Assert.True(GameUI.Instance.CIAMapMode);
        }

        [Fact]
        public void RandomStartingUnitsArePaidForOutOfTheFixedOnesMoney()
        {
            GameSettings settings = NewGame.Normal();
            settings.StartupConfig = GameSettings.StartingUnits.Random;
            GameController game = NewGame.Start(settings);

            int refund = game.StartingUnits.Sum(t => game.GetUnitBaseCost(t));
            int spent = game.PlayerUnits.Sum(u => game.GetUnitBaseCost(u.SaveData.ObjectType));
            // The fixed units' cost is refunded and the random ones' cost is charged. For example,
            // fixed units costing 3000 and random ones costing 2500 would leave 12500 + 3000 -
            // 2500 = 13000.
            Assert.Equal(12500 + refund - spent, game.Money);
            Assert.True(game.Money >= game.MinRemainingMoney);
            Assert.Contains(game.PlayerUnits, u => u.SaveData.ObjectType == SavableObjectType.Infantry);
        }

        [Fact]
        public void TheSameSeedGivesTheSameMap()
        {
            string first = MapText(NewGame.Start(seed: 7));
            string again = MapText(NewGame.Start(seed: 7));
            string other = MapText(NewGame.Start(seed: 8));

            // The same seed must rebuild the same map character for character, and a neighbouring
            // seed must give a different one.
            Assert.Equal(first, again);
            Assert.NotEqual(first, other);
        }

        [Fact]
        public void DenseJungleStartsTheRiverThreeRowsFurtherSouthOnTheSameSeed()
        {
            PointyHexPoint start = NewGame.Start(seed: 7).RiverPoints[0];
            int normal = Map.HexToRectSpace(start).Y;
            GameSettings dense = NewGame.Normal();
            dense.Jungle = GameSettings.JungleSettings.Dense;
            start = NewGame.Start(dense, seed: 7).RiverPoints[0];
            int denser = Map.HexToRectSpace(start).Y;

            // The river's first point is compared in rect space, so a normal start at row Y 10
            // would be at row 7 with dense jungle.
            Assert.Equal(normal - 3, denser);
        }

        [Fact]
        public void LookShowsTheCIAMapThenTheHudWithACountdown()
        {
            GameController game = NewGame.Start();

            string map = Driver.Look();
            Assert.Contains("TurnNumber: 1 (45)", map);
            Assert.Contains("GameMode: Normal", map);
            Assert.Contains("HMScore: 50", map);
            Assert.Contains("VCUnits: 0", map);
            Assert.Contains("USKills: 0", map);
            Assert.Contains("SVFlag: SV", map);
            Assert.DoesNotContain("MoneyLabel", map);
            // The graph: the starting value and the current one, halfway up the 40..60 band.
            Vector3[] graph = (Vector3[])typeof(LineRenderer).GetField("m_Positions", BindingFlags.Instance | BindingFlags.NonPublic)
                .GetValue(GameUI.Instance.CIAMap.HeartsAndMindsLine);
            // Halfway up the band is (50 - 40) / (60 - 40) = 0.5, and both points must sit there
            // on turn one.
            Assert.Equal(new[] { 0.5f, 0.5f }, graph.Select(p => p.y));

            // Key M leaves the CIA map for the HUD; the rest of these inputs run before the HUD is
            // dumped.
            Run("key M");
            Run("key Home");
            Run("key Alpha2");
            Run("tap USABase(Clone)");
            Run("wait 2");
            string hud = Driver.Look();
            // After these inputs the HUD shows 12 000, which is 500 below the 12 500 the game
            // started with.
            Assert.Contains("MoneyLabel: 12 000", hud);
            Assert.Contains("HeartsAndMindsScoreLabel: 50", hud);
            Assert.Contains("SVFlag: SV", hud);
            Assert.DoesNotContain("USFlag", hud);
            Assert.Contains("[AirSupplyButton] \"1\" (disabled)", hud);
            Assert.DoesNotContain("TurnNumber", hud);
        }

        [Fact]
        public void TappingTheBaseListsItsUnitsAndAChosenOneIsSelectedUntilARightClick()
        {
            GameController game = NewGame.StartAtBase();

            Run("tap USABase(Clone)");
            Assert.True(GameUI.Instance.SelectionMenu.gameObject.activeSelf);
            // The base's menu must list six entries, and a unit is then chosen by its label text.
            Assert.Equal(6, GameUI.Instance.SelectionMenu.ScrollList.GetComponentsInChildren<SelectionMenuItem>().Length);
            Run("press 2nd Infantry");

            USAUnit infantry = game.PlayerUnits.Single(u => u.CustomName == "2nd Infantry");
            Assert.Same(infantry, game.SelectedObject);
            Assert.Equal(PopupOptions.Move, GameUI.Instance.State);
            Assert.Contains("[Attack]", Driver.Look());
            List<MapTile> range = PlayableTiles().Where(t => Has(t, OverlayType.MoveRange)).ToList();
            Assert.NotEmpty(range);
            // The farthest tile with the MoveRange overlay must be exactly MovementRange hexes
            // away, so the overlay reaches the full range and goes no further.
            Assert.Equal(infantry.MovementRange, range.Max(t => t.Position.DistanceFrom(infantry.ContainingTile.Position)));

            // PageDown must move the selection to a different unit that is still a USAUnit.
            Run("key PageDown");
            Assert.NotSame(infantry, game.SelectedObject);
            Assert.IsAssignableFrom<USAUnit>(game.SelectedObject);

            // A right click clears the selection, the Attack button and every MoveRange overlay
            // together.
            Run("rclick");
            Assert.Null(game.SelectedObject);
            Assert.DoesNotContain("[Attack]", Driver.Look());
            Assert.DoesNotContain(PlayableTiles(), t => Has(t, OverlayType.MoveRange));

            Run("tap USABase(Clone)");
            Run("key Escape");
            Assert.False(GameUI.Instance.SelectionMenu.gameObject.activeSelf);
        }

        [Fact]
        public void HoveringShowsThePathWithTurnCountersAndTheHitChanceAndDetailsRenameTheUnit()
        {
            GameController game = NewGame.StartAtBase();
            Run("key PageDown");
            USAUnit infantry = (USAUnit)game.SelectedObject;
            MapTile baseTile = infantry.ContainingTile;

            // A tile four steps away over open ground (3 a step): the 6 moves run out at the second step.
            MapTile far = PlayableTiles().First(t => t.Position.DistanceFrom(baseTile.Position) == 4
                && Map.GetPath(infantry, t.Position, false)?.Count == 5
                && Map.GetPath(infantry, t.Position, false).Skip(1).Select(p => Map.Grid[p])
                    .All(step => !Has(step, OverlayType.Road) && !Has(step, OverlayType.Jungle) && !Has(step, OverlayType.River)));
            Hover(far);
            // All five path points, the start tile included, carry the Path overlay.
            Assert.Equal(5, PlayableTiles().Count(t => Has(t, OverlayType.Path)));
            Assert.Contains("TurnCounterLabel: 1", Driver.Look());

            // An enemy on a clear tile next to the base: 4, and 1 for the rangers' spotting, against 3.
            MapTile next = baseTile.Position.GetNeighbors().Select(p => Map.Grid[p]).First(t => !Has(t, OverlayType.Road)
                && !Has(t, OverlayType.River) && !Has(t, OverlayType.Jungle) && t.Rice == null && t.Rocks == null && t.ContainedBuilding == null);
            EnemyUnit enemy = (EnemyUnit)game.SpawnUnit(SavableObjectType.VCUnit, next.Position);
            // The enemy is marked detected and frames run until idle before the hover, so the
            // hover info is built for a visible enemy.
            enemy.OnDetect(false);
            Driver.RunUntilIdle();
            Hover(next);
            UnitHoverInfo hover = GameUI.Instance.HoverInfo;
            Assert.True(hover.gameObject.activeSelf);
            // The label reads 62, which matches 5 out of 5 + 3, that is 62.5, with the fraction
            // dropped.
            Assert.Equal("62", hover.AttackChanceWidget.AttackChanceLabel.Text);
            Assert.True(hover.AttackChanceWidget.Spotting.activeSelf);
            // After a second the tooltip names it by the pointer, the background sprite being optional.
            TooltipController tooltips = TooltipController.Instance;
            // With no background sprite set, the tooltip must still appear and carry the enemy's
            // name.
            tooltips.TooltipBackgroundSprite = null;
            // 1.5 seconds passes the one-second tooltip delay with room to spare.
            Run("wait 1.5");
            Assert.Equal(enemy.Name, tooltips.TooltipString.Text);
            Assert.Equal(tooltips.TooltipDepth, tooltips.TooltipPanel.transform.position.z);

            Run("key I");
            Assert.Contains("NameLabel: INFANTRY", Driver.Look());
            // Typing into the details panel's name field must rename the unit object itself.
            Run("type CustomNameField Tigers");
            Assert.Equal("Tigers", infantry.CustomName);
        }

        [Fact]
        public void TheCameraPansWithKeysAndTheEdgeZoomsWithTheWheelAndFollowsAMovingUnit()
        {
            GameController game = NewGame.Start();
            // Key M leaves the CIA map first, so the camera inputs below act on the game view.
            Run("key M");
            CameraController camera = CameraController.Instance;

            Vector3 before = camera.LookPosition;
            Run("key RightArrow");
            Assert.True(camera.LookPosition.x > before.x);
            before = camera.LookPosition;
            // The pointer at x 0 sits in the left edge band and pans left, and moving it back to
            // 640, 360 stops the edge pan before the check.
            Run("move 0 360");
            Run("move 640 360");
            Assert.True(camera.LookPosition.x < before.x - 1f);
            float zoom = camera.ZoomDist;
            // A positive wheel step zooms in, so ZoomDist must shrink.
            Run("scroll 0.5");
            Assert.True(camera.ZoomDist < zoom);

            // A right drag held 100 pixels right of its start for a second pans at most
            // MouseRMBPanSpeed world units a second per 1000 pixels.
            before = camera.LookPosition;
            // The right button goes down at 640, 360, where the pointer was left, and one frame is
            // stepped so the drag starts there; the move to 740 is then 100 pixels right.
            Engine.SetMouseButton(1, true);
            Engine.Step();
            Engine.SetMousePosition(new Vector3(740, 360, 0));
            // Frames are stepped for one second of game time. With a FrameTime of 0.02 that is
            // frames 0 to 49, 50 steps in all.
            for (int frame = 0; frame * Engine.FrameTime < 1f; frame++)
                Engine.Step();
            Engine.SetMouseButton(1, false);
            Run("move 640 360");
            // The lower bound 0.01 proves the drag panned at all. The upper bound is
            // MouseRMBPanSpeed × 100 / 1000, so a speed of 20 would allow at most 2 units.
            Assert.InRange(camera.LookPosition.x - before.x, 0.01f, camera.MouseRMBPanSpeed * 100 / 1000f);

            // A unit in the middle of the map, away from the camera's bounds, moves two rows south.
            MapTile start = PlayableTiles().Where(t => !Has(t, OverlayType.Jungle) && !Has(t, OverlayType.River) && t.ContainedUnits.Count == 0 && t.ContainedBuilding == null)
                .OrderBy(t => t.transform.position.magnitude).First();
            USAUnit unit = (USAUnit)game.SpawnUnit(SavableObjectType.Infantry, start.Position);
            Tap(start);
            // The target is two hexes off along a three-point path that avoids jungle and river
            // and costs no more than MovesLeft, so the move finishes this turn. The smallest z is
            // chosen so the camera must follow southward.
            MapTile target = PlayableTiles().Where(t => t.Position.DistanceFrom(start.Position) == 2
                && Map.GetPath(unit, t.Position, false) is var path && path?.Count == 3 && !Has(t, OverlayType.Jungle) && !Has(t, OverlayType.River)
                && unit.GetMovementCost(path[0], path[1]) + unit.GetMovementCost(path[1], path[2]) <= unit.MovesLeft)
                .OrderBy(t => t.transform.position.z).First();
            Vector3 startLook = camera.LookPosition;
            // The pointer is placed, then pressed and released on separate frames, so Input sees a
            // full left click on the target and the selected unit is ordered there.
            Engine.SetMousePosition(Driver.ScreenPointOf(target.transform.position));
            Engine.Step();
            Engine.SetMouseButton(0, true);
            Engine.Step();
            Engine.SetMouseButton(0, false);
            Engine.Step();
            // The pointer resting in the right edge band while the unit moves leaves it tracked.
            Engine.SetMousePosition(new Vector3(Screen.width - 1, 360, 0));
            for (int frame = 0; frame < 10; frame++)
                Engine.Step();
            Assert.Same(unit, camera.TrackingUnit);
            Run("move 640 360");
            Assert.Same(target, unit.ContainingTile);
            // After the move the look point must have moved more than 2 units in z and match the
            // unit's x and z to two decimals.
            Assert.True(camera.LookPosition.z < startLook.z - 2f);
            Assert.Equal(unit.transform.position.z, camera.LookPosition.z, 2);
            Assert.Equal(unit.transform.position.x, camera.LookPosition.x, 2);
        }

        [Fact]
        public void TestHexGridFillsARandomGridAndSpaceMakesANewOne()
        {
            Load("TestHexGrid");
            MapTile[] first = Engine.AllGameObjects.Select(g => g.GetComponent<MapTile>()).Where(t => t != null).ToArray();
            // The grid is (12 + 10) × (8 + 12) = 22 × 20 = 440 tiles, each with at least one
            // visual tile.
            Assert.Equal((12 + 10) * (8 + 12), first.Length);
            Assert.All(first, t => Assert.NotEmpty(t.VisualTiles));
            // The list of visual-tile counts serves as a fingerprint of the random layout.
            string layout = string.Join(",", first.Select(t => t.VisualTiles.Count));

            Run("key Space");
            MapTile[] second = Engine.AllGameObjects.Select(g => g.GetComponent<MapTile>()).Where(t => t != null).ToArray();
            Assert.Equal(first.Length, second.Length);
            // Each old tile must compare equal to null, so Space builds the new grid from fresh
            // objects instead of refilling the first ones.
            Assert.All(first, t => Assert.True(t == null));
            Assert.NotEqual(layout, string.Join(",", second.Select(t => t.VisualTiles.Count)));
        }
    }
}
