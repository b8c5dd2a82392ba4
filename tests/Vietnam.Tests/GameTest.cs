using System;
using System.IO;
using UnityEngine;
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

        public void Dispose()
        {
            Engine.Reset();
            try { Directory.Delete(DataPath, true); } catch (IOException) { }
        }
    }
}
