// Stand-in for the hex-grid library's missing part: PointyTriPoint, a triangle of the pointy triangle grid.
using System;
using System.Collections.Generic;

namespace Gamelogic.Grids
{
    /// <summary>
    /// A triangle with a vertical side, over the flat hex lattice: (X, Y, 0) points east and has
    /// corners (X, Y), (X + 1, Y) and (X, Y + 1); (X, Y, 1) points west, sits half a cell above it and
    /// has corners (X + 1, Y), (X + 1, Y + 1) and (X, Y + 1). Corners are FlatHexPoints.
    /// </summary>
    [Immutable]
    public struct PointyTriPoint : ISplicedVectorPoint<PointyTriPoint, FlatHexPoint>
    {
        public static readonly PointyTriPoint Zero = new PointyTriPoint(0, 0, 0);

        private readonly int x;
        private readonly int y;
        private readonly int i;

        public PointyTriPoint(int x, int y, int i)
        {
            this.x = x;
            this.y = y;
            this.i = i;
        }

        public int X
        {
            get { return x; }
        }

        public int Y
        {
            get { return y; }
        }

        public int I
        {
            get { return i; }
        }

        public FlatHexPoint BasePoint
        {
            get { return new FlatHexPoint(x, y); }
        }

        /// <summary>
        /// Adds the base points and the indices (modulo 2).
        /// </summary>
        public PointyTriPoint MoveBy(PointyTriPoint translation)
        {
            return new PointyTriPoint(x + translation.x, y + translation.y, Mathi.Mod(i + translation.i, 2));
        }

        public PointyTriPoint MoveBackBy(PointyTriPoint translation)
        {
            return new PointyTriPoint(x - translation.x, y - translation.y, Mathi.Mod(i - translation.i, 2));
        }

        /// <summary>
        /// Moves the base point and keeps the index.
        /// </summary>
        public PointyTriPoint Translate(FlatHexPoint translation)
        {
            return new PointyTriPoint(x + translation.X, y + translation.Y, i);
        }

        /// <summary>
        /// The three corners, counter-clockwise.
        /// </summary>
        public IEnumerable<FlatHexPoint> GetVertices()
        {
            if (i == 0)
            {
                yield return new FlatHexPoint(x, y);
                yield return new FlatHexPoint(x + 1, y);
                yield return new FlatHexPoint(x, y + 1);
            }
            else
            {
                yield return new FlatHexPoint(x + 1, y);
                yield return new FlatHexPoint(x + 1, y + 1);
                yield return new FlatHexPoint(x, y + 1);
            }
        }

        /// <summary>
        /// The three sides (see FlatRhombPoint for how sides are named).
        /// </summary>
        public IEnumerable<FlatRhombPoint> GetEdges()
        {
            if (i == 0)
            {
                yield return new FlatRhombPoint(x, y, 0);
                yield return new FlatRhombPoint(x, y, 1);
                yield return new FlatRhombPoint(x, y, 2);
            }
            else
            {
                yield return new FlatRhombPoint(x + 1, y, 0);
                yield return new FlatRhombPoint(x, y + 1, 1);
                yield return new FlatRhombPoint(x, y, 2);
            }
        }

        /// <summary>
        /// The side named after this triangle's base point: the vertical side of triangle (X, Y, 0).
        /// </summary>
        public FlatRhombPoint GetEdgeAnchor()
        {
            return new FlatRhombPoint(x, y, 0);
        }

        /// <summary>
        /// The number of sides crossed. Each triangle is written as (a, b, c) with a + b + c equal to
        /// 2 - I; the distance is |da| + |db| + |dc|.
        /// </summary>
        public int DistanceFrom(PointyTriPoint other)
        {
            int da = x - other.x;
            int db = y - other.y;
            int dc = (-x - y - i) - (-other.x - other.y - other.i);

            return Math.Abs(da) + Math.Abs(db) + Math.Abs(dc);
        }

        public bool Equals(PointyTriPoint other)
        {
            return x == other.x && y == other.y && i == other.i;
        }

        public override bool Equals(object other)
        {
            return other is PointyTriPoint && Equals((PointyTriPoint)other);
        }

        public override int GetHashCode()
        {
            return unchecked((x * 7919 + y) * 3 + i);
        }

        public override string ToString()
        {
            return "(" + x + ", " + y + " | " + i + ")";
        }
    }
}
