/*
 * Drives the main menu. Each public handler plays a click sound, then either opens a sub-menu
 * (help, save menu, options, game mode) or starts play through GameController. Before play starts,
 * every child UIButton is hidden so it can't be pressed again. Awake makes the PC main and
 * tutorial groups the current ones, hides all platform groups, then shows the main group. NewGame,
 * TutorialPage and Back then switch between the main, game-mode and tutorial views. Update handles
 * Escape, and OnGUI draws a registration error overlay whenever ValidationPassed is false.
 */
using UnityEngine;
using System.IO;
using Vietnam.Audio;
using Vietnam.GameSystems;
using Vietnam.Helpers;
using Microsoft.Win32;

namespace Vietnam.UI
{
    public class MainMenu : MonoBehaviour
    {

        public HowToPlay HowToPlay;
        public SaveMenu SaveMenu;
        public OptionsMenu OptionsMenu;
        public GameModeSelect GameMode;
        public GameObject MobileMain;
        public GameObject MobileContinueMain;
        public GameObject PCMain;
        public GameObject MobileTutorialGroup;
        public GameObject PCTutorialGroup;

        /// <summary>
        /// Text file, looked up one folder above Application.dataPath, whose first line must match
        /// the registry serial.
        /// </summary>
        public string WinSerialFileName = "serialreg.txt";
        /// <summary>
        /// Subkey under HKEY_LOCAL_MACHINE that CheckSerialWindows opens to read its "authorized"
        /// value.
        /// </summary>
        public string WinSerialRegName = "SOFTWARE\\Torletro\\Vietnam65";

        public string ManualURL;

        // tracking
        GameObject CurrentPlatformMainGroup;
        /// <summary>
        /// Awake sets these to PCMain and PCTutorialGroup, and every view toggle goes through them,
        /// so both PC groups must be assigned.
        /// </summary>
        GameObject CurrentPlatformTutorialGroup;


        #region Interface

        /// <summary>
        /// Set in Awake. OnGUI draws its blocking overlay only while this is false.
        /// </summary>
        public bool ValidationPassed { get; private set; }

        #endregion


        /// <summary>
        /// Starts the bundled tutorial from the "tutorial" TextAsset resource. If the resource is
        /// missing, nothing happens: no sound plays and no buttons are hidden.
        /// </summary>
        public void Training()
        {
            DeleteGame();

            // Casting a null result to TextAsset stays null, so a missing resource falls through
            // to the check below.
            TextAsset StreamBytes = (TextAsset)Resources.Load("tutorial");

            if (StreamBytes != null)
            {
                // GameController.LoadNewGame is called here with a Stream and in the private
                // LoadGame with a file name, so the embedded save is passed as an in-memory
                // stream.
                MemoryStream AsStream = new MemoryStream(StreamBytes.bytes);

                SoundBank.PlaySound("UIImportantClick", Vector3.zero);

                // GetComponentsInChildren returns only active buttons by default, which is enough:
                // deactivating them stops repeat clicks once loading starts. Uniform, StartGame
                // and LoadGame repeat this loop.
                UIButton[] Buttons = GetComponentsInChildren<UIButton>();
                foreach (UIButton B in Buttons)
                {
                    B.gameObject.SetActive(false);
                }

                GameController.LoadNewGame(AsStream);
            }
        }


        public void StartClick()
        {
            // GameModeSelect supplies the chosen settings, and StartGame then hides the buttons
            // and passes the settings to GameController.
            StartGame(GameMode.GetGameSettings());
        }


        // Tutorial page
        public void TutorialPage()
        {
            SoundBank.PlaySound("UIImportantClick", Vector3.zero);
            // Shows the tutorial view in place of the main group. Back reverses both changes.
            CurrentPlatformTutorialGroup.SetActive(true);
            CurrentPlatformMainGroup.SetActive(false);
        }


        public void Help()
        {
            SoundBank.PlaySound("UIImportantClick", Vector3.zero);

            if (HowToPlay != null)
            {
                HowToPlay.Show();
            }
        }


        public void Resume()
        {
            // Always loads the fixed name "game.sav" through the private LoadGame(string)
            // overload, not the public LoadGame, which only opens the save menu.
            LoadGame("game.sav");
        }


        public void NewGame()
        {
            SoundBank.PlaySound("UIImportantClick", Vector3.zero);

            CurrentPlatformMainGroup.SetActive(false);
            GameMode.Show();
        }


        /// <summary>
        /// Only opens SaveMenu, passing false. The buttons stay active because no game is started
        /// here.
        /// </summary>
        public void LoadGame()
        {
            SoundBank.PlaySound("UIImportantClick", Vector3.zero);

            if (SaveMenu != null)
            {
                SaveMenu.Show(false);
            }
        }


        /// <summary>
        /// Works from either the game-mode view or the tutorial view. Both are hidden whichever one
        /// was open, and the main group is shown again. Update calls this when Escape is pressed in
        /// the tutorial view.
        /// </summary>
        public void Back()
        {
            SoundBank.PlaySound("UIImportantClick", Vector3.zero);

            GameMode.Hide();
            CurrentPlatformMainGroup.SetActive(true);
            CurrentPlatformTutorialGroup.SetActive(false);

        }


        public void Uniform()
        {
            SoundBank.PlaySound("UIImportantClick", Vector3.zero);

            UIButton[] Buttons = GetComponentsInChildren<UIButton>();
            foreach (UIButton B in Buttons)
            {
                B.gameObject.SetActive(false);
            }

            // Static flag on DecorationsMenu, set before the scene change is requested so it is
            // already in place when the Uniform scene starts.
            DecorationsMenu.ReturnToMenu = true;
            LoadingManager.LoadScene("Uniform");
        }

        #region import Helpers

        /// <summary>
        /// Shared by StartClick. It hides the buttons first and then passes the settings on.
        /// </summary>
        private void StartGame(GameSettings Settings)
        {
            SoundBank.PlaySound("UIImportantClick", Vector3.zero);

            UIButton[] Buttons = GetComponentsInChildren<UIButton>();
            foreach (UIButton B in Buttons)
            {
                B.gameObject.SetActive(false);
            }

            GameController.StartNewGame(Settings);
        }


        /// <summary>
        /// Does nothing if OptionsMenu is unassigned. Update reads OptionsMenu every frame, though,
        /// so it needs the reference anyway.
        /// </summary>
        private void Options()
        {
            SoundBank.PlaySound("UIImportantClick", Vector3.zero);

            if (OptionsMenu != null)
            {
                OptionsMenu.Show();
            }
        }


        /// <summary>
        /// Used by Resume. The file name goes to GameController unchanged.
        /// </summary>
        private void LoadGame(string Filename)
        {
            SoundBank.PlaySound("UIImportantClick", Vector3.zero);

            UIButton[] Buttons = GetComponentsInChildren<UIButton>();
            foreach (UIButton B in Buttons)
            {
                B.gameObject.SetActive(false);
            }

            GameController.LoadNewGame(Filename);
        }

        

        private void Manual()
        {
            // Passes ManualURL straight to Application.OpenURL, which hands it to the platform's
            // default handler.
            Application.OpenURL(this.ManualURL);
        }

        private void Quit()
        {
            SoundBank.PlaySound("UIImportantClick", Vector3.zero);
            // Application.Quit has no effect when running inside the editor.
            Application.Quit();
        }

        private void DeleteGame()
        {

        }

        /// <summary>
        /// Passes only when the registry value "authorized" exists and equals the serial file's
        /// first line, with both trimmed. For example, a registry value " X1 " and a file line "X1"
        /// pass. A file that is missing or unreadable is caught, logged, and counts as a failure.
        /// </summary>
        bool CheckSerialWindows()
        {

            bool fPassed = false;


            // OpenSubKey returns null when the key is absent; that case is logged and leaves
            // fPassed false.
            RegistryKey Key = Registry.LocalMachine.OpenSubKey(WinSerialRegName);
            if (Key != null)
            {
                string serial = (string)Key.GetValue("authorized");
                if (serial != null)
                {
                    // get the serial from the file
                    try
                    {
                        // Combining with "..\\" steps out of the data folder, which on Windows
                        // builds puts the file beside the executable.
                        string SerialPath = Path.Combine(Application.dataPath, Path.Combine("..\\", WinSerialFileName));
                        using (StreamReader F = new StreamReader(SerialPath))
                        {
                            // An empty file skips the comparison and fails validation.
                            if (!F.EndOfStream)
                            {
                                string FSerial = F.ReadLine();
                                if (FSerial.Trim() == serial.Trim())
                                {
                                    fPassed = true;
                                }
                            }
                        }
                    }
                    catch
                    {
                        Debug.LogWarning("Could not open serial reg txt file");
                    }

                }
            }
            else
            {
                Debug.LogWarning("Could not open serial reg entry");
            }

            if (fPassed)
            {
                Debug.Log("Validation successful");
            }
            else
            {
                Debug.Log("Validation failed");
            }

            return fPassed;
        }
    #endregion


        private void OnGUI()
        {
            if (!ValidationPassed)
            {

                // The area is inset 50 px at each side and 100 px at top and bottom. For example,
                // a 1920x1080 screen gives an 1820x880 area starting at (50,100).
                GUILayout.BeginArea(new Rect(50, 100, Screen.width - 100, Screen.height - 200));

                GUILayout.BeginHorizontal(GUILayout.ExpandWidth(true));
                GUILayout.Space(Screen.height / 3);
                GUILayout.EndHorizontal();

                GUILayout.BeginHorizontal(GUILayout.ExpandWidth(true));

                GUILayout.BeginVertical(GUILayout.ExpandHeight(true));
                GUILayout.Space(Screen.width / 3);
                GUILayout.EndVertical();

                GUILayout.BeginVertical(GUILayout.MaxHeight(100));

                GUILayout.BeginHorizontal();
                // The message and the Exit button sit in a column capped at 100 px high, between
                // spacer groups sized from a third of the screen.
                GUILayout.Box("Failed to validate registration. Please reinstall the application.");
                GUILayout.EndHorizontal();
                GUILayout.FlexibleSpace();

                GUILayout.BeginHorizontal();
                if (GUILayout.Button("Exit"))
                {
                    // Quit plays the click sound and then closes the application.
                    Quit();
                }
                GUILayout.EndHorizontal();

                GUILayout.EndVertical();

                GUILayout.BeginVertical(GUILayout.ExpandHeight(true));
                GUILayout.Space(Screen.width / 3);
                GUILayout.EndVertical();

                GUILayout.EndHorizontal();

                GUILayout.BeginHorizontal(GUILayout.ExpandWidth(true));
                GUILayout.Space(Screen.height / 3);
                GUILayout.EndHorizontal();

                GUILayout.EndArea();

                return;
            }
        }


        /// <summary>
        /// Escape is ignored while HowToPlay or OptionsMenu is open; HowToPlay's own Update already
        /// runs its CloseButton on Escape. Otherwise an open SaveMenu is hidden first, and failing
        /// that the tutorial view is left. HowToPlay, OptionsMenu and SaveMenu are read every
        /// frame, so all three must be assigned.
        /// </summary>
        void Update()
        {
            // handle key presses
            bool fAnyAreActive = HowToPlay.gameObject.activeInHierarchy || OptionsMenu.gameObject.activeInHierarchy;

            if (!fAnyAreActive && Input.GetKeyDown(KeyCode.Escape))
            {
                // The save menu takes priority over the tutorial view when both are open.
                if (SaveMenu.gameObject.activeInHierarchy)
                {
                    // cancel the load game menu                    
                    SaveMenu.Hide();
                }
                // cancel the mission menu
                else if (CurrentPlatformTutorialGroup.activeInHierarchy)
                {
                    Back();
                }
            }
        }


        private void Awake()
        {
            // Set before the groups are toggled so that the branch below can read it.
            ValidationPassed = true;

            // The PC groups become the current ones. The mobile groups are only ever hidden below.
            CurrentPlatformMainGroup = PCMain;
            CurrentPlatformTutorialGroup = PCTutorialGroup;

            // init platform
            if (MobileMain != null)
            {
                // Every platform group is switched off first, so only the chosen groups are turned
                // back on afterwards.
                MobileMain.SetActive(false);
            }

            if (PCMain != null)
            {
                PCMain.SetActive(false);
            }

            // ditch buttons
            if (MobileContinueMain != null)
            {
                MobileContinueMain.SetActive(false);
            }

            if (PCTutorialGroup != null)
            {
                PCTutorialGroup.SetActive(false);
            }

            if (MobileTutorialGroup != null)
            {
                MobileTutorialGroup.SetActive(false);
            }

            // Show menu as OK
            if (ValidationPassed)
            {
                CurrentPlatformMainGroup.SetActive(true);
                // The game-mode screen is hidden in both branches, so it never starts out visible.
                GameMode.Hide();
                CurrentPlatformTutorialGroup.SetActive(false);
            }
            else
            {
                // The main group stays hidden on failure, leaving the OnGUI overlay's Exit button
                // as the visible action.
                CurrentPlatformMainGroup.SetActive(false);
                GameMode.Hide();
                CurrentPlatformTutorialGroup.SetActive(false);
            }
        }
    }
}
