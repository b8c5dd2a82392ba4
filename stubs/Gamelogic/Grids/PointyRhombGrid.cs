// Stand-in for the hex-grid library's missing part: PointyRhombGrid, a grid of the sides (edges) of the pointy hex grid.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Gamelogic.Grids
{
    /// <summary>
    /// Three sides (east, north-east, north-west, see PointyRhombPoint) per base point; the base points
    /// are stored as a PointyHexGrid of width by height, moved by the offset.
    /// </summary>
    [Serializable]
    public class PointyRhombGrid<TCell> : AbstractSplicedGrid<TCell, PointyRhombPoint, PointyHexPoint>
    {
        /// <summary>
        /// The offset should have an even Y, so that the storage stays a rectangle in array
        /// coordinates.
        /// </summary>
        public PointyRhombGrid(int width, int height, Func<PointyRhombPoint, bool> isInside, PointyHexPoint offset)
            : this(
                width,
                height,
                isInside,
                x => new PointyRhombPoint(x.X + offset.X, x.Y + offset.Y, x.I),
                x => new PointyRhombPoint(x.X - offset.X, x.Y - offset.Y, x.I))
        {
        }

        public PointyRhombGrid(int width, int height, Func<PointyRhombPoint, bool> isInside, Func<PointyRhombPoint, PointyRhombPoint> gridPointTransform, Func<PointyRhombPoint, PointyRhombPoint> inverseGridPointTransform)
            : base(width, height, 3, isInside, gridPointTransform, inverseGridPointTransform)
        {
        }

        protected override void InitNeighbors()
        {
            neighborDirections = PointyRhombPoint.Directions;
        }

        protected override PointyRhombPoint MakePoint(PointyHexPoint basePoint, int index)
        {
            return new PointyRhombPoint(basePoint.X, basePoint.Y, index);
        }

        protected override IGrid<TCell[], PointyHexPoint> MakeUnderlyingGrid(int width, int height)
        {
            return new PointyHexGrid<TCell[]>(width, height);
        }

        public override IGrid<TNewCell, PointyRhombPoint> CloneStructure<TNewCell>()
        {
            return new PointyRhombGrid<TNewCell>(width, height, contains, PointTransform, InversePointTransform);
        }

        public static PointyHexPoint GridPointFromArrayPoint(ArrayPoint point)
        {
            return PointyHexGrid<TCell>.GridPointFromArrayPoint(point);
        }

        /// <summary>
        /// As PointyHexGrid.CalculateStorage over the base points: dimensions are max minus min.
        /// </summary>
        public static IntRect CalculateStorage(IEnumerable<PointyRhombPoint> points)
        {
            return PointyHexGrid<TCell>.CalculateStorage(points.Select(point => point.BasePoint));
        }
    }
}
