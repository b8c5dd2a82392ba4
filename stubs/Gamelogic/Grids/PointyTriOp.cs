// Stand-in for the hex-grid library's missing part: PointyTriOp, the shape builder that PointyTriGrid.BeginShape returns.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Gamelogic.Grids
{
    /// <summary>
    /// Each shape method returns a builder holding that shape; EndShape makes the grid. Shapes are
    /// given by which triangles they hold; several are bounded by lines of corners (FlatHexPoints,
    /// see PointyTriPoint).
    /// </summary>
    public class PointyTriOp<TCell>
    {
        private readonly ShapeStorageInfo<PointyTriPoint> info;

        public PointyTriOp()
        {
        }

        private PointyTriOp(ShapeStorageInfo<PointyTriPoint> info)
        {
            this.info = info;
        }

        /// <summary>
        /// Both triangles of every base point in a width by height array rectangle (columns, see
        /// FlatHexGrid). The grid's default shape.
        /// </summary>
        public PointyTriOp<TCell> Rectangle(int width, int height)
        {
            return Shape(
                new IntRect(ArrayPoint.Zero, new ArrayPoint(width, height)),
                point => PointyTriGrid<TCell>.DefaultContains(point, width, height));
        }

        public PointyTriOp<TCell> Default(int width, int height)
        {
            return Rectangle(width, height);
        }

        /// <summary>
        /// Like Rectangle, but odd columns hold one base point less.
        /// </summary>
        public PointyTriOp<TCell> ThinRectangle(int width, int height)
        {
            return Shape(
                new IntRect(ArrayPoint.Zero, new ArrayPoint(width, height)),
                point =>
                {
                    ArrayPoint p = FlatHexGrid<TCell>.ArrayPointFromGridPoint(point.BasePoint);

                    return p.X.InHalfOpenInterval(0, width) && p.Y.InHalfOpenInterval(0, height - Mathi.Mod(p.X, 2));
                });
        }

        /// <summary>
        /// Like Rectangle, but odd columns hold one base point more, below the others (array Y -1).
        /// </summary>
        public PointyTriOp<TCell> FatRectangle(int width, int height)
        {
            return Shape(
                new IntRect(new ArrayPoint(0, -1), new ArrayPoint(width, height + 1)),
                point =>
                {
                    ArrayPoint p = FlatHexGrid<TCell>.ArrayPointFromGridPoint(point.BasePoint);

                    return p.X.InHalfOpenInterval(0, width) && p.Y.InHalfOpenInterval(-Mathi.Mod(p.X, 2), height);
                });
        }

        /// <summary>
        /// Both triangles of the base points (x, y) with 0 &lt;= x &lt; width and 0 &lt;= y &lt; height.
        /// </summary>
        public PointyTriOp<TCell> ParallelogramXY(int width, int height)
        {
            return Shape(
                BasePoints(0, width - 1, 0, height - 1),
                point => point.X.InHalfOpenInterval(0, width) && point.Y.InHalfOpenInterval(0, height));
        }

        /// <summary>
        /// Both triangles of the base points (x, y) with 0 &lt;= x &lt; width and 0 &lt;= -x - y &lt; height.
        /// </summary>
        public PointyTriOp<TCell> ParallelogramXZ(int width, int height)
        {
            return Shape(
                BasePoints(0, width - 1, -width - height + 2, 0),
                point => point.X.InHalfOpenInterval(0, width) && (-point.X - point.Y).InHalfOpenInterval(0, height));
        }

        /// <summary>
        /// The 6 side² triangles whose corners are at most side steps from corner (0, 0).
        /// </summary>
        public PointyTriOp<TCell> Hexagon(int side)
        {
            var centre = new FlatHexPoint(0, 0);

            return Shape(
                BasePoints(-side, side, -side, side),
                AllCorners(corner => corner.DistanceFrom(centre) <= side));
        }

        /// <summary>
        /// The side² triangles inside the east-pointing triangle with corners (0, 0), (0, side) and
        /// (side, 0).
        /// </summary>
        public PointyTriOp<TCell> RightTriangle(int side)
        {
            return Shape(
                BasePoints(0, side, 0, side),
                AllCorners(corner => InRightTriangle(corner, side)));
        }

        /// <summary>
        /// The side² triangles inside the west-pointing triangle with corners (0, side), (side, 0) and
        /// (side, side).
        /// </summary>
        public PointyTriOp<TCell> LeftTriangle(int side)
        {
            return Shape(
                BasePoints(0, side, 0, side),
                AllCorners(corner => InLeftTriangle(corner, 0, side)));
        }

        /// <summary>
        /// Two triangles of side 3 * side overlapping in a hexagon: RightTriangle(3 * side) and its
        /// point reflection through corner (side, side).
        /// </summary>
        public PointyTriOp<TCell> Star(int side)
        {
            Func<PointyTriPoint, bool> inRight = AllCorners(corner => InRightTriangle(corner, 3 * side));
            Func<PointyTriPoint, bool> inLeft = AllCorners(corner => InLeftTriangle(corner, -side, 2 * side));

            return Shape(
                BasePoints(-side, 3 * side, -side, 3 * side),
                point => inRight(point) || inLeft(point));
        }

        /// <summary>
        /// The single triangle (0, 0, 0).
        /// </summary>
        public PointyTriOp<TCell> Single()
        {
            return Shape(BasePoints(0, 0, 0, 0), point => point.Equals(PointyTriPoint.Zero));
        }

        /// <summary>
        /// Both triangles of base point (0, 0).
        /// </summary>
        public PointyTriOp<TCell> SingleGroup()
        {
            return Shape(BasePoints(0, 0, 0, 0), point => point.X == 0 && point.Y == 0);
        }

        /// <summary>
        /// A grid holding exactly the triangles of the shape. Its storage starts at an even array
        /// column, so that moving base points by the storage origin moves array points by a constant.
        /// </summary>
        public PointyTriGrid<TCell> EndShape()
        {
            if (info == null)
            {
                throw new InvalidOperationException("No shape was given before EndShape.");
            }

            IntRect rect = info.storageRect;
            int oddColumn = Mathi.Mod(rect.offset.X, 2);
            var storageOrigin = new ArrayPoint(rect.offset.X - oddColumn, rect.offset.Y);
            FlatHexPoint gridOrigin = FlatHexGrid<TCell>.GridPointFromArrayPoint(storageOrigin);

            return new PointyTriGrid<TCell>(rect.dimensions.X + oddColumn, rect.dimensions.Y, info.contains, gridOrigin);
        }

        private static bool InRightTriangle(FlatHexPoint corner, int side)
        {
            return corner.X >= 0 && corner.Y >= 0 && corner.X + corner.Y <= side;
        }

        /// <summary>
        /// The west-pointing triangle with corners (low, high), (high, low) and (high, high).
        /// </summary>
        private static bool InLeftTriangle(FlatHexPoint corner, int low, int high)
        {
            return corner.X <= high && corner.Y <= high && corner.X + corner.Y >= low + high;
        }

        private static Func<PointyTriPoint, bool> AllCorners(Func<FlatHexPoint, bool> isInside)
        {
            return point => point.GetVertices().All(isInside);
        }

        /// <summary>
        /// A shape whose triangles all have their base points among the candidates; the storage is the
        /// candidates' bounding rectangle in array coordinates.
        /// </summary>
        private static PointyTriOp<TCell> Shape(IEnumerable<FlatHexPoint> candidates, Func<PointyTriPoint, bool> isInside)
        {
            IntRect bounds = FlatHexGrid<TCell>.CalculateStorage(candidates);

            return Shape(bounds.IncDimensions(new ArrayPoint(1, 1)), isInside);
        }

        private static PointyTriOp<TCell> Shape(IntRect storageRect, Func<PointyTriPoint, bool> isInside)
        {
            return new PointyTriOp<TCell>(new ShapeStorageInfo<PointyTriPoint>(storageRect, isInside));
        }

        private static IEnumerable<FlatHexPoint> BasePoints(int minX, int maxX, int minY, int maxY)
        {
            return
                from y in Enumerable.Range(minY, maxY - minY + 1)
                from x in Enumerable.Range(minX, maxX - minX + 1)
                select new FlatHexPoint(x, y);
        }
    }
}
