/*
 * Shows a tile object's thumbnail, or the mine icon for a mine, together with status icons for
 * health or repair, low and critical supply, fuel or ammunition, rank, custom name and cargo.
 * ShowForTileObject turns the component on, stores the object in DisplayedObject, calls
 * SetPortrait and then sets each icon from the unit's state; for any object that is not a USAUnit
 * it hides every status icon and the name label. It also sets JustChanged, so the next Update
 * recomputes the rank and cargo icons once from DisplayedObject. Every icon field is optional, and
 * null ones are skipped.
 */
using Vietnam.Terrain;
using Vietnam.Units;
using UnityEngine;

namespace Vietnam.UI
{
    /// <summary>
    /// Unit/city portrait visualisation, showing portrait photo and appropriate icons.
    /// </summary>
    public class UIPortrait : MonoBehaviour
    {
        /// <summary>
        /// Unit portrait.
        /// </summary>
        public SimpleSprite Portrait;

        /// <summary>
        /// Indicates a rank (e.g. seasoned) for the portrayed unit.
        /// </summary>
        public UIStateToggleBtn RankIcon;

        /// <summary>
        /// Icon for medic operation.
        /// </summary>
        public SpriteBase HealthIcon;

        /// <summary>
        /// Icon for mechanic operation.
        /// </summary>
        public SpriteBase RepairIcon;

        /// <summary>
        /// Icon for resupplier operation.
        /// </summary>
        public SpriteBase SupplyIcon;

        /// <summary>
        /// Icon for ammunition operation.
        /// </summary>
        public SpriteBase AmmoIcon;

        /// <summary>
        /// Icon for critical ammunition state.
        /// </summary>
        public SpriteBase CriticalAmmoIcon;

        /// <summary>
        /// Icon for mine layer mode.
        /// </summary>
        public SpriteBase MineIcon;

        /// <summary>
        /// Icon for critical supply state.
        /// </summary>
        public SpriteBase CriticalSupplyIcon;

        /// <summary>
        /// Icon indicating fuel is low.
        /// </summary>
        public SpriteBase FuelIcon;

        /// <summary>
        /// Icon indicating fuel is almost empty.
        /// </summary>
        public SpriteBase CriticalFuelIcon;

        /// <summary>
        /// Sign that the unit is carrying something indicating a general supply or ammunition.
        /// </summary>
        public UIStateToggleBtn CargoIcon;

        /// <summary>
        /// Sprite for the displayed unit's name.
        /// </summary>
        public SpriteText NameLabel;


        /// <summary>
        /// Tile object whose info is being displayed.
        /// </summary>
        public TileObject DisplayedObject
        {
            // Written only by ShowForTileObject and read by Update; Hide leaves it set to the last
            // shown object.
            get;
            private set;
        }

        /// <summary>
        /// Whether we just changed.
        /// </summary>
        private bool JustChanged = false;


        /// <summary>
        /// Show the tile object's thumbnail, or the mine icon for mines.
        /// </summary>
        protected virtual void SetPortrait(TileObject TileObject)
        {
            // Set the thumbnail to the unit's icon.
            if (Portrait != null)
            {
                // Both images are switched off first so that at most one of them is active
                // afterwards. When Portrait is null this whole block is skipped and MineIcon keeps
                // whatever state it had.
                Portrait.gameObject.SetActive(false);
                if (MineIcon != null)
                {
                    MineIcon.gameObject.SetActive(false);
                }

                // A mine takes precedence over the thumbnail, but only if MineIcon is assigned;
                // otherwise a mine falls through to the thumbnail check, and with no thumbnail
                // both images stay hidden.
                if (TileObject is Mine && MineIcon != null)
                {
                    MineIcon.gameObject.SetActive(true);
                }
                else if (TileObject.Thumbnail != null)
                {
                    Portrait.gameObject.SetActive(true);
                    // The thumbnail becomes the main texture of the portrait's renderer material.
                    Portrait.GetComponent<Renderer>().material.mainTexture = TileObject.Thumbnail;
                    // A rect from (0,0) with size (1,1) spans the whole texture in normalised UV
                    // space, so the full thumbnail is drawn.
                    Portrait.SetUVs(new Rect(0f, 0f, 1f, 1f));
                }
            }
        }

        /// <summary>
        /// Show the portrait for a tile object.
        /// </summary>
        public void ShowForTileObject(TileObject TileObject)
        {
            // Activating first also lets Update run, since Unity only calls Update on active
            // objects.
            gameObject.SetActive(true);
            // Makes the next Update refresh the rank and cargo icons once more from
            // DisplayedObject.
            JustChanged = true;

            // Null for anything that is not a USAUnit, which sends control to the branch that
            // hides every status icon.
            USAUnit Unit = TileObject as USAUnit;

            DisplayedObject = TileObject;
            SetPortrait(TileObject);

            if (Unit != null)
            {
                // Armour or Engineers resupply modes, or the Helicopter class, count as
                // repairable. For example, a helicopter at Health 3 of MaxHealth 5 shows the
                // repair icon and hides the health icon.
                bool IsRepairable = Unit.ResupplyBehaviour == UnitResupplyMode.Armour ||
                    Unit.ResupplyBehaviour == UnitResupplyMode.Engineers ||
                        Unit.UnitClass == UnitClass.Helicopter;

                if (HealthIcon != null)
                {
                    // IsRepairable sends a damaged unit to the repair icon instead of the health
                    // icon. Units at full health show neither.
                    HealthIcon.gameObject.SetActive((Unit.Health < Unit.MaxHealth) && !IsRepairable);
                }
                if (RepairIcon != null)
                {
                    RepairIcon.gameObject.SetActive((Unit.Health < Unit.MaxHealth) && IsRepairable);
                }
                if (SupplyIcon != null)
                {
                    // With no critical icon assigned, the low icon covers Supply values 0 to 2.
                    // With one assigned, the range splits: Supply 1 or 2 shows the low icon,
                    // Supply 0 shows only the critical one, and Supply 3 shows neither.
                    if (CriticalSupplyIcon == null)
                    {
                        SupplyIcon.gameObject.SetActive(Unit.Supply <= 2 &&
                            (Unit.ResupplyBehaviour == UnitResupplyMode.Engineers ||
                            Unit.ResupplyBehaviour == UnitResupplyMode.Infantry));
                    }
                    else
                    {
                        SupplyIcon.gameObject.SetActive(Unit.Supply <= 2 && Unit.Supply > 0 &&
                            (Unit.ResupplyBehaviour == UnitResupplyMode.Engineers ||
                            Unit.ResupplyBehaviour == UnitResupplyMode.Infantry));
                        CriticalSupplyIcon.gameObject.SetActive(Unit.Supply == 0 &&
                            (Unit.ResupplyBehaviour == UnitResupplyMode.Engineers ||
                            Unit.ResupplyBehaviour == UnitResupplyMode.Infantry));
                    }
                }
                // Fuel reuses the same Supply value and the same 0 / 1–2 split, but only for the
                // Armour and Helicopter resupply modes.
                if (FuelIcon != null)
                {
                    if (CriticalFuelIcon == null)
                    {
                        FuelIcon.gameObject.SetActive(Unit.Supply <= 2 &&
                            (Unit.ResupplyBehaviour == UnitResupplyMode.Armour ||
                            Unit.ResupplyBehaviour == UnitResupplyMode.Helicopter));
                    }
                    else
                    {
                        FuelIcon.gameObject.SetActive(Unit.Supply <= 2 && Unit.Supply > 0 &&
                            (Unit.ResupplyBehaviour == UnitResupplyMode.Armour ||
                            Unit.ResupplyBehaviour == UnitResupplyMode.Helicopter));
                        CriticalFuelIcon.gameObject.SetActive(Unit.Supply == 0 &&
                            (Unit.ResupplyBehaviour == UnitResupplyMode.Armour ||
                            Unit.ResupplyBehaviour == UnitResupplyMode.Helicopter));
                    }
                }
                // Ammunition also reads Supply, only for the Artillery resupply mode, with the
                // same thresholds.
                if (AmmoIcon != null)
                {
                    if (CriticalAmmoIcon == null)
                    {
                        AmmoIcon.gameObject.SetActive(Unit.Supply <= 2 && Unit.ResupplyBehaviour == UnitResupplyMode.Artillery);
                    }
                    else
                    {
                        AmmoIcon.gameObject.SetActive(Unit.Supply <= 2 && Unit.Supply > 0 && Unit.ResupplyBehaviour == UnitResupplyMode.Artillery);
                        CriticalAmmoIcon.gameObject.SetActive(Unit.Supply == 0 && Unit.ResupplyBehaviour == UnitResupplyMode.Artillery);
                    }
                }

                if (NameLabel != null)
                {
                    // Null and empty custom names are both treated as no name, which hides the
                    // label.
                    if (!string.IsNullOrEmpty(Unit.CustomName))
                    {
                        NameLabel.gameObject.SetActive(true);
                        NameLabel.Text = Unit.CustomName;
                    }
                    else
                    {
                        NameLabel.gameObject.SetActive(false);
                    }
                }

                if (RankIcon != null)
                {
                    // PromotionLevel 1 maps to toggle state 0, so level 2 selects state 1; level 0
                    // or below hides the icon instead.
                    if (Unit.PromotionLevel > 0)
                    {
                        RankIcon.gameObject.SetActive(true);
                        RankIcon.SetToggleState(Unit.PromotionLevel - 1);
                    }
                    else
                    {
                        RankIcon.gameObject.SetActive(false);
                    }
                }

                // Null for units that do not carry anything, which leaves CargoType at None and
                // hides the cargo icon.
                ITransportUnit TransportUnit = Unit as ITransportUnit;

                if (CargoIcon != null)
                {
                    UICargoTypes CargoType = UICargoTypes.None;
                    if (TransportUnit != null)
                    {
                        // Supplies win over ammunition, and both win over a carried unit; the
                        // carried unit's own GetCargoIcon result may still be None.
                        if (TransportUnit.CarryingSupplies)
                        {
                            CargoType = UICargoTypes.Supply;
                        }
                        else if (TransportUnit.CarryingAmmunition)
                        {
                            CargoType = UICargoTypes.Ammo;
                        }
                        else if (TransportUnit.CarriedUnit != null)
                        {
                            CargoType = TransportUnit.CarriedUnit.GetCargoIcon();
                        }
                    }

                    if (CargoType == UICargoTypes.None)
                    {
                        CargoIcon.gameObject.SetActive(false);
                    }
                    else
                    {
                        CargoIcon.gameObject.SetActive(true);
                        // The enum value is used directly as the toggle state index, so the
                        // button's states must follow the order of UICargoTypes.
                        CargoIcon.SetToggleState((int)CargoType);
                    }
                }
            }
            else
            {
                // MineIcon and Portrait are absent here because SetPortrait has already set them.
                if (HealthIcon != null)
                {
                    HealthIcon.gameObject.SetActive(false);
                }
                if (RepairIcon != null)
                {
                    RepairIcon.gameObject.SetActive(false);
                }
                if (SupplyIcon != null)
                {
                    SupplyIcon.gameObject.SetActive(false);
                }
                if (RankIcon != null)
                {
                    RankIcon.gameObject.SetActive(false);
                }
                if (CargoIcon != null)
                {
                    CargoIcon.gameObject.SetActive(false);
                }
                if (CriticalSupplyIcon != null)
                {
                    CriticalSupplyIcon.gameObject.SetActive(false);
                }
                if (CriticalFuelIcon != null)
                {
                    CriticalFuelIcon.gameObject.SetActive(false);
                }
                if (FuelIcon != null)
                {
                    FuelIcon.gameObject.SetActive(false);
                }
                if (AmmoIcon != null)
                {
                    AmmoIcon.gameObject.SetActive(false);
                }
                if (CriticalAmmoIcon != null)
                {
                    CriticalAmmoIcon.gameObject.SetActive(false);
                }
                if (NameLabel != null)
                {
                    NameLabel.gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Hide the portrait.
        /// </summary>
        public void Hide()
        {
            // Deactivating the object also stops Update until the portrait is shown again.
            gameObject.SetActive(false);
            if (MineIcon != null)
            {
                // The mine icon's object is switched off separately from this component's own
                // object.
                MineIcon.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Update the UI.
        /// </summary>
        private void Update()
        {
            // Update runs every frame, but its work is done only once after each ShowForTileObject
            // call.
            if (JustChanged)
            {
                USAUnit Unit = DisplayedObject as USAUnit;

                // Cleared before the refresh so that the refresh runs once per show.
                JustChanged = false;

                // Only the rank and cargo icons are recomputed here; the health, supply, fuel,
                // ammunition and name displays keep the values set in ShowForTileObject.
                if (Unit != null)
                {
                    if (RankIcon != null)
                    {
                        // Same mapping as in ShowForTileObject: level n > 0 selects toggle state n
                        // − 1.
                        if (Unit.PromotionLevel > 0)
                        {
                            RankIcon.gameObject.SetActive(true);
                            RankIcon.SetToggleState(Unit.PromotionLevel - 1);
                        }
                        else
                        {
                            RankIcon.gameObject.SetActive(false);
                        }
                    }

                    // Same cargo precedence as ShowForTileObject: supplies, then ammunition, then
                    // the carried unit's icon.
                    ITransportUnit TransportUnit = Unit as ITransportUnit;

                    if (CargoIcon != null)
                    {
                        UICargoTypes CargoType = UICargoTypes.None;
                        if (TransportUnit != null)
                        {
                            if (TransportUnit.CarryingSupplies)
                            {
                                CargoType = UICargoTypes.Supply;
                            }
                            else if (TransportUnit.CarryingAmmunition)
                            {
                                CargoType = UICargoTypes.Ammo;
                            }
                            else if (TransportUnit.CarriedUnit != null)
                            {
                                CargoType = TransportUnit.CarriedUnit.GetCargoIcon();
                            }
                        }

                        if (CargoType == UICargoTypes.None)
                        {
                            CargoIcon.gameObject.SetActive(false);
                        }
                        else
                        {
                            CargoIcon.gameObject.SetActive(true);
                            CargoIcon.SetToggleState((int)CargoType);
                        }
                    }
                }
            }
        }
    }
}
