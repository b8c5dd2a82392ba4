/*
 * Converts between triangle points and world positions by reusing a flat hex map for the base
 * point and raising index 1 triangles by half a cell height.
 */
using UnityEngine;

namespace Gamelogic.Grids
{
	public class PointyTriMap : AbstractMap<PointyTriPoint>
	{
		#region Fields
		private FlatHexMap baseMap;
		#endregion

		#region Constructors
		public PointyTriMap(Vector2 cellDimensions) : base(cellDimensions)
		{
			var base_dimensions = cellDimensions;
			// Width is scaled by 2 / 1.5, so a cell width of 3 gives a base width of 4.
			base_dimensions.x = 2f * base_dimensions.x / 1.5f;
			baseMap = new FlatHexMap(base_dimensions);
		}
		#endregion

		#region Implementation
		public override Vector2 GridToWorld(PointyTriPoint point)
		{
			Vector2 position = baseMap[point.BasePoint];
			
			if (point.I == 1)
			{
				position += new Vector2(0f, cellDimensions.y / 2f);
			}
			
			return position;
		}
		
		public override PointyTriPoint RawWorldToGrid(Vector2 point)
		{
			// Projects the point onto skewed axes; floored values give the column, the row and the
			// triangle parity.
			float d = 2f * cellDimensions.x;

			float	hPos = point.y / d * Mathf.Sqrt(3);
			float	hNeg = (point.x - cellDimensions.x / 2f) / d;
			
			float	p = hPos + hNeg;
			float	n = hPos - hNeg;

			int pInt = Mathf.FloorToInt(p) + 1;
			int nInt = Mathf.FloorToInt(n);
			
			int xInt = Mathf.FloorToInt(-2 * hNeg);
			
			return new PointyTriPoint(-xInt, nInt, Mathi.Mod(pInt + xInt + nInt, 2));
		}
		#endregion
	}
}
