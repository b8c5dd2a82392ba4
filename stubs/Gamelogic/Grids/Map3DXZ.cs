// Stand-in for the hex-grid library's missing part: Map3DXZ, a 2D map laid on the world XZ plane.
using UnityEngine;

namespace Gamelogic.Grids
{
    /// <summary>
    /// The 2D map's x is world X and its y is world Z; positions it gives have Y = 0, and the Y of a
    /// position it is asked about is ignored.
    /// </summary>
    public class Map3DXZ<TPoint> : IMap3D<TPoint>
        where TPoint : IGridPoint<TPoint>
    {
        private readonly AbstractMap<TPoint> map;

        public Map3DXZ(AbstractMap<TPoint> map)
        {
            this.map = map;
        }

        /// <summary>
        /// The world position of the point's cell centre.
        /// </summary>
        public Vector3 this[TPoint point]
        {
            get { return map[point].XZTo3D(); }
        }

        /// <summary>
        /// The point whose cell holds the world position.
        /// </summary>
        public TPoint this[Vector3 point]
        {
            get { return map.WorldToGrid(new Vector2(point.x, point.z)); }
        }

        public IMap<TPoint> To2D()
        {
            return map;
        }
    }
}
