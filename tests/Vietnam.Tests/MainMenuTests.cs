/*
 * Drives the main menu through the host. Each test loads the MainMenu scene, acts on controls with
 * Run commands (click a handler, press a labelled control, a key, typing) and checks which menu
 * groups are active, the text of named SpriteText labels, PlayerPrefs, the audio volume, save
 * files and the scene that ends up loaded. Save files come either from WriteSave or from a started
 * game, and they live in the fresh data folder GameTest gives each test. Restart resets the engine
 * and reloads the menu so a test can check what a new start keeps.
 */
using System;
using System.IO;
using System.Linq;
using JsonFx.Json;
using UnityEngine;
using Vietnam.GameSystems;
using Vietnam.UI;
using VietnamHost;
using Xunit;

namespace Vietnam.Tests
{
    public class MainMenuTests : GameTest
    {
        private static T Active<T>() where T : class
        {
            // Gives the first active component of the type, or null when none is active.
            return Driver.ActiveComponents<T>().FirstOrDefault();
        }

        private static string Text(string name)
        {
            // Find throws when no object has the name, and the object must carry a SpriteText.
            return Find(name).GetComponent<SpriteText>().Text;
        }

        /// <summary>A save file holding a game with this name, written by the game's JSON writer.</summary>
        private string WriteSave(string file, string name, DateTime written)
        {
            string folder = Path.Combine(DataPath, "saves");
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, file);
            using (JsonWriter writer = new JsonWriter(path, new JsonWriterSettings { TypeHintName = "__typeHint" }))
            {
                // Only the name and default settings are filled in, which is enough for the load
                // list to show an entry.
                writer.Write(new GameData { Name = name, Settings = new GameSettings() });
            }
            // The write time is set after the writer is disposed and the file closed, so the write
            // cannot overwrite it; the load list orders saves by this time.
            File.SetLastWriteTime(path, written);
            return path;
        }

        [Fact]
        public void MenuOpensWithOnlyThePCMainGroup()
        {
            Load("MainMenu");

            Assert.True(Find("PCMain").activeInHierarchy);
            Assert.False(Find("PCTutorialGroup").activeInHierarchy);
            Assert.False(Find("MobileMain").activeInHierarchy);
            Assert.False(Find("MobileTutorialGroup").activeInHierarchy);
            Assert.False(Find("GameModeSelect").activeInHierarchy);
            Assert.NotNull(Active<OptionsManager>());
            Assert.NotNull(Active<Achievements>());
            Assert.True(Active<MainMenu>().ValidationPassed);
            // Passing validation must also leave no log line mentioning validation or a serial.
            Assert.DoesNotContain(Engine.LogLines, l => l.Contains("Validation") || l.Contains("serial"));
        }

        [Fact]
        public void NewGameScoresThePresetsAndStartsWithTheSettingsMade()
        {
            Load("MainMenu");
            Run("click MainMenu.NewGame");
            Assert.False(Find("PCMain").activeInHierarchy);
            // Opening New Game hides the main group and shows the starting preset's score of 160.
            Assert.Equal("160", Text("DifficultyScore"));

            Run("press Veteran");
            Assert.Equal("260", Text("DifficultyScore"));
            Assert.Equal("HARD", Text("Difficulty"));

            Run("press Custom");
            Run("press DifficultyRight");
            Assert.Equal("ELITE", Text("Difficulty"));
            // Raising the difficulty under Custom from the Veteran values adds 295 - 260 = 35
            // points.
            Assert.Equal("295", Text("DifficultyScore"));

            Run("click MainMenu.StartClick");
            Assert.Equal("GameScene", Application.loadedLevelName);
            // The started game carries the Custom mode and the Elite AI chosen in the menu,
            // together with these weather, jungle, money and game length values.
            GameSettings started = GameController.Instance.GameSettings;
            Assert.Equal(GameSettings.GameMode.Custom, started.Mode);
            Assert.Equal(GameSettings.AISetting.Elite, started.AI);
            Assert.Equal(GameSettings.WeatherSettings.Torrential, started.Weather);
            Assert.Equal(GameSettings.JungleSettings.Dense, started.Jungle);
            Assert.Equal(10000, started.StartingMoney);
            Assert.Equal(45, started.GameLength);
        }

        [Fact]
        public void CustomVictoryByHeartsAndMindsLocksTheDurationAndBackReturns()
        {
            Load("MainMenu");
            Run("click MainMenu.NewGame");
            Run("press StartingPPRight");
            Assert.Equal("12500", Text("StartingPP"));

            Run("press Custom");
            Run("press VictoryModeRight");
            Assert.Equal("H&M", Text("VictoryMode"));
            Assert.Equal("135", Text("DifficultyScore"));
            // With victory by hearts and minds, pressing right leaves the duration at 45, so the
            // duration is locked in this mode.
            Run("press GameDurationRight");
            Assert.Equal("45", Text("GameDuration"));

            Run("press DifficultyLeft");
            Assert.Equal("ELITE", Text("Difficulty"));
            // Switching to Elite here adds 220 - 135 = 85 points.
            Assert.Equal("220", Text("DifficultyScore"));

            Run("press GameModeBack");
            Assert.True(Find("PCMain").activeInHierarchy);
            Assert.False(Find("GameModeSelect").activeInHierarchy);
        }

        [Fact]
        public void OptionsApplyIsKeptForTheNextStart()
        {
            Load("MainMenu");
            Run("click MainMenu.Options");
            Run("type VolumeSlider 0.4");
            // Typing into the slider sets the listener volume at once, before Apply.
            Assert.Equal(0.4f, AudioListener.volume, 3);
            Run("press MissionCycle");
            Run("press Apply");
            Assert.False(Find("OptionsMenu").activeInHierarchy);
            // The defaults passed to PlayerPrefs would show if Apply had stored nothing, so these
            // checks prove the keys were written.
            Assert.Equal(0.4f, PlayerPrefs.GetFloat("volume", 1f), 3);
            Assert.Equal(1, PlayerPrefs.GetInt("cycle", 0));

            // Resetting the listener to 1 means the 0.4 seen after Restart can only come from the
            // stored preference.
            AudioListener.volume = 1f;
            Restart("MainMenu");
            Assert.Equal(0.4f, AudioListener.volume, 3);
            Run("click MainMenu.Options");
            // Reopened, the options menu must load the stored values into its slider and toggle.
            Assert.Equal(0.4f, Find("VolumeSlider").GetComponent<UISlider>().Value, 3);
            Assert.Equal(1, Find("MissionCycle").GetComponent<UIStateToggleBtn>().StateNum);
        }

        [Fact]
        public void OptionsEscapeRestoresTheSavedValues()
        {
            Load("MainMenu");
            Run("click MainMenu.Options");
            Run("type VolumeSlider 0.2");
            Run("press MissionCycle");
            Assert.Equal(0.2f, AudioListener.volume, 3);

            Run("key Escape");
            Assert.False(Find("OptionsMenu").activeInHierarchy);
            // Escape puts the volume and mission-cycle option back as they were before the menu
            // opened.
            Assert.Equal(1f, AudioListener.volume, 3);
            Assert.False(OptionsManager.Instance.MissionCycleAppear);
            // The -1 default coming back shows that no volume key was ever written.
            Assert.Equal(-1f, PlayerPrefs.GetFloat("volume", -1f));
        }

        [Fact]
        public void HowToPlayTurnsPagesWithTheDots()
        {
            Load("MainMenu");
            Run("click MainMenu.Help");
            Run("press GETTING STARTED");
            Assert.Equal("Getting Started, page 1 of 3", Text("Body"));
            Run("press Next");
            Run("press Next");
            Assert.Equal("Getting Started, page 3 of 3", Text("Body"));
            // Three dots, one a page, and only the third is lit.
            Assert.Equal(new[] { 0, 0, 1 }, Driver.ActiveComponents<UIStateToggleBtn>().Where(d => d.name == "Dot(Clone)").Select(d => d.StateNum));
            Assert.True(Find("Page3").activeSelf);
            Assert.False(Find("Page1").activeSelf);

            Run("press PageBack");
            Assert.Equal("Getting Started, page 2 of 3", Text("Body"));
            // From page 2, two right presses run past the last page to the chapter list, where no
            // page dots remain.
            Run("key RightArrow");
            Run("key RightArrow");
            Assert.True(Find("ChapterSelectRoot").activeInHierarchy);
            Assert.DoesNotContain(Driver.ActiveComponents<UIStateToggleBtn>(), d => d.name == "Dot(Clone)");

            Run("press HelpClose");
            Assert.False(Find("HowToPlay").activeInHierarchy);
            Assert.True(Find("PCMain").activeInHierarchy);
        }

        [Fact]
        public void LoadListShowsSavesNewestFirstAndDeletes()
        {
            // The older save is two hours old and the newer one hour old, so the list must put
            // Second patrol first.
            string older = WriteSave("game1.sav", "First patrol", DateTime.Now.AddHours(-2));
            string newer = WriteSave("game2.sav", "Second patrol", DateTime.Now.AddHours(-1));
            Load("MainMenu");

            Run("click MainMenu.LoadGame");
            Assert.Equal(new[] { "Second patrol", "First patrol" }, Driver.ActiveComponents<SaveMenuItem>().Select(i => i.Label.Text));
            // Delete stays disabled until a save is picked.
            Assert.False(Find("Delete").GetComponent<UIButton>().controlIsEnabled);

            Run("press First patrol");
            Run("press Delete");
            Assert.False(File.Exists(older));
            Assert.True(File.Exists(newer));
            // Deleting removes only the picked file and its list entry.
            Assert.Equal(new[] { "Second patrol" }, Driver.ActiveComponents<SaveMenuItem>().Select(i => i.Label.Text));

            Run("key Escape");
            Assert.False(Find("SaveMenu").activeInHierarchy);
        }

        [Fact]
        public void ResumeLoadsTheFixedSaveName()
        {
            WriteSave("game1.sav", "Other", DateTime.Now);
            Load("MainMenu");
            Run("click MainMenu.Resume");
            Assert.Equal("MainMenu", Application.loadedLevelName);
            // Resume reads only game.sav, so a differently named save leaves the menu loaded and a
            // FileNotFoundException naming game.sav in the log.
            Assert.Contains(Engine.LogLines, l => l.Contains("FileNotFoundException") && l.Contains("game.sav"));

            // A game played and saved under the name the code resumes.
            Restart("MainMenu");
            Run("click MainMenu.NewGame");
            Run("press Veteran");
            // Starting this game writes auto.sav, which is then copied under the name Resume
            // reads.
            Run("press Start");
            Restart("MainMenu");
            File.Copy(Path.Combine(DataPath, "saves", "auto.sav"), Path.Combine(DataPath, "saves", "game.sav"));
            Run("click MainMenu.Resume");
            Assert.Equal("GameScene", Application.loadedLevelName);
            // The resumed game comes back in the Veteran mode it was started with.
            Assert.Equal(GameSettings.GameMode.Veteran, GameController.Instance.GameMode);
        }

        [Fact]
        public void UniformManualAndQuit()
        {
            Load("MainMenu");
            Run("click MainMenu.Manual");
            // The host records OpenURL calls as log lines, which is how the manual link is
            // checked.
            Assert.Contains("OpenURL: " + Scenes.ManualURL, Engine.LogLines);

            Run("click MainMenu.Uniform");
            Assert.Equal("Uniform", Application.loadedLevelName);
            // Entering the uniform screen from the menu sets ReturnToMenu, and Back then loads
            // MainMenu again.
            Assert.True(DecorationsMenu.ReturnToMenu);

            Run("click DecorationsMenu.Back");
            Assert.Equal("MainMenu", Application.loadedLevelName);
            Run("click MainMenu.Quit");
            // Quit only raises the engine's QuitRequested flag, which the test reads.
            Assert.True(Engine.QuitRequested);
        }
    }
}
