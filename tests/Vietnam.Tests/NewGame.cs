using UnityEngine;
using Vietnam.GameSystems;
using VietnamHost;

namespace Vietnam.Tests
{
    /// <summary>
    /// Starts a new game the way the main menu does (GameController.StartNewGame, which loads the
    /// game scene through the loading scene) and runs frames until the game is idle at turn 1,
    /// with the CIA map open. For the game scene's tests and those that play on from it.
    /// </summary>
    public static class NewGame
    {
        /// <summary>The main menu's Normal settings, with fixed starting units.</summary>
        public static GameSettings Normal()
        {
            return new GameSettings
            {
                Mode = GameSettings.GameMode.Normal,
                AI = GameSettings.AISetting.Easy,
                StartupConfig = GameSettings.StartingUnits.Fixed,
                Weather = GameSettings.WeatherSettings.Mild,
                Jungle = GameSettings.JungleSettings.Normal,
                HeartsAndMindsMode = GameSettings.HMMode.Fixed,
                StartingHM = 50,
                StartingMoney = 12500,
                GameLength = 45,
            };
        }

        /// <summary>
        /// Starts a game with these settings (Normal if null), the pointer mid-screen. With a seed, the engine's random
        /// generator is seeded first, so the level seed the game draws, and so the map, is the same
        /// for the same seed.
        /// </summary>
        public static GameController Start(GameSettings settings = null, int? seed = null)
        {
            if (seed.HasValue)
                Random.seed = seed.Value;
            // The pointer rests mid-screen, away from the edges where the camera pans.
            Engine.SetMousePosition(new Vector3(Screen.width / 2f, Screen.height / 2f, 0));
            GameController.StartNewGame(settings ?? Normal());
            Driver.RunUntilIdle();
            return GameController.Instance;
        }

        /// <summary>
        /// Starts a game as Start does, then closes the CIA map (M) and pans to the main base (Home),
        /// where the units start, so that they are on screen for taps.
        /// </summary>
        public static GameController StartAtBase(GameSettings settings = null, int? seed = null)
        {
            GameController game = Start(settings, seed);
            Driver.Execute("key M");
            Driver.Execute("key Home");
            return game;
        }
    }
}
