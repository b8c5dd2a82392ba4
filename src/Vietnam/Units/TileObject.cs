using System;
using System.Collections.Generic;
using UnityEngine;
using System.Collections;
using Gamelogic.Grids;
using Vietnam.GameSystems;
using Vietnam.UI;
using Vietnam.Terrain;

namespace Vietnam.Units
{

    /// <summary>
    /// Position is only meaningful when OffMap is false; off-map objects store PointyHexPoint.Zero.
    /// </summary>
    [Serializable]
    public class TileObjectSavableData : SavableObjectData
    {
        public PointyHexPoint Position;
        public bool Visible;
        public bool OffMap;
        public string Name;
    }

    //This is the base for each individual tile object. There are going to be two major branches on
    //this tree - ground-based things (infantry, buildings, and equipment) and air-based things 
    //(helicopters and recon planes).
    public abstract class TileObject : SavableObject, ISelectable
    {
        /// <summary>
        /// Raised at the end of Kill, after the GameObject has been queued for destruction and the
        /// object has left its tile.
        /// </summary>
        public event System.Action<TileObject> OnDestroyed;

        //Name of this object.
        public string Name;
        //Subtitle - an optional string below the name in UI text. Useful for when one subclass
        //needs to have another add something else to its name.
        public string Subtitle;
        //Optional long-text descriptor of the objects. Intended for buildings only as it involves
        //some text scrolling per object, but can be used for anything.
        [Multiline]
        public string Description;
        //Naming scheme of this object, if any, for proper names.
        public TileObjectNamingScheme NamingScheme;

        //The class (see TileObjectClass) of this tile object. Determines which slot of the
        //containing map tile holds this object.
        [SerializeField]
        private TileObjectClass objectClass;
        //Read-only access to the class set through Unity's inspector.
        public TileObjectClass ObjectClass { get { return objectClass; } }

        //The thumbnail of this object. Used in UI popups mostly, but might also be used in other 
        //places.
        [SerializeField]
        private Texture2D thumbnail;
        public Texture2D Thumbnail { get { return thumbnail; } }
        //A rendered thumbnail of the unit meant to be displayed inside the CIA's screen.
        [SerializeField]
        private Texture2D ciaThumbnail;
        public Texture2D CIAThumbnail { get { return ciaThumbnail; } }

        //The current UI transform the information panel will attach to.
        public Transform UIAttachPoint;

        //All highlight renderers available to this object.
        private HighlightRenderer[] HighlightRenderers;

        //If this object should be visible to the player. Stored in the save data.
        public bool Visible { get { return ((TileObjectSavableData)SaveData).Visible; } protected set { ((TileObjectSavableData)SaveData).Visible = value; } }
        /// <summary>
        /// Reading with no save data gives an empty string, but setting it then throws because the
        /// cast of a null SaveData is dereferenced.
        /// </summary>
        public string CustomName { get { return SaveData != null ? ((TileObjectSavableData)SaveData).Name : string.Empty; } set { ((TileObjectSavableData)SaveData).Name = value; } }

        //This tile's containing tile.
        public MapTile ContainingTile { get; protected set; }

        //Is this unit selectable?
        public virtual bool CanSelect { get { return false; } }
        //Does this unit auto-deselect itself when unselected?
        public virtual bool ShouldAutoDeselect { get { return false; } }
        //Is there stats associated with this object? This determines whether or not a position report 
        //can be filled out for an object.
        public virtual bool HasStats { get { return false; } }

        //The info panel the UI class has allotted for this object, if any.
        public ObjectInfo InfoPanel { get; protected set; }

        public bool Hovered { get; private set; }
        public bool Shrouded
        {
            // Objects with no containing tile are never treated as shrouded.
            get { if (ContainingTile != null) return ContainingTile.Overlays[(int)OverlayType.Fog].OverlayActive; return false;  }
        }

        //Initializes the object when the object is spawned - this involves basic setup work as well
        //as marking that the object is now onsite inside the tile.
        public virtual void Initialize(MapTile StartTile)
        {
            //A null start tile leaves the object off the map.
            ContainingTile = StartTile;
            
            // Registration with the tile happens before the position copy and the highlight
            // refresh, so tile contents are up to date when visibility is applied.
            if (ContainingTile != null)
            {
                OnAddedToTile();

                transform.position = StartTile.transform.position;
                UpdateForVisibility(!StartTile.Overlays[(int)OverlayType.Fog].OverlayActive);
            }
        }

        public virtual void OnSpawn(MapTile StartTile)
        {
            Initialize(StartTile);

            //Set up a remotely accessible name for serialization
            if (NamingScheme != TileObjectNamingScheme.None && ObjectNameManager.InstanceExists)
            {
                // Runs after Initialize so the name is stored in the save data of an object
                // already placed on its tile.
                CustomName = ObjectNameManager.Instance.GetName(NamingScheme);
            }
        }

        //Called when the tile map selects the tile that contains this object.
        public virtual void OnSelect()
        {
            if (HighlightRenderers != null && HighlightRenderers.Length > 0)
            {
                for (int i = 0; i < HighlightRenderers.Length; i++)
                {
                    if (HighlightRenderers[i] != null)
                        HighlightRenderers[i].SetSelectedState(Shrouded);
                }
            }
        }

        //Called when the tile map deselects this tile - this can include an intial setup of a not-
        //selected tile.
        public virtual void OnDeselect()
        {
            // After deselection the highlight falls back to hover if the cursor is still on this
            // object, rather than always to default.
            bool hovered = GameController.InstanceExists && GameController.Instance.HoveredObject == this;

            if (HighlightRenderers != null && HighlightRenderers.Length > 0)
            {
                for (int i = 0; i < HighlightRenderers.Length; i++)
                {
                    if (HighlightRenderers[i] != null)
                    {
                        if (hovered)
                            HighlightRenderers[i].SetHoverState(Shrouded);
                        else
                            HighlightRenderers[i].SetDefaultState(Shrouded);
                    }
                }
            }
        }

        //Called when it is determined that the player is hovering the tile.
        public virtual void OnHover()
        {
            //Ignore on selected - tile map calls the first action after the second, making this util needed
            if (GameController.InstanceExists && GameController.Instance.SelectedObject == this)
                return;
            

            if (HighlightRenderers != null && HighlightRenderers.Length > 0)
            {
                for (int i = 0; i < HighlightRenderers.Length; i++)
                {
                    if (HighlightRenderers[i] != null)
                        HighlightRenderers[i].SetHoverState(Shrouded);
                }
            }
        }

        //Called when the tile map believes the hover has ended.
        public virtual void OnHoverOff()
        {
            //Ignore on selected - tile map calls the second action after the first, making this util needed
            if (GameController.InstanceExists && GameController.Instance.SelectedObject == this)
                return;

            if (HighlightRenderers != null && HighlightRenderers.Length > 0)
            {
                for (int i = 0; i < HighlightRenderers.Length; i++)
                {
                    if (HighlightRenderers[i] != null)
                        HighlightRenderers[i].SetDefaultState(Shrouded);
                }
            }
        }

        protected virtual void UpdateForVisibility(bool Visibility)
        {
            // The Visibility argument is not used here; the highlight is redrawn from the current
            // hover state, and Shrouded picks up the new fog state.
            if (GameController.InstanceExists && GameController.Instance.HoveredObject == this)
                OnHover();
            else
                OnHoverOff();
        }

        //Returns the options the UI should output for this specific object. None by default.
        public virtual PopupOptions GetSelectionUI()
        {
            return PopupOptions.None;
        }

        //Action has been confirmed - do the action.
        public virtual void Interact(MapTile Tile, PopupOptions Action)
        {
        }

        //Second version of Interact - used when another object is the targeter (most commonly a turn
        //enter event. This makes implementing some actions easier.
        public virtual void Interact(TileObject TileObject, PopupOptions Action)
        {
        }

        //Determines what type of interaction will be sent out in the above method. 
        public virtual InteractionType CanInteract(MapTile Tile, PopupOptions Action)
        {
            return InteractionType.CannotInteract;
        }

        //Gets units that this particular unit would interact with for a given TileMap input
        //(see CanInteract, which can return values from this list as well).
        public virtual IEnumerable<TileObject> GetInteractionUnits(MapTile Tile, PopupOptions Action)
        {
            yield break;
        }

        //Called each time the new player turn starts.
        public virtual void OnPlayerTurnStart()
        {
        }

        //Called when the player turn ends
        public virtual void OnPlayerTurnEnd()
        {
        }

        //Called when the enemy turn starts
        public virtual void OnEnemyTurnStart()
        {
        }

        //Called when the enemy turn ends
        public virtual void OnEnemyTurnEnd()
        {
        }

        public virtual void OnFogOfWarChange(bool CurrentVisibility)
        {
            UpdateForVisibility(CurrentVisibility);
        }

        //Called when swapping between the map and the CIA view; refreshes the object's UI.
        public virtual void OnCIAMapSwitch()
        {            
            UpdateObjectUI();
        }

        //Shows, updates or hides the info panel depending on the current map mode.
        //This is automatically called on map switches.
        protected virtual void UpdateObjectUI()
        {
            bool ciashowing = false;

            if (GameUI.InstanceExists)
            {
                // The panel exists only while the CIA map is shown; leaving that mode hides it and
                // clears the reference so the next switch creates a new one.
                if (GameUI.Instance.CIAMapMode)
                    ciashowing = true;

                if (ciashowing)
                {
                    if (InfoPanel == null)
                        InfoPanel = GameUI.Instance.ShowInfoPanel(this);
                    else
                        InfoPanel.UpdateInfo(this);
                }
                else if (InfoPanel != null)
                {
                    GameUI.Instance.HideInfoPanel(InfoPanel);
                    InfoPanel = null;
                }
            }
        }

        public virtual void Kill()
        {
            if (InfoPanel != null)
            {
                // The panel is released first so the UI does not keep a panel for a destroyed
                // object.
                GameUI.Instance.HideInfoPanel(InfoPanel);
                InfoPanel = null;
            }
            
            if (GameController.InstanceExists)
            {
                GameController.Instance.OnTileObjectDestroyed(this);
            }

            // Unregistering uses ContainingTile, so it must run before the object is destroyed;
            // Destroy is deferred to the end of the frame, leaving the object usable for the event
            // below.
            OnRemovedFromTile();
            GameObject.Destroy(gameObject);

            if (OnDestroyed != null)
                OnDestroyed(this);
        }

        //If the map tile tells this unit to enter its tile, call this method to set up all the
        //necessary code for registering it with the tile.
        protected virtual void OnAddedToTile()
        {
            if (ObjectClass == TileObjectClass.Building)
            {
                // A second building overwrites the first; only a warning is logged.
                if (ContainingTile.ContainedBuilding != null)
                    Debug.LogWarning("Placing a building on a tile that reports it already has one");

                ContainingTile.ContainedBuilding = this as Building;
            }
            else if (ObjectClass == TileObjectClass.Helicopter)
            {
                if (ContainingTile.ContainedHelicopters.Count > 0 && !ContainingTile.CanUnitsStack)
                    Debug.LogWarning("Chopper spawning on a tile that reports more helicopters " +
                        "and no stacking");

                // Helicopters, units and artillery are added even when stacking rules or host
                // buildings say otherwise; the checks above only warn.
                ContainingTile.ContainedHelicopters.Add(this as Unit);
            }
            else if (ObjectClass == TileObjectClass.Unit)
            {
                if (ContainingTile.ContainedUnits.Count > 0 && !ContainingTile.CanUnitsStack)
                    Debug.LogWarning("Unit spawning on a tile that reports more units " +
                        "and no stacking");

                ContainingTile.ContainedUnits.Add(this as Unit);
            }
            else if (ObjectClass == TileObjectClass.Artillery)
            {
                if (ContainingTile.ContainedBuilding == null)
                {
                    Debug.LogWarning("Artillery spawning on a tile that reports no buildings on it.");
                }
                else if (!ContainingTile.ContainedBuilding.CanHostArtillery ||
                    !ContainingTile.ContainedBuilding.Active)
                {
                    Debug.LogWarning("Artillery spawning on a tile with a building that cannot " +
                        "host it or is disabled");
                }

                // Artillery is added even with no building or an inactive one; only a warning is
                // given.
                ContainingTile.ContainedArtillery.Add(this as Unit);
            }
            else if (ObjectClass == TileObjectClass.Mine)
            {
                if (ContainingTile.ContainedMine != null)
                    Debug.LogWarning("Placing a mine on a tile that reports it already has one");

                ContainingTile.ContainedMine = this as Mine;
            }

            return;
        }

        //Unregisters this object from its current containing tile - be it destruction or something
        //else.
        protected virtual void OnRemovedFromTile()
        {
            // Safe to call repeatedly: once ContainingTile is cleared the second call does
            // nothing.
            if (ContainingTile != null)
            {
                if (ObjectClass == TileObjectClass.Building)
                {
                    // Single-slot classes clear the slot only if it still holds this object, so
                    // another occupant is never removed.
                    if (ContainingTile.ContainedBuilding == this)
                        ContainingTile.ContainedBuilding = null;
                    else
                        Debug.LogWarning("Removing a building from a tile that reports that " +
                            "it does not contain it");
                }
                else if (ObjectClass == TileObjectClass.Helicopter)
                {
                    ContainingTile.ContainedHelicopters.Remove(this as Unit);
                }
                else if (ObjectClass == TileObjectClass.Unit)
                {
                    ContainingTile.ContainedUnits.Remove(this as Unit);
                }
                else if (ObjectClass == TileObjectClass.Artillery)
                {
                    ContainingTile.ContainedArtillery.Remove(this as Unit);
                }
                else if (ObjectClass == TileObjectClass.Mine)
                {
                    if (ContainingTile.ContainedMine == this)
                        ContainingTile.ContainedMine = null;
                    else
                        Debug.LogWarning("Removing a tile from a tile that reports that " +
                            "it does not contain it");
                }

                ContainingTile = null;
            }

            return;
        }

        protected virtual void MoveToTile(MapTile NewTile)
        {
            // A null target tile leaves the object where it is; use OnRemovedFromTile to take it
            // off the map.
            if (NewTile != null)
            {
                // Must leave the old tile first, since OnRemovedFromTile reads and then clears
                // ContainingTile.
                OnRemovedFromTile();
                ContainingTile = NewTile;
                OnAddedToTile();
            }
        }

        protected virtual void Awake()
        {
            // Includes inactive children so renderers disabled at startup still receive highlight
            // state.
            HighlightRenderers = GetComponentsInChildren<HighlightRenderer>(true);
        }


        protected override SavableObjectData CreateSavableData()
        {
            return new TileObjectSavableData();
        }

        protected override void PopulateInitialSavableData(SavableObjectType ObjectType)
        {
            base.PopulateInitialSavableData(ObjectType);
            ((TileObjectSavableData)SaveData).Visible = true;
        }

        public override void InitializeFromSavableData(SavableObjectData SaveData)
        {
            base.InitializeFromSavableData(SaveData);

            var us = (TileObjectSavableData)SaveData;

            // OffMap decides placement; Position is ignored for off-map objects.
            if (!us.OffMap)
            {
                PointyHexPoint p = us.Position;
                MapManager map = MapManager.Instance;
                // Goes through Initialize, not OnSpawn, so a loaded object keeps its saved name
                // instead of drawing a new one.
                Initialize(map.Grid[p]);
            }
            else
                Initialize(null);
        }

        public override void OnPreSave(List<SavableObject> AllSavedObjects)
        {
            base.OnPreSave(AllSavedObjects);

            var us = (TileObjectSavableData)SaveData;

            // The tile's position is captured at save time, so moves between saves need no extra
            // bookkeeping.
            if (ContainingTile != null)
            {
                us.Position = ContainingTile.Position;
                us.OffMap = false;
            }
            else
            {
                us.Position = PointyHexPoint.Zero;
                us.OffMap = true;
            }
        }
    }
}
