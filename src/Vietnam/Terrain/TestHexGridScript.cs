/*
 * Builds a random test map on start and builds a new one each time Space is pressed.
 * GenerateRandomGrid first checks that the MapManager singleton exists and that TerrainChances has
 * one entry per MapManager tile type, and stops with a logged error if either check fails. It then
 * initializes the map at GridWidth by GridHeight and rolls a tile type for every vertex of
 * MapManager's vertex grid. Finally it asks MapManager to build the tiles from those vertices.
 * Update clears the current map before generating again.
 */
using System;
using UnityEngine;
using Gamelogic.Grids;
using Vietnam;
using Vietnam.Units;

namespace Vietnam.Terrain
{
    public class TestHexGridScript : MonoBehaviour
    {
        #region Fields

        /// <summary>
        /// One chance per entry in MapManager.TileTypes, at the same index, checked in order.
        /// </summary>
        public float[] TerrainChances;
        public int GridWidth, GridHeight;
        public USAUnit UnitPrefabToCreate;

        #endregion

        #region Internal Methods

        // Use this for initialization
        private void Start()
        {
            GenerateRandomGrid();

        }

        private void GenerateRandomGrid()
        {
            if (!Singleton<MapManager>.InstanceExists)
            {
                Debug.LogError("No map manager instance");
                return;
            }

            //set up chances?
            if (TerrainChances.Length != Singleton<MapManager>.Instance.TileTypes.Length)
            {
                Debug.LogError("Chances array does not match tile types array length");
                return;
            }

            //initialise the map display
            Singleton<MapManager>.Instance.InitializeMap(GridWidth, GridHeight, 1.0f);

            //Now the map data
            IGrid<TileSetLayer, FlatTriPoint> verts = Singleton<MapManager>.Instance.VertGrid;

            // Each vertex takes the first tile type whose roll succeeds. With chances {0.2, 0.5},
            // type 0 is picked 20% of the time and type 1 is picked 0.8 × 0.5 = 40% of the time. A
            // vertex whose rolls all fail gets no assignment from this loop.
            foreach (FlatTriPoint position in verts)
            {
                for (int i = 0; i < TerrainChances.Length; i++)
                {
                    if (UnityEngine.Random.value < TerrainChances[i])
                    {
                        verts[position] = Singleton<MapManager>.Instance.TileTypes[i];
                        break;
                    }
                }
            }

            // Runs only after every vertex has had its roll, so the tiles are built from the
            // finished vertex data.
            Singleton<MapManager>.Instance.PopulateGridFromVerts();
        }

        // Update is called once per frame
        private void Update()
        {
            //Generate new random grid
            if (Input.GetKeyDown(KeyCode.Space))
            {
                if (Singleton<MapManager>.InstanceExists)
                {
                    // The old map is cleared before the new grid is initialized on the same
                    // MapManager.
                    Singleton<MapManager>.Instance.ClearMap();
                    GenerateRandomGrid();
                }
            }
        }

        #endregion
    }
}
