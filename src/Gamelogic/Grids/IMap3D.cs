/*
 * Declares a two-way mapping between grid points and 3D world positions; the two indexers convert
 * in opposite directions, and To2D gives a 2D map over the same point type.
 */
using UnityEngine;

namespace Gamelogic.Grids
{
	//====================================================================================================================
	// 3D Interfaces
	//====================================================================================================================

	public interface IMap3D<TPoint>
		where TPoint : IGridPoint<TPoint>
	{
		Vector3 this[TPoint point] { get; }
		TPoint this[Vector3 point] { get; }

		IMap<TPoint> To2D();
	}
}
