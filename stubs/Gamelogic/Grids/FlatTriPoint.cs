// Stand-in for the hex-grid library's missing part: FlatTriPoint, a corner (vertex) of the pointy hex grid.
using System;
using System.Collections.Generic;

namespace Gamelogic.Grids
{
    /// <summary>
    /// A corner of the pointy hex grid, named after one hex that has it: (X, Y, 0) is the north
    /// corner of hex (X, Y) and (X, Y, 1) its south corner. Every corner touches three hexes and is
    /// the north corner of exactly one and the south corner of exactly one other, so each corner has
    /// one name. Seen as cells, the corners are the flat-sided triangles of the dual grid.
    /// </summary>
    [Immutable]
    public struct FlatTriPoint : ISplicedVectorPoint<FlatTriPoint, PointyHexPoint>, IVertex<PointyHexPoint>
    {
        /// <summary>
        /// Steps to the three corners joined to a corner by a hex side, per splice index; MoveBy adds
        /// the index modulo 2.
        /// </summary>
        internal static readonly FlatTriPoint[][] Directions =
        {
            new[] { new FlatTriPoint(0, 1, 1), new FlatTriPoint(-1, 1, 1), new FlatTriPoint(-1, 2, 1) },
            new[] { new FlatTriPoint(0, -1, 1), new FlatTriPoint(1, -1, 1), new FlatTriPoint(1, -2, 1) },
        };

        private readonly int x;
        private readonly int y;
        private readonly int i;

        public FlatTriPoint(int x, int y, int i)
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

        public PointyHexPoint BasePoint
        {
            get { return new PointyHexPoint(x, y); }
        }

        public FlatTriPoint MoveBy(FlatTriPoint translation)
        {
            return new FlatTriPoint(x + translation.x, y + translation.y, Mathi.Mod(i + translation.i, 2));
        }

        /// <summary>
        /// The three hexes that meet at this corner, counter-clockwise.
        /// </summary>
        public IEnumerable<PointyHexPoint> GetVertexFaces()
        {
            if (i == 0)
            {
                yield return new PointyHexPoint(x, y + 1);
                yield return new PointyHexPoint(x - 1, y + 1);
                yield return new PointyHexPoint(x, y);
            }
            else
            {
                yield return new PointyHexPoint(x, y);
                yield return new PointyHexPoint(x, y - 1);
                yield return new PointyHexPoint(x + 1, y - 1);
            }
        }

        /// <summary>
        /// The number of hex sides walked between two corners. Each corner is written as a triangle
        /// (a, b, c) of the dual grid whose sum is 1 or 2; the distance is |da| + |db| + |dc|.
        /// </summary>
        public int DistanceFrom(FlatTriPoint other)
        {
            int a = x + i;
            int b = y + 1 - i;
            int c = -x - y + i;
            int otherA = other.x + other.i;
            int otherB = other.y + 1 - other.i;
            int otherC = -other.x - other.y + other.i;

            return Math.Abs(a - otherA) + Math.Abs(b - otherB) + Math.Abs(c - otherC);
        }

        public bool Equals(FlatTriPoint other)
        {
            return x == other.x && y == other.y && i == other.i;
        }

        public override bool Equals(object other)
        {
            return other is FlatTriPoint && Equals((FlatTriPoint)other);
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
