// Stand-in for the hex-grid library's missing part: FlatHexGrid, a grid of flat-top hexes.
using System;
using System.Collections.Generic;

namespace Gamelogic.Grids
{
    /// <summary>
    /// The default shape is width columns by height cells, laid out in columns: array point (x, y)
    /// holds grid point (x, y - x / 2 rounded down), so on screen odd columns sit half a cell higher.
    /// </summary>
    [Serializable]
    public class FlatHexGrid<TCell> : AbstractUniformGrid<TCell, FlatHexPoint>
    {
        public FlatHexGrid(int width, int height)
            : this(width, height, x => DefaultContains(x, width, height), new FlatHexPoint(0, 0))
        {
        }

        /// <summary>
        /// The offset should have an even X, so that the storage stays a rectangle in array
        /// coordinates.
        /// </summary>
        public FlatHexGrid(int width, int height, Func<FlatHexPoint, bool> isInside, FlatHexPoint offset)
            : this(width, height, isInside, x => x + offset, x => x.Subtract(offset))
        {
        }

        public FlatHexGrid(int width, int height, Func<FlatHexPoint, bool> isInside, Func<FlatHexPoint, FlatHexPoint> gridPointTransform, Func<FlatHexPoint, FlatHexPoint> inverseGridPointTransform)
            : base(width, height, isInside, gridPointTransform, inverseGridPointTransform)
        {
        }

        /// <summary>
        /// North, north-east, south-east, south, south-west and north-west.
        /// </summary>
        protected override void InitNeighbors()
        {
            neighborDirections = new PointList<FlatHexPoint>
            {
                new FlatHexPoint(0, 1),
                new FlatHexPoint(1, 0),
                new FlatHexPoint(1, -1),
                new FlatHexPoint(0, -1),
                new FlatHexPoint(-1, 0),
                new FlatHexPoint(-1, 1),
            };
        }

        protected override FlatHexPoint PointFromArrayPoint(int x, int y)
        {
            return GridPointFromArrayPoint(new ArrayPoint(x, y));
        }

        protected override ArrayPoint ArrayPointFromPoint(int x, int y)
        {
            return ArrayPointFromGridPoint(new FlatHexPoint(x, y));
        }

        protected override ArrayPoint ArrayPointFromPoint(FlatHexPoint point)
        {
            return ArrayPointFromGridPoint(point);
        }

        public override IGrid<TNewCell, FlatHexPoint> CloneStructure<TNewCell>()
        {
            return new FlatHexGrid<TNewCell>(Width, Height, contains, PointTransform, InversePointTransform);
        }

        public static FlatHexPoint GridPointFromArrayPoint(ArrayPoint point)
        {
            return new FlatHexPoint(point.X, point.Y - Mathi.Div(point.X, 2));
        }

        public static ArrayPoint ArrayPointFromGridPoint(FlatHexPoint point)
        {
            return new ArrayPoint(point.X, point.Y + Mathi.Div(point.X, 2));
        }

        /// <summary>
        /// The bounding rectangle of the points in array coordinates; dimensions are max minus min, so
        /// a single point gives 0 by 0. Throws on an empty sequence.
        /// </summary>
        public static IntRect CalculateStorage(IEnumerable<FlatHexPoint> points)
        {
            bool first = true;
            int minX = 0;
            int maxX = 0;
            int minY = 0;
            int maxY = 0;

            foreach (FlatHexPoint point in points)
            {
                ArrayPoint p = ArrayPointFromGridPoint(point);

                minX = first ? p.X : Math.Min(minX, p.X);
                maxX = first ? p.X : Math.Max(maxX, p.X);
                minY = first ? p.Y : Math.Min(minY, p.Y);
                maxY = first ? p.Y : Math.Max(maxY, p.Y);
                first = false;
            }

            if (first)
            {
                throw new InvalidOperationException("No points to measure.");
            }

            return new IntRect(new ArrayPoint(minX, minY), new ArrayPoint(maxX - minX, maxY - minY));
        }

        private static bool DefaultContains(FlatHexPoint point, int width, int height)
        {
            ArrayPoint p = ArrayPointFromGridPoint(point);

            return p.X.InHalfOpenInterval(0, width) && p.Y.InHalfOpenInterval(0, height);
        }
    }
}
