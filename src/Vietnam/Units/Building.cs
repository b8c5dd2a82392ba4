/*
 * A selectable map structure that changes the tile it sits on. On spawn it runs the map manager's
 * overlay fill for the Jungle and River overlay types around its start tile, and only then the
 * base spawn logic. While it is on a tile it can enable unit stacking there, and
 * UpdateUnitVisibility decides which of the stacked US units are drawn. Its Active flag lives in
 * BuildingSavableData, which CreateSavableData creates and PopulateInitialSavableData sets true,
 * so the flag persists across saves. In CIA map mode the building keeps an info panel up to date.
 */
using UnityEngine;
using Vietnam.GameSystems;
using Vietnam.Terrain;
using Vietnam.UI;
using Gamelogic.Grids;

namespace Vietnam.Units
{
    public class BuildingSavableData : TileObjectSavableData
    {
        public bool Active;
    }

    public class Building : TileObject
    {
        public bool AllowStacking = false;
        public BuildingResupplyMode Resupply = BuildingResupplyMode.None;
        public bool NoSupplyCost = false;
        public bool CanHostArtillery = false;
        public bool HealsUnits = false;
        public float GarrisonBonus = 0f;

        /// <summary>
        /// Both accessors cast SaveData, so they rely on CreateSavableData having produced a
        /// BuildingSavableData.
        /// </summary>
        public bool Active
        {
            get
            {
                return ((BuildingSavableData)SaveData).Active;
            }
            protected set
            {
                ((BuildingSavableData)SaveData).Active = value;
            }
        }

        public override bool CanSelect
        {
            get
            {
                return true;
            }
        }

        public override void OnSpawn(MapTile StartTile)
        {
            MapManager.Instance.FillOverlayRaggedRangeBounded(StartTile.Position, 0,
                OverlayType.Jungle, OverlayType.River,
                false, 2);
 
            base.OnSpawn(StartTile);
        }

        /// <summary>
        /// With stacking allowed, only MainUnit and units that are not Idle stay drawn; other idle
        /// units are hidden inside the building. Without stacking, every US unit is shown. The same
        /// rule runs over the tile's unit, artillery and helicopter lists, and the info panel is
        /// refreshed afterwards.
        /// </summary>
        public void UpdateUnitVisibility(USAUnit MainUnit)
        {
            // Counts units that can still act; the total is not used afterwards.
            int FriendlyUnitsAbleToAct = 0;
            foreach (Unit Unit in ContainingTile.ContainedUnits)
            {
                USAUnit UsaUnit = Unit as USAUnit;
                if (UsaUnit != null)
                {
                    if (UsaUnit.CanActThisTurn())
                        ++FriendlyUnitsAbleToAct;

                    if (UsaUnit == MainUnit || UsaUnit.State != UnitState.Idle || AllowStacking == false)
                    {
                        UsaUnit.ShowFromBuilding();
                    }
                    else
                    {
                        UsaUnit.HideInBuilding();
                    }
                }
            }

            foreach (Unit Unit in ContainingTile.ContainedArtillery)
            {
                USAUnit UsaUnit = Unit as USAUnit;
                if (UsaUnit != null)
                {
                    if (UsaUnit.CanActThisTurn())
                        ++FriendlyUnitsAbleToAct;

                    if (UsaUnit == MainUnit || UsaUnit.State != UnitState.Idle || AllowStacking == false)
                    {
                        UsaUnit.ShowFromBuilding();
                    }
                    else
                    {
                        UsaUnit.HideInBuilding();
                    }
                }
            }

            foreach (Unit Unit in ContainingTile.ContainedHelicopters)
            {
                USAUnit UsaUnit = Unit as USAUnit;
                if (UsaUnit != null)
                {
                    if (UsaUnit.CanActThisTurn())
                        ++FriendlyUnitsAbleToAct;

                    if (UsaUnit == MainUnit || UsaUnit.State != UnitState.Idle || AllowStacking == false)
                    {
                        UsaUnit.ShowFromBuilding();
                    }
                    else
                    {
                        UsaUnit.HideInBuilding();
                    }
                }
            }           

            UpdateObjectUI();
        }

        /// <summary>
        /// The panel is created on the first call in CIA map mode and updated on later calls. When
        /// the mode is off, it is handed back to GameUI and the reference cleared, so each building
        /// holds at most one panel.
        /// </summary>
        protected override void UpdateObjectUI()
        {
            if (GameUI.InstanceExists)
            {                
                if (GameUI.Instance.CIAMapMode)
                {
                    if (InfoPanel == null)
                    {
                        InfoPanel = GameUI.Instance.ShowInfoPanel(this);
                    }
                    else
                    {
                        InfoPanel.UpdateInfo(this);
                    }
                }
                else
                {
                    if (InfoPanel != null)
                    {
                        GameUI.Instance.HideInfoPanel(InfoPanel);
                        InfoPanel = null;
                    }
                }
            }
        }

        /// <summary>
        /// Base runs first so that ContainingTile is set before the stacking flag is written to it.
        /// </summary>
        protected override void OnAddedToTile()
        {
            base.OnAddedToTile();
            if (AllowStacking)
            {
                ContainingTile.CanUnitsStack = true;
            }
        }

        /// <summary>
        /// This mirrors OnAddedToTile: the flag is cleared while ContainingTile still refers to the
        /// tile being left, and base removal runs after.
        /// </summary>
        protected override void OnRemovedFromTile()
        {
            if (AllowStacking)
            {
                ContainingTile.CanUnitsStack = false;
            }
            base.OnRemovedFromTile();
        }

        protected override SavableObjectData CreateSavableData()
        {
            return new BuildingSavableData();
        }

        /// <summary>
        /// Buildings begin active; on later loads the value comes from the save data.
        /// </summary>
        protected override void PopulateInitialSavableData(SavableObjectType ObjectType)
        {
            base.PopulateInitialSavableData(ObjectType);

            ((BuildingSavableData)SaveData).Active = true;
        }
    }
}
