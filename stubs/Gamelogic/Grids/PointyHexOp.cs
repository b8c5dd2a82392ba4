// Stand-in for the hex-grid library's missing part: PointyHexOp, the shape builder that PointyHexGrid.BeginShape returns.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Gamelogic.Grids
{
    /// <summary>
    /// Each method gives the shape with its first cell or its centre at (0, 0); translate it with
    /// PointyHexShapeInfo.Translate and finish with EndShape.
    /// </summary>
    public class PointyHexOp<TCell>
    {
        /// <summary>
        /// Rows 0 to height - 1, each with array X from 0 to width - 1: on screen a rectangle whose odd
        /// rows are shifted half a cell east. The grid's default shape.
        /// </summary>
        public PointyHexShapeInfo<TCell> Rectangle(int width, int height)
        {
            return Shape(
                new IntRect(ArrayPoint.Zero, new ArrayPoint(width, height)),
                point => PointyHexGrid<TCell>.DefaultContains(point, width, height));
        }

        public PointyHexShapeInfo<TCell> Default(int width, int height)
        {
            return Rectangle(width, height);
        }

        /// <summary>
        /// Like Rectangle, but odd rows have one cell less, so they sit inside the even rows.
        /// </summary>
        public PointyHexShapeInfo<TCell> ThinRectangle(int width, int height)
        {
            return Shape(
                new IntRect(ArrayPoint.Zero, new ArrayPoint(width, height)),
                point =>
                {
                    ArrayPoint p = PointyHexGrid<TCell>.ArrayPointFromGridPoint(point);

                    return p.Y.InHalfOpenInterval(0, height) && p.X.InHalfOpenInterval(0, width - Mathi.Mod(p.Y, 2));
                });
        }

        /// <summary>
        /// Like Rectangle, but odd rows have one cell more (array X from -1), so they stick out on both
        /// sides.
        /// </summary>
        public PointyHexShapeInfo<TCell> FatRectangle(int width, int height)
        {
            return Shape(
                new IntRect(new ArrayPoint(-1, 0), new ArrayPoint(width + 1, height)),
                point =>
                {
                    ArrayPoint p = PointyHexGrid<TCell>.ArrayPointFromGridPoint(point);

                    return p.Y.InHalfOpenInterval(0, height) && p.X.InHalfOpenInterval(-Mathi.Mod(p.Y, 2), width);
                });
        }

        /// <summary>
        /// The points (x, y) with 0 &lt;= x &lt; width and 0 &lt;= y &lt; height: leaning to the east.
        /// </summary>
        public PointyHexShapeInfo<TCell> Parallelogram(int width, int height)
        {
            return Shape(
                Points(0, width - 1, 0, height - 1),
                point => point.X.InHalfOpenInterval(0, width) && point.Y.InHalfOpenInterval(0, height));
        }

        /// <summary>
        /// The points less than side steps from (0, 0): side cells along each of the six sides.
        /// </summary>
        public PointyHexShapeInfo<TCell> Hexagon(int side)
        {
            return Hexagon(PointyHexPoint.Zero, side);
        }

        public PointyHexShapeInfo<TCell> Hexagon(PointyHexPoint centre, int side)
        {
            return Shape(
                Points(centre.X - side + 1, centre.X + side - 1, centre.Y - side + 1, centre.Y + side - 1),
                point => point.DistanceFrom(centre) < side);
        }

        /// <summary>
        /// A triangle with a flat bottom row of side cells starting at (0, 0) and its tip at the top.
        /// </summary>
        public PointyHexShapeInfo<TCell> UpTriangle(int side)
        {
            return Shape(
                Points(0, side - 1, 0, side - 1),
                point => point.X >= 0 && point.Y >= 0 && point.X + point.Y < side);
        }

        /// <summary>
        /// A triangle with its tip at (side - 1, 0) at the bottom and a flat top row of side cells.
        /// </summary>
        public PointyHexShapeInfo<TCell> DownTriangle(int side)
        {
            return Shape(
                Points(0, side - 1, 0, side - 1),
                point => point.X < side && point.Y < side && point.X + point.Y >= side - 1);
        }

        /// <summary>
        /// A rhomb standing on its tip at (0, 0), spanned by the NorthEast and NorthWest directions.
        /// </summary>
        public PointyHexShapeInfo<TCell> Diamond(int side)
        {
            return Shape(
                Points(-side + 1, 0, 0, 2 * side - 2),
                point => (-point.X).InHalfOpenInterval(0, side) && (point.X + point.Y).InHalfOpenInterval(0, side));
        }

        /// <summary>
        /// The single point (0, 0).
        /// </summary>
        public PointyHexShapeInfo<TCell> Single()
        {
            return Shape(Points(0, 0, 0, 0), point => point == PointyHexPoint.Zero);
        }

        /// <summary>
        /// A shape whose points all lie in the given candidate points; the storage is their bounding
        /// rectangle in array coordinates.
        /// </summary>
        private static PointyHexShapeInfo<TCell> Shape(IEnumerable<PointyHexPoint> candidates, Func<PointyHexPoint, bool> isInside)
        {
            IntRect bounds = PointyHexGrid<TCell>.CalculateStorage(candidates);

            return Shape(bounds.IncDimensions(new ArrayPoint(1, 1)), isInside);
        }

        private static PointyHexShapeInfo<TCell> Shape(IntRect storageRect, Func<PointyHexPoint, bool> isInside)
        {
            return new PointyHexShapeInfo<TCell>(new ShapeStorageInfo<PointyHexPoint>(storageRect, isInside));
        }

        private static IEnumerable<PointyHexPoint> Points(int minX, int maxX, int minY, int maxY)
        {
            return
                from y in Enumerable.Range(minY, maxY - minY + 1)
                from x in Enumerable.Range(minX, maxX - minX + 1)
                select new PointyHexPoint(x, y);
        }
    }
}
