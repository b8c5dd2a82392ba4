/*
 * Fills a unit-selection list entry from a TileObject, or blanks and disables it when given null,
 * and turns taps on its button into a call to GameUI with the shown object. ShowForObject must run
 * before any tap, since OnClick forwards whatever DisplayedObject it last stored.
 */
using UnityEngine;
using System;
using Vietnam.Helpers;
using Vietnam.Units;

namespace Vietnam.UI
{
    /// <summary>
    /// Item prefab for display when selecting a unit
    /// </summary>
    public class SelectionMenuItem : UIListItemContainer
    {
        public SpriteText Name;
        public SpriteText Subtitle;
        public UIPortrait Portrait;
        public UIButton Button;

        /// <summary>
        /// Set at the end of ShowForObject in both cases, so it is null after the entry has been
        /// cleared.
        /// </summary>
        public TileObject DisplayedObject { get; private set; }

        public GameObject AmmoSprite;
        public GameObject SupplySprite;
        public GameObject FuelSprite;
        public GameObject SupplyBase;
        public SpriteText MaxSuppliesLabel;
        public SpriteText SuppliesLabel;

        public void ShowForObject(TileObject ObjectToShow)
        {
            if (ObjectToShow == null)
            {
                Name.Text = string.Empty;
                Subtitle.Text = string.Empty;

                // Only SupplyBase is hidden here; the ammo, supply and fuel sprites under it keep
                // whatever state they last had.
                SupplyBase.SetActive(false);
                Portrait.Hide();
                controlIsEnabled = false;
                if (Button != null) Button.controlIsEnabled = false;
            }
            else
            {
                Portrait.ShowForTileObject(ObjectToShow);

                // The name is upper-cased with the invariant culture, so the result does not
                // depend on the device locale.
                Name.Text = ObjectToShow.Name.ToUpperInvariant();
                
                // Show unit type label if no custom name is specified
                if (string.IsNullOrEmpty(ObjectToShow.CustomName)) Subtitle.Text = ObjectToShow.Subtitle;
                else Subtitle.Text = ObjectToShow.CustomName;

                // Show supply information for USA units
                USAUnit USAUnitToShow = ObjectToShow as USAUnit;
                // Supply counts and the resupply icon appear only when the object is a USAUnit.
                SupplyBase.SetActive(USAUnitToShow != null);

                if (USAUnitToShow != null)
                {
                    MaxSuppliesLabel.Text = String.Format("{0}", USAUnitToShow.MaxSupply);
                    SuppliesLabel.Text = String.Format("{0}", USAUnitToShow.Supply);

                    // At most one icon shows: ammo for Artillery, supply for Engineers or
                    // Infantry, fuel for Armour or Helicopter; any other mode hides all three.
                    if (AmmoSprite != null) AmmoSprite.SetActive(USAUnitToShow.ResupplyBehaviour == UnitResupplyMode.Artillery);
                    if (SupplySprite != null) SupplySprite.SetActive(USAUnitToShow.ResupplyBehaviour == UnitResupplyMode.Engineers || USAUnitToShow.ResupplyBehaviour == UnitResupplyMode.Infantry);
                    if (FuelSprite != null) FuelSprite.SetActive(USAUnitToShow.ResupplyBehaviour == UnitResupplyMode.Armour || USAUnitToShow.ResupplyBehaviour == UnitResupplyMode.Helicopter);
                }

                controlIsEnabled = true;
                if (Button != null)
                {
                    // The button invokes OnClick on this item by method name, so renaming OnClick
                    // would break the tap.
                    Button.scriptWithMethodToInvoke = this;
                    Button.methodToInvoke = "OnClick";
                    Button.controlIsEnabled = true;
                }
            }

            DisplayedObject = ObjectToShow;
        }

        public void OnClick()
        {
            GameUI.Instance.OnSelectionMenuTap(DisplayedObject);
        }
    }
}
