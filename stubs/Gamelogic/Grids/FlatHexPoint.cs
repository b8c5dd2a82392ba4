// Stand-in for the hex-grid library's missing part: FlatHexPoint, the axial coordinates of a flat-top hex cell.
using System;
using System.Collections.Generic;

namespace Gamelogic.Grids
{
    /// <summary>
    /// Axial coordinates of a flat-top hex. Y runs north; X runs north-east, so a step of X moves one
    /// column east and half a cell up (see FlatHexMap.GridToWorld). It is also the base point of the
    /// pointy triangle grid and names that grid's corners: corner (X, Y) is the lower-left corner of
    /// triangle (X, Y, 0).
    /// </summary>
    [Immutable]
    public struct FlatHexPoint : IVectorPoint<FlatHexPoint>, IVertex<PointyTriPoint>
    {
        private readonly int x;
        private readonly int y;

        public FlatHexPoint(int x, int y)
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

        public FlatHexPoint MoveBy(FlatHexPoint translation)
        {
            return new FlatHexPoint(x + translation.x, y + translation.y);
        }

        public FlatHexPoint Subtract(FlatHexPoint other)
        {
            return new FlatHexPoint(x - other.x, y - other.y);
        }

        public FlatHexPoint Negate()
        {
            return new FlatHexPoint(-x, -y);
        }

        public int DistanceFrom(FlatHexPoint other)
        {
            int dx = x - other.x;
            int dy = y - other.y;

            return (Math.Abs(dx) + Math.Abs(dy) + Math.Abs(dx + dy)) / 2;
        }

        /// <summary>
        /// The six triangles that meet at this point taken as a corner of the pointy triangle grid,
        /// counter-clockwise starting from the one to the east.
        /// </summary>
        public IEnumerable<PointyTriPoint> GetVertexFaces()
        {
            yield return new PointyTriPoint(x, y - 1, 1);
            yield return new PointyTriPoint(x, y, 0);
            yield return new PointyTriPoint(x - 1, y, 1);
            yield return new PointyTriPoint(x - 1, y, 0);
            yield return new PointyTriPoint(x - 1, y - 1, 1);
            yield return new PointyTriPoint(x, y - 1, 0);
        }

        public static FlatHexPoint operator +(FlatHexPoint p, FlatHexPoint q)
        {
            return p.MoveBy(q);
        }

        public bool Equals(FlatHexPoint other)
        {
            return x == other.x && y == other.y;
        }

        public override bool Equals(object other)
        {
            return other is FlatHexPoint && Equals((FlatHexPoint)other);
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
