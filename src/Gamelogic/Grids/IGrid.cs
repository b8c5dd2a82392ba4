using System.Collections;
using System.Collections.Generic;

namespace Gamelogic.Grids
{
	//====================================================================================================================
	// Grid Interfaces
	//===========================================================================================================
	public interface IGrid<TCell, TPoint> : IEnumerable, IGridSpace<TPoint>, IEnumerable<TPoint>
		where TPoint : IGridPoint<TPoint>
	{		
		TCell this[TPoint point] {get;set;}

		/// <summary>
		/// Gets an empty grid with the same grid space, but with a possibly
		/// different cell type.
		/// </summary>
		/// <returns>A new grid with the same grid space as this grid.</returns>
		IGrid<TNewCell, TPoint> CloneStructure<TNewCell>();
		
		IEnumerable<TPoint> GetAllNeighbors(TPoint point);

		/// <summary>
		/// Enumerating the grid itself yields points, because it is IEnumerable&lt;TPoint&gt;. Use
		/// Values to get the cells instead.
		/// </summary>
		IEnumerable<TCell> Values { get; }
		
		/// <summary>
		/// Returns this grid space enlarged by n.
		/// </summary>
		/// <param name="n">
		/// The amount to grow. Negative values are allowed.
		/// </param>
		IEnumerable<TPoint> GetLargeSet(int n);
		
		IEnumerable<TPoint> GetStoragePoints();
	}
}
