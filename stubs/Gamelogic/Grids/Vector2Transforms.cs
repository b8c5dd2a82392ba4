// Stand-in for the hex-grid library's missing part: Vector2Transforms, lifting 2D vectors onto the world XZ plane.
using UnityEngine;

namespace Gamelogic.Grids
{
    public static class Vector2Transforms
    {
        /// <summary>
        /// (x, y) becomes (x, 0, y).
        /// </summary>
        public static Vector3 XZTo3D(this Vector2 point)
        {
            return new Vector3(point.x, 0, point.y);
        }
    }
}
