/*
 * Lets a caller walk a hex point and then its neighbours in one loop, the point itself coming
 * first.
 */
using System.Collections.Generic;
using Gamelogic.Grids;

namespace Vietnam
{
    public static class HexPointExtensions
    {
        /// <summary>
        /// The point followed by its six neighbours.
        /// </summary>
        public static IEnumerable<PointyHexPoint> GetUsAndNeighbours(this PointyHexPoint Point)
        {
            yield return Point;
            foreach (PointyHexPoint Neighbour in Point.GetNeighbors())
            {
                yield return Neighbour;
            }
        }
    }
}
