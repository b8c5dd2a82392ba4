// Stand-in for the hex-grid library's missing part: ArrayPoint, an index into a grid's rectangular storage.
using System;

namespace Gamelogic.Grids
{
    [Immutable]
    public struct ArrayPoint
    {
        public static readonly ArrayPoint Zero = new ArrayPoint(0, 0);

        private readonly int x;
        private readonly int y;

        public ArrayPoint(int x, int y)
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

        public static ArrayPoint operator +(ArrayPoint p, ArrayPoint q)
        {
            return new ArrayPoint(p.x + q.x, p.y + q.y);
        }

        public static ArrayPoint operator -(ArrayPoint p, ArrayPoint q)
        {
            return new ArrayPoint(p.x - q.x, p.y - q.y);
        }

        /// <summary>
        /// The smaller coordinate on each axis: Min((1,5), (3,2)) is (1,2).
        /// </summary>
        public static ArrayPoint Min(ArrayPoint p, ArrayPoint q)
        {
            return new ArrayPoint(Math.Min(p.x, q.x), Math.Min(p.y, q.y));
        }

        public static ArrayPoint Max(ArrayPoint p, ArrayPoint q)
        {
            return new ArrayPoint(Math.Max(p.x, q.x), Math.Max(p.y, q.y));
        }

        public override string ToString()
        {
            return "(" + x + ", " + y + ")";
        }
    }
}
