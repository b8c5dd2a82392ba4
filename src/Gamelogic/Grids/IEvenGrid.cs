using UnityEngine;
using System.Collections.Generic;

namespace Gamelogic.Grids
{
    /// <summary>
    /// An interface for even grids.
    /// </summary>
    public interface IEvenGrid<TCell, TPoint, TBasePoint> :
        IVectorGrid<TCell, TPoint, TBasePoint>
        where TPoint : ISplicedVectorPoint<TPoint, TBasePoint>
        where TBasePoint : IVectorPoint<TBasePoint>
    {
        /// <summary>
        /// An enumerable to get the principle neighbor directions.
        /// </summary>
		/// <returns>An enumerable containing the principle neighbor directions.</returns>
		IEnumerable<TPoint> GetPrincipleNeighborDirections();
    }
}
