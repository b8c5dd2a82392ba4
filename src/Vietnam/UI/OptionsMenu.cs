/*
 * Dialog for editing the volume and mission-cycle options through the OptionsManager singleton.
 * Awake registers the slider and toggle callbacks, then hides the dialog. Show activates it and
 * loads the manager's current values into both controls. Each control change is sent to the
 * manager as it happens, and Apply or Cancel calls ApplyChanges or CancelChanges before hiding.
 * Every manager call is skipped when no OptionsManager instance exists.
 */
using System.Diagnostics;
using UnityEngine;
using Vietnam.GameSystems;
using Vietnam.Helpers;
using Debug = UnityEngine.Debug;

// This UI element implements the options dialog
namespace Vietnam.UI
{

    public class OptionsMenu : MonoBehaviour
    {
        // Slider for volume
        public UISlider VolumeSlider;
        // Toggle for cycling the missions
        public UIStateToggleBtn MissionCycleToggle;


        // Callback to handle slider value
        private void SliderChanged(IUIObject obj)
        {
            if (OptionsManager.InstanceExists == true)
            {
                OptionsManager.Instance.SetVolume(VolumeSlider.Value);
            }
        }

        private void CycleToggled(IUIObject obj)
        {
            Audio.SoundBank.PlaySound("UIImportantClick", Vector3.zero);

            if (OptionsManager.InstanceExists == true)
            {
                // Toggle state 1 means mission cycling is on; any other state sends false.
                OptionsManager.Instance.SetMissionCycle(MissionCycleToggle.StateNum == 1);
            }
        }

        // Cancel button callback
        private void Cancel()
        {
            Audio.SoundBank.PlaySound("UIImportantClick", Vector3.zero);

            if (OptionsManager.InstanceExists == true)
            {
                OptionsManager.Instance.CancelChanges();
            }

            Hide();
        }

        // Apply button callback
        private void Apply()
        {
            Audio.SoundBank.PlaySound("UIImportantClick", Vector3.zero);

            if (OptionsManager.InstanceExists == true)
            {
                OptionsManager.Instance.ApplyChanges();
            }

            Hide();
        }

        // Show the dialog
        public void Show()
        {
            gameObject.SetActive(true);

            if (OptionsManager.InstanceExists == true)
            {
                // Set slider appropriately
                float vol = OptionsManager.Instance.CurrentVolume;
                // The loaded volume also becomes the slider's default value.
                VolumeSlider.Value = VolumeSlider.defaultValue = vol;

                // Set toggle appropriately
                MissionCycleToggle.SetToggleState(MissionCycleToggle.defaultState = OptionsManager.Instance.MissionCycleAppear ? 1 : 0);
            }
        }

        // Hide the dialog
        private void Hide()
        {
            gameObject.SetActive(false);
        }

        private void Awake()
        {
            VolumeSlider.AddValueChangedDelegate(SliderChanged);
            MissionCycleToggle.AddValueChangedDelegate(CycleToggled);
            // Hiding after the delegates are registered keeps the dialog inactive until Show is
            // called.
            Hide();
        }


        private void Update()
        {
            // Escape to cancel
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                // Unity calls Update only while the object is active, so Escape cancels only when
                // the dialog is showing.
                Cancel();
            }
        }
    }
}
