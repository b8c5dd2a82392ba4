using System.Diagnostics;
using UnityEngine;
using Vietnam.GameSystems;
using Vietnam.Helpers;
using Debug = UnityEngine.Debug;

// This UI element implements the in-game pause menu
namespace Vietnam.UI
{
    /// <summary>
    /// In-game pause menu. Player-turn-only buttons are enabled or disabled from the GameController
    /// state.
    /// </summary>
    public class PauseMenu : MonoBehaviour
    {
        // Root item for PC UI
        public GameObject PCRoot;
        // Root item for mobile UI
        public GameObject MobileRoot;

        // Buttons that must be disabled if we're not in the right mode
        public UIButton[] StateDisableButtons;


        public void Show()
        {
            gameObject.SetActive(true);

            // States are refreshed before the first visible frame and again every frame in Update.
            CheckButtonStates();
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }

        // Check the state of the controller and enable/disable buttons
        private void CheckButtonStates()
        {
            // If we're in the right state
            bool controllable = false;
            // Without a GameController, or outside the WaitingForPlayer state, every button in
            // StateDisableButtons is disabled.
            if (GameController.InstanceExists == true && GameController.Instance.State == GameState.WaitingForPlayer)
            {
                controllable = true;
            }

            // Iterate over all buttons
            for (int i = 0; i < StateDisableButtons.Length; i++)
            {
                StateDisableButtons[i].controlIsEnabled = controllable;
            }

        }

        // Help button was pressed
        private void HelpButton()
        {
            Audio.SoundBank.PlaySound("UIImportantClick", Vector3.zero);

            // Hide the menu
            Hide();

            // Show how to play screen
            GameUI UI = GameUI.Instance;
            // HowToPlay is optional. The CIA map is still switched on when it is missing.
            if (UI.HowToPlay != null)
            {
                UI.HowToPlay.Show();
            }
            // If map's not showing
            if (UI.CIAMapMode == false)
            {
                // Show the CIA Map
                UI.ToggleCIAMap(true);
            }

        }

        // Clothing menu button press
        private void UniformButton()
        {
            // Without a GameController this does nothing, and no click sound plays.
            if (GameController.InstanceExists == true)
            {
                Audio.SoundBank.PlaySound("UIImportantClick", Vector3.zero);

                // The flag is static, so it survives the load of the Uniform scene.
                DecorationsMenu.ReturnToMenu = false;
                // Advance to the uniform menu
                LoadingManager.LoadScene("Uniform");
            }
        }

        // Back to main menu button was pressed
        private void MenuButton()
        {
            // Only available during game
            if (GameController.InstanceExists == true)
            {
                Audio.SoundBank.PlaySound("UIImportantClick", Vector3.zero);

                // Switch to main menu
                LoadingManager.LoadScene("MainMenu");
            }
        }

        // Quit button was pressed
        private void QuitButton()
        {
            Audio.SoundBank.PlaySound("UIImportantClick", Vector3.zero);

            // Application.Quit has no effect when running inside the Unity editor.
            Application.Quit();
        }


        // Save and continue button was pressed
        private void SaveAndContinueButton()
        {
            Audio.SoundBank.PlaySound("UIImportantClick", Vector3.zero);

            // The menu is hidden before the save starts, so it is hidden even when no
            // GameController exists.
            Hide();
            if (GameController.InstanceExists == true)
            {
                // Save the game
                GameController.Instance.AutoSave();
            }

        }

        // Save button was pressed
        private void SaveButton()
        {
            Audio.SoundBank.PlaySound("UIImportantClick", Vector3.zero);

            Hide();

            // Show the save interface
            GameUI UI = GameUI.Instance;
            if (UI.SaveMenu != null)
            {
                // true opens the save interface in save mode; LoadButton passes false for load
                // mode.
                UI.SaveMenu.Show(true);
            }
        }

        // Load button was pressed
        private void LoadButton()
        {
            Audio.SoundBank.PlaySound("UIImportantClick", Vector3.zero);

            Hide();

            // Show the save interface in load mode
            GameUI UI = GameUI.Instance;
            if (UI.SaveMenu != null)
            {
                UI.SaveMenu.Show(false);
            }
        }

        // Our background was tapped
        private void BackgroundTap()
        {
            Audio.SoundBank.PlaySound("UIImportantClick", Vector3.zero);

            Hide();
        }

        public void Update()
        {
            // See if we need to disable any buttons
            CheckButtonStates();
        }

        public void Awake()
        {
            // Starts hidden, so Update does not run until Show. The PC layout is always used and
            // the mobile layout stays off.
            gameObject.SetActive(false);

            if(PCRoot != null)
            {
                PCRoot.SetActive(true);
            }
            if (MobileRoot != null)
            {
                MobileRoot.SetActive(false);
            }

        }
    }
}
