using UnityEngine;
using System.Collections.Generic;

namespace Gamelogic.Grids
{
    /// <summary>
    /// An interface that defines the basic behavior of an edge, i.e, a set of cell
    /// such that each cell shares at least one face with the next cell in the edge.
    /// </summary>
	/// <typeparam name="TPoint">The type of the points on the grid.</typeparam>
    public interface IEdge<TPoint>
    {
        /// <summary>
        /// Provides a list of faces in correct order on the edge.
        /// </summary>
		/// <returns>An enumerable containing the faces.</returns>
		IEnumerable<TPoint> GetEdgeFaces();
    }
}
