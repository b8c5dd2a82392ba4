// Stand-in for the hex-grid library's missing part: FlatTriGrid, a grid of the corners (vertices) of the pointy hex grid.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Gamelogic.Grids
{
    /// <summary>
    /// Two corners (north and south, see FlatTriPoint) per base point; the base points are stored as a
    /// PointyHexGrid of width by height, moved by the offset.
    /// </summary>
    [Serializable]
    public class FlatTriGrid<TCell> : AbstractSplicedGrid<TCell, FlatTriPoint, PointyHexPoint>
    {
        /// <summary>
        /// The offset should have an even Y, so that the storage stays a rectangle in array
        /// coordinates (PointyHexGrid.MakeVertexGrid makes both coordinates even).
        /// </summary>
        public FlatTriGrid(int width, int height, Func<FlatTriPoint, bool> isInside, PointyHexPoint offset)
            : this(
                width,
                height,
                isInside,
                x => new FlatTriPoint(x.X + offset.X, x.Y + offset.Y, x.I),
                x => new FlatTriPoint(x.X - offset.X, x.Y - offset.Y, x.I))
        {
        }

        public FlatTriGrid(int width, int height, Func<FlatTriPoint, bool> isInside, Func<FlatTriPoint, FlatTriPoint> gridPointTransform, Func<FlatTriPoint, FlatTriPoint> inverseGridPointTransform)
            : base(width, height, 2, isInside, gridPointTransform, inverseGridPointTransform)
        {
        }

        protected override void InitNeighbors()
        {
            neighborDirections = FlatTriPoint.Directions;
        }

        protected override FlatTriPoint MakePoint(PointyHexPoint basePoint, int index)
        {
            return new FlatTriPoint(basePoint.X, basePoint.Y, index);
        }

        protected override IGrid<TCell[], PointyHexPoint> MakeUnderlyingGrid(int width, int height)
        {
            return new PointyHexGrid<TCell[]>(width, height);
        }

        public override IGrid<TNewCell, FlatTriPoint> CloneStructure<TNewCell>()
        {
            return new FlatTriGrid<TNewCell>(width, height, contains, PointTransform, InversePointTransform);
        }

        /// <summary>
        /// The base points are laid out in storage as in PointyHexGrid.
        /// </summary>
        public static PointyHexPoint GridPointFromArrayPoint(ArrayPoint point)
        {
            return PointyHexGrid<TCell>.GridPointFromArrayPoint(point);
        }

        /// <summary>
        /// As PointyHexGrid.CalculateStorage over the base points: dimensions are max minus min.
        /// </summary>
        public static IntRect CalculateStorage(IEnumerable<FlatTriPoint> points)
        {
            return PointyHexGrid<TCell>.CalculateStorage(points.Select(point => point.BasePoint));
        }
    }
}
