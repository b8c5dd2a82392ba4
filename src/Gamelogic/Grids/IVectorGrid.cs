/*
 * Extends the grid contract to grids whose points are spliced vector points built on a base vector
 * point type, and adds a neighbor-direction query by cell index.
 */
using System.Collections;
using System.Collections.Generic;

namespace Gamelogic.Grids
{
	public interface IVectorGrid<TCell, TPoint, TBasePoint> : IEnumerable, IGrid<TCell, TPoint>, IGridSpace<TPoint>, IEnumerable<TPoint>
		where TPoint : ISplicedVectorPoint<TPoint, TBasePoint>, IGridPoint<TPoint> 
		where TBasePoint : IVectorPoint<TBasePoint>, IGridPoint<TBasePoint> 
	{		
		IEnumerable<TPoint> GetNeighborDirections(int cellIndex);
	}
}
