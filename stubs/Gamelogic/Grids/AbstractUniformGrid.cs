// Stand-in for the hex-grid library's missing part: AbstractUniformGrid, the base of grids with one cell per lattice point, stored in a rectangular array.
using System;
using System.Collections;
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
    public abstract class AbstractUniformGrid<TCell, TPoint> : IGrid<TCell, TPoint>
        where TPoint : IVectorPoint<TPoint>
    {
        private readonly TCell[,] cells;

        protected Func<TPoint, bool> contains;
        protected IEnumerable<TPoint> neighborDirections;

        protected AbstractUniformGrid(int width, int height, Func<TPoint, bool> isInside, Func<TPoint, TPoint> gridPointTransform, Func<TPoint, TPoint> inverseGridPointTransform)
        {
            Width = width;
            Height = height;
            contains = isInside;
            PointTransform = gridPointTransform;
            InversePointTransform = inverseGridPointTransform;
            cells = new TCell[width, height];

            InitNeighbors();
        }

        protected int Width { get; private set; }

        protected int Height { get; private set; }

        /// <summary>
        /// Maps an untransformed point (as the array layout gives it) to the grid point.
        /// </summary>
        protected Func<TPoint, TPoint> PointTransform { get; private set; }

        /// <summary>
        /// Maps a grid point back to the untransformed point that the array layout stores.
        /// </summary>
        protected Func<TPoint, TPoint> InversePointTransform { get; private set; }

        /// <summary>
        /// A point outside the storage rectangle throws IndexOutOfRangeException.
        /// </summary>
        public TCell this[TPoint point]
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

        public IEnumerable<TCell> Values
        {
            get { return this.Select(point => this[point]); }
        }

        public bool Contains(TPoint point)
        {
            ArrayPoint arrayPoint = ArrayPointFromPoint(InversePointTransform(point));

            return arrayPoint.X.InHalfOpenInterval(0, Width)
                && arrayPoint.Y.InHalfOpenInterval(0, Height)
                && contains(point);
        }

        /// <summary>
        /// The point moved by each neighbour direction, whether or not the grid holds the result.
        /// </summary>
        public IEnumerable<TPoint> GetAllNeighbors(TPoint point)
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
        public IEnumerable<TPoint> GetLargeSet(int n)
        {
            for (int y = -n; y < Height + n; y++)
            {
                for (int x = -n; x < Width + n; x++)
                {
                    yield return PointTransform(PointFromArrayPoint(x, y));
                }
            }
        }

        /// <summary>
        /// The points of the storage rectangle, whether or not the contains test holds for them.
        /// </summary>
        public IEnumerable<TPoint> GetStoragePoints()
        {
            return GetLargeSet(0);
        }

        public IEnumerator<TPoint> GetEnumerator()
        {
            for (int y = 0; y < Height; y++)
            {
                for (int x = 0; x < Width; x++)
                {
                    TPoint point = PointTransform(PointFromArrayPoint(x, y));

                    if (contains(point))
                    {
                        yield return point;
                    }
                }
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public abstract IGrid<TNewCell, TPoint> CloneStructure<TNewCell>();

        /// <summary>
        /// Sets neighborDirections; called by the constructor.
        /// </summary>
        protected abstract void InitNeighbors();

        protected abstract TPoint PointFromArrayPoint(int x, int y);

        protected abstract ArrayPoint ArrayPointFromPoint(int x, int y);

        protected abstract ArrayPoint ArrayPointFromPoint(TPoint point);
    }
}
