using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Vietnam.Terrain;
using VietnamHost;

namespace Vietnam.Tests
{
    /// <summary>
    /// Each test starts from a reset engine with its own data folder and the host's scenes registered.
    /// </summary>
    public abstract class GameTest : IDisposable
    {
        protected readonly string DataPath;

        protected GameTest()
        {
            DataPath = Path.Combine(Path.GetTempPath(), "vietnam-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(DataPath);
            Environment.SetEnvironmentVariable("VIETNAM_DATA_PATH", DataPath);
            Engine.Reset();
            Scenes.RegisterAll();
        }

        /// <summary>Loads a scene by name, as the game does, and runs frames until it is idle.</summary>
        protected static void Load(string scene)
        {
            Application.LoadLevel(scene);
            Driver.RunUntilIdle();
        }

        protected static void Run(string command)
        {
            Driver.Execute(command);
        }

        /// <summary>The game starts again: the engine is reset and the scene loaded afresh.</summary>
        protected static void Restart(string scene)
        {
            Engine.Reset();
            Scenes.RegisterAll();
            Load(scene);
        }

        /// <summary>The first game object of this name, active or not.</summary>
        public static GameObject Find(string name) => Engine.AllGameObjects.First(g => g.name == name);

        public static MapManager Map => MapManager.Instance;

        public static IEnumerable<MapTile> PlayableTiles()
        {
            for (int x = 0; x < Map.PlayableMapWidth; x++)
                for (int y = 0; y < Map.PlayableMapHeight; y++)
                    yield return Map.Grid[Map.RectToHexSpace(x, y)];
        }

        public static bool Has(MapTile tile, OverlayType overlay) => tile.Overlays[(int)overlay].OverlayActive;

        /// <summary>A left click on the tile, through Input, as a player taps it.</summary>
        public static void Tap(MapTile tile) => Driver.Click(Driver.ScreenPointOf(tile.transform.position), 0);

        public void Dispose()
        {
            Engine.Reset();
            try { Directory.Delete(DataPath, true); } catch (IOException) { }
        }
    }
}
