// Stand-in for the hex-grid library's missing part: IVectorPoint and ISplicedVectorPoint, the point interfaces the grids move points with.
namespace Gamelogic.Grids
{
    /// <summary>
    /// A point of a lattice: points can be added like vectors.
    /// </summary>
    public interface IVectorPoint<TPoint> : IGridPoint<TPoint>
        where TPoint : IVectorPoint<TPoint>
    {
        TPoint MoveBy(TPoint translation);
    }

    /// <summary>
    /// A point made of a lattice base point and a splice index I that tells apart the cells sharing
    /// one base point. MoveBy adds the base points and adds the indices modulo the splice count.
    /// </summary>
    public interface ISplicedVectorPoint<TPoint, TBasePoint> : IGridPoint<TPoint>
        where TPoint : ISplicedVectorPoint<TPoint, TBasePoint>
    {
        TBasePoint BasePoint { get; }

        int I { get; }

        TPoint MoveBy(TPoint translation);
    }
}
