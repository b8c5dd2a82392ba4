// Stand-in for the hex-grid library's missing part: IMap, a map between grid points and 2D world positions that can be moved and lifted to 3D.
namespace Gamelogic.Grids
{
    public interface IMap<TPoint>
        where TPoint : IGridPoint<TPoint>
    {
        /// <summary>
        /// Moves every world position by (x, y).
        /// </summary>
        IMap<TPoint> Translate(float x, float y);

        /// <summary>
        /// The 3D map that lays this map's plane on the world XZ plane (2D x to X, 2D y to Z, Y = 0).
        /// </summary>
        IMap3D<TPoint> To3DXZ();
    }
}
