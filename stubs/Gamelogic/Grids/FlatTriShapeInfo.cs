// Stand-in for the hex-grid library's missing part: FlatTriShapeInfo, a shape of hex-grid corners being built.
using System;

namespace Gamelogic.Grids
{
    public class FlatTriShapeInfo<TCell>
    {
        private readonly ShapeStorageInfo<FlatTriPoint> info;

        public FlatTriShapeInfo(ShapeStorageInfo<FlatTriPoint> info)
        {
            this.info = info;
        }

        /// <summary>
        /// The shape with every point's splice index raised by n (modulo 2): with n = 1 it holds the
        /// south corners where it held north corners, and the other way round. The base points, and so
        /// the storage, stay the same.
        /// </summary>
        public FlatTriShapeInfo<TCell> IncIndex(int n)
        {
            Func<FlatTriPoint, bool> contains = info.contains;

            return new FlatTriShapeInfo<TCell>(new ShapeStorageInfo<FlatTriPoint>(
                info.storageRect,
                point => contains(new FlatTriPoint(point.X, point.Y, Mathi.Mod(point.I - n, 2)))));
        }
    }
}
