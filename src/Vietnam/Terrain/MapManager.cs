/*
 * Builds and runs a hexagonal battle map. InitializeMap lays a PointyHexGrid of MapTile objects
 * over a playable rectangle plus a fogged border, and maps each cell to a world position on the XZ
 * plane. Base terrain is painted onto a vertex grid, and PopulateGridFromVerts turns each hex's
 * six corner values into an edge pattern that selects, rotates and stacks a prefab per layer;
 * overlays such as road, river, jungle and UI ranges are flags on each tile that
 * UpdateOverlayLayer turns into prefabs from the flags of the tile's neighbours in the same way.
 * Pathfinding and range queries run A* and a budgeted flood over the same grid, keeping search
 * state on the tiles and in shared lists, so such calls must not overlap. LateUpdate rebuilds the
 * combined static meshes on the second frame after a request and, when enabled, renders the static
 * map once into a texture shown on a quad.
 */
using Gamelogic.Grids;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityExtensionMethods =  Gamelogic.Grids.Vector2Transforms;
using Vietnam.GameSystems;
using Vietnam.Terrain;
using Vietnam.UI;
using Vietnam.Units;

namespace Vietnam.Terrain
{
    /// <summary>
    /// Awake must run before InitializeMap, and InitializeMap before anything that reads Grid, Map
    /// or VertGrid; PopulateGridFromVerts also needs the TileTypes built in Awake and terrain
    /// already painted into VertGrid.
    /// </summary>
    public class MapManager : Singleton<MapManager>
    {
        /// <summary>
        /// Set by UpdateOverlayLayer when its caller asks for a rebuild; LateUpdate clears it once
        /// CombineStaticMapMeshes has run.
        /// </summary>
        private bool rebuildStaticMapMeshes = false;
        /// <summary>
        /// Extra columns and rows of grid around the playable area. InitializeMap makes the grid (W
        /// + X) by (H + Y) cells and shifts it so part of the extra lies on each side; with the
        /// default (10, 12) the shift is Translate(-2, -6). Cells in this border get fog and count
        /// as off the playable map.
        /// </summary>
        public PointyHexPoint SizeOffset = new PointyHexPoint(10, 12);

	#region Prefabs and Resources
        /// <summary>
        /// Instantiated once per grid cell by InitializeMap; each copy keeps its grid coordinate in
        /// Position.
        /// </summary>
        public MapTile TilePrefab;
        /// <summary>
        /// Vertical step between stacked pieces: terrain layer k sits k steps below the tile,
        /// overlay type v sits v + 1 steps above it, and rice and rocks sit 4 steps above. With a
        /// step of 0.01, terrain layer 3 lands at -0.03 and an overlay with enum value 2 at +0.03.
        /// </summary>
        public float HeightPerLayer;
        public GameObject[] RockPrefabs;
        public GameObject[] RicePrefabs;
        public GameObject[] VegetationPrefabs;
        //Tile Sets
        public TileSetLayer DarkGrass; //Base Layer
        public TileSetLayer Grass; //First Unit Layer
        public TileSetLayer LightGrass; // Second Unit layer
	public TileSetLayer Dirt;
	public TileSetLayer Road;
	public TileSetLayer River;
        public TileSetLayer Jungle;
        /// <summary>
        /// These are the sets GetLayerForOverlay returns for the move, attack and path overlays;
        /// Awake copies UIMoveRange but keeps the other two as assigned.
        /// </summary>
        public TileSetLayer UIMoveRange;
        public TileSetLayer UIArrackRange;
        public TileSetLayer UIPath;
	public TileSetLayer Fog;

        /// <summary>
        /// Prefabs for the six pools in GridPools, one per GridTileType; a prefab left unset leaves
        /// its pool slot null.
        /// </summary>
        public GameObject GridEnemyPrefab;
        public GameObject GridPlayerPrefab;
        public GameObject GridRockPrefab;
        public GameObject GridWaterPrefab;
        public GameObject GridPrefab;
        public GameObject GridJunglePrefab;

	#endregion Prefabs and Resources

        #region Offscreen Rendering
        /// <summary>
        /// Turns on the render-to-texture path in PreRenderMap and makes InitializeMap create
        /// DynamicGraphics; it is read there, so changing it later doesn't add or remove that
        /// object.
        /// </summary>
        public bool UseOffscreenMap = false;
        /// <summary>
        /// Shader.globalMaximumLOD is lowered to this value for the single offscreen render and
        /// restored afterwards.
        /// </summary>
        public int OffscreenMapShaderLOD = 50;
        public Renderer MapQuad;
        /// <summary>
        /// Culling mask for the offscreen render; it replaces the camera's own mask for that one
        /// Render call.
        /// </summary>
        public LayerMask OffscreenMapLayers;
        /// <summary>
        /// Created, or destroyed and recreated, by PreRenderMap whenever its width, height or
        /// format differ from the three settings below; released in OnDestroy.
        /// </summary>
        public RenderTexture OffscreeenMapRT;
        /// <summary>
        /// The camera sits this high above the origin looking straight down, and the far clip plane
        /// is set to 100 for the shot, so the ground at y = 0 stays in range only for heights below
        /// 100.
        /// </summary>
        public float OffscreenMapCamHeight = 75;
        public int OffscreenMapWidth = 2048;
        public int OffscreenMapHeight = 1536;
        public RenderTextureFormat OffscreenMapFormat = RenderTextureFormat.Default;
        /// <summary>
        /// PreRenderMap renders only while this is true and then clears it; set it again to refresh
        /// the texture after the static map changes.
        /// </summary>
        public bool OffscreenMapIsDirty = true;

        #endregion

        #region Combined meshes
        /// <summary>
        /// When false, CombineStaticMapMeshes returns at once and the combined mesh containers are
        /// never created.
        /// </summary>
        public bool CombineMapMeshes = false;
        /// <summary>
        /// Parent of combined meshes for the default layers; its children are destroyed and rebuilt
        /// on each combine.
        /// </summary>
        private GameObject CombinedMeshes;
        /// <summary>
        /// Parent of combined meshes from the CIATerrain and CIAHexTile layers; created inactive
        /// and toggled against CombinedMeshes by SwapToCIAMap.
        /// </summary>
        private GameObject CombinedCIAMeshes;
        /// <summary>
        /// Countdown used by LateUpdate: starting at 1, a rebuild request is carried out on the
        /// second LateUpdate after it is raised, and the counter is then reset to 1.
        /// </summary>
        private int rebuildDelay = 1;
        #endregion

        #region Properties
        /// <summary>
        /// The base terrain sets in paint order, built in Awake. The index is the layer number
        /// PopulateGridFromVerts uses for height and for treating lower sets as covered.
        /// </summary>
        public TileSetLayer[] TileTypes { get; private set; }
        /// <summary>
        /// All cells, playable and border, each holding its MapTile; pathfinding, overlays and save
        /// data all index it by PointyHexPoint.
        /// </summary>
        public PointyHexGrid<MapTile> Grid { get; private set; }
        /// <summary>
        /// One TileSetLayer per hex corner. Adjacent hexes share corners, so painting one hex also
        /// changes corner values of its six neighbours.
        /// </summary>
        public FlatTriGrid<TileSetLayer> VertGrid { get; private set; }
        /// <summary>
        /// Converts a cell to the world position of its centre on the XZ plane.
        /// </summary>
        public Map3DXZ<PointyHexPoint> Map { get; private set; }
        /// <summary>
        /// Playable size in rectangle rows and columns; IsPointOnPlayableMap, save data and the
        /// random point helpers all bound themselves by it.
        /// </summary>
        public int PlayableMapHeight { get; private set; }
        public int PlayableMapWidth { get; private set; }
        public Vector2 TileDimensions { get; private set; } //The sizes of hexes are float, not border-wrappy
        public Rect PlayableMapDimensions { get; private set; } //The dimensions of the playable map based on min/max of actual valid points
        /// <summary>
        /// Parent of all tiles, their terrain pieces, rice and vegetation; CombineStaticMapMeshes
        /// reads meshes only from below it, and PreRenderMap hides it after the offscreen render.
        /// </summary>
        public GameObject StaticGraphics { get; private set; }
        /// <summary>
        /// Created only when UseOffscreenMap is set; it is a separate child of the manager, so it
        /// stays visible after PreRenderMap deactivates StaticGraphics.
        /// </summary>
        public GameObject DynamicGraphics { get; private set; } //Used for graphics that may change as a result of gameplay (ie. rice/rocks)

        #endregion

        /// <summary>
        /// Six pools indexed by (int)GridTileType, filled in Awake; GetGridTile and ReturnGridTile
        /// go straight to the matching slot.
        /// </summary>
        private AutoPrefabPool<GameObject>[] GridPools;

        //Forces the ahead-of-time compiler to generate the generic instantiations used by the grids.
        private static bool __CompilerHints()
        {
            PointyHexGrid<MapTile[]> tileArrayGrid = new PointyHexGrid<MapTile[]>(1, 1);
            PointyHexGrid<TileSetLayer[]> layerArrayGrid = new PointyHexGrid<TileSetLayer[]>(1, 1);
            foreach (PointyHexPoint p in tileArrayGrid)
            {
                tileArrayGrid[p] = new MapTile[1];
            }
            foreach (PointyHexPoint p in layerArrayGrid)
            {
                layerArrayGrid[p] = new TileSetLayer[1];
            }
            var hexStorageInfo = new ShapeStorageInfo<PointyHexPoint>(default(IntRect), point => true);
            var hexShapeInfo = new PointyHexShapeInfo<MapTile>(hexStorageInfo);
            var triStorageInfo = new ShapeStorageInfo<FlatTriPoint>(default(IntRect), point => true);
            var triShapeInfo = new FlatTriShapeInfo<TileSetLayer>(triStorageInfo);
            Dictionary<string, object>[] dictionaries = new Dictionary<string, object>[1];
            // InitializeMap calls this and ignores the result; evaluating the condition touches
            // each object created above.
            return tileArrayGrid[tileArrayGrid.First()][0] != null
                && hexShapeInfo.Translate(PointyHexPoint.Zero) != null
                && layerArrayGrid[layerArrayGrid.First()][0] != null
                && triShapeInfo.IncIndex(1) != null
                && dictionaries != null;
        }

        /// <summary>
        /// Sets the playable size, derives tile and map dimensions, builds the grid, world map and
        /// vertex grid, and instantiates one MapTile per cell under StaticGraphics. TileRadius is
        /// the distance from a hex's centre to a corner.
        /// </summary>
        public void InitializeMap(int PlayableWidth, int PlayableHeight, float TileRadius)
        {
            __CompilerHints();
            PlayableMapWidth = PlayableWidth;
            PlayableMapHeight = PlayableHeight;
            // A pointy-top hex of radius R is sqrt(3) * R wide and 2R tall; with R = 1 this gives
            // (1.732, 2).
            TileDimensions = new Vector2(TileRadius * 2.0f * Mathf.Sin(Mathf.PI / 3), TileRadius * 2.0f);
            // Rows are staggered by half a tile, so the width gains half a tile once there are two
            // rows, and rows overlap by a quarter of their height. For a 20 by 16 map with R = 1:
            // width = 1.732 * 20.5 = 35.51 and height = 2 * 0.75 * 16 + 0.5 = 24.5.
            Vector2 dims = new Vector2(TileDimensions.x * (PlayableWidth + (PlayableHeight>1 ? 0.5f : 0.0f)), TileDimensions.y * 0.75f * PlayableHeight + TileDimensions.y * 0.25f);
            // Moving the corner by minus half the size centres the playable rectangle on the world
            // origin; in the example it spans x from -17.76 to 17.76 and y from -12.25 to 12.25.
            Vector2 pos = dims * -0.5f;
            PlayableMapDimensions = new Rect(pos.x, pos.y, dims.x, dims.y);

            // The shape covers the playable size plus SizeOffset, shifted so part of the border
            // falls below row 0 and left of column 0.
            Grid = PointyHexGrid<MapTile>.BeginShape()
                .Rectangle(PlayableWidth + SizeOffset.X, PlayableHeight + SizeOffset.Y)
                .Translate((SizeOffset.X - (SizeOffset.Y - SizeOffset.X)) / -4, SizeOffset.Y / -2)
            .EndShape();

            // Anchoring at the cell centre and adding half a tile to the rectangle's minimum puts
            // cell (0, 0) at the centre of the bottom-left playable cell, (-16.89, -11.25) in the
            // 20 by 16 example, before it is lifted onto XZ.
            Map = (Map3DXZ<PointyHexPoint>)new PointyHexMap(TileDimensions)
                .AnchorCellMiddleCenter()
                .Translate(PlayableMapDimensions.xMin + TileDimensions.x * 0.5f, PlayableMapDimensions.yMin + TileDimensions.y * 0.5f)
                .To3DXZ();

            // Corner values are written later by FillMap and the ragged fills and read by
            // PopulateGridFromVerts.
            VertGrid = (FlatTriGrid<TileSetLayer>)Grid.MakeVertexGrid<TileSetLayer>();
            StaticGraphics = new GameObject("StaticGraphics");
            StaticGraphics.transform.parent = this.transform;

            if (UseOffscreenMap)
            {
                DynamicGraphics = new GameObject("DynamicGraphics");
                DynamicGraphics.transform.parent = this.transform;
            }

            // Every cell, border included, gets its own MapTile; the grid holds the tile and the
            // tile holds its coordinate, and later code relies on both.
            foreach (PointyHexPoint p in Grid)
            {
                Vector3 spawnPos = Map[p];
                MapTile newTile = MonoBehaviour.Instantiate<MapTile>(TilePrefab);
                Grid[p] = newTile;
                newTile.transform.parent = StaticGraphics.transform;
                newTile.transform.position = spawnPos;
                newTile.Position = p;

                if (IsPointOnPlayableMap(p) == false)
                {
                    // Fog is switched on for every cell outside the playable area.
                    newTile.Overlays[(int)OverlayType.Fog].OverlayActive = true;
                }
            }


            var storageInfo = new ShapeStorageInfo<PointyHexPoint>(default(IntRect), point => true);
            var info = new PointyHexShapeInfo<MapTile>(storageInfo);
            if (info.Translate(PointyHexPoint.Zero) == null)
            {
                Debug.Log("Er...?");
            }
            // Draws two values from the shared UnityEngine.Random sequence for each border cell,
            // that is the total cell count minus the playable count: a 20 by 16 map with the
            // default offset gives 30 * 28 - 320 = 520 passes and 1040 draws. Every later random
            // result, such as tile variants and ragged areas, depends on this advance.
            int j = (PlayableMapWidth + SizeOffset.X) * (PlayableMapHeight + SizeOffset.Y) - (PlayableMapWidth * PlayableMapHeight);
            while (j > 0)
            {
                j--;
                UnityEngine.Random.Range(0, 1);
                UnityEngine.Random.Range(0, 6);
            }
        }

        /// <summary>
        /// Called from every LateUpdate; it works only when the offscreen path is on, the texture
        /// is dirty and a CameraController exists, and it borrows that controller's camera for one
        /// render before restoring it.
        /// </summary>
        void PreRenderMap()
        {
            if(OffscreenMapIsDirty == false || UseOffscreenMap == false)
            {
                return;
            }

            if (CameraController.InstanceExists == false)
            {
                return;
            }

            //Make sure the RT can fit what we need.
            if (OffscreeenMapRT != null)
            {
                // A mismatch with the configured size or format discards the texture so the block
                // below recreates it.
                if (OffscreenMapWidth != OffscreeenMapRT.width || OffscreenMapHeight != OffscreeenMapRT.height || OffscreenMapFormat != OffscreeenMapRT.format)
                {
                    GameObject.DestroyImmediate(OffscreeenMapRT);
                    OffscreeenMapRT = null;
                }
            }
            if (OffscreeenMapRT == null)
            {
                // A depth value of 0 creates the texture without a depth buffer.
                OffscreeenMapRT = new RenderTexture(OffscreenMapWidth, OffscreenMapHeight, 0, OffscreenMapFormat);
                if (OffscreeenMapRT == null)
                {
                    Debug.LogError("Unable to create Offscreen Map RenderTexture... Possibly too large or unsupported format?");
                    return;
                }

                OffscreeenMapRT.anisoLevel = 0;
                OffscreeenMapRT.hideFlags = HideFlags.DontSave;

                // MapQuad displays the texture; without it the render still happens but nothing
                // shows it.
                if (MapQuad != null)
                {
                    MapQuad.material.mainTexture = OffscreeenMapRT;
                }
            }

            // Saved so the global shader LOD can be restored after the render.
            int oldMaxLOD = Shader.globalMaximumLOD;
            Shader.globalMaximumLOD = OffscreenMapShaderLOD;

            // The static map is switched on for the shot even though an earlier render left it
            // off.
            StaticGraphics.SetActive(true);

            Debug.Log("Creating Offscreen Render of the Map");

            CameraController cam = CameraController.Instance;
            Camera mapCam = cam.GetComponent<Camera>();
            // Culling mask, far clip, position and clear flags are saved for restoring; rotation
            // isn't saved and is rebuilt later by looking at CurrentLookPosition.
            int oldCullMask = mapCam.cullingMask;
            float oldFarClip = mapCam.farClipPlane;
            var oldpos = mapCam.transform.position;
            CameraClearFlags oldClearFlags = mapCam.clearFlags;

            mapCam.farClipPlane = 100.0f;

            // The camera goes to (0, OffscreenMapCamHeight, 0) and looks at the origin, which
            // InitializeMap made the centre of the playable rectangle.
            Vector3 movePos = Vector3.zero;
            
            //If we had more time I would make it fit to the map dimensions for you.
            movePos.y = OffscreenMapCamHeight;
            Vector3 lookAt = Vector3.zero;

            mapCam.transform.position = movePos;
            mapCam.transform.LookAt(lookAt);


            // Rendering into the texture with only OffscreenMapLayers and a solid clear captures
            // just those layers over a flat background colour.
            mapCam.targetTexture = OffscreeenMapRT;
            mapCam.cullingMask = OffscreenMapLayers.value;
            mapCam.clearFlags = CameraClearFlags.SolidColor;
            // Render draws one frame immediately, so the changes above and the restore below
            // bracket only this shot.
            mapCam.Render();


            mapCam.cullingMask = oldCullMask;
            mapCam.targetTexture = null;
            mapCam.clearFlags = oldClearFlags;
            mapCam.farClipPlane = oldFarClip;

            mapCam.transform.position = oldpos;
            mapCam.transform.LookAt(cam.CurrentLookPosition);

            // From here on the static map is seen only through the texture on MapQuad;
            // DynamicGraphics stays active and keeps drawing its objects live.
            StaticGraphics.SetActive(false);

            Shader.globalMaximumLOD = oldMaxLOD;

            OffscreenMapIsDirty = false;
        }

        /// <summary>
        /// Gathers each active MeshFilter under StaticGraphics, groups them by shared material, and
        /// hands each group to MeshCombinerGroup.Combine under one of two containers. Filters on
        /// the DynamicMap or DynamicCIAMap layers are skipped. Earlier combined meshes are
        /// destroyed first, so repeated calls replace the old result.
        /// </summary>
        public void CombineStaticMapMeshes()
        {
            if (CombineMapMeshes == false)
            {
                return;
            }

            if (CombinedMeshes != null)
            {
                //We have just to delete the combined meshes
                for (int i = CombinedMeshes.transform.childCount - 1; i >= 0; i--)
                {
                    // Walking from the last child down keeps the remaining indices valid as each
                    // child is detached; detaching takes it out of the container at once, while
                    // the destroy calls complete later.
                    var child = CombinedMeshes.transform.GetChild(i);
                    child.parent = null;
                    MeshFilter mf = child.GetComponent<MeshFilter>();
                    UnityEngine.Object.DestroyObject(mf.sharedMesh);
                    UnityEngine.Object.DestroyObject(mf);
                    UnityEngine.Object.DestroyObject(child.gameObject);
                }
            }
            else
            {
                CombinedMeshes = new GameObject("CombinedMeshes");
                CombinedMeshes.transform.parent = this.transform;
            }
            if (CombinedCIAMeshes != null)
            {
                //We have just to delete the combined meshes
                for (int i = CombinedCIAMeshes.transform.childCount - 1; i >= 0; i--)
                {
                    var child = CombinedCIAMeshes.transform.GetChild(i);
                    child.parent = null;
                    MeshFilter mf = child.GetComponent<MeshFilter>();
                    UnityEngine.Object.DestroyObject(mf.sharedMesh);
                    UnityEngine.Object.DestroyObject(mf);
                    UnityEngine.Object.DestroyObject(child.gameObject);
                }
            }
            else
            {
                CombinedCIAMeshes = new GameObject("CombinedCIAMeshes");
                CombinedCIAMeshes.transform.parent = this.transform;
                // The CIA container starts hidden, matching the default view until
                // SwapToCIAMap(true) is called.
                CombinedCIAMeshes.SetActive(false);
            }

            Dictionary<Material, MeshCombinerGroup> combiners = new Dictionary<Material, MeshCombinerGroup>();
            // The true argument includes inactive children, but the loop below still skips any
            // whose object is inactive in the hierarchy.
            MeshFilter[] meshFilters = StaticGraphics.GetComponentsInChildren<MeshFilter>(true);

            // NameToLayer returns -1 for a layer name the project doesn't define, and no object is
            // on layer -1, so such a layer never matches.
            int dynamicMapLayer = LayerMask.NameToLayer("DynamicMap");
            int dynamicCiaMapLayer = LayerMask.NameToLayer("DynamicCIAMap");
            int CIATerainLayer = LayerMask.NameToLayer("CIATerrain");
            int CIAHexTileLayer = LayerMask.NameToLayer("CIAHexTile");

            for (int i = 0; i < meshFilters.Length; ++i)
            {
                int layer = meshFilters[i].gameObject.layer;
                //Either if the object is not active, either it uses a dynamic layer, we skip it
                if (meshFilters[i].gameObject.activeInHierarchy == false 
                    || layer == dynamicMapLayer
                    || layer == dynamicCiaMapLayer)
                    continue;

                // The shared material is the group key, so all meshes with one material end up in
                // one combined mesh.
                Material material = meshFilters[i].GetComponent<Renderer>().sharedMaterial;
                if (!combiners.ContainsKey(material))
                {
                    // A group's CIA flag comes from the first mesh seen with that material.
                    MeshCombinerGroup group = new MeshCombinerGroup(material, 
                        layer == CIATerainLayer || layer == CIAHexTileLayer);
                    combiners.Add(material, group);
                }

                combiners[material].meshFilters.Add(meshFilters[i]);
                // A later mesh whose layer disagrees only logs a warning; it stays in the group
                // and goes to the first mesh's container.
                if (combiners[material].ciaLayer != 
                    (layer == CIATerainLayer || layer == CIAHexTileLayer))
                {
                    Debug.LogWarning("Material " + material + " is used on both CIA layer and default layer");
                }
            }

            // Each group goes to the CIA container if its flag is set, otherwise to the default
            // one.
            foreach (KeyValuePair<Material, MeshCombinerGroup> kvp in combiners)
            {
                kvp.Value.Combine(
                    kvp.Value.ciaLayer ? CombinedCIAMeshes.transform : CombinedMeshes.transform);
            }
            
        }

        /// <summary>
        /// Converts to rectangle space as HexToRectSpace does and checks column and row bounds.
        /// With a 20 by 16 map, (-3, 7) gives column -3 + 7/2 = 0 and is playable, while (-4, 7)
        /// gives -1 and is not. Y / 2 truncates toward zero in C#, and negative rows are rejected
        /// by the row test anyway.
        /// </summary>
        public bool IsPointOnPlayableMap(PointyHexPoint Point)
	{
            int BaseXPos = Point.X + Point.Y / 2;
            if (BaseXPos < 0 || BaseXPos >= PlayableMapWidth || Point.Y < 0 || Point.Y >= PlayableMapHeight)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// True for any grid cell, including the fogged border; IsPointOnPlayableMap tests the
        /// playable part.
        /// </summary>
        public bool IsPointOnMap(PointyHexPoint Point)
        {
            return Grid.Contains(Point);
        }

        /// <summary>
        /// Only the seven overlay types below have a set and any other returns null;
        /// UpdateOverlayLayer reads fields of this result for active overlays, so it needs one of
        /// these types.
        /// </summary>
        public TileSetLayer GetLayerForOverlay(OverlayType Overlay)
        {
            switch (Overlay)
            {
                case OverlayType.Jungle:
                    return Jungle;
                case OverlayType.MoveRange:
                    return UIMoveRange;
                case OverlayType.AttackRange:
                    return UIArrackRange;
                case OverlayType.River:
                    return River;
                case OverlayType.Road:
                    return Road;
                case OverlayType.Path:
                    return UIPath;
                case OverlayType.Fog:
                    return Fog;
                default:
                    return null;
            };
        }

        //Convert a value from 2d array to our own grid space
        public PointyHexPoint RectToHexSpace(int x, int y) {
            // Inverse of HexToRectSpace: row y keeps its number and the column moves left by y /
            // 2, so (5, 3) becomes (4, 3) and (5, 4) becomes (3, 4).
            return new PointyHexPoint(x - y/2, y);
        }

        //Convert a point from our own grid space to 2d array space
        public IntVec2 HexToRectSpace(PointyHexPoint Point)
        {
            // Both conversions use the same Y / 2 term, so they undo each other: (4, 3) gives (5,
            // 3) and (3, 4) gives (5, 4).
            return new IntVec2(Point.X + Point.Y / 2, Point.Y);
        }

        /// <summary>
        /// Destroys the GameObject of each tile still present. Grid, Map and VertGrid are kept, so
        /// their entries refer to destroyed tiles until InitializeMap builds new ones.
        /// </summary>
        public void ClearMap() {
            foreach(PointyHexPoint p in Grid)
            {
                if(Grid[p] != null)
                {
                    GameObject.Destroy(Grid[p].gameObject);
                }
            }
        }

        /// <summary>
        /// Returns the cells from the unit's tile to Target inclusive, or null when the unit has no
        /// tile or no route exists. AvoidCombat reaches CanUnitEnterTile inverted, so true keeps
        /// ground units out of tiles that hold any unit.
        /// </summary>
        public PointList<PointyHexPoint> GetPath(Unit Unit, PointyHexPoint Target, bool AvoidCombat)
        {
            if (Unit == null || Unit.ContainingTile == null)
            {
                return null;
            }
            USAUnit usUnit = Unit as USAUnit;
            if (usUnit != null)
            {
                // US units pay GetMovementCost per step, whose smallest value is 2 (road to road),
                // so an estimate of 2 per hex of distance never exceeds the true remaining cost
                // and A* returns a cheapest route.
                return AStar<MapTile>(Unit.ContainingTile.Position, Target, (x) => x.Position == Target,
             (p1, p2) => p1.DistanceFrom(p2) * 2, 
             (t) => CanUnitEnterTile(Unit, t, !AvoidCombat),
             (p1, p2) => GetMovementCost(usUnit, p1, p2));
            }

            // Anything that isn't a USAUnit is routed with enemy rules; one that isn't an
            // EnemyUnit only adds a warning.
            if(Unit as EnemyUnit == null)
            {
                Debug.LogWarning("Moving a unit with enemy rules that is not an enemy.");
            }
            // Enemy rules: each step costs 3 and the estimate is 3 per hex, so routes have the
            // fewest steps, with ties steered onto roads by FindNodeWithLowestScore. Tiles with a
            // building are refused unless the unit CanAttackBuildings.
            return AStar<MapTile>(Unit.ContainingTile.Position,
             Target,
             (x) => x.Position == Target,
             (p1,p2) => p1.DistanceFrom(p2) * 3, 
             (t) => (Unit.CanAttackBuildings || t.ContainedBuilding == null) && CanUnitEnterTile(Unit, t, !AvoidCombat),
             (p1,p2) => p1.DistanceFrom(p2) * 3);
        }

        /// <summary>
        /// Enemy-only variant of GetPath without the building filter, so a route may cross tiles
        /// with buildings; any other unit throws NotImplementedException.
        /// </summary>
        public PointList<PointyHexPoint> GetPathIgnoringBuildings(Unit Unit, PointyHexPoint Target, bool AvoidCombat)
        {
            if (Unit == null || Unit.ContainingTile == null)
            {
                return null;
            }
            if(Unit as EnemyUnit != null)
            {
                return AStar<MapTile>(Unit.ContainingTile.Position,
                 Target,
                 (x) => x.Position == Target,
                 (p1, p2) => p1.DistanceFrom(p2) * 3,
                 (t) => CanUnitEnterTile(Unit, t, !AvoidCombat),
                 (p1, p2) => p1.DistanceFrom(p2) * 3);
            }
            throw new System.NotImplementedException("GetPathIgnoringBuildings not implemented for player units.");
        }

        /// <summary>
        /// Like GetPath, but any cell at distance 0 or 1 from Target ends the search, so the route
        /// can end beside Target, including when Target itself can't be entered. Combat is always
        /// allowed for both unit kinds.
        /// </summary>
        public PointList<PointyHexPoint> GetPathToAdjacent(Unit Unit, PointyHexPoint Target)
        {
            if (Unit == null || Unit.ContainingTile == null)
            {
                return null;
            }
            USAUnit usUnit = Unit as USAUnit;
            if (usUnit != null)
            {
                return AStar<MapTile>(Unit.ContainingTile.Position, Target, (x) => x.Position.DistanceFrom(Target) <= 1,
             (p1, p2) => p1.DistanceFrom(p2) * 2,
             (t) => CanUnitEnterTile(Unit, t, true),
             (p1, p2) => GetMovementCost(usUnit, p1, p2));
            }
            return AStar<MapTile>(Unit.ContainingTile.Position,
             Target,
             (x) => x.Position.DistanceFrom(Target) <= 1,
             (p1, p2) => p1.DistanceFrom(p2) * 3,
             (t) => (Unit.CanAttackBuildings || t.ContainedBuilding == null) && CanUnitEnterTile(Unit, t, true),
             (p1, p2) => p1.DistanceFrom(p2) * 3);
        }

        /// <summary>
        /// River tiles are refused. Each tile's GenerationNoise is added to the estimate and,
        /// through GetRoadMovementCost, to the step cost, so routes favour low-noise tiles; returns
        /// null when rivers cut Target off.
        /// </summary>
        public PointList<PointyHexPoint> GetRoadPath(PointyHexPoint Start, PointyHexPoint Target)
        {

            return AStar<MapTile>(Start, Target, (x) => x.Position == Target,
             (p1, p2) => p1.DistanceFrom(p2) * 2 + Grid[p1].GenerationNoise, 
             (t) => !t.Overlays[(int)OverlayType.River].OverlayActive,
             (p1, p2) => GetRoadMovementCost(p1, p2));
        }
        
        public PointList<PointyHexPoint> GetRoadPathIgnoringRivers(PointyHexPoint Start, PointyHexPoint Target)
        {

            // Same as GetRoadPath, but river tiles are allowed and 50 is added to the estimate of
            // any river tile, which pushes river cells far back in the open set. The step cost has
            // no river term, so a crossing that is taken costs the same as dry ground.
            return AStar<MapTile>(Start, Target, (x) => x.Position == Target,
                (p1, p2) => p1.DistanceFrom(p2) * 2 
                    + Grid[p1].GenerationNoise 
                    + (Grid[p1].Overlays[(int)OverlayType.River].OverlayActive ? 50: 0), 
             (t) => true,
             (p1, p2) => GetRoadMovementCost(p1, p2));
        }
        /// <summary>
        /// Linear scan for the lowest FScore; the list must be non-empty, which AStar ensures. On a
        /// tie a road tile replaces the current pick, so among equal scores the last road tile in
        /// list order wins, or the first tile if none is a road.
        /// </summary>
        static MapTile FindNodeWithLowestScore(List<MapTile> List)
        {
            MapTile node = List[0];
            float nodeScore = node.FScore;

            for (int i = 1; i < List.Count; ++i)
            {
                MapTile test = List[i];
                float testScore = test.FScore;
                // When F scores tie, a road tile is preferred. That steers paths onto roads.
                if (testScore < nodeScore || (testScore == nodeScore && test.Overlays[(int)OverlayType.Road].OverlayActive))
                {
                    nodeScore = testScore;
                    node = test;
                }
            }

            return node;
        }

        /// <summary>
        /// Follows Parent links back to the start node, whose Parent AStar set to null, and returns
        /// the cells in start-to-current order with both ends included; recursion depth equals the
        /// path length.
        /// </summary>
        static PointList<PointyHexPoint> ReconstructPath(MapTile CurrentNode)
        {
            PointList<PointyHexPoint> result;
            if (CurrentNode.Parent != null)
            {
                result = ReconstructPath(CurrentNode.Parent);
            }
            else
            {
                result = new PointList<PointyHexPoint>();
            }
            result.Add(CurrentNode.Position);

            return result;
        }

        /// <summary>
        /// Sets flags on the Overlay layer only; tile graphics change when UpdateOverlayLayer runs
        /// for that layer. Nothing is cleared first, so callers clear the layer beforehand when
        /// they want only the new range.
        /// </summary>
        public void FillActionRangeOverlay(ISelectable Selected, Terrain.OverlayType Overlay, PopupOptions ActionType) {
            if (GameController.InstanceExists)
            {
                GameController gameController = GameController.Instance;
                // While a tutorial is running and lists positions, exactly those positions are
                // marked, whatever the selection or action.
                if (gameController.TutorialState != TutorialState.Finished && gameController.TutorialState != TutorialState.None 
                    && gameController.AvailablePositions.Count > 0)
                {
                    foreach (PointyHexPoint p in gameController.AvailablePositions)
                    {
                        if (IsPointOnMap(p))
                        {
                            Grid[p].Overlays[(int)Overlay].OverlayActive = true;
                        }
                    }
                    return;
                }
            }
            if (ActionType == PopupOptions.Move)
            {
                USAUnit unit = Selected as USAUnit;
                if (unit != null)
                {
                    // Reachable cells for the unit's remaining moves, with combat allowed so
                    // enemy-held tiles count. GetRange includes the start tile, and returns
                    // nothing when MovesLeft is 0 or less.
                    PointList<PointyHexPoint> range = GetRange(unit.ContainingTile.Position,
                        unit.MovesLeft,
                        (tile) => CanUnitEnterTile(unit, tile, true),
                        (from, to) => GetMovementCost(unit, from, to));

                    foreach (PointyHexPoint p in range)
                    {
                        if (IsPointOnMap(p))
                        {
                            Grid[p].Overlays[(int)Overlay].OverlayActive = true;
                        }
                    }
                }
            }
            else
            {
                // Any other action tests every grid cell with the selection's CanInteract and
                // marks each cell that allows some interaction.
                foreach (PointyHexPoint p in Grid)
                {
                    if (IsPointOnMap(p))
                    {
                        if (Selected.CanInteract(Grid[p], ActionType) != InteractionType.CannotInteract)
                        {
                            Grid[p].Overlays[(int)Overlay].OverlayActive = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Every step costs 1 and every cell is open, so the range is a full hex disc of radius
        /// CombatRange: 1 + 3r(r + 1) cells, 19 for r = 2, before off-grid cells drop out. Only
        /// playable cells are marked.
        /// </summary>
        public void FillAttackRangeOverlay(Unit Unit, OverlayType Overlay)
        {
            PointList<PointyHexPoint> range = GetRange(Unit.ContainingTile.Position,
                Unit.CombatRange,
                (x) => true,
                (from, to) => 1);
            foreach (PointyHexPoint p in range)
            {
                if (IsPointOnPlayableMap(p))
                {
                    Grid[p].Overlays[(int)Overlay].OverlayActive = true;
                }
                
            }
        }

        /// <summary>
        /// Marks each path cell and records the previous cell as its Parent; the first cell gets
        /// itself, which UpdateOverlayLayer reads as having no parent, so directional sets orient
        /// each later piece from its predecessor.
        /// </summary>
        public void DrawOverlayPath(PointList<PointyHexPoint> Path, OverlayType Overlay)
        {
            for (int i = 0; i < Path.Count; i++)
            {
                PointyHexPoint p = Path[i];
                Grid[p].Overlays[(int)Overlay].OverlayActive = true;
                Grid[p].Overlays[(int)Overlay].Parent = i > 0 ? Path[i - 1] : p;
            }
        }

        /// <summary>
        /// Scratch queue for GetRange, cleared at its start. It runs parallel to
        /// RemainingMovesList, index i in one matching index i in the other, and both are shared,
        /// so GetRange calls must not overlap.
        /// </summary>
        PointList<PointyHexPoint> NeighboursList = new PointList<PointyHexPoint>();
        List<int> RemainingMovesList = new List<int>();

        /// <summary>
        /// This is a flood limited by MaxMoves that takes the queued tile with the most moves left
        /// first, so each tile is reached by its cheapest route. Any tile reached with at least zero
        /// moves left, or even with a negative amount, is added. Expansion only continues from
        /// tiles with moves left above zero, so the last step may go past the budget.
        /// </summary>
        public PointList<PointyHexPoint> GetRange(PointyHexPoint Root, int MaxMoves, Func<MapTile, bool> IsAccessible, Func<PointyHexPoint, PointyHexPoint, int> MovementCost)
        {
            PointList<PointyHexPoint> range = new PointList<PointyHexPoint>();

            NeighboursList.Clear();
            RemainingMovesList.Clear();

            // The root enters with the full budget and is added without an IsAccessible check.
            NeighboursList.Add(Root);
            RemainingMovesList.Add(MaxMoves);
            // With MaxMoves of 0 or less the queue is never read and the result stays empty, so
            // not even Root is returned.
            if (MaxMoves > 0)//No need to evaluate if we can't move
            {
                while (NeighboursList.Count > 0)
                {
                    // Takes the queued cell with the most moves left, the first such index on a
                    // tie. With the positive costs callers pass, that value can't improve later,
                    // which is how each tile gets the value of its cheapest route.
                    int best = RemainingMovesList.IndexOf(RemainingMovesList.Max());
                    PointyHexPoint curPoint = NeighboursList[best];
                    int movesLeft = RemainingMovesList[best];
                    NeighboursList.RemoveAt(best);
                    RemainingMovesList.RemoveAt(best);
                    range.Add(curPoint);
                    // Example with 5 moves and a flat cost of 3: the root (5) expands, its
                    // neighbours get 2 and expand, and their neighbours get -1 and are added
                    // without expanding, so two rings come back.
                    if (movesLeft > 0)
                    {
                        PointyHexPoint[] neighs = curPoint.GetNeighbors().ToArray();
                        for (int j = 0; j < neighs.Length; j++)
                        {
                            PointyHexPoint neigh = neighs[j];
                            // Finished cells, cells off the grid and cells the callback refuses
                            // are never queued.
                            if (range.Contains(neigh) || !IsPointOnMap(neigh) || !IsAccessible(Grid[neigh]))
                            {
                                continue;
                            }
                            int newMovesLeft = movesLeft - MovementCost(curPoint, neigh);

                            // A cell already queued keeps the larger of its two values, so a
                            // cheaper route found later replaces a dearer one.
                            int nextNeighsPoint = NeighboursList.IndexOf(neigh);
                            if (nextNeighsPoint >= 0)
                            {
                                if (newMovesLeft > RemainingMovesList[nextNeighsPoint])
                                {
                                    RemainingMovesList[nextNeighsPoint] = newMovesLeft;
                                }
                            }
                            else
                            {
                                NeighboursList.Add(neigh);
                                RemainingMovesList.Add(newMovesLeft);
                            }
                        }
                    }
                }
            }
            return range;
        }

        /// <summary>
        /// Checks run in order and the first decisive one returns: the unit's own tile and cells
        /// off the playable map are refused, then the artillery and stacking rules apply, then
        /// occupancy by helicopter or ground unit. Object classes other than those named pass once
        /// the early checks do.
        /// </summary>
        public bool CanUnitEnterTile(Unit Unit, MapTile Target, bool AllowCombat)
        {
            // This keeps A* and GetRange from stepping back onto the unit's own tile; GetRange
            // still returns it as the root.
            if (Unit.ContainingTile == Target)
            {
                return false;
            }
            if (IsPointOnPlayableMap(Target.Position) == false)
            {
                return false;
            }

            //Artillery cannot pass onto tiles without airports on them
            if (Unit.ObjectClass == TileObjectClass.Artillery)
            {
                if (Target.ContainedBuilding == null 
                    || Target.ContainedBuilding.CanHostArtillery == false 
                    || Target.ContainedBuilding.Active == false)
                {
                    return false;
                }
            }

            // On tiles that allow stacking, US units ignore the helicopter and ground-unit occupancy
            // rules below. They still do not skip the artillery rule above.
            if (Target.CanUnitsStack && Unit.Faction == Faction.Ally)
            {
                return true;
            }
            // A helicopter is blocked by any helicopter, friend or foe; ground units on the tile
            // don't stop it.
            if(Unit.ObjectClass == TileObjectClass.Helicopter && Target.ContainedHelicopters.Count > 0)
            {
                return false;
            }
            // A ground unit may enter an occupied tile only as an attack. That needs combat to be
            // allowed and no friendly unit on the tile.
            if (Unit.ObjectClass == TileObjectClass.Unit && Target.ContainedUnits.Count > 0)
            {
                if (AllowCombat == false)
                {
                    return false;
                }
                foreach (Unit other in Target.ContainedUnits)
                {
                    if (other.Faction == Unit.Faction)
                    {
                        return false;
                    }
                }
            }
            // Reached by units entering empty tiles, helicopters entering tiles with no
            // helicopter, and classes not tested above.
            return true;
        }

        /// <summary>
        /// For each cell and each base set in TileTypes order, reads the set on the hex's six
        /// corners from VertGrid, encodes them as an edge signature, and instantiates the matching
        /// piece on the tile, rotated in 60-degree steps and lowered by its layer index. A layer
        /// with no corner of its own set adds nothing to that tile. Pieces are appended to
        /// VisualTiles; nothing here removes earlier ones.
        /// </summary>
        public void PopulateGridFromVerts()
        {
            foreach (PointyHexPoint point in Grid)
            {
                List<FlatTriPoint> vertices = new List<FlatTriPoint>(point.GetVertices());
                MapTile tile = Grid[point];
                // Lower-indexed sets sit higher: layer 0 at the tile's height, layer 3 three
                // HeightPerLayer steps below.
                for (int layer = 0; layer < TileTypes.Length; layer++)
                {
                    TileSetLayer tileSet = TileTypes[layer];
                    int[] edgeSignature = new int[6];
                    bool encounteredEdge = false;
                    int edgeToEncounter = 0;
                    bool lastEncounterEdgeType = false;
                    int edgesCompleted = 0;
                    // Walks the six corners once, starting at the first corner of this set; the
                    // bound grows by edgeToEncounter so the corners skipped before it are visited
                    // at the end by wrapping the index. Runs of inside and outside corners are
                    // counted in turn, inside runs at even indices. Corners out, in, in, out, out,
                    // out give a start at 1 and runs 2, 4.
                    for (int i = 0; i < vertices.Count + edgeToEncounter; i++)
                    {
                        TileSetLayer vertLayer = VertGrid[vertices[i % vertices.Count]];
                        bool isInside = vertLayer == tileSet;
                        //Once inside, vertices of lower layers count as covered by this layer
                        if (!isInside && vertLayer != null && encounteredEdge)
                        {
                            for (int lower = layer - 1; lower >= 0; lower--)
                            {
                                if (vertLayer == TileTypes[lower])
                                {
                                    isInside = true;
                                    break;
                                }
                            }
                        }

                        // Only a corner of this set itself can start the walk; corners before it
                        // are counted on the wrap-around pass.
                        if (!encounteredEdge)
                        {
                            if (isInside)
                            {
                                encounteredEdge = true;
                                lastEncounterEdgeType = true;
                                edgeToEncounter = i;
                                edgeSignature[edgesCompleted]++;
                            }
                        }
                        else if (isInside && lastEncounterEdgeType || !isInside && !lastEncounterEdgeType)
                        {
                            edgeSignature[edgesCompleted]++;
                        }
                        else
                        {
                            // A change between inside and outside starts the next run.
                            lastEncounterEdgeType = !lastEncounterEdgeType;
                            edgeSignature[++edgesCompleted]++;
                        }
                    }

                    if (encounteredEdge)
                    {
                        int rotate = -edgeToEncounter;
                        // An even, nonzero number of changes means the walk ended inside a run
                        // that wraps into the first, so that run is folded into run 0 and the
                        // rotation moves by its length. Corners in, out, in, in, out, in give runs
                        // 1, 1, 2, 1, 1 with four changes; folding gives 2, 1, 2, 1 and rotate 0 +
                        // 1 = 1.
                        if (edgesCompleted % 2 == 0 && edgesCompleted > 1)
                        {
                            int late = edgeSignature[edgesCompleted];
                            edgeSignature[0] += late;
                            edgeSignature[edgesCompleted] = 0;
                            rotate += late;
                        }

                        TerrainTile[] pickedVariantList = null;
                        // BaseOnly sets ignore the pattern and always use their base pieces.
                        if (tileSet.BaseOnly)
                        {
                            pickedVariantList = tileSet.BaseTiles;
                        }
                        else
                        {
                            // Digits are appended up to the first zero run; the runs always sum to
                            // 6, so runs 2 and 4 read as 24.
                            StringBuilder sb = new StringBuilder(6);
                            for (int i = 0; i < 6; i++)
                            {
                                if (edgeSignature[i] != 0)
                                {
                                    sb.Append(edgeSignature[i]);
                                }
                                else
                                {
                                    break;
                                }
                            }

                            // Mirror-image orderings reuse a piece with extra rotation: 1311 uses
                            // Tile7 turned 2 steps, 1221 uses Tile8 turned 3, 2211 uses Tile9
                            // turned 2 and 1131 uses Tile10 turned 4. An unlisted pattern logs an
                            // error and places nothing for that layer.
                            switch (sb.ToString())
                            {
                                case "6":
                                    pickedVariantList = tileSet.BaseTiles;
                                    break;
                                case "15":
                                    pickedVariantList = tileSet.Tile1;
                                    break;
                                case "24":
                                    pickedVariantList = tileSet.Tile2;
                                    break;
                                case "33":
                                    pickedVariantList = tileSet.Tile3;
                                    break;
                                case "42":
                                    pickedVariantList = tileSet.Tile4;
                                    break;
                                case "51":
                                    pickedVariantList = tileSet.Tile5;
                                    break;
                                case "1212":
                                    pickedVariantList = tileSet.Tile6;
                                    break;
                                case "1113":
                                    pickedVariantList = tileSet.Tile7;
                                    break;
                                case "1311":
                                    pickedVariantList = tileSet.Tile7;
                                    rotate += 2;
                                    break;
                                case "2112":
                                    pickedVariantList = tileSet.Tile8;
                                    break;
                                case "1221":
                                    pickedVariantList = tileSet.Tile8;
                                    rotate += 3;
                                    break;
                                case "1122":
                                    pickedVariantList = tileSet.Tile9;
                                    break;
                                case "2211":
                                    pickedVariantList = tileSet.Tile9;
                                    rotate += 2;
                                    break;
                                case "3111":
                                    pickedVariantList = tileSet.Tile10;
                                    break;
                                case "1131":
                                    pickedVariantList = tileSet.Tile10;
                                    rotate += 4;
                                    break;
                                case "2121":
                                    pickedVariantList = tileSet.Tile11;
                                    break;
                                case "111111":
                                    pickedVariantList = tileSet.Tile12;
                                    break;
                                default:
                                    Debug.LogError("Found pattern we don't have a tile for " + sb);
                                    break;
                            }
                        }

                        if (pickedVariantList != null)
                        {
                            // Each pick draws from the shared random sequence, so every variant
                            // depends on all draws made before it.
                            TerrainTile pickedVariant = pickedVariantList[UnityEngine.Random.Range(0, pickedVariantList.Length)];
                            GameObject tileObject = MonoBehaviour.Instantiate(pickedVariant.Prefab);
                            tile.VisualTiles.Add(tileObject);
                            tileObject.transform.parent = tile.transform;
                            tileObject.transform.position = tile.transform.position;
                            // NeverRotate sets keep their authored orientation and skip both the
                            // pattern rotation and the random turn.
                            if (!tileSet.NeverRotate)
                            {
                                // Pattern rotation in 60-degree steps about world up; rotate -1
                                // turns the piece by -60 degrees.
                                tileObject.transform.Rotate(Vector3.up, 60 * rotate, Space.World);
                                // Pieces marked CanRandomlyRotate get a further random turn of 0
                                // to 5 steps.
                                if (pickedVariant.CanRandomlyRotate)
                                {
                                    tileObject.transform.Rotate(Vector3.up, 60 * UnityEngine.Random.Range(0, 6), Space.World);
                                }
                            }
                            tileObject.transform.Translate(0, HeightPerLayer * -layer, 0, Space.World);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Refreshes one overlay on every grid cell without requesting a mesh rebuild.
        /// </summary>
        public void UpdateOverlayLayer(OverlayType Layer)
        {
            UpdateOverlayLayer(Layer, Grid, false);
        }

        //This does NOT update the terrain itself!
        public void UpdateOverlayLayer(OverlayType Layer, IEnumerable<PointyHexPoint> PointsToUpdate, bool rebuildMap)
        {
            // Builds, replaces or removes the piece for one overlay on each listed cell to match
            // its OverlayActive flag and its neighbours' flags; cells off the grid are skipped.
            // rebuildMap only raises a request that LateUpdate carries out later. Before
            // InitializeMap has built Grid this returns at once.
            if (Grid == null)
            {
                return;
            }
            foreach (PointyHexPoint Point in PointsToUpdate)
            {
                if(IsPointOnMap(Point) == false)
                {
                    continue;
                }
                Vector3 spawnPos = Map[Point];
                // For an active overlay the layer must be one GetLayerForOverlay knows, since its
                // fields are read below.
                TileSetLayer layerOn = GetLayerForOverlay(Layer);
                MapTile tile = Grid[Point];
                OverlayInfo overlay = tile.Overlays[(int)Layer];
                if (overlay.OverlayActive == true)
                {
                    int[] EdgeSignature = new int[6];
                    int rotate;

                    bool edgeEncountered;

                    // A directional layer on a cell whose Parent is another cell scans neighbours
                    // starting from that parent; otherwise the scan starts at the first active
                    // neighbour.
                    if (layerOn.Directional == true && overlay.Parent != Point)
                    {
                        edgeEncountered = GetRootedEdgeSignature(layerOn, ref EdgeSignature, out rotate, Point, Layer, overlay.Parent, false);
                    }
                    else 
                    {
                        edgeEncountered = GetEdgeSignature(layerOn, ref EdgeSignature, out rotate, Point, Layer, false);
                    }

                    TerrainTile[] pickedVariantList = null;
                    if (edgeEncountered)
                    {
                        pickedVariantList = GetTilesToCreateFromSignature(layerOn, EdgeSignature, ref rotate, overlay.Parent != Point);
                        // A single-connection result is recomputed with edge wrap on, which counts
                        // off-grid east and west neighbours as active, so a piece at the left or
                        // right map edge can get a pattern with a second connection instead of an
                        // end piece.
                        if (pickedVariantList == layerOn.Tile1 || pickedVariantList == layerOn.Tile1b)
                        {
                            EdgeSignature = new int[6];
                            if (layerOn.Directional && overlay.Parent != Point)
                            {
                                GetRootedEdgeSignature(layerOn, ref EdgeSignature, out rotate, Point, Layer, overlay.Parent, true);
                            }
                            else
                            {
                                GetEdgeSignature(layerOn, ref EdgeSignature, out rotate, Point, Layer, true);
                            }
                            pickedVariantList = GetTilesToCreateFromSignature(layerOn, EdgeSignature, ref rotate, overlay.Parent != Point);
                        }
                    }
                    else
                    {
                        //We did not encounter an edge.
                        //Just pick from the specific center tileModel
                        pickedVariantList = layerOn.Tile13;
                    }

                    // The old piece goes first; for opaque sets the terrain under it is shown
                    // again, and hidden below only if the new piece is a full base piece.
                    if (overlay.Tile != null)
                    {
                        GameObject.Destroy(overlay.Tile);
                        if(layerOn.OverlayIsOpaque)
                        {
                            tile.ShowAllSolidTiles();
                        }
                    }
                    if (pickedVariantList != null && pickedVariantList.Length > 0)
                    { 
                        TerrainTile pickedVariant = pickedVariantList[UnityEngine.Random.Range(0, pickedVariantList.Length)];
                        GameObject tileObject = MonoBehaviour.Instantiate(pickedVariant.Prefab);
                        overlay.Tile = tileObject;
                        // Pieces on the DynamicMap layer go under DynamicGraphics when it exists,
                        // so they stay visible after the offscreen render hides StaticGraphics;
                        // all others go under the tile.
                        tileObject.transform.parent = (tileObject.layer == LayerMask.NameToLayer("DynamicMap")) && DynamicGraphics != null
                            ? DynamicGraphics.transform
                            : tile.transform;
                        tileObject.transform.position = spawnPos;
                        if (!layerOn.NeverRotate)
                        {
                            tileObject.transform.Rotate(Vector3.up, 60 * rotate, Space.World);
                            if (pickedVariant.CanRandomlyRotate)
                            {
                                tileObject.transform.Rotate(Vector3.up, 60 * UnityEngine.Random.Range(0, 6), Space.World);
                            }
                        }
                        // Raised by the overlay's enum value plus one: value 0 sits one
                        // HeightPerLayer above the tile, value 2 three steps.
                        tileObject.transform.Translate(0, HeightPerLayer * (int)(Layer + 1), 0, Space.World);
                        // Lets scripts on the new piece react to being placed; objects without a
                        // handler are ignored.
                        tileObject.BroadcastMessage("OnSpawnedTile", SendMessageOptions.DontRequireReceiver);
                        // Only a fully surrounded opaque overlay, which picks BaseTiles, hides the
                        // terrain pieces beneath it.
                        if (layerOn.OverlayIsOpaque && pickedVariantList == layerOn.BaseTiles)
                        {
                            tile.HideAllSolidTiles();
                        }
                    }
                }
                else
                {
                    // Inactive overlay: its piece, if any, is destroyed and the reference cleared,
                    // and opaque sets show the terrain again.
                    if (overlay.Tile != null)
                    {
                        GameObject.Destroy(overlay.Tile);
                        overlay.Tile = null;
                        if (layerOn.OverlayIsOpaque)
                        {
                            tile.ShowAllSolidTiles();
                        }
                    }
                }
                // Stores the updated overlay back into the tile's array; this matters if
                // OverlayInfo is a struct, since the local variable is then a copy.
                tile.Overlays[(int)Layer] = overlay;
            }
            // Combines with any earlier request, so several updates in one frame lead to a single
            // rebuild.
            rebuildStaticMapMeshes |= rebuildMap;
        }

	/// <summary>
	/// Sets every corner, border included, to TerrainType.
	/// </summary>
	public void FillMap(TileSetLayer TerrainType) {
            foreach(FlatTriPoint p in VertGrid)
            {
                VertGrid[p] = TerrainType;
            }
	}

        /// <summary>
        /// Paints all six corners of each cell in a random ragged area; since corners are shared,
        /// cells just outside get some painted corners, which PopulateGridFromVerts turns into edge
        /// pieces. Off-grid cells are skipped.
        /// </summary>
        public void FillRaggedRange(PointyHexPoint Root, int Range, TileSetLayer TerrainType, int Raggedness) {
            PointList<PointyHexPoint> tilesInPattern = GetRaggedRange(Root, Range, Raggedness);

            foreach(PointyHexPoint p in tilesInPattern)
            {
                if(IsPointOnMap(p))
                {
                    foreach (FlatTriPoint v in p.GetVertices())
                    {
                        VertGrid[v] = TerrainType;
                    }
                }
            }
	}

        /// <summary>
        /// Same as FillRaggedRange, but the area can't start on or grow onto cells where the Bounds
        /// overlay is active.
        /// </summary>
        public void FillRaggedRangeBounded(PointyHexPoint Root, int Range, TileSetLayer TerrainType, OverlayType Bounds, int Raggedness) {
            PointList<PointyHexPoint> tilesInPattern = GetRaggedRangeBounded(Root, Range, Bounds, Raggedness);
	
            foreach(PointyHexPoint p in tilesInPattern)
            {
                if(IsPointOnMap(p))
                {
                    foreach (FlatTriPoint v in p.GetVertices())
                    {
                        VertGrid[v] = TerrainType;
                    }
                }
            }
	}

        /// <summary>
        /// Sets or clears an overlay flag over a bounded ragged area; graphics follow only when
        /// UpdateOverlayLayer runs.
        /// </summary>
        public void FillOverlayRaggedRangeBounded(PointyHexPoint Root, int Range, OverlayType Overlay, OverlayType Bounds, bool OverlayActive, int Raggedness)
        {
            PointList<PointyHexPoint> tilesInPattern = GetRaggedRangeBounded(Root, Range, Bounds, Raggedness);

            foreach(PointyHexPoint p in tilesInPattern)
            {
                if(IsPointOnMap(p))
                {
                    Grid[p].Overlays[(int)Overlay].OverlayActive = OverlayActive;
                }
            }
	}

        /// <summary>
        /// Places rice over a bounded ragged area, skipping road tiles and tiles with a building,
        /// and clears jungle where rice goes.
        /// </summary>
        public void AddRiceToBoundedRaggedRange(PointyHexPoint Root, int Range, OverlayType Bounds, int Raggedness)
        {
            PointList<PointyHexPoint> tilesInPattern = GetRaggedRangeBounded(Root, Range, Bounds, Raggedness);

            foreach (PointyHexPoint p in tilesInPattern)
            {
                if (IsPointOnMap(p))
                {
                    MapTile mt = Grid[p];
                    if (mt.Overlays[(int)OverlayType.Road].OverlayActive == false && mt.ContainedBuilding == null)
                    {
                        mt.Overlays[(int)OverlayType.Jungle].OverlayActive = false;
                        SpawnRice(mt);
                    }
                }
            }
        }

        /// <summary>
        /// Random.Range with int arguments excludes the maximum, so columns run 0 to width - 1 and
        /// rows 0 to height - 1, and the result is always on the playable map.
        /// </summary>
        public PointyHexPoint GetRandomPointOnPlayableMap()
        {
            int posX = UnityEngine.Random.Range(0, PlayableMapWidth);
            int posY = UnityEngine.Random.Range(0, PlayableMapHeight);
            return RectToHexSpace(posX, posY);
        }
        /// <summary>
        /// Extends the range by half of SizeOffset on each side: with the default offset, columns
        /// -5 to W + 4 and rows -6 to H + 5.
        /// </summary>
        public PointyHexPoint GetRandomPointOnMap()
        {
            int posX = UnityEngine.Random.Range(-SizeOffset.X/2, PlayableMapWidth + SizeOffset.X/2);
            int posY = UnityEngine.Random.Range(-SizeOffset.Y / 2, PlayableMapHeight + SizeOffset.Y / 2);
            return RectToHexSpace(posX, posY);
        }

        /// <summary>
        /// The lower bound is the buffer and the exclusive upper bound is size minus twice the
        /// buffer. With width 20 and xBuffer 3, columns 3 to 13 are possible, leaving 3 columns on
        /// one side and 6 on the other.
        /// </summary>
        public PointyHexPoint GetRandomPointOnMapWithBuffer(int xBuffer, int yBuffer)
        {
            int posX = UnityEngine.Random.Range(xBuffer, PlayableMapWidth - xBuffer * 2);
            int posY = UnityEngine.Random.Range(yBuffer, PlayableMapHeight - yBuffer * 2);
            return RectToHexSpace(posX, posY);
        }

        /// <summary>
        /// Hands a tile back to the pool for its type; that slot is null for a type whose prefab
        /// was unset in Awake.
        /// </summary>
        public void ReturnGridTile(GridTileType GridTile, GameObject Tile)
        {
            GridPools[(int)GridTile].Return(Tile);
        }

        /// <summary>
        /// Takes a tile from the pool for its type; the pool's get action reparents it and enables
        /// its Renderer.
        /// </summary>
        public GameObject GetGridTile(GridTileType GridTile)
        {
            return GridPools[(int)GridTile].Get();
        }
	
        //This should only be used by pregenerate
	public void PaintRoadPath(PointList<PointyHexPoint> Path) {
		// Marks each path cell as road, and for about 80% of cells clears jungle in a ragged
		// radius-1 area that stops at rivers; with raggedness 4 each neighbour is taken with
		// chance 1 in 6.
		if(Path != null)
        {
            foreach (PointyHexPoint p in Path)
            {
                SetPointIsRoad(p);
                if (UnityEngine.Random.value < 0.8f)
                {
                    MapManager.Instance.FillOverlayRaggedRangeBounded(p, 1, OverlayType.Jungle, OverlayType.River, false, 4);
                }
            }
        }
        
	}

	/// <summary>
	/// Off-grid points are ignored; the jungle flag is cleared together with setting the road flag.
	/// </summary>
	public void SetPointIsRoad(PointyHexPoint Point) {
        if (IsPointOnMap(Point))
        {
            MapTile mt = Grid[Point];
            mt.Overlays[(int)OverlayType.Road].OverlayActive = true;
            mt.Overlays[(int)OverlayType.Jungle].OverlayActive = false; //NO JUNGLE ON ROAD
        }
	}

	/// <summary>
	/// Flood fill from CurrentPoint along the given directions, collecting visited cells in Points.
	/// A branch ends at a river cell, an off-grid cell or a visited cell, each counting as true,
	/// and fails only by reaching a row outside the playable range. True therefore means the
	/// collected region is closed off from the top and bottom edges by river.
	/// </summary>
	public bool WalkPointToRiver(PointyHexPoint CurrentPoint, PointList<PointyHexPoint> Points, PointyHexPoint[] Directions) {
        // The row test comes first, so leaving through the top or bottom fails even where the cell
        // is also off the grid.
        if (CurrentPoint.Y < 0 || CurrentPoint.Y >= PlayableMapHeight) {
            return false;
        }
        if (!IsPointOnMap(CurrentPoint)) {
			return true;
		}
        if (Grid[CurrentPoint].Overlays[(int)OverlayType.River].OverlayActive == true)
        {
            return true;
        }
		bool hitRiver = true;
        if (!Points.Contains(CurrentPoint)) {
            Points.Add(CurrentPoint);
            for(int i = 0; i < Directions.Length; i++) {
                // &= doesn't short-circuit, so every branch is walked and Points gets the whole
                // region even after a failure; recursion depth can reach the region's size.
                hitRiver &= WalkPointToRiver(CurrentPoint + Directions[i], Points, Directions);
            }
        }
        return hitRiver;
	}

	/// <summary>
	/// Clears the flag and resets Parent to the cell itself everywhere, the no-parent state that
	/// DrawOverlayPath and UpdateOverlayLayer use. Placed pieces remain until UpdateOverlayLayer
	/// runs.
	/// </summary>
	public void ClearOverlayLayer(OverlayType Overlay) {
        if (Grid == null)
        {
            return;
        }
        foreach(PointyHexPoint p in Grid)
        {
            Grid[p].Overlays[(int)Overlay].OverlayActive = false;
            Grid[p].Overlays[(int)Overlay].Parent = p;
        }
	}

        /// <summary>
        /// Root is always included and neighbours join by random rolls that get harder with
        /// distance; points off the grid can be returned, and callers filter them.
        /// </summary>
        public PointList<PointyHexPoint> GetRaggedRange(PointyHexPoint Root, int Range, int Raggedness)
        {
            PointList<PointyHexPoint> Points = new PointList<PointyHexPoint>();
            Points.Add(Root);

            AddRaggedNeighboursRecursively(Points, Root, Range, 1, Raggedness);

            return Points;
        }

        /// <summary>
        /// Each neighbour is rolled from -Raggedness to Range inclusive and taken if the roll is at
        /// least CurDist; with Range 3 and Raggedness 4 there are 8 outcomes, so the chance is 3/8
        /// at distance 1 and 1/8 at distance 3. Taken cells recurse with CurDist + 1 until CurDist
        /// reaches Range. With no visited check a cell can be rolled for many times, and calls can
        /// grow up to sixfold per level.
        /// </summary>
        private void AddRaggedNeighboursRecursively(PointList<PointyHexPoint> Points, PointyHexPoint Root, int Range, int CurDist, int Raggedness)
        {
            PointyHexPoint[] neighs = Root.GetNeighbors().ToArray();
            for (int i = 0; i < neighs.Length; i++)
            {
                PointyHexPoint p = neighs[i];
                //Ragged Roll needs to be higher than distance to be added
                if (UnityEngine.Random.Range(-Raggedness, Range + 1) >= CurDist)
                {
                    if (Points.Contains(p) == false)
                    {
                        Points.Add(p);
                    }
                    if (CurDist < Range)
                    {
                        AddRaggedNeighboursRecursively(Points, p, Range, CurDist + 1, Raggedness);
                    }
                }
            }
        }

        /// <summary>
        /// Returns an empty list when Root is off the grid or already has the Bound overlay;
        /// otherwise the area grows like GetRaggedRange but only onto grid cells without Bound.
        /// </summary>
        public PointList<PointyHexPoint> GetRaggedRangeBounded(PointyHexPoint Root, int Range, OverlayType Bound, int Raggedness)
        {
            PointList<PointyHexPoint> Points = new PointList<PointyHexPoint>();
            if (IsPointOnMap(Root) && Grid[Root].Overlays[(int)Bound].OverlayActive == false)
            {
                Points.Add(Root);
                AddBoundedRaggedNeighboursRecursively(Points, Root, Range, 1, Bound, Raggedness);
            }
            
            return Points;
        }

        /// <summary>
        /// The random roll is evaluated first, so a draw is used for every neighbour even where the
        /// grid or bound test then rejects it.
        /// </summary>
        private void AddBoundedRaggedNeighboursRecursively(PointList<PointyHexPoint> Points, PointyHexPoint Root, int Range, int CurDist, OverlayType Bound, int Raggedness)
        {
            PointyHexPoint[] neighs = Root.GetNeighbors().ToArray();
            for (int i = 0; i < neighs.Length; i++)
            {
                PointyHexPoint p = neighs[i];
                //Ragged Roll needs to be higher than distance to be added
                if (UnityEngine.Random.Range(-Raggedness, Range + 1) >= CurDist 
                    && IsPointOnMap(p) 
                    && Grid[p].Overlays[(int)Bound].OverlayActive == false)
                {
                    if (Points.Contains(p) == false)
                    {
                        Points.Add(p);
                    }
                    if (CurDist < Range)
                    {
                        AddBoundedRaggedNeighboursRecursively(Points, p, Range, CurDist + 1, Bound, Raggedness);
                    }
                }
            }
        }

        /// <summary>
        /// Encodes which of the six neighbours have the overlay active as run lengths, as
        /// PopulateGridFromVerts does for corners, and returns false with an all-zero signature
        /// when none is active. Off-grid neighbours count as active when the set has OffMapActive
        /// or, with DoEdgeWrap, when they lie directly east or west. Active neighbours at indices 0
        /// and 3 only give runs 1, 2, 1, 2, pattern 1212, rotate 0.
        /// </summary>
        bool GetEdgeSignature(TileSetLayer Tileset, ref int[] EdgeSignature, out int Rotate, PointyHexPoint Point, OverlayType Layer, bool DoEdgeWrap)
        {
            Rotate = 0;
            int edgeToEncounter = 0;
            bool lastEncounterEdgeType = false;
            int edgesCompleted = 0;
            bool encounteredEdge = false;
            PointyHexPoint[] myNeighbors = Point.GetNeighbors().ToArray();
            // Runs six times plus the index of the first active neighbour, so the neighbours
            // before it are counted after wrapping.
            for (int i = 0; i < myNeighbors.Length + edgeToEncounter; i++)
            {
                PointyHexPoint p = myNeighbors[i % myNeighbors.Length]; //We start on the edge, so loop around for the remainder
                bool isInside = false;
                if (IsPointOnMap(p))
                {
                    isInside = Grid[p].Overlays[(int)Layer].OverlayActive;
                }
                else if (Tileset.OffMapActive)
                {
                    isInside = true;
                }
                else if(DoEdgeWrap) 
                {
                    //It's not edge on the map... but... it could be wrapping into the hex to the side of it!
                    if (p - Point == PointyHexPoint.West ||
                        p - Point == PointyHexPoint.East)
                    {
                        isInside = true;
                    }
                }

                if (!encounteredEdge)
                {
                    if (isInside)
                    {
                        encounteredEdge = true;
                        lastEncounterEdgeType = true;
                        edgeToEncounter = i;
                        EdgeSignature[edgesCompleted]++;
                    }
                }
                else
                {
                    if (isInside && lastEncounterEdgeType || !isInside && !lastEncounterEdgeType)
                    {
                        EdgeSignature[edgesCompleted]++;
                    }
                    else
                    {
                        lastEncounterEdgeType = !lastEncounterEdgeType;
                        EdgeSignature[++edgesCompleted]++;
                    }
                }
            }

            if (encounteredEdge)
            {
                // Rotation is minus the index of the first active neighbour: a first active
                // neighbour at index 2 gives rotate -2.
                Rotate = -edgeToEncounter;
                if (edgesCompleted % 2 == 0 && edgesCompleted > 1)
                {
                    //Since we started on an edge the even pattern wrapps around the entire thing
                    //Only consolitdate at lowest number if there is an even number of results.
                    int late = EdgeSignature[edgesCompleted];
                    EdgeSignature[0] += late;
                    EdgeSignature[edgesCompleted] = 0;
                    Rotate += late;
                }
            }
            return encounteredEdge;
        }

        /// <summary>
        /// Variant for directional overlays: the scan starts at Root, which counts as active
        /// whatever its flag, then covers the other five neighbours in order. OffMapActive isn't
        /// consulted; off-grid neighbours count only through DoEdgeWrap. If Root isn't a neighbour
        /// it logs an error and returns false, which makes UpdateOverlayLayer use the centre piece.
        /// </summary>
        bool GetRootedEdgeSignature(TileSetLayer Tileset, ref int[] EdgeSignature, out int Rotate, PointyHexPoint Point, OverlayType Layer, PointyHexPoint Root, bool DoEdgeWrap)
        {
            Rotate = 0;
            int edgesCompleted = 0;
            PointyHexPoint[] myNeighbors = Point.GetNeighbors().ToArray();
            bool lastEncounterEdgeType = false;
            int edgeToExpect = 0;
            bool foundroot = false;
            for (int i = 0; i < myNeighbors.Length; i++)
            {
                if (myNeighbors[i] == Root)
                {
                    edgeToExpect = i;
                    foundroot = true;
                    //The root counts as the first inside edge
                    lastEncounterEdgeType = true;
                    EdgeSignature[edgesCompleted]++;
                    break;
                }
            }
            if (foundroot == false)
            {
                Debug.LogError("Couldn't find root in neighbours for edge signature");
            }
            // Starting one past the root and stopping before its index plus six visits each other
            // neighbour once.
            for (int i = edgeToExpect + 1; i < myNeighbors.Length + edgeToExpect; i++)
            {
                PointyHexPoint p = myNeighbors[i % myNeighbors.Length];
                bool isInside = false;
                if (IsPointOnMap(p))
                {
                    isInside = Grid[p].Overlays[(int)Layer].OverlayActive;
                }
                else if (DoEdgeWrap)
                {
                    //It's not edge on the map... but... it could be wrapping into the hex to the side of it!
                    if (p - Point == PointyHexPoint.West ||
                        p - Point == PointyHexPoint.East)
                    {
                        isInside = true;
                    }
                }
                if(isInside && lastEncounterEdgeType || !isInside && !lastEncounterEdgeType)
                    {
                        EdgeSignature[edgesCompleted]++;
                    }
                    else
                    {
                        lastEncounterEdgeType = !lastEncounterEdgeType;
                        EdgeSignature[++edgesCompleted]++;
                    }
            }

            if (foundroot)
            {
                // Rotation is minus the root's index, so it depends only on which side the parent
                // lies on; without a root it stays 0.
                Rotate = -edgeToExpect;
                if (edgesCompleted % 2 == 0 && edgesCompleted > 1)
                {
                    Debug.LogError("Wrapping directional overlay? Something is wrong here, we should never arrive at this case.");
                    //Since we started on an edge the even pattern wrapps around the entire thing
                    //Only consolitdate at lowest number if there is an even number of results.
                    int late = EdgeSignature[edgesCompleted];
                    EdgeSignature[0] += late;
                    EdgeSignature[edgesCompleted] = 0;
                    Rotate += late;
                }
            }
            return foundroot;
        }

        /// <summary>
        /// Maps a run-length pattern to a piece list, adding rotation for mirrored patterns on
        /// non-directional sets; returns null for a pattern with no case, and callers then place
        /// nothing.
        /// </summary>
        TerrainTile[] GetTilesToCreateFromSignature(TileSetLayer tileSet, int[] edgeSignature, ref int rotate, bool hasParent)
        {
            if (tileSet.BaseOnly)
            {
                return tileSet.BaseTiles;
            }

            // Digits are read up to the first zero run; since runs sum to 6, runs 2 and 4 read as
            // 24.
            StringBuilder sb = new StringBuilder(6);

            for (int i = 0; i < 6; i++)
            {
                if (edgeSignature[i] != 0)
                {
                    sb.Append(edgeSignature[i]);
                }
                else
                {
                    break;
                }
            }

            switch (sb.ToString())
            {
                case "6":
                    return tileSet.BaseTiles;
                //Single connections, never changes
                case "15":
                    // A directional set on a cell that has a parent uses Tile1b for a single
                    // connection.
                    if (tileSet.Directional == true && hasParent == true)
                    {
                        return tileSet.Tile1b;
                    }
                    return tileSet.Tile1;
                case "24":
                    return tileSet.Tile2;
                case "33":
                    return tileSet.Tile3;
                case "42":
                    return tileSet.Tile4;
                case "51":
                    return tileSet.Tile5;
                //Doubles SYMMETRIC, never changes
                case "1212":
                    return tileSet.Tile6;
                //Double connection adjacent
                case "1113":
                    return tileSet.Tile7;
                case "1311":
                    // Directional sets take the separate b list for each mirrored pattern and
                    // leave rotate unchanged; other sets reuse the plain list and add rotation.
                    if (tileSet.Directional == true)
                    {
                        return tileSet.Tile7b;
                    }
                    rotate += 2;
                    return tileSet.Tile7;
                case "2112":
                    return tileSet.Tile8;
                case "1221":
                    if (tileSet.Directional == true)
                    {
                        return tileSet.Tile8b;
                    }
                    rotate += 3;
                    return tileSet.Tile8;
                case "1122":
                    return tileSet.Tile9;
                case "2211":
                    if (tileSet.Directional == true)
                    {
                        return tileSet.Tile9b;
                    }
                    rotate += 2;
                    return tileSet.Tile9;
                //Triples Connections
                case "3111":
                    return tileSet.Tile10;
                case "1131":
                    if (tileSet.Directional == true)
                    {
                        return tileSet.Tile10b;
                    }
                    rotate += 4;
                    return tileSet.Tile10;
                case "2121":
                    return tileSet.Tile11;
                //Sixes
                case "111111":
                    return tileSet.Tile12;

                // An unlisted pattern falls through to the null return after logging.
                default:
                    Debug.LogError("Found pattern we don't have a tile for " + sb);
                    break;
            }


            
            return null;
        }

        /// <summary>
        /// Picks a rice prefab at random, places it 4 HeightPerLayer above the tile, turns it by 0
        /// or 180 degrees and stores it on Tile.Rice. Under StaticGraphics it is gathered by
        /// CombineStaticMapMeshes unless it is on a dynamic layer.
        /// </summary>
        void SpawnRice(MapTile Tile)
        {
            GameObject RicePrefab = RicePrefabs[UnityEngine.Random.Range(0, RicePrefabs.Length)];
            if (RicePrefab != null)
            {
            GameObject RiceObj = MonoBehaviour.Instantiate(RicePrefab);
                if (RiceObj != null)
                {
                    Vector3 spawnPos = Tile.transform.position;
                    spawnPos.y += HeightPerLayer * 4.0f;
                    RiceObj.transform.position = spawnPos;
                    RiceObj.transform.Rotate(Vector3.up, 180 * UnityEngine.Random.Range(0, 2), Space.World);
                    RiceObj.transform.parent = StaticGraphics.transform;
                    Tile.Rice = RiceObj;
                }
	    }
	}

        /// <summary>
        /// Like SpawnRice, but turned in 60-degree steps and parented to DynamicGraphics when the
        /// offscreen map is in use, so rocks stay live objects after StaticGraphics is hidden. A
        /// missing or empty prefab array places nothing.
        /// </summary>
        public void SpawnRocks(MapTile Tile)
        {
            if (RockPrefabs != null && RockPrefabs.Length > 0)
            {
                GameObject RockPrefab = RockPrefabs[UnityEngine.Random.Range(0, RockPrefabs.Length)];
                if (RockPrefab != null)
                {
                    GameObject RocksObj = MonoBehaviour.Instantiate(RockPrefab);
                    if (RocksObj != null)
                    {
                        Vector3 spawnPos = Tile.transform.position;
                        spawnPos.y += HeightPerLayer * 4.0f;
                        RocksObj.transform.position = spawnPos;
                        RocksObj.transform.Rotate(Vector3.up, 60 * UnityEngine.Random.Range(0, 6), Space.World);
                        RocksObj.transform.parent = (DynamicGraphics != null) 
                            ? DynamicGraphics.transform 
                            : StaticGraphics.transform;
                        Tile.Rocks = RocksObj;
                    }
                }
            }
        }

        /// <summary>
        /// Places one vegetation prefab near the tile: a random offset of up to 0.3 on the XZ plane
        /// at height 0.01, then pushed up to 0.6 toward a random cell among the tile and its
        /// neighbours that is on the grid and has neither river nor jungle.
        /// </summary>
        public void SpawnVegetation(MapTile Tile)
        {
            if (VegetationPrefabs != null && VegetationPrefabs.Length > 0)
            {
                GameObject VegetationPrefab = VegetationPrefabs[UnityEngine.Random.Range(0, VegetationPrefabs.Length)];
                if (VegetationPrefab != null)
                {
                    GameObject VegetationObj = MonoBehaviour.Instantiate(VegetationPrefab);
                    Vector3 ContainerPosition = Map[Tile.Position];
                    if (VegetationObj != null)
                    {
			List<PointyHexPoint> PotentialTiles = Tile.Position.GetUsAndNeighbours().ToList();
                        // Iterating backward lets RemoveAt run without skipping the next item.
                        for(int i = PotentialTiles.Count - 1; i >= 0; i--)
                        {
				bool keep = true;
                            if (IsPointOnMap(PotentialTiles[i]))
                            {
                                MapTile mt = Grid[PotentialTiles[i]];
                                //No Vegetation over Water or Jungle
                                if (mt.Overlays[(int)OverlayType.River].OverlayActive
                                    || mt.Overlays[(int)OverlayType.Jungle].OverlayActive)
                                {
                                    keep = false;
                                }
                            }
                            else
                            {
				keep = false;
                            }
			    if(keep == false) {
                                PotentialTiles.RemoveAt(i);
                            }
                        }
                        Vector3 spawnPos = UnityExtensionMethods.XZTo3D(UnityEngine.Random.insideUnitCircle * 0.3f);
                        spawnPos.y = 0.01f;
                        // With no allowed cell the piece keeps only the small circular offset.
                        if (PotentialTiles.Count > 0)
                        {
                            // If the tile itself is picked, the vector to it is zero and
                            // normalising gives zero, so there is no push.
                            PointyHexPoint neigh = PotentialTiles[UnityEngine.Random.Range(0, PotentialTiles.Count)];
                            Vector3 toNeighbour = Map[neigh] - ContainerPosition;
                            //We will move it towards one of our neighbouring tiles to tree fade on both after some math
                            spawnPos += toNeighbour.normalized * UnityEngine.Random.value * 0.6f;


                        }

                        VegetationObj.transform.position = ContainerPosition + spawnPos;
                        VegetationObj.transform.parent = StaticGraphics.transform;
                    }
                }
            }
        }

        /// <summary>
        /// Search id raised by each AStar call; a tile whose own counter matches it has been
        /// expanded in the current search, so no tile needs resetting between searches.
        /// </summary>
        uint AStarCounter = 0;
        //Yanked from https://github.com/gamelogic/grids/blob/master/sample/RoguelikeSample/Scripts/AStar.cs

        List<MapTile> openSet = new List<MapTile>();
       /// <summary>
       /// A* over Grid that keeps scores and parent links on the MapTile objects and its open set
       /// in the shared openSet field, so searches must not overlap and a result is read before the
       /// next search. Start must be a grid cell. Goal feeds only the estimate; IsGoal decides the
       /// end. Returns the path from Start to the first expanded cell passing IsGoal, or null once
       /// the open set is empty.
       /// </summary>
       public PointList<PointyHexPoint> AStar<TCell>
        (PointyHexPoint Start, PointyHexPoint Goal, Func<MapTile, bool> IsGoal, Func<PointyHexPoint, PointyHexPoint, float> HeuristicCostEstimate, Func<MapTile, bool> IsAccessible, Func<PointyHexPoint, PointyHexPoint, float> GMovementScore)
        {


            AStarCounter++;
            MapTile startNode = Grid[Start];
            openSet.Clear();
            openSet.Add(startNode);

            startNode.GScore = 0;
            // Clearing the start's parent is what stops ReconstructPath; the start itself is never
            // checked with IsAccessible.
            startNode.Parent = null;
            startNode.FScore = HeuristicCostEstimate(Start, Goal);

            while (openSet.Count > 0)
            {
                MapTile currentNode = FindNodeWithLowestScore(openSet);



                // The goal test happens when a cell is taken from the open set, not when it is
                // first reached.
                if (IsGoal(currentNode))
                {
                    return ReconstructPath(currentNode);
                }

                openSet.Remove(currentNode);

                // Marking the expanded cell with this search's id is its closed-set entry.
                currentNode.AStarCounter = AStarCounter;

                for (int i = 0; i < 6; i++)
                {
                    PointyHexPoint d = PointyHexPoint.NeighborDirections[i];

                    //add neighbour if not exists yet, if it is blocked, or if it is on closed list
                    PointyHexPoint neighbourPosition = d + currentNode.Position;

                    // Cells outside the grid are skipped, then cells the callback refuses.
                    if (!Grid.Contains(neighbourPosition))
                        continue;

                    MapTile neighbour = Grid[neighbourPosition];
                    if (!IsAccessible(neighbour))
                        continue;



                    float tentativeGScore = currentNode.GScore + GMovementScore(currentNode.Position, neighbourPosition);

                    // A cell closed in this search is skipped unless the new route is cheaper, in
                    // which case it is reopened below; scores left from older searches are ignored
                    // because their id doesn't match.
                    if (neighbour.AStarCounter == AStarCounter && tentativeGScore >= neighbour.GScore)
                        continue;

                    bool isInOpenSet = openSet.Contains(neighbour);

                    // New cells and cheaper routes update the parent and both scores; a cell is
                    // added only if absent, so each appears in the open set at most once.
                    if (!isInOpenSet || tentativeGScore < neighbour.GScore)
                    {
                        neighbour.Parent = currentNode;
                        neighbour.GScore = tentativeGScore;
                        neighbour.FScore = neighbour.GScore + HeuristicCostEstimate(neighbourPosition, Goal);

                        if (!isInOpenSet)
                        {
                            openSet.Add(neighbour);


                        }
                    }

                }
            }

            // Open set exhausted: no cell accepted by IsAccessible satisfied IsGoal.
            return null;
        }

        /// <summary>
        /// Step cost for both road searches: entering a road costs 1, jungle 10 and other ground 4,
        /// with the source tile's GenerationNoise added to the latter two; with noise 2, jungle
        /// costs 12 and open ground 6.
        /// </summary>
        private int GetRoadMovementCost(PointyHexPoint Start, PointyHexPoint Destination)
        {
            MapTile Dest = Grid[Destination];
            MapTile Source = Grid[Start];
            if (Dest.Overlays[(int)OverlayType.Road].OverlayActive)
            {
                return 1;
            }
            if (Dest.Overlays[(int)OverlayType.Jungle].OverlayActive)
            {
                return 10 + Source.GenerationNoise;
            }
            return 4 + Source.GenerationNoise;
        }

        /// <summary>
        /// Step cost for US units, using the weather of the current turn, which counts as clear
        /// when the game or rain controller is missing. On a clear day a unit that is neither
        /// Engineers nor Armour pays 5 per jungle tile, so with 9 moves GetRange goes 9, 4, -1: two
        /// jungle tiles deep.
        /// </summary>
        public int GetMovementCost(USAUnit Unit, PointyHexPoint Start, PointyHexPoint Destination)
        {
            WeatherType weather = WeatherType.Clear;
            if (GameController.InstanceExists && RainController.InstanceExists)
            {
                weather = RainController.Instance.GetWeatherForTurn(GameController.Instance.TurnNumber);
            }
            // Helicopters ignore terrain: 3 per step, 4 in rain.
            if (Unit != null && Unit.ObjectClass == TileObjectClass.Helicopter)
            {
                if (weather == WeatherType.Raining)
                {
                    return 4;
                }
                return 3;
            }
            else { 
                MapTile Source = Grid[Start];
                MapTile Destin = Grid[Destination];
                // Road to road costs 2 in any weather; a step onto or off a road alone is priced
                // by the destination below.
                if (Source.Overlays[(int)OverlayType.Road].OverlayActive && Destin.Overlays[(int)OverlayType.Road].OverlayActive)
                {
                    return 2;
                }
                // Jungle or river destination: in rain 10 for Engineers and Armour and 8 for
                // others; when clear 6 for Engineers, Armour or any river tile, otherwise 5.
                if (Destin.Overlays[(int)OverlayType.Jungle].OverlayActive
                    || Destin.Overlays[(int)OverlayType.River].OverlayActive)
                {
                    if (weather == WeatherType.Raining)
                    {
                        if (Unit.ResupplyBehaviour == UnitResupplyMode.Engineers
                            || Unit.ResupplyBehaviour == UnitResupplyMode.Armour)
                        {
                            return 10;
                        }
                        else
                        {
                            return 8;
                        }
                    }
                    else
                    {
                        if(Unit.ResupplyBehaviour == UnitResupplyMode.Engineers
                            || Unit.ResupplyBehaviour == UnitResupplyMode.Armour
                            || Destin.Overlays[(int)OverlayType.River].OverlayActive)
                        {
                            return 6;
                        }
                        return 5;
                    }
                }
                else
                {
                    // Open ground: in rain 5 for Engineers and Armour and 4 for others; 3 when
                    // clear.
                    if (weather == WeatherType.Raining)
                    {
                        if (Unit.ResupplyBehaviour == UnitResupplyMode.Engineers
                            || Unit.ResupplyBehaviour == UnitResupplyMode.Armour)
                        {
                            return 5;
                        }
                        else
                        {
                            return 4;
                        }
                    }
                    else
                    {
                        return 3;
                    }
                }
            }
        }

        /// <summary>
        /// Shows one combined container and hides the other; a container not yet built is left
        /// alone.
        /// </summary>
        public void SwapToCIAMap(bool CIAMap)
        {
            if (CombinedCIAMeshes != null)
                CombinedCIAMeshes.SetActive(CIAMap);
            if (CombinedMeshes != null)
                CombinedMeshes.SetActive(!CIAMap);
        }

        #region Initialization and Map Gen

        /// <summary>
        /// Replaces assigned tile sets with copies parented to the manager and sets up the grid
        /// tile pools. TileTypes holds the copies in paint order DarkGrass, Grass, LightGrass,
        /// Dirt. PopulateGridFromVerts compares VertGrid values with TileTypes entries as objects,
        /// so terrain must be painted with these fields after Awake, not the original assets.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            TileTypes = new TileSetLayer[]
	    {
		DarkGrass = Instantiate(DarkGrass),
		Grass = Instantiate(Grass),
		LightGrass = Instantiate(LightGrass),
		Dirt = Instantiate(Dirt)
	    };
            for (int i = 0; i < TileTypes.Length; i++)
            {
                if (TileTypes[i] != null)
                {
                    TileTypes[i].transform.parent = this.transform;
                }
            }
            // Road, River, UIMoveRange and Jungle are copied only when assigned; the other overlay
            // sets stay as assigned.
            if (Road != null)
            {
                Road = Instantiate(Road);
                Road.transform.parent = this.transform;
            }
            if(River != null)
            {
                River = Instantiate(River);
                River.transform.parent = this.transform;
            }
            if(UIMoveRange != null)
            {
                UIMoveRange = Instantiate(UIMoveRange);
                UIMoveRange.transform.parent = this.transform;
            }
            if(Jungle != null)
            {
                Jungle = Instantiate(Jungle);
                Jungle.transform.parent = this.transform;
            }
            Transform GridParent = new GameObject("GridPool").transform;
            GridParent.transform.parent = this.transform;
            // Pool callbacks: taking a tile out reparents it under GridPool and enables its
            // Renderer; putting one back only reparents it.
            Action<GameObject> OnGetAction = (t) =>
            {
                t.transform.parent = GridParent;
                t.GetComponent<Renderer>().enabled = true;
            };
            Action<GameObject> OnPutAction = (t) =>
            {
                t.transform.parent = GridParent;
            };
            // Six slots, one per GridTileType value; a slot stays null if its prefab is unset.
            GridPools = new AutoPrefabPool<GameObject>[6];
            

            if(GridEnemyPrefab != null) 
            {
                GridPools[(int)GridTileType.Enemy] = new AutoPrefabPool<GameObject>(GridEnemyPrefab, OnPutAction, OnGetAction, 20);
            }
            if(GridPlayerPrefab != null) 
            {
                GridPools[(int)GridTileType.Player] = new AutoPrefabPool<GameObject>(GridPlayerPrefab, OnPutAction, OnGetAction, 20);
            }
            if(GridRockPrefab != null) 
            {
                GridPools[(int)GridTileType.Rock] = new AutoPrefabPool<GameObject>(GridRockPrefab, OnPutAction, OnGetAction, 20);
            }
            if(GridWaterPrefab != null) 
            {
                GridPools[(int)GridTileType.Water] = new AutoPrefabPool<GameObject>(GridWaterPrefab, OnPutAction, OnGetAction, 30);
            }
            if(GridPrefab != null) 
            {
                GridPools[(int)GridTileType.Base] = new AutoPrefabPool<GameObject>(GridPrefab, OnPutAction, OnGetAction, 100);
            }
            if(GridJunglePrefab != null) 
            {
                GridPools[(int)GridTileType.Jungle] = new AutoPrefabPool<GameObject>(GridJunglePrefab, OnPutAction, OnGetAction, 100);
            }
        }
        
        /// <summary>
        /// Carries out a requested mesh combine on the second frame after the request, then tries
        /// the offscreen render, so when both happen in one frame the combine comes first.
        /// </summary>
        private void LateUpdate()
        {
            if (rebuildStaticMapMeshes == true)
            {
                // Post-decrement tests the value before lowering it, so 1 fails once and 0 passes
                // on the next frame; by then objects passed to Destroy in the request frame are
                // gone.
                if (rebuildDelay-- == 0)
                {
                    CombineStaticMapMeshes();
                    rebuildStaticMapMeshes = false;
                    rebuildDelay = 1;
                }
            }

            PreRenderMap();
        }

        /// <summary>
        /// Releases the render texture created by PreRenderMap.
        /// </summary>
        private void OnDestroy()
        {
            if (OffscreeenMapRT != null)
            {
                GameObject.Destroy(OffscreeenMapRT);
                OffscreeenMapRT = null;
            }
        }
        #endregion
        /// <summary>
        /// Restores per-tile state from save data laid out row by row over the playable area at
        /// index x + y * width, so the array needs at least width * height entries. Jungle and road
        /// flags and contact events are copied, and rice and rocks are spawned or destroyed to
        /// match; overlay graphics follow only when UpdateOverlayLayer runs.
        /// </summary>
        public void OnLoad(GameTileSaveInfo[] TileData)
        {
            for (int y = 0; y < PlayableMapHeight; y++)
            {
                for (int x = 0; x < PlayableMapWidth; x++)
                {
                    // Rectangle coordinates are converted to hex space so this loop reaches the
                    // same cells in the same order as GetSaveData.
                    PointyHexPoint p = RectToHexSpace(x, y);
                    MapTile MapTile = Grid[p];
                    GameTileSaveInfo gameTileData = TileData[x + y * PlayableMapWidth];
                    MapTile.Overlays[(int)OverlayType.Jungle].OverlayActive = gameTileData.Jungle;
                    MapTile.Overlays[(int)OverlayType.Road].OverlayActive = gameTileData.Road;
                    MapTile.ContactEvents = gameTileData.IntelligenceEvents;
                    // Rice or rocks already present are kept when the save says present, so
                    // repeated loads don't duplicate them.
                    if (gameTileData.Rice)
                    {
                        if (MapTile.Rice == null)
                        {
                            SpawnRice(MapTile);
                        }
                    }
                    else
                    {
                        if (MapTile.Rice != null)
                        {
                            GameObject.Destroy(MapTile.Rice);
                            MapTile.Rice = null;
                        }
                    }

                    if (gameTileData.Rocks)
                    {
                        if (MapTile.Rocks == null)
                        {
                            SpawnRocks(MapTile);
                        }
                    }
                    else
                    {
                        if (MapTile.Rocks != null)
                        {
                            GameObject.Destroy(MapTile.Rocks);
                            MapTile.Rocks = null;
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Captures the playable cells only, in the layout OnLoad reads: with width 20, cell x = 3,
        /// y = 2 goes to index 43. Border cells aren't saved.
        /// </summary>
        public GameTileSaveInfo[] GetSaveData()
        {
            GameTileSaveInfo[] tileData = new GameTileSaveInfo[PlayableMapWidth * PlayableMapHeight];

            for (int y = 0; y < PlayableMapHeight; y++)
            {
                for (int x = 0; x < PlayableMapWidth; x++)
                {
                    PointyHexPoint p = RectToHexSpace(x, y);
                    MapTile MapTile = Grid[p];
                    // Rice and rocks are saved as presence only; prefab choice and rotation aren't
                    // kept, so OnLoad may spawn different ones.
                    tileData[x + y * PlayableMapWidth] = new GameTileSaveInfo
                    {
                        IntelligenceEvents = MapTile.ContactEvents,
                        Jungle = MapTile.Overlays[(int)OverlayType.Jungle].OverlayActive,
                        Road = MapTile.Overlays[(int)OverlayType.Road].OverlayActive,
                        Rice = (MapTile.Rice != null),
                        Rocks = (MapTile.Rocks != null)
                    };
                }
            }

            return tileData;
        }
    }
}
