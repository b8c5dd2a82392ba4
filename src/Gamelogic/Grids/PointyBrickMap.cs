/*
 * Places pointy hex points in a brick layout, with rows one cell height apart and each row shifted
 * half a cell width further right, and maps world positions back.
 */
using UnityEngine;

namespace Gamelogic.Grids
{
	public class PointyBrickMap : AbstractMap<PointyHexPoint>
	{
		public PointyBrickMap( Vector2 cellDimensions ) : base ( cellDimensions ){}
		
		public override Vector2 GridToWorld(PointyHexPoint point)
		{
			float x = (point.X + point.Y / 2.0f) * cellDimensions.x;
			float y = (point.Y) * cellDimensions.y;

			return new Vector2(x, y);
		}
		
		public override PointyHexPoint RawWorldToGrid(Vector2 point)
		{
			int hY = Mathi.FloorToInt(( point.y + cellDimensions.y / 2 ) / cellDimensions.y);
			// Removes the row's half-width shift, then floors; with cells (2, 1), world (3, 1)
			// gives row 1 and column 1.
			int hX = Mathi.FloorToInt(( point.x - hY * cellDimensions.x / 2 + cellDimensions.x / 2 ) / cellDimensions.x);

			return new PointyHexPoint(hX, hY);
		}
	}
}
