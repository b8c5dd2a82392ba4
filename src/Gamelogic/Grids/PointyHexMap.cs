/*
 * Converts pointy hex points to world positions with rows spaced closer than the cell height and
 * each row shifted half a width. It maps back by flooring three skewed lines to find the hex that
 * contains a position.
 */
using UnityEngine;

namespace Gamelogic.Grids
{
	public class PointyHexMap : AbstractMap<PointyHexPoint>
	{
		readonly float hexHeight;
		
		public PointyHexMap( Vector2 cellDimensions ) : base ( cellDimensions )
		{
			// Row spacing is three quarters of the cell height, for example 0.75 for height 1.
			hexHeight  = ( 3.0f / 2 ) * cellDimensions.y / 2;
		}
		
		public override Vector2 GridToWorld ( PointyHexPoint point )
		{
		    float x = ( point.X + point.Y / 2.0f ) * cellDimensions.x;
		    float y = ( point.Y ) * hexHeight;
		
		    return new Vector2 ( x, y );
		}
		
		public override PointyHexPoint RawWorldToGrid( Vector2 point)
		{
			// Recovers half the cell height, which normalises y before the three floored lines
			// below.
			float halfCellHeight = 2 * ( hexHeight ) / 3;
			
		    float pY = point.y / halfCellHeight;
		    float pX = point.x / cellDimensions.x;
		    
		    float p1 = Mathf.FloorToInt(-pX + pY);
		    float p2 = Mathf.FloorToInt(pX + pY);
		    float p3 = Mathf.FloorToInt(-2 * pX);
		    
		    float x = Mathf.FloorToInt((p1 + p3 + 2) / 3);
		    float y = Mathf.FloorToInt((p2 - p3 + 1) / 3);
		    
		    float s = x + y;
		    float t = -x;
			
		    return new PointyHexPoint(Mathf.FloorToInt(t), Mathf.FloorToInt(s));
		}
	}
}
