// Stand-in for the hex-grid library's missing part: PointyHexShapeInfo, a pointy hex shape being built (translate it, then EndShape makes the grid).
using System;

namespace Gamelogic.Grids
{
    public class PointyHexShapeInfo<TCell>
    {
        private readonly ShapeStorageInfo<PointyHexPoint> info;

        public PointyHexShapeInfo(ShapeStorageInfo<PointyHexPoint> info)
        {
            this.info = info;
        }

        /// <summary>
        /// The same shape moved by the given hex offset. The storage rectangle follows in array
        /// coordinates: array X moves by offset.X + offset.Y / 2 (rounded down), and an odd Y offset
        /// changes which rows are shifted, so the rectangle grows by one column.
        /// </summary>
        public PointyHexShapeInfo<TCell> Translate(PointyHexPoint offset)
        {
            IntRect rect = info.storageRect;
            var newOffset = new ArrayPoint(rect.offset.X + offset.X + Mathi.Div(offset.Y, 2), rect.offset.Y + offset.Y);
            var newDimensions = new ArrayPoint(rect.dimensions.X + Mathi.Mod(offset.Y, 2), rect.dimensions.Y);
            Func<PointyHexPoint, bool> contains = info.contains;

            return new PointyHexShapeInfo<TCell>(new ShapeStorageInfo<PointyHexPoint>(
                new IntRect(newOffset, newDimensions),
                point => contains(point - offset)));
        }

        public PointyHexShapeInfo<TCell> Translate(int x, int y)
        {
            return Translate(new PointyHexPoint(x, y));
        }

        /// <summary>
        /// A grid holding exactly the points of the shape. Its storage starts at an even array row, so
        /// that moving the grid points by the storage origin moves the array points by a constant.
        /// </summary>
        public PointyHexGrid<TCell> EndShape()
        {
            IntRect rect = info.storageRect;
            int oddRow = Mathi.Mod(rect.offset.Y, 2);
            var storageOrigin = new ArrayPoint(rect.offset.X, rect.offset.Y - oddRow);
            PointyHexPoint gridOrigin = PointyHexGrid<TCell>.GridPointFromArrayPoint(storageOrigin);

            return new PointyHexGrid<TCell>(rect.dimensions.X, rect.dimensions.Y + oddRow, info.contains, gridOrigin);
        }
    }
}
