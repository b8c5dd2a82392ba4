/*
 * Shows a stats panel for whichever tile object the game controller has selected. Update polls the
 * selection each frame. Once the panel is not mid-transition, it either dismisses the panel
 * because the selection no longer matches what is displayed, or calls ShowForObject to bring the
 * panel in for a new selection. ShowForObject always fills the unit portrait; for USA units it
 * also fills the supply labels, the cargo portrait and a resupply icon. Hidden and DisplayedObject
 * record what the panel currently shows.
 */
using UnityEngine;
using Vietnam.Units;
using Vietnam.GameSystems;

namespace Vietnam.UI
{
    public class UnitStatsPanel : MonoBehaviour
    {
        public UIPanel Panel;
        public GameObject AmmoSprite;
        public GameObject SupplySprite;
        public GameObject FuelSprite;
        public GameObject SupplyGroupRoot;
        public SpriteText MaxSuppliesLabel;
        public SpriteText SuppliesLabel;
        public UIPortrait UnitPortrait;
        public UIPortrait CargoPortrait;

        public bool Hidden
        {
            get;
            private set;
        }

        public TileObject DisplayedObject
        {
            get;
            private set;
        }

        /// <summary>
        /// The supply group, cargo portrait and sprites are null-checked, but the two supply labels
        /// are assumed to be assigned. At most one resupply icon ends up active: ammo for
        /// Artillery, supply for Engineers or Infantry, fuel for Armour or Helicopter, and none for
        /// any other mode.
        /// </summary>
        public void ShowForObject(TileObject Object)
        {
            Hidden = false;
            Panel.BringIn();

            DisplayedObject = Object;

            UnitPortrait.ShowForTileObject(Object);

            USAUnit UsaUnit = Object as USAUnit;
            if (UsaUnit)
            {
                if (SupplyGroupRoot)
                {
                    SupplyGroupRoot.SetActive(true);
                }

                MaxSuppliesLabel.Text = string.Format("{0}", UsaUnit.MaxSupply);
                SuppliesLabel.Text = string.Format("{0}", UsaUnit.Supply);

                // The cargo portrait is shown only for a transport that has something loaded;
                // otherwise it is hidden so the previous unit's cargo does not stay on screen.
                ITransportUnit TransportUnit = Object as ITransportUnit;
                if (CargoPortrait)
                {
                    if (TransportUnit != null && TransportUnit.CarriedUnit)
                    {
                        CargoPortrait.ShowForTileObject(TransportUnit.CarriedUnit);
                    }
                    else
                    {
                        CargoPortrait.Hide();
                    }
                }

                if (AmmoSprite)
                {
                    AmmoSprite.SetActive(UsaUnit.ResupplyBehaviour == UnitResupplyMode.Artillery);
                }

                if (SupplySprite)
                {
                    SupplySprite.SetActive(UsaUnit.ResupplyBehaviour == UnitResupplyMode.Engineers ||
                                       UsaUnit.ResupplyBehaviour == UnitResupplyMode.Infantry);
                }

                if (FuelSprite)
                {
                    FuelSprite.SetActive(UsaUnit.ResupplyBehaviour == UnitResupplyMode.Armour ||
                                         UsaUnit.ResupplyBehaviour == UnitResupplyMode.Helicopter);
                }
            }
            else
            {
                if (CargoPortrait)
                {
                    CargoPortrait.Hide();
                }

                if (SupplyGroupRoot)
                {
                    SupplyGroupRoot.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Starting hidden means the first selection that Update sees goes straight to
        /// ShowForObject instead of triggering a dismiss.
        /// </summary>
        public void Awake()
        {
            Hidden = true;
            Panel.gameObject.SetActive(false);
        }

        public void Update()
        {
            if (!GameController.InstanceExists)
                return;

            TileObject SelectedObject = GameController.Instance.SelectedObject as TileObject;

            if (!Panel.IsTransitioning)
            {
                // Switching selection takes two passes. For example, with unit A shown and B
                // selected, the first pass dismisses A and clears DisplayedObject. Once the
                // dismiss transition ends, a later pass finds the panel hidden and shows B.
                // Waiting on IsTransitioning keeps a show and a dismiss from overlapping.
                if (SelectedObject != DisplayedObject || DisplayedObject == null)
                {
                    if (Hidden == false)
                    {
                        Panel.Dismiss();

                        Hidden = true;
                        DisplayedObject = null;
                    }
                    else if (SelectedObject != null) 
                    {
                        ShowForObject(SelectedObject);
                    }
                }
            }
        }
    }
}
