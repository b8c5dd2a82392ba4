// Stand-in for the hex-grid library's missing part: FlatHexMap, the 2D map of flat-top hexes.
using UnityEngine;

namespace Gamelogic.Grids
{
    /// <summary>
    /// Cell dimensions are the hex's width (corner to corner) and height (side to side). Columns are
    /// three quarters of a width apart; X moves one column east and half a height up, Y one height up.
    /// </summary>
    public class FlatHexMap : AbstractMap<FlatHexPoint>
    {
        public FlatHexMap(Vector2 cellDimensions) : base(cellDimensions)
        {
        }

        public override Vector2 GridToWorld(FlatHexPoint point)
        {
            float x = point.X * 0.75f * cellDimensions.x;
            float y = (point.Y + point.X / 2.0f) * cellDimensions.y;

            return new Vector2(x, y);
        }

        /// <summary>
        /// Rounds the fractional axial coordinates to the nearest hex centre (the third axial
        /// coordinate is -x - y; the one rounded furthest is recomputed from the other two).
        /// </summary>
        public override FlatHexPoint RawWorldToGrid(Vector2 point)
        {
            float fx = point.x / (0.75f * cellDimensions.x);
            float fy = point.y / cellDimensions.y - fx / 2;
            float fz = -fx - fy;

            int x = Mathi.FloorToInt(fx + 0.5f);
            int y = Mathi.FloorToInt(fy + 0.5f);
            int z = Mathi.FloorToInt(fz + 0.5f);

            float dx = Mathf.Abs(x - fx);
            float dy = Mathf.Abs(y - fy);
            float dz = Mathf.Abs(z - fz);

            if (dx > dy && dx > dz)
            {
                x = -y - z;
            }
            else if (dy > dz)
            {
                y = -x - z;
            }

            return new FlatHexPoint(x, y);
        }
    }
}
