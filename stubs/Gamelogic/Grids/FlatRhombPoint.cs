// Stand-in for the hex-grid library's missing part: FlatRhombPoint, a side (edge) of the pointy triangle grid.
using System.Collections.Generic;
using System.Linq;

namespace Gamelogic.Grids
{
    /// <summary>
    /// A side of the pointy triangle grid, named after its base point: (X, Y, 0) is the vertical side
    /// from corner (X, Y) to (X, Y + 1), (X, Y, 1) the side from (X, Y) to (X + 1, Y), and (X, Y, 2) the
    /// side from (X, Y + 1) to (X + 1, Y) between the two triangles of base point (X, Y). Seen as cells,
    /// sides are rhombs; two are neighbours when they are sides of one triangle.
    /// </summary>
    [Immutable]
    public struct FlatRhombPoint : ISplicedVectorPoint<FlatRhombPoint, FlatHexPoint>, IEdge<PointyTriPoint>
    {
        /// <summary>
        /// Steps to the four neighbouring rhombs, per splice index; MoveBy adds the index modulo 3.
        /// </summary>
        internal static readonly FlatRhombPoint[][] Directions =
        {
            new[] { new FlatRhombPoint(0, 0, 1), new FlatRhombPoint(0, 0, 2), new FlatRhombPoint(-1, 1, 1), new FlatRhombPoint(-1, 0, 2) },
            new[] { new FlatRhombPoint(0, 0, 2), new FlatRhombPoint(0, 0, 1), new FlatRhombPoint(1, -1, 2), new FlatRhombPoint(0, -1, 1) },
            new[] { new FlatRhombPoint(0, 0, 1), new FlatRhombPoint(0, 0, 2), new FlatRhombPoint(1, 0, 1), new FlatRhombPoint(0, 1, 2) },
        };

        private readonly int x;
        private readonly int y;
        private readonly int i;

        public FlatRhombPoint(int x, int y, int i)
        {
            this.x = x;
            this.y = y;
            this.i = i;
        }

        public int I
        {
            get { return i; }
        }

        public FlatHexPoint BasePoint
        {
            get { return new FlatHexPoint(x, y); }
        }

        public FlatRhombPoint MoveBy(FlatRhombPoint translation)
        {
            return new FlatRhombPoint(x + translation.x, y + translation.y, Mathi.Mod(i + translation.i, 3));
        }

        /// <summary>
        /// The two triangles on either side.
        /// </summary>
        public IEnumerable<PointyTriPoint> GetEdgeFaces()
        {
            yield return new PointyTriPoint(x, y, 0);

            if (i == 0)
            {
                yield return new PointyTriPoint(x - 1, y, 1);
            }
            else if (i == 1)
            {
                yield return new PointyTriPoint(x, y - 1, 1);
            }
            else
            {
                yield return new PointyTriPoint(x, y, 1);
            }
        }

        /// <summary>
        /// The fewest steps between neighbouring rhombs.
        /// </summary>
        public int DistanceFrom(FlatRhombPoint other)
        {
            return Steps.Between(this, other, p => Directions[p.i].Select(d => p.MoveBy(d)));
        }

        /// <summary>
        /// Moves the base point and keeps the index.
        /// </summary>
        public static FlatRhombPoint operator +(FlatRhombPoint p, FlatHexPoint q)
        {
            return new FlatRhombPoint(p.x + q.X, p.y + q.Y, p.i);
        }

        public bool Equals(FlatRhombPoint other)
        {
            return x == other.x && y == other.y && i == other.i;
        }

        public override bool Equals(object other)
        {
            return other is FlatRhombPoint && Equals((FlatRhombPoint)other);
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
