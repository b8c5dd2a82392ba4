// Stand-in for the hex-grid library's missing part: AbstractGrid, what the uniform and spliced grid bases share.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Gamelogic.Grids
{
    /// <summary>
    /// A grid stores the points of GetLargeSet(0) and holds those of them for which the contains test
    /// is true, enumerated in that order. The subclass constructor calls InitNeighbors once its
    /// storage is made.
    /// </summary>
    [Serializable]
    public abstract class AbstractGrid<TCell, TPoint> : IGrid<TCell, TPoint>
        where TPoint : IGridPoint<TPoint>
    {
        protected Func<TPoint, bool> contains;

        protected AbstractGrid(Func<TPoint, bool> isInside, Func<TPoint, TPoint> gridPointTransform, Func<TPoint, TPoint> inverseGridPointTransform)
        {
            contains = isInside;
            PointTransform = gridPointTransform;
            InversePointTransform = inverseGridPointTransform;
        }

        /// <summary>
        /// Maps an untransformed point (as the storage lays it out) to the grid point.
        /// </summary>
        protected Func<TPoint, TPoint> PointTransform { get; private set; }

        /// <summary>
        /// Maps a grid point back to the untransformed point that the storage holds.
        /// </summary>
        protected Func<TPoint, TPoint> InversePointTransform { get; private set; }

        public abstract TCell this[TPoint point] { get; set; }

        public IEnumerable<TCell> Values
        {
            get { return this.Select(point => this[point]); }
        }

        public abstract bool Contains(TPoint point);

        /// <summary>
        /// The point moved by each neighbour direction, whether or not the grid holds the result.
        /// </summary>
        public abstract IEnumerable<TPoint> GetAllNeighbors(TPoint point);

        public abstract IEnumerable<TPoint> GetLargeSet(int n);

        /// <summary>
        /// The stored points, whether or not the contains test holds for them.
        /// </summary>
        public IEnumerable<TPoint> GetStoragePoints()
        {
            return GetLargeSet(0);
        }

        public IEnumerator<TPoint> GetEnumerator()
        {
            return GetStoragePoints().Where(point => contains(point)).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public abstract IGrid<TNewCell, TPoint> CloneStructure<TNewCell>();

        /// <summary>
        /// Sets the subclass's neighbour directions.
        /// </summary>
        protected abstract void InitNeighbors();
    }
}
