// Stand-in for the hex-grid library's missing part: AbstractMap, the base of the 2D maps between grid points and world positions.
using UnityEngine;

namespace Gamelogic.Grids
{
    /// <summary>
    /// A concrete map gives GridToWorld (the cell centre, with cell (0, 0) centred on the origin) and
    /// RawWorldToGrid (its inverse). The map adds its translation on top: this[point] is
    /// GridToWorld(point) plus the translation.
    /// </summary>
    public abstract class AbstractMap<TPoint> : IMap<TPoint>
        where TPoint : IGridPoint<TPoint>
    {
        protected readonly Vector2 cellDimensions;

        private Vector2 offset;

        protected AbstractMap(Vector2 cellDimensions)
        {
            this.cellDimensions = cellDimensions;
        }

        /// <summary>
        /// The world position of the point's cell centre.
        /// </summary>
        public Vector2 this[TPoint point]
        {
            get { return GridToWorld(point) + offset; }
        }

        public abstract Vector2 GridToWorld(TPoint point);

        public abstract TPoint RawWorldToGrid(Vector2 point);

        /// <summary>
        /// Anchors the map at the middle centre of cell (0, 0): that cell's centre is at the origin,
        /// before any translation. GridToWorld already puts it there, so no shift is added.
        /// </summary>
        public IMap<TPoint> AnchorCellMiddleCenter()
        {
            return this;
        }

        public IMap<TPoint> Translate(float x, float y)
        {
            offset = offset + new Vector2(x, y);

            return this;
        }

        public IMap3D<TPoint> To3DXZ()
        {
            return new Map3DXZ<TPoint>(this);
        }

        /// <summary>
        /// The point whose cell holds the world position.
        /// </summary>
        internal TPoint WorldToGrid(Vector2 point)
        {
            return RawWorldToGrid(point - offset);
        }
    }
}
