// Stand-in for the hex-grid library's missing part: ShapeStorageInfo, a shape's storage rectangle and contains test.
using System;

namespace Gamelogic.Grids
{
    /// <summary>
    /// What a shape builder knows about a shape: the rectangle of array points (dimensions are cell
    /// counts) that stores every point of the shape, and the test that tells which points are in it.
    /// </summary>
    public class ShapeStorageInfo<TPoint>
    {
        internal readonly IntRect storageRect;
        internal readonly Func<TPoint, bool> contains;

        public ShapeStorageInfo(IntRect storageRect, Func<TPoint, bool> contains)
        {
            this.storageRect = storageRect;
            this.contains = contains;
        }
    }
}
