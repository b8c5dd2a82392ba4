// Stand-in for the hex-grid library's missing part: FlatRhombGrid, a grid of the sides (edges) of the pointy triangle grid.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Gamelogic.Grids
{
    /// <summary>
    /// Three sides (see FlatRhombPoint) per base point; the base points are stored as a FlatHexGrid of
    /// width by height, moved by the offset.
    /// </summary>
    [Serializable]
    public class FlatRhombGrid<TCell> : AbstractSplicedGrid<TCell, FlatRhombPoint, FlatHexPoint>
    {
        public FlatRhombGrid(int width, int height, Func<FlatRhombPoint, bool> isInside, FlatHexPoint offset)
            : this(width, height, isInside, x => x + offset, x => x + offset.Negate())
        {
        }

        public FlatRhombGrid(int width, int height, Func<FlatRhombPoint, bool> isInside, Func<FlatRhombPoint, FlatRhombPoint> gridPointTransform, Func<FlatRhombPoint, FlatRhombPoint> inverseGridPointTransform)
            : base(width, height, 3, isInside, gridPointTransform, inverseGridPointTransform)
        {
        }

        protected override void InitNeighbors()
        {
            neighborDirections = FlatRhombPoint.Directions;
        }

        protected override FlatRhombPoint MakePoint(FlatHexPoint basePoint, int index)
        {
            return new FlatRhombPoint(basePoint.X, basePoint.Y, index);
        }

        protected override IGrid<TCell[], FlatHexPoint> MakeUnderlyingGrid(int width, int height)
        {
            return new FlatHexGrid<TCell[]>(width, height);
        }

        public override IGrid<TNewCell, FlatRhombPoint> CloneStructure<TNewCell>()
        {
            return new FlatRhombGrid<TNewCell>(width, height, contains, PointTransform, InversePointTransform);
        }

        /// <summary>
        /// As FlatHexGrid.CalculateStorage over the base points: dimensions are max minus min.
        /// </summary>
        public static IntRect CalculateStorage(IEnumerable<FlatRhombPoint> points)
        {
            return FlatHexGrid<TCell>.CalculateStorage(points.Select(point => point.BasePoint));
        }
    }
}
