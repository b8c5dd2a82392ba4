using System;
using UnityEngine;
using Vietnam.GameSystems;


namespace Vietnam.Terrain
{
    [Serializable]
    public class TerrainTile
    {
        public GameObject Prefab;
        public bool CanRandomlyRotate;
    }

    [Serializable]
    public class TileSetLayer : MonoBehaviour
    {

        /// <summary>
        /// Does this layer obsure lower layers?
        /// </summary>
        public bool OverlayIsOpaque = false;

        /// <summary>
        /// Is this layer only used on the base layer?
        /// </summary>
        public bool BaseOnly = false;
        /// <summary>
        /// Determines if off-map rendering is active.
        /// </summary>
        public bool OffMapActive = false;

        /// <summary>
        /// When set, tiles from this layer are placed unrotated even if a TerrainTile allows random
        /// rotation.
        /// </summary>
        public bool NeverRotate;

        public bool Directional = false;

        /// <summary>
        /// Each array holds variants for one edge shape; the comment gives the shape it is used
        /// for.
        /// </summary>
        public TerrainTile[] BaseTiles;       //tile 0
        public TerrainTile[] Tile1;        //single outside edge
        /// <summary>
        /// "b" arrays are the mirrored form of the shape above them, for layers where direction
        /// matters.
        /// </summary>
        public TerrainTile[] Tile1b;        //single outside edge-reversed 
        public TerrainTile[] Tile2;     //outside corner
        public TerrainTile[] Tile3;     //inner edge along single line
        public TerrainTile[] Tile4;     //grille pattern 
        public TerrainTile[] Tile5; //pillarbox direct
        public TerrainTile[] Tile6;       //pillarbox inner corner
        public TerrainTile[] Tile7; //pillarbox outer corner
        public TerrainTile[] Tile7b; //pillarbox outer corner-reversed
        public TerrainTile[] Tile8; //outside corner long
        public TerrainTile[] Tile8b; //outside corner long-reversed
        public TerrainTile[] Tile9; //diamond
        public TerrainTile[] Tile9b; //diamond-reversed
        public TerrainTile[] Tile10; //inner triple
        public TerrainTile[] Tile10b; //inner triple housing+reversed 
        public TerrainTile[] Tile11; //inner half-diamond
        public TerrainTile[] Tile12; //inner corner
        public TerrainTile[] Tile13; //inner edge along two lines
    }
}
