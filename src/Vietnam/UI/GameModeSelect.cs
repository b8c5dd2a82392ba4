/*
 * Runs a new-game options menu in which three toggle buttons pick a Normal, Veteran or Custom
 * setup. A preset click pushes a fixed GameSettings into the selection components and locks them,
 * while Custom unlocks them for editing. GetGameSettings reads the components back into a new
 * GameSettings by turning each selected index into a value. Update does this every frame to show a
 * difficulty score, and in Custom mode it also ties the duration selector to the victory mode.
 * CurrentMode is the shared state: only the click handlers set it, and both GetGameSettings and
 * Update read it.
 */
namespace Vietnam.UI {
    using Vietnam.Audio;
    using Vietnam.GameSystems;
    using UnityEngine;

    public class GameModeSelect : MonoBehaviour {

        /// <summary>
        /// Each selector is optional. A null one is skipped both when reading and when displaying,
        /// so its field keeps whatever the GameSettings constructor sets.
        /// </summary>
        public SelectionComponent Difficulty;
        public SelectionComponent Jungle;
        public SelectionComponent Weather;
        public SelectionComponent StartingPP;
        public SelectionComponent VillageHMMode;
        public SelectionComponent StartingHM;
        public SelectionComponent VictoryMode;
        public SelectionComponent StartingUnits;
        public SelectionComponent AltDefeat;
        public SelectionComponent GameDuration;

        public SpriteText DifficultyValue;
        public UIStateToggleBtn Normal;
        public UIStateToggleBtn Veteran;
        public UIStateToggleBtn Custom;

        /// <summary>
        /// GetGameSettings copies this into Mode, so the mode comes from the last button clicked
        /// and not from the preset object's own Mode field.
        /// </summary>
        private GameSettings.GameMode CurrentMode;

        public void NormalClick() {
            SoundBank.PlaySound("UIImportantClick", Vector3.zero);
            this.ShowSettings(NormalSettings, false);
            this.Normal.SetState(1);
            this.Veteran.SetState(0);
            this.Custom.SetState(0);
            this.CurrentMode = GameSettings.GameMode.Normal;
        }
        public void VeteranClick() {
            SoundBank.PlaySound("UIImportantClick", Vector3.zero);
            this.ShowSettings(VeteranSettings, false);
            this.Normal.SetState(0);
            this.Veteran.SetState(1);
            this.Custom.SetState(0);
            this.CurrentMode = GameSettings.GameMode.Veteran;
        }
        public void CustomClick() {
            SoundBank.PlaySound("UIImportantClick", Vector3.zero);
            // Custom passes no settings, so the components are unlocked but keep their current
            // indices, and the player starts editing from the last preset shown.
            this.ShowSettings(null, true);
            this.Normal.SetState(0);
            this.Veteran.SetState(0);
            this.Custom.SetState(1);
            this.CurrentMode = GameSettings.GameMode.Custom;
        }

        public void Show() {
            this.gameObject.SetActive(true);
            // Opening the menu always resets it to the Normal preset, whatever was chosen last
            // time.
            this.NormalClick();
        }
        public void Hide() {
            this.gameObject.SetActive(false);
        }

        /// <summary>
        /// Get the Game Settings expressed by all the various settings on screen
        /// </summary>
        public GameSettings GetGameSettings() {
            GameSettings Settings = new GameSettings();
            Settings.Mode = this.CurrentMode;
            if (this.Difficulty != null) {
                // These enum casts only give the right value if the selector's options are in the
                // same order as the enum's members.
                Settings.AI = (GameSettings.AISetting)this.Difficulty.SelectedIndex;
            }
            if (this.Jungle != null) {
                Settings.Jungle = (GameSettings.JungleSettings)this.Jungle.SelectedIndex;
            }
            if (this.Weather != null) {
                Settings.Weather = (GameSettings.WeatherSettings)this.Weather.SelectedIndex;
            }
            if (this.StartingPP != null) {
                // The index maps linearly: index 0 gives 5000 and each step adds 2500, so Normal's
                // 12500 is index 3 and Veteran's 10000 is index 2.
                Settings.StartingMoney = this.StartingPP.SelectedIndex * 2500 + 5000;
            }
            if (this.VillageHMMode != null) {
                Settings.HeartsAndMindsMode = (GameSettings.HMMode)this.VillageHMMode.SelectedIndex;
            }
            if (this.StartingHM != null) {
                // Index 0 gives 45 and each step adds 5, so the presets' 50 is index 1.
                Settings.StartingHM = this.StartingHM.SelectedIndex * 5 + 45;
            }
            if (this.VictoryMode != null) {
                Settings.VictoryMode = (GameSettings.VictorySetting)this.VictoryMode.SelectedIndex;
            }
            if (this.StartingUnits != null) {
                Settings.StartupConfig = (GameSettings.StartingUnits)this.StartingUnits.SelectedIndex;
            }
            if (this.AltDefeat != null) {
                // Only index 1 turns alternate defeat on; every other index leaves it off.
                Settings.AlternateDefeat = (this.AltDefeat.SelectedIndex == 1);
            }
            if (this.GameDuration != null) {
                // Index 0 gives 30 and each step adds 15, so the presets' 45 is index 1.
                Settings.GameLength = this.GameDuration.SelectedIndex * 15 + 30;
            }
            return Settings;
        }

        /// <summary>
        /// Display a given settings list in the menu
        /// </summary>
        private void ShowSettings(GameSettings SettingsToShow, bool Custom) {
            // If we are custom, let the player edit the selection components
            if (Custom) {
                // Enable all the selection components
                if (this.Difficulty != null) {
                    this.Difficulty.SetEnabled(true);
                }
                if (this.Jungle != null) {
                    this.Jungle.SetEnabled(true);
                }
                if (this.Weather != null) {
                    this.Weather.SetEnabled(true);
                }
                if (this.StartingPP != null) {
                    this.StartingPP.SetEnabled(true);
                }
                if (this.VillageHMMode != null) {
                    this.VillageHMMode.SetEnabled(true);
                }
                if (this.StartingHM != null) {
                    this.StartingHM.SetEnabled(true);
                }
                if (this.VictoryMode != null) {
                    this.VictoryMode.SetEnabled(true);
                }
                if (this.StartingUnits != null) {
                    this.StartingUnits.SetEnabled(true);
                }
                if (this.AltDefeat != null) {
                    this.AltDefeat.SetEnabled(true);
                }
                if (this.GameDuration != null) {
                    this.GameDuration.SetEnabled(true);
                }
            // Else, if we are choosing settings here...
            } else if (SettingsToShow != null) {
                // But disable all the selection components
                if (this.Difficulty != null) {
                    this.Difficulty.SetEnabled(false);
                    // Lines up the selectors with the preset's values before locking them.
                    // SetEnabled(false) comes first, so the player cannot change them.
                    this.Difficulty.SetIndex((int)SettingsToShow.AI);
                }
                if (this.Jungle != null) {
                    this.Jungle.SetEnabled(false);
                    this.Jungle.SetIndex((int)SettingsToShow.Jungle);
                }
                if (this.Weather != null) {
                    this.Weather.SetEnabled(false);
                    this.Weather.SetIndex((int)SettingsToShow.Weather);
                }
                if (this.StartingPP != null) {
                    this.StartingPP.SetEnabled(false);
                    // This reverses the mapping in GetGameSettings. Integer division truncates, so
                    // an amount that is not on the 2500 grid lands on the index below it; for
                    // example, 11000 gives (6000 / 2500) = 2.
                    this.StartingPP.SetIndex((SettingsToShow.StartingMoney - 5000) / 2500);
                }
                if (this.VillageHMMode != null) {
                    this.VillageHMMode.SetEnabled(false);
                    this.VillageHMMode.SetIndex((int)SettingsToShow.HeartsAndMindsMode);
                }
                if (this.StartingHM != null) {
                    this.StartingHM.SetEnabled(false);
                    // Reverses the StartingHM mapping: (50 - 45) / 5 = 1.
                    this.StartingHM.SetIndex((SettingsToShow.StartingHM - 45) / 5);
                }
                if (this.VictoryMode != null) {
                    this.VictoryMode.SetEnabled(false);
                    this.VictoryMode.SetIndex((int)SettingsToShow.VictoryMode);
                }
                if (this.StartingUnits != null) {
                    this.StartingUnits.SetEnabled(false);
                    this.StartingUnits.SetIndex((int)SettingsToShow.StartupConfig);
                }
                if (this.AltDefeat != null) {
                    this.AltDefeat.SetEnabled(false);
                    this.AltDefeat.SetIndex(SettingsToShow.AlternateDefeat ? 1 : 0);
                }
                if (this.GameDuration != null) {
                    this.GameDuration.SetEnabled(false);
                    // Reverses the GameLength mapping: (45 - 30) / 15 = 1.
                    this.GameDuration.SetIndex((SettingsToShow.GameLength - 30) / 15);
                }
            }
        }

        /// <summary>
        /// The Normal preset only sets these four fields. AI, Jungle and the other fields take
        /// their GameSettings defaults, which ShowSettings then writes into the selectors as
        /// indices.
        /// </summary>
        private static GameSettings NormalSettings = new GameSettings()
            { StartingMoney = 12500, Weather = GameSettings.WeatherSettings.Mild,
                StartingHM = 50, GameLength = 45 };
        /// <summary>
        /// Its Mode value is never read here, because ShowSettings ignores Mode and GetGameSettings
        /// uses CurrentMode instead.
        /// </summary>
        private static GameSettings VeteranSettings = new GameSettings()
            {
                AI = GameSettings.AISetting.Hard,
                StartingMoney = 10000,
                Mode = GameSettings.GameMode.Veteran,
                Weather = GameSettings.WeatherSettings.Torrential,
                Jungle = GameSettings.JungleSettings.Dense,
                StartingHM = 50,
                GameLength = 45
            };

        void Update() {
            if (this.DifficultyValue != null) {
                // Builds a new GameSettings every frame so the difficulty score follows each
                // change the player makes.
                this.DifficultyValue.Text = GameController.ScoreDifficulty(GetGameSettings()).ToString();
            }
            // If we're custom, some settings have no meaning unless we're using the 'Default' option
            if (this.CurrentMode == GameSettings.GameMode.Custom) {
                // This check only runs in Custom mode. In the presets, ShowSettings has already
                // locked the duration selector.
                if (this.VictoryMode != null && this.GameDuration != null) {
                    GameSettings.VictorySetting VictoryMode = (GameSettings.VictorySetting)this.VictoryMode.SelectedIndex;
                    // Any victory mode other than Default locks the duration selector. Its index
                    // is still read by GetGameSettings, so the last duration chosen is still
                    // passed on in the settings.
                    if (VictoryMode != GameSettings.VictorySetting.Default) {
                        this.GameDuration.SetEnabled(false);
                    } else {
                        this.GameDuration.SetEnabled(true);
                    }
                }
            }
        }
    }
}
