/*
 * Groups small interfaces for grids that can build vertex or edge grids over the same point type,
 * or list their edges or vertices. A vertex can also list the faces that meet at it.
 */
using System.Collections.Generic;

namespace Gamelogic.Grids
{
	public interface ISupportsVertexGrid<TPoint>
		where TPoint : IGridPoint<TPoint>
	{
		/// <summary>
		/// The method is generic in the new cell type, so the caller chooses what the derived grid
		/// stores.
		/// </summary>
		IGrid<TNewCell, TPoint> MakeVertexGrid<TNewCell>();
	}

	public interface ISupportsEdgeGrid<TPoint>
		where TPoint : IGridPoint<TPoint>
	{
		IGrid<TNewCell, TPoint> MakeEdgeGrid<TNewCell>();
	}

	public interface ISupportsEdges<TVertexPoint>
	{
		IEnumerable<TVertexPoint> GetEdges();
	}

	public interface ISupportsVertices<TVertexPoint>
	{
		IEnumerable<TVertexPoint> GetVertices();
	}

	public interface IVertex<TPoint>
	{
		IEnumerable<TPoint> GetVertexFaces();
	}
}
