// Stand-in for the hex-grid library's missing part: PointyHexPoint, the axial coordinates of a pointy-top hex cell.
using System.Collections.Generic;

namespace Gamelogic.Grids
{
    /// <summary>
    /// Axial coordinates of a pointy-top hex. X runs east; Y runs north-east, so a step of Y moves
    /// half a cell east and one row up (see PointyHexMap.GridToWorld). The six neighbours are
    /// East (1,0), NorthEast (0,1), NorthWest (-1,1), West (-1,0), SouthWest (0,-1) and
    /// SouthEast (1,-1).
    /// </summary>
    [Immutable]
    public struct PointyHexPoint :
        IVectorPoint<PointyHexPoint>,
        ISplicedVectorPoint<PointyHexPoint, PointyHexPoint>,
        ISupportsVertices<FlatTriPoint>,
        ISupportsEdges<PointyRhombPoint>
    {
        public static readonly PointyHexPoint Zero = new PointyHexPoint(0, 0);

        public static readonly PointyHexPoint East = new PointyHexPoint(1, 0);
        public static readonly PointyHexPoint NorthEast = new PointyHexPoint(0, 1);
        public static readonly PointyHexPoint NorthWest = new PointyHexPoint(-1, 1);
        public static readonly PointyHexPoint West = new PointyHexPoint(-1, 0);
        public static readonly PointyHexPoint SouthWest = new PointyHexPoint(0, -1);
        public static readonly PointyHexPoint SouthEast = new PointyHexPoint(1, -1);

        /// <summary>
        /// The six directions counter-clockwise from East; opposite directions sit three apart.
        /// </summary>
        public static readonly PointList<PointyHexPoint> NeighborDirections = new PointList<PointyHexPoint>
        {
            East,
            NorthEast,
            NorthWest,
            West,
            SouthWest,
            SouthEast,
        };

        private readonly int x;
        private readonly int y;

        public PointyHexPoint(int x, int y)
        {
            this.x = x;
            this.y = y;
        }

        public int X
        {
            get { return x; }
        }

        public int Y
        {
            get { return y; }
        }

        /// <summary>
        /// A hex point is its own base point (one cell per lattice point).
        /// </summary>
        public PointyHexPoint BasePoint
        {
            get { return this; }
        }

        int ISplicedVectorPoint<PointyHexPoint, PointyHexPoint>.I
        {
            get { return 0; }
        }

        /// <summary>
        /// The number of steps from Zero: (2,-1) is 2 steps away.
        /// </summary>
        public int Magnitude()
        {
            return (System.Math.Abs(x) + System.Math.Abs(y) + System.Math.Abs(x + y)) / 2;
        }

        public int DistanceFrom(PointyHexPoint other)
        {
            return (this - other).Magnitude();
        }

        public PointyHexPoint MoveBy(PointyHexPoint translation)
        {
            return new PointyHexPoint(x + translation.x, y + translation.y);
        }

        public PointyHexPoint MoveBackBy(PointyHexPoint translation)
        {
            return new PointyHexPoint(x - translation.x, y - translation.y);
        }

        public PointyHexPoint Subtract(PointyHexPoint other)
        {
            return MoveBackBy(other);
        }

        /// <summary>
        /// The opposite direction: East becomes West.
        /// </summary>
        public PointyHexPoint Rotate180()
        {
            return new PointyHexPoint(-x, -y);
        }

        /// <summary>
        /// The six adjacent points, in the order of NeighborDirections, whether or not any grid holds
        /// them.
        /// </summary>
        public IEnumerable<PointyHexPoint> GetNeighbors()
        {
            foreach (PointyHexPoint direction in NeighborDirections)
            {
                yield return MoveBy(direction);
            }
        }

        /// <summary>
        /// The six corners, counter-clockwise starting from the north-east corner: NE, N, NW, SW, S,
        /// SE. A corner is stored as the north (I = 0) or south (I = 1) corner of some hex.
        /// </summary>
        public IEnumerable<FlatTriPoint> GetVertices()
        {
            yield return new FlatTriPoint(x, y + 1, 1);
            yield return new FlatTriPoint(x, y, 0);
            yield return new FlatTriPoint(x - 1, y + 1, 1);
            yield return new FlatTriPoint(x, y - 1, 0);
            yield return new FlatTriPoint(x, y, 1);
            yield return new FlatTriPoint(x + 1, y - 1, 0);
        }

        /// <summary>
        /// The six sides, counter-clockwise starting from the east side. A side is stored as the east
        /// (I = 0), north-east (I = 1) or north-west (I = 2) side of some hex.
        /// </summary>
        public IEnumerable<PointyRhombPoint> GetEdges()
        {
            yield return new PointyRhombPoint(x, y, 0);
            yield return new PointyRhombPoint(x, y, 1);
            yield return new PointyRhombPoint(x, y, 2);
            yield return new PointyRhombPoint(x - 1, y, 0);
            yield return new PointyRhombPoint(x, y - 1, 1);
            yield return new PointyRhombPoint(x + 1, y - 1, 2);
        }

        public static PointyHexPoint operator +(PointyHexPoint p, PointyHexPoint q)
        {
            return p.MoveBy(q);
        }

        public static PointyHexPoint operator -(PointyHexPoint p, PointyHexPoint q)
        {
            return p.MoveBackBy(q);
        }

        public static bool operator ==(PointyHexPoint p, PointyHexPoint q)
        {
            return p.x == q.x && p.y == q.y;
        }

        public static bool operator !=(PointyHexPoint p, PointyHexPoint q)
        {
            return !(p == q);
        }

        public bool Equals(PointyHexPoint other)
        {
            return this == other;
        }

        public override bool Equals(object other)
        {
            return other is PointyHexPoint && this == (PointyHexPoint)other;
        }

        public override int GetHashCode()
        {
            return unchecked(x * 7919 + y);
        }

        public override string ToString()
        {
            return "(" + x + ", " + y + ")";
        }
    }
}
