/*
 * Fills in the info display for a building. Objects that are not buildings go to
 * ObjectInfo.UpdateInfo. For a village, the flag and the name come from its last known
 * hearts-and-minds value and its custom name. The portrait, the ARVN blips and the unit icons
 * appear only in CIA map mode. A unit icon shows when at least one US unit of that kind on the
 * building's tile can still act this turn, and units are counted only for buildings that allow
 * stacking.
 */
using System;
using UnityEngine;
using Vietnam.Terrain;
using Vietnam.Units;
using Vietnam.GameSystems;

namespace Vietnam.UI
{
    public class BuildingInfo : ObjectInfo
    {
        /// <summary>
        /// Each of these four icons is shown only when at least one unit of its kind is counted.
        /// </summary>
        public GameObject Infantry;
        public GameObject Helicopter;
        public GameObject Armour;
        public GameObject Artillery;
        public GameObject SVFlag;
        public GameObject NVAFlag;
        public GameObject USFlag;
        public GameObject VCFlag;

        public GameObject FlagPole;

        public GameObject[] ARVNBlips;

        public SpriteText NameLabel;

        public override void UpdateInfo(TileObject Object)
        {
            Building building = Object as Building;

            //Not a building? Do the standard stuff, plus make sure we're not displaying any building info
            if (building == null)
            {
                base.UpdateInfo(Object);
                return;
            }

            bool DisplayForAI = GameUI.InstanceExists && GameUI.Instance.CIAMapMode;

            Village village = building as Village;

            // The flags split hearts and minds into bands: 60 and above shows US, 50 up to 60
            // shows SV, 40 up to 50 shows VC, and below 40 shows NVA. A value of 55 shows only the
            // SV flag. Buildings that are not villages show no flag.
            if (USFlag != null)
                USFlag.SetActive(village != null && village.LastKnownHeartsAndMinds >= 60);

            if (SVFlag != null)
                SVFlag.SetActive(village != null && village.LastKnownHeartsAndMinds >= 50 && village.LastKnownHeartsAndMinds < 60);

            if (VCFlag != null)
                VCFlag.SetActive(village != null && village.LastKnownHeartsAndMinds >= 40 && village.LastKnownHeartsAndMinds < 50);

            if (NVAFlag != null)
                NVAFlag.SetActive(village != null && village.LastKnownHeartsAndMinds < 40);

            if (FlagPole != null)
                FlagPole.SetActive(village != null);

            // The portrait needs CIA map mode and an active building, and is hidden otherwise.
            if (Portrait != null)
            {
                if (DisplayForAI && building.Active)
                    this.Portrait.ShowForTileObject(building);
                else
                    this.Portrait.Hide();
            }

            if(NameLabel != null )
            {
                if( village != null )
                {
                    NameLabel.gameObject.SetActive(true);
                    NameLabel.Text = village.CustomName;
                }
                else
                {
                    NameLabel.gameObject.SetActive(false);
                }
            }

            int NumArmour = 0, NumArtillery = 0, NumInfantry = 0, NumHelicopters = 0;

            if (building != null)
            {
                USAForwardBase fb = building as USAForwardBase;
                // Only a forward base has ARVN, shown in CIA map mode; otherwise every blip is hidden.
                int NumARVN = fb != null && DisplayForAI ? fb.NumARVN : 0;

                //Let's just be tricksy and fill this first, adding all those calls to ARVNBlips.Count
                for (int j = 0; j < ARVNBlips.Length; j++)
                {
                    GameObject go = ARVNBlips[j];

                    // Shows the first NumARVN blips and hides the rest. With NumARVN 2 and four
                    // blips, blips 0 and 1 show.
                    if (go != null)
                        go.SetActive(j < NumARVN);
                }

                //Now we can add the other units if we're stacking!
                if (DisplayForAI && building.AllowStacking)
                {
                    // Units are read from the three lists of the building's own tile.
                    MapTile tile = building.ContainingTile;

                    for (int i = 0; i < tile.ContainedUnits.Count; i++)
                    {
                        USAUnit unit = tile.ContainedUnits[i] as USAUnit;

                        if (unit != null)
                        {
                            if (unit.CanActThisTurn())
                            {
                                switch (unit.UnitClass)
                                {
                                    // Only the Infantry and Mechanical classes in the ground list
                                    // are counted. Units of other classes are ignored.
                                    case UnitClass.Infantry:
                                        NumInfantry++;
                                        break;
                                    case UnitClass.Mechanical:
                                        NumArmour++;
                                        break;
                                }
                            }
                        }
                    }

                    for (int i = 0; i < tile.ContainedHelicopters.Count; i++)
                    {
                        USAUnit unit = tile.ContainedHelicopters[i] as USAUnit;

                        if (unit != null)
                        {
                            if (unit.CanActThisTurn())
                            {
                                switch (unit.UnitClass)
                                {
                                    case UnitClass.Helicopter:
                                        NumHelicopters++;
                                        break;
                                }
                            }
                        }
                    }

                    for (int i = 0; i < tile.ContainedArtillery.Count; i++)
                    {
                        USAUnit unit = tile.ContainedArtillery[i] as USAUnit;

                        if (unit != null)
                        {
                            if (unit.CanActThisTurn())
                            {
                                switch (unit.UnitClass)
                                {
                                    // Units in the artillery list count as artillery when their
                                    // class is Mechanical. The list they sit in, not their class,
                                    // is what separates them from armour.
                                    case UnitClass.Mechanical:
                                        NumArtillery++;
                                        break;
                                }
                            }
                        }
                    }
                }
            }

            // Outside CIA map mode, or for buildings that don't allow stacking, every count stays
            // 0, so all four icons are hidden.
            if (Artillery != null)
                Artillery.SetActive(NumArtillery > 0);

            if (Helicopter != null)
                Helicopter.SetActive(NumHelicopters > 0);

            if (Armour != null)
                Armour.SetActive(NumArmour > 0);

            if (Infantry != null)
                Infantry.SetActive(NumInfantry > 0);
        }
    }
}
