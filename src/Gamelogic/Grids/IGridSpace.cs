using System.Collections.Generic;

namespace Gamelogic.Grids
{
	/// <summary>
	/// The functionality provided by grids.
	/// </summary>
	/// <typeparam name="TPoint">Should always be a <see cref="IGridPoint{TPoint}"/>.</typeparam>
	public interface IGridSpace<TPoint> : IEnumerable<TPoint> where TPoint : IGridPoint<TPoint>
	{
		/// <summary>
		/// Returns true when all of the points are cells in the grid.
		/// </summary>
		bool Contains(TPoint point);
	}
}
