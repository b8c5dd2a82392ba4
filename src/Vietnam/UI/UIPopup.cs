using UnityEngine;
using System.Collections.Generic;
using Gamelogic.Grids;
using Vietnam.Helpers;
using Vietnam.Terrain;
using Vietnam.GameSystems;
using Vietnam.Units;

namespace Vietnam.UI
{
    [System.Serializable]
    public class ButtonDisplayInfo
    {
        public UIButton Button;
        public PopupOptions Option;
    }

    /// <summary>
    /// Controls display of the selection radial menu and combat chance confirmation menu
    /// </summary>
    public class UIPopup : FloatingPopup
    {
        /// <summary>
        /// The buttons on the selection menu
        /// </summary>
        public ButtonDisplayInfo[] Buttons;

        /// <summary>
        /// Radius (world units) of the radial menu to show
        /// </summary>
        public float Radius = 0.2f;

        /// <summary>
        /// Spacing (world units) between confirmation menu buttons
        /// </summary>
        public float ButtonSpacing = 0.2f;

        /// <summary>
        /// Panel for the radial menu on the map
        /// </summary>
        public UIPanel RadialPanel;

        /// <summary>
        /// Panel for the menu over the bottom right UI
        /// </summary>
        public UIPanel LowerScreenPanel;

        public float StatRadius = 0.2f;

        /// <summary>
        /// Panel to show the confirmation screen upon
        /// </summary>
        public UIPanel ConfirmPanel;

        /// <summary>
        /// AttackChance control to show the attack chance
        /// </summary>
        public AttackChance ConfirmAttackChance;

        private List<ButtonDisplayInfo> VisibleButtons;
        private List<ButtonDisplayInfo> HiddenButtons;

        private UIPanel ButtonsPanel;

        /// <summary>
        /// Shows the radial selection menu for a selected object
        /// </summary>
        /// <param name="AttachObject">The object to attach the menu to (must be a TileObject)</param>
        /// <param name="Options">Flags value of PopupMode to indicate which popups are available</param>
        public void ShowSelectionPopup(TileObject AttachObject, PopupOptions Options)
        {
            if (!CameraController.InstanceExists || !MapManager.InstanceExists)
            {
                Debug.LogError("Missing dependant components required to display popup");
                return;
            }

            // A None value returns early before activation, so the else branch below never runs
            // from this method.
            if (Options == PopupOptions.None)
            {
                Debug.Log("No popup to show");
                return;
            }

            gameObject.SetActive(true);

            // Dismiss existing confirm panels if not already
            if (ConfirmPanel != null && !ConfirmPanel.IsTransitioning && ConfirmPanel.gameObject.activeSelf)
            {
                ConfirmPanel.Dismiss();
            }

            Show(AttachObject);

            // The lists are refilled every time, because the hidden buttons are deactivated from
            // HiddenButtons.
            VisibleButtons.Clear();
            HiddenButtons.Clear();

            if (Options != PopupOptions.None)
            {
                DisplayPopupButtons(Options);
            }
            else
            {
                HideAllPopupButtons();
            }

            foreach (var button in HiddenButtons)
            {
                button.Button.gameObject.SetActive(false);
            }

            // Show menu
            if (ButtonsPanel != null) ButtonsPanel.BringIn();
        }

        public void ShowConfirm(PointyHexPoint AttachPosition, float AttackChance, CombatModifiers Modifiers)
        {
            if (!CameraController.InstanceExists || !MapManager.InstanceExists)
            {
                Debug.LogError("Missing dependant components required to display popup");
                return;
            }

            gameObject.SetActive(true);
            
            Show(MapManager.Instance.Map[AttachPosition]);

            if (ConfirmPanel != null)
            {
                ConfirmPanel.BringIn();
            }

            // The confirm view shows no selection buttons, so all of them are deactivated.
            HideAllPopupButtons();

            foreach (var button in HiddenButtons)
            {
                button.Button.gameObject.SetActive(false);
            }

            if (ConfirmAttackChance != null)
            {
                // A negative chance means no chance is shown, and the control is deactivated.
                if (AttackChance >= 0)
                {
                    ConfirmAttackChance.ShowChance(AttackChance, Modifiers);
                }
                else
                {
                    ConfirmAttackChance.gameObject.SetActive(false);
                }
            }
        }

        private void HideAllPopupButtons()
        {
            for (int i = 0; i < Buttons.Length; i++)
            {
                ButtonDisplayInfo button = Buttons[i];

                HiddenButtons.Add(button);
            }
        }

        private void DisplayPopupButtons(PopupOptions Options)
        {
            for (int i = 0; i < Buttons.Length; i++)
            {
                ButtonDisplayInfo button = Buttons[i];

                // A button is shown only if all of its option flags are present in Options.
                if ((Options & button.Option) == button.Option)
                {
                    VisibleButtons.Add(button);
                }
                else
                {
                    HiddenButtons.Add(button);
                }
            }

            // The visible buttons are centred on x=0. For example, 3 buttons at spacing 0.2 sit at
            // -0.2, 0 and 0.2.
            float Offset = (VisibleButtons.Count - 1) * ButtonSpacing * -0.5f;
            foreach (var button in VisibleButtons)
            {
                button.Button.gameObject.SetActive(true);

                Vector3 NewPosition = new Vector3(Offset, 0, 0);
                Offset += ButtonSpacing;

                button.Button.transform.localPosition = NewPosition;
            }
        }

        /// <summary>
        /// This overrides the base Hide and only dismisses the panels, so it leaves the popup's own
        /// GameObject active.
        /// </summary>
        public override void Hide()
        {
            if (ConfirmPanel != null && ConfirmPanel.gameObject.activeSelf)
            {
                ConfirmPanel.Dismiss();
            }
            if (ButtonsPanel != null && ButtonsPanel.gameObject.activeSelf)
            {
                ButtonsPanel.Dismiss();
            }
        }

        private void Start()
        {
            // The lists are created in Start, so the Show methods called before Start would throw.
            HiddenButtons = new List<ButtonDisplayInfo>();
            VisibleButtons = new List<ButtonDisplayInfo>();

            ButtonsPanel = LowerScreenPanel;

            // Hide buttons and attach to the buttons panel or to this popup
            foreach (var button in Buttons)
            {
                HiddenButtons.Add(button);
                // The buttons are reparented under LowerScreenPanel when it is set, so they
                // transition with that panel.
                button.Button.transform.parent = (ButtonsPanel != null) ? ButtonsPanel.transform : this.transform;
            }
        }

    }
}
