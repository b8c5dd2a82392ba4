/*
 * Extension helpers over IGrid. They keep only the neighbour points that lie inside the grid, map
 * a sequence of points to their cells, and shuffle cell values in place by permuting which point
 * each value sits at. Shuffle reads every value into a grid of the same shape before it writes any
 * value back.
 */
using System.Collections.Generic;
using System.Linq;

namespace Gamelogic.Grids
{
	public static class GridExtensions
	{
		#region Extension Methods

		public static IEnumerable<TPoint> GetNeighbors<TCell, TPoint>(this IGrid<TCell, TPoint> grid, TPoint point)
			where TPoint : IGridPoint<TPoint>
		{
			// Neighbours are kept only if Contains accepts them, and the filter runs lazily as the
			// result is enumerated.
			return grid.GetAllNeighbors(point).Where(neighbor => grid.Contains(neighbor));
		}

		#region IsOutside
		public static bool IsOutside<TCell, TPoint>(this IGrid<TCell, TPoint> grid, TPoint point) 
			where TPoint : IGridPoint<TPoint>
		{
			return !grid.Contains(point);
		}
		#endregion

		public static IEnumerable<TCell> Select<TCell, TPoint>(this IGrid<TCell, TPoint> grid,  IEnumerable<TPoint> pointList) where TPoint : IGridPoint<TPoint>
		{
			return pointList.Select(x => grid[x]);
		}

		public static void Shuffle<TCell,TPoint>(this IGrid<TCell, TPoint> grid) where TPoint : IGridPoint<TPoint>
		{
			List<TPoint> pointList = grid.ToList();

			// An empty grid or a one-point grid returns early because there is nothing to permute.
			if (pointList.Count <= 1)
			{
				return;
			}

			List<TPoint> shuffledPointList = grid.ToList();

			shuffledPointList.Shuffle();

			// Values go into a same-shaped copy first, so no source cell is overwritten before it
			// has been read.
			var tempGrid = grid.CloneStructure<TCell>();

			for (int i = 0; i < pointList.Count; i++)
			{
				tempGrid[pointList[i]] = grid[shuffledPointList[i]];
			}

			// Every point is then written back from the copy, which completes the permutation in
			// place.
			foreach (TPoint point in grid)
			{
				grid[point] = tempGrid[point];
			}
		}
		#endregion
	}
}
