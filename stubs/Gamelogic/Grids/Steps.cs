// Stand-in for the hex-grid library's missing part: Steps, the breadth-first step count behind the rhomb points' DistanceFrom.
using System;
using System.Collections.Generic;

namespace Gamelogic.Grids
{
    internal static class Steps
    {
        /// <summary>
        /// The fewest moves from one point to another, each move going to one of the neighbours given
        /// for the current point. The lattices are unbounded and connected, so the search ends.
        /// </summary>
        public static int Between<TPoint>(TPoint from, TPoint to, Func<TPoint, IEnumerable<TPoint>> neighbors)
            where TPoint : IEquatable<TPoint>
        {
            var seen = new HashSet<TPoint> { from };
            var frontier = new List<TPoint> { from };
            int steps = 0;

            while (!frontier.Contains(to))
            {
                var next = new List<TPoint>();

                foreach (TPoint point in frontier)
                {
                    foreach (TPoint neighbor in neighbors(point))
                    {
                        if (seen.Add(neighbor))
                        {
                            next.Add(neighbor);
                        }
                    }
                }

                frontier = next;
                steps++;
            }

            return steps;
        }
    }
}
