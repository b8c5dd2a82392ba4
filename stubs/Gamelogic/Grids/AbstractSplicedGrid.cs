// Stand-in for the hex-grid library's missing part: AbstractSplicedGrid, the base of grids with several cells per lattice point.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Gamelogic.Grids
{
    /// <summary>
    /// Each base point of an underlying width by height grid holds an array of spliceCount cells; a
    /// point is stored in the slot BasePoint, I of InversePointTransform(point). The grid holds the
    /// stored points for which the contains test is true. Points are enumerated in the order of the
    /// underlying grid, index 0 first within each base point.
    /// </summary>
    [Serializable]
    public abstract class AbstractSplicedGrid<TCell, TPoint, TBasePoint> : AbstractGrid<TCell, TPoint>
        where TPoint : ISplicedVectorPoint<TPoint, TBasePoint>
        where TBasePoint : IVectorPoint<TBasePoint>
    {
        private readonly int spliceCount;
        private readonly IGrid<TCell[], TBasePoint> cells;

        protected readonly int width;
        protected readonly int height;

        /// <summary>
        /// One list of directions per splice index.
        /// </summary>
        protected IEnumerable<TPoint>[] neighborDirections;

        protected AbstractSplicedGrid(int width, int height, int spliceCount, Func<TPoint, bool> isInside, Func<TPoint, TPoint> gridPointTransform, Func<TPoint, TPoint> inverseGridPointTransform)
            : base(isInside, gridPointTransform, inverseGridPointTransform)
        {
            this.width = width;
            this.height = height;
            this.spliceCount = spliceCount;

            cells = MakeUnderlyingGrid(width, height);

            foreach (TBasePoint basePoint in cells.ToList())
            {
                cells[basePoint] = new TCell[spliceCount];
            }

            InitNeighbors();
        }

        public override TCell this[TPoint point]
        {
            get
            {
                TPoint stored = InversePointTransform(point);

                return cells[stored.BasePoint][stored.I];
            }
            set
            {
                TPoint stored = InversePointTransform(point);

                cells[stored.BasePoint][stored.I] = value;
            }
        }

        public override bool Contains(TPoint point)
        {
            TPoint stored = InversePointTransform(point);

            return cells.Contains(stored.BasePoint)
                && stored.I.InHalfOpenInterval(0, spliceCount)
                && contains(point);
        }

        /// <summary>
        /// Uses the directions of the point's splice index.
        /// </summary>
        public override IEnumerable<TPoint> GetAllNeighbors(TPoint point)
        {
            return neighborDirections[point.I].Select(direction => point.MoveBy(direction));
        }

        /// <summary>
        /// Every splice index of the underlying grid's large set.
        /// </summary>
        public override IEnumerable<TPoint> GetLargeSet(int n)
        {
            foreach (TBasePoint basePoint in cells.GetLargeSet(n))
            {
                for (int index = 0; index < spliceCount; index++)
                {
                    yield return PointTransform(MakePoint(basePoint, index));
                }
            }
        }

        protected abstract TPoint MakePoint(TBasePoint basePoint, int index);

        /// <summary>
        /// The storage: a width by height grid of untransformed base points, all of them contained.
        /// </summary>
        protected abstract IGrid<TCell[], TBasePoint> MakeUnderlyingGrid(int width, int height);
    }
}
