using UnityEngine;
using System.Collections.Generic;
using System;
using Vietnam;
using Vietnam.UI;
using Vietnam.GameSystems;
using Vietnam.Units;
using Vietnam.AI;

namespace Vietnam.Terrain
{
    public class MapTile : MonoBehaviour
    {

        /// <summary>
        /// Position within the grid
        /// </summary>
        public Gamelogic.Grids.PointyHexPoint Position { get; set; }
        /// <summary>
        /// We have to do A* pathing, so needs the scores
        /// </summary>
        public float GScore, FScore;
        /// <summary>
        /// And a counter. We don't want to be zeroing this each time we do a path
        /// </summary>
        public uint AStarCounter;
        /// <summary>
        /// We need to know what tile we came from to reverse
        /// </summary>
        public MapTile Parent;
        /// <summary>
        /// Tiles can stack stuff
        /// </summary>
        public bool CanUnitsStack { get; set; }
        /// <summary>
        /// What's on this tile?
        /// </summary>
        public List<GameObject> VisualTiles { get; set; }

        /// <summary>
        /// Units, helicopters and artillery are kept in separate lists; anything that walks every
        /// occupant (fog, counts) must loop over all three.
        /// </summary>
        public List<Unit> ContainedUnits { get; set; }
        public List<Unit> ContainedHelicopters { get; set; }
        public List<Unit> ContainedArtillery { get; set; }
        public Building ContainedBuilding { get; set; }
        //For efficiency
        public Mine ContainedMine { get; set; }
        
        /// <summary>
        /// What overlays exist on this tile
        /// </summary>
        public OverlayInfo[] Overlays { get; set; }
        /// <summary>
        /// What intelligence events have happened on this tile
        /// </summary>
        public int[] ContactEvents { get; set; }

        public GameObject Rocks { get; set; }

        public GameObject Rice { get; set; }

        public byte GenerationNoise;

        /// <summary>
        /// The grid tile we're using currently
        /// </summary>
        public GridTileType CurrentGridType { get; private set; }
        /// <summary>
        /// The game object that's our grid representation
        /// </summary>
        public GameObject CurrentGridObject { get; private set; }

        /// <summary>
        /// Need this for contact pins
        /// </summary>
        private ContactPins Pins = null;

        /// <summary>
        /// Used to override visuals of tile solid tiles (grass, jungle, etc) - see the map for an example.
        /// </summary>
        public void HideAllSolidTiles()
        {
            foreach (var vizTile in this.VisualTiles)
            {
                vizTile.SetActive(false);
            }
        }

        /// <summary>
        /// Enables visuals of solid tiles once again - see the map for an ex
        /// </summary>
        public void ShowAllSolidTiles()
        {
            foreach (var vizTile in this.VisualTiles)
            {
                vizTile.SetActive(true);
            }
        }

        //Does this tile have any intelligence events we don't know about?
        public bool HasAnyIntelligenceEvents()
        {
            //First check the contact events
            for (int i = 0; i < ContactEvents.Length; i++)
            {
                // Any nonzero counter for any event type counts as an unknown event.
                if (ContactEvents[i] > 0)
                    return true;
            }
            //Then the tunnels (They're not contact events as they're not weapons
            // activation or a confirmed infantry activity as such
            if (Singleton<GameController>.InstanceExists && Singleton<AIController>.InstanceExists)
            {

                GameController controller = GameController.Instance;
                AIController ai = AIController.Instance;
                // Tunnels only count once the game has reached EndGame, and only while both
                // controllers exist.
                if (controller.State == GameState.EndGame && ai.TileHasTunnel(this))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Adds another instance of an intelligence contact event
        /// </summary>
        /// <param name="EventType"></param>
        /// <returns></returns>
        public int RegisterContactEvent(IntelligenceEventType EventType)
        {
            int et = (int)EventType;
            // Event types beyond the array are ignored and report 0 rather than throwing.
            if (this.ContactEvents.Length > et)
            {
                // Returns the count after incrementing, so the first registration returns 1.
                this.ContactEvents[et]++;
                return this.ContactEvents[et];
            }
            return 0;
        }

        /// <summary>
        /// Returns the number of events listed against this tile
        /// </summary>
        /// <param name="EventType"></param>
        /// <returns></returns>
        public int HasContactEvent(IntelligenceEventType EventType)
        {
            int et = (int)EventType;
            if (this.ContactEvents.Length > et)
            {
                return this.ContactEvents[et];
            }
            return 0;
        }

        /// <summary>
        /// Updates those pins 
        /// </summary>
        public void UpdatePins()
        {
            if (Singleton<GameUI>.InstanceExists)
            {
                if (Singleton<GameUI>.Instance.CIAMapMode)
                {
                    // Pins are created lazily the first time CIA map mode is seen, then only
                    // refreshed; leaving the mode hands them back and drops the reference.
                    if (this.Pins == null)
                        this.Pins = Singleton<GameUI>.Instance.ShowContactPins(this);
                    else
                        this.Pins.UpdateInfo(this);

                }
                else
                {
                    //Hide them if we have them
                    if (this.Pins != null)
                    {
                        Singleton<GameUI>.Instance.HideContacts(this.Pins);
                        this.Pins = null;
                    }
                }
            }
        }

        public void SetVisibility(bool Visible)
        {
            // Fog overlay is the inverse of visibility: a visible tile has fog switched off.
            this.Overlays[(int)OverlayType.Fog].OverlayActive = !Visible;

            //turn on visibility for all enclosed units
            for (int i = 0; i<ContainedUnits.Count; i++)
                ContainedUnits[i].OnFogOfWarChange(Visible);
            for (int i = 0; i < ContainedHelicopters.Count; i++)
                ContainedHelicopters[i].OnFogOfWarChange(Visible);
            for (int i = 0; i < ContainedArtillery.Count; i++)
                ContainedArtillery[i].OnFogOfWarChange(Visible);
            if (ContainedBuilding != null)
                ContainedBuilding.OnFogOfWarChange(Visible);
            if (ContainedMine != null)
                ContainedMine.OnFogOfWarChange(Visible);
        }

        /// <summary>
        /// Called after we've set range and stuff
        /// </summary>
        public void Clear()
        {
            // Jungle must be switched off before UpdateGridTile so the grid tile drops to the next
            // matching type.
            this.Overlays[(int)OverlayType.Jungle].OverlayActive = false;
            this.UpdateGridTile();

            MapManager map = MapManager.Instance;

            //Update it
            map.UpdateOverlayLayer(OverlayType.Jungle, Position.GetUsAndNeighbours(), true);
        }

        public void UpdateGridTile()
        {
            GridTileType newType = GridTileType.None;

            if(newType == GridTileType.None)
            {
                // Priority order is rocks or rice, then jungle, then water, then base; a tile with
                // both jungle and water shows as jungle.
                if (Rocks != null || Rice != null)
                    newType = GridTileType.Rock;
                else if (this.Overlays[(int)OverlayType.Jungle].OverlayActive)
                    newType = GridTileType.Jungle;
                else if (this.Overlays[(int)OverlayType.River].OverlayActive)
                    newType = GridTileType.Water;
                else
                    newType = GridTileType.Base;
            }

            // The pooled object is only swapped when the type changes, which avoids churn on
            // repeated calls.
            if(newType != this.CurrentGridType)
            {
                MapManager map = MapManager.Instance;

                // The old object goes back to the pool under its old type before CurrentGridType
                // is overwritten.
                if (this.CurrentGridObject != null)
                    map.ReturnGridTile(this.CurrentGridType, this.CurrentGridObject);

                this.CurrentGridObject = map.GetGridTile(newType);
                this.CurrentGridType = newType;

                // Parenting then positioning puts the pooled tile at this tile's world position.
                this.CurrentGridObject.transform.parent = this.transform;
                this.CurrentGridObject.transform.position = this.transform.position;
            }
        }

        private void Awake()
        {
            this.CurrentGridType = GridTileType.None;
            this.VisualTiles = new List<GameObject>();
            this.ContainedUnits = new List<Unit>();
            this.ContainedHelicopters = new List<Unit>();
            this.ContainedArtillery = new List<Unit>();
            // Overlays and contact counters are indexed by enum value, so the Count sentinel must
            // stay last in each enum or the arrays come out short.
            this.Overlays = new OverlayInfo[(int)OverlayType.Count];
            this.ContactEvents = new int[(int)IntelligenceEventType.Count];

            // Roughly 30% of tiles get a noise value of 4 to 9 and the rest 15 to 19, since
            // Random.Range with ints excludes the upper bound; nothing falls from 10 to 14.
            this.GenerationNoise = UnityEngine.Random.value < 0.3f ? (byte)UnityEngine.Random.Range(4, 10) : (byte)UnityEngine.Random.Range(15, 20);
        }
    }
}
