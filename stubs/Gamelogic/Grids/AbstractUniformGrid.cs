// Stand-in for the hex-grid library's missing part: AbstractUniformGrid, the base of grids with one cell per lattice point, stored in a rectangular array.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Gamelogic.Grids
{
    /// <summary>
    /// Cells live in a Width by Height array. A grid point p is stored at
    /// ArrayPointFromPoint(InversePointTransform(p)), and array point (x, y) holds grid point
    /// PointTransform(PointFromArrayPoint(x, y)). The grid holds the stored points for which the
    /// contains test is true. Points are enumerated row by row (array Y outer, X inner), each row from
    /// low to high array X.
    /// </summary>
    [Serializable]
    public abstract class AbstractUniformGrid<TCell, TPoint> : AbstractGrid<TCell, TPoint>
        where TPoint : IVectorPoint<TPoint>
    {
        private readonly TCell[,] cells;

        protected IEnumerable<TPoint> neighborDirections;

        protected AbstractUniformGrid(int width, int height, Func<TPoint, bool> isInside, Func<TPoint, TPoint> gridPointTransform, Func<TPoint, TPoint> inverseGridPointTransform)
            : base(isInside, gridPointTransform, inverseGridPointTransform)
        {
            Width = width;
            Height = height;
            cells = new TCell[width, height];

            InitNeighbors();
        }

        protected int Width { get; private set; }

        protected int Height { get; private set; }

        /// <summary>
        /// A point outside the storage rectangle throws IndexOutOfRangeException.
        /// </summary>
        public override TCell this[TPoint point]
        {
            get
            {
                ArrayPoint arrayPoint = ArrayPointFromPoint(InversePointTransform(point));

                return cells[arrayPoint.X, arrayPoint.Y];
            }
            set
            {
                ArrayPoint arrayPoint = ArrayPointFromPoint(InversePointTransform(point));

                cells[arrayPoint.X, arrayPoint.Y] = value;
            }
        }

        public override bool Contains(TPoint point)
        {
            ArrayPoint arrayPoint = ArrayPointFromPoint(InversePointTransform(point));

            return arrayPoint.X.InHalfOpenInterval(0, Width)
                && arrayPoint.Y.InHalfOpenInterval(0, Height)
                && contains(point);
        }

        public override IEnumerable<TPoint> GetAllNeighbors(TPoint point)
        {
            return neighborDirections.Select(direction => point.MoveBy(direction));
        }

        /// <summary>
        /// Every cell has the same directions, so the index is not used.
        /// </summary>
        public IEnumerable<TPoint> GetNeighborDirections(int cellIndex)
        {
            return neighborDirections;
        }

        /// <summary>
        /// The points of the storage rectangle grown by n on every side (shrunk when n is negative),
        /// whether or not the contains test holds for them.
        /// </summary>
        public override IEnumerable<TPoint> GetLargeSet(int n)
        {
            for (int y = -n; y < Height + n; y++)
            {
                for (int x = -n; x < Width + n; x++)
                {
                    yield return PointTransform(PointFromArrayPoint(x, y));
                }
            }
        }

        protected abstract TPoint PointFromArrayPoint(int x, int y);

        protected abstract ArrayPoint ArrayPointFromPoint(int x, int y);

        protected abstract ArrayPoint ArrayPointFromPoint(TPoint point);
    }
}
