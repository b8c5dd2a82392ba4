/*
 * Runs the unit purchase menu. Awake connects each build button and its info button to click
 * handlers, then hides the menu. Show resets the offset root and writes each button's price from
 * GameController.Instance.Units at the same index. Clicking a build button hides the menu and buys
 * that unit. Clicking its info button opens the details panel for that unit's prefab. Update
 * slides the offset root sideways while the details panel is open and back when it closes.
 */
using System;
using UnityEngine;
using Vietnam.GameSystems;

namespace Vietnam.UI
{
    public class BuildMenu : MonoBehaviour
    {
        #region Fields

        /// <summary>
        /// Indexed in parallel with GameController.Instance.Units: button i shows the price of
        /// Units[i] and buys it.
        /// </summary>
        public UIBuildButton[] BuildButtons;
        public Transform OffsetRoot;
        public float DetailPanelXOffset = 0.33f;
        /// <summary>
        /// Velocity that Mathf.SmoothDamp carries between frames.
        /// </summary>
        float PanMomentum;

        #endregion

        #region Methods

        public void Show()
        {
            gameObject.SetActive(true);

            //reset it
            if( OffsetRoot != null )
                OffsetRoot.transform.localPosition = Vector3.zero;

            //update prices
            for (int i = 0; i < BuildButtons.Length; i++)
            {
                UIBuildButton button = BuildButtons[i];

                if (button != null && button.PriceLabel != null)
                {
                    UnitPurchaseInfo purchaseInfo = GameController.Instance.Units[i];
                    // The space in "# ###" is a literal that splits the thousands, so 1234 shows
                    // as "1 234" after a leading non-breaking space.
                    button.PriceLabel.Text = String.Format( "\u00A0 {0:# ###}", purchaseInfo.FinalCost);
                }
            }

            //turn off any details panel
            if (GameUI.InstanceExists)
                GameUI.Instance.HideDetailPanel();
        }

        public void Hide()
        {
            gameObject.SetActive(false);
            
            //turn off any details panel
            if (GameUI.InstanceExists)
                GameUI.Instance.HideDetailPanel();

            //Tell the gamecontroller to deselect.
            if (GameController.InstanceExists)
                GameController.Instance.DeselectObject();

        }
        #endregion

        /// <summary>
        /// Finds the clicked button's index by comparing it by reference against the button array.
        /// </summary>
        private void OnButtonClick(ref POINTER_INFO ptr)
        {
            if (GameController.InstanceExists)
            {
                if (GameUI.IsValidPointerEventForButton(ptr.evt))
                {
                    // Get the index of the item:
                    for (int i = 0; i < BuildButtons.Length; i++)
                    {
                        if (ptr.targetObj == BuildButtons[i])
                        {
                            // Hide also asks GameController to deselect, and here that happens
                            // before PurchaseUnit is called.
                            Hide();
                            UnitPurchaseInfo purchaseInfo = GameController.Instance.Units[i];
                            GameController.Instance.PurchaseUnit(purchaseInfo);
                            return;
                        }
                    }
                }
            }
        }

        private void OnInfoButtonClick(ref POINTER_INFO ptr)
        {
            if (GameController.InstanceExists)
            {
                if (GameUI.IsValidPointerEventForButton(ptr.evt))
                {
                    // Get the index of the item:
                    for (int i = 0; i < BuildButtons.Length; i++)
                    {
                        if (ptr.targetObj == BuildButtons[i].InfoButton)
                        {
                            UnitPurchaseInfo purchaseInfo = GameController.Instance.Units[i];

                            if (GameUI.InstanceExists && SavablePrefabManager.InstanceExists)
                            {
                                // The prefab is looked up by unit type. If it is not a TileObject,
                                // no panel is shown.
                                Units.TileObject tile = SavablePrefabManager.Instance.GetPrefab(purchaseInfo.UnitType) as Units.TileObject;

                                if (tile != null)
                                {
                                    GameUI.Instance.ShowDetailPanel(tile);
                                }
                            }

                            // Returns once the matching info button is found, even if no panel
                            // could be shown.
                            return;
                        }
                    }
                }
            }
        }

        private void Update()
        {
            if (GameUI.InstanceExists)
            {
                if (OffsetRoot != null)
                {
                    UIPanel detailsPanel = GameUI.Instance.DetailPanel;

                    if( detailsPanel != null )
                    {
                        // The target x is DetailPanelXOffset while the details panel's object is
                        // active, and 0 otherwise.
                        float Target = 0.0f;

                        if (detailsPanel.gameObject.activeSelf == true)
                        {
                            Target = DetailPanelXOffset;
                        }

                        Vector3 CurrentPos = OffsetRoot.transform.localPosition;
                        float CurrentVal = CurrentPos.x;
                        // Eases toward the target with a 0.2 second smoothing time, keeping the
                        // velocity in PanMomentum, so the menu glides instead of jumping.
                        CurrentVal = Mathf.SmoothDamp(CurrentVal, Target, ref PanMomentum, 0.2f);

                        CurrentPos.x = CurrentVal;
                        OffsetRoot.transform.localPosition = CurrentPos;
                    }
                }
            }
        }

        private void Awake()
        {
            // When someone clicks one of the buttons, our OnButtonClick function will be invoked.
            foreach (UIBuildButton control in BuildButtons )
            {
                // Every button needs a non-null InfoButton here, or Awake fails on that button.
                control.SetInputDelegate(OnButtonClick);
                control.InfoButton.SetInputDelegate(OnInfoButtonClick);
            }

            // The menu starts hidden. This also hides the detail panel and clears the selection
            // when those singletons exist.
            Hide();
        }
    }
}
