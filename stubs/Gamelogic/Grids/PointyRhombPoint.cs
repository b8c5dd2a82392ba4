// Stand-in for the hex-grid library's missing part: PointyRhombPoint, a side (edge) of the pointy hex grid.
using System.Collections.Generic;
using System.Linq;

namespace Gamelogic.Grids
{
    /// <summary>
    /// A side of the pointy hex grid, named after one hex that has it: (X, Y, 0) is the east side of
    /// hex (X, Y), (X, Y, 1) its north-east side and (X, Y, 2) its north-west side. Seen as cells, the
    /// sides are the rhombs spanned by the two hex centres and the two corners of the side; two rhombs
    /// are neighbours when their sides are adjacent sides of one hex.
    /// </summary>
    [Immutable]
    public struct PointyRhombPoint : ISplicedVectorPoint<PointyRhombPoint, PointyHexPoint>, IEdge<PointyHexPoint>
    {
        /// <summary>
        /// Steps to the four neighbouring rhombs, per splice index; MoveBy adds the index modulo 3.
        /// </summary>
        internal static readonly PointyRhombPoint[][] Directions =
        {
            new[] { new PointyRhombPoint(0, 0, 1), new PointyRhombPoint(1, -1, 2), new PointyRhombPoint(1, 0, 2), new PointyRhombPoint(1, -1, 1) },
            new[] { new PointyRhombPoint(0, 0, 2), new PointyRhombPoint(0, 0, 1), new PointyRhombPoint(-1, 1, 2), new PointyRhombPoint(1, 0, 1) },
            new[] { new PointyRhombPoint(0, 0, 2), new PointyRhombPoint(-1, 0, 1), new PointyRhombPoint(-1, 0, 2), new PointyRhombPoint(-1, 1, 1) },
        };

        private readonly int x;
        private readonly int y;
        private readonly int i;

        public PointyRhombPoint(int x, int y, int i)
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

        public PointyRhombPoint MoveBy(PointyRhombPoint translation)
        {
            return new PointyRhombPoint(x + translation.x, y + translation.y, Mathi.Mod(i + translation.i, 3));
        }

        /// <summary>
        /// The two hexes on either side: the naming hex, then the one across the side.
        /// </summary>
        public IEnumerable<PointyHexPoint> GetEdgeFaces()
        {
            yield return BasePoint;
            yield return BasePoint + PointyHexPoint.NeighborDirections[i];
        }

        /// <summary>
        /// The fewest steps between neighbouring rhombs.
        /// </summary>
        public int DistanceFrom(PointyRhombPoint other)
        {
            return Steps.Between(this, other, p => Directions[p.i].Select(d => p.MoveBy(d)));
        }

        public bool Equals(PointyRhombPoint other)
        {
            return x == other.x && y == other.y && i == other.i;
        }

        public override bool Equals(object other)
        {
            return other is PointyRhombPoint && Equals((PointyRhombPoint)other);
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
