/*
 * Stores triangular cells by splicing two triangles onto each point of an underlying flat hex
 * grid. A cell is addressed by a hex base point plus an index of 0 or 1. All constructors reduce
 * to one that hands the base class a containment test and a point transform with its inverse.
 * Vertex and edge grids are sized from the vertices or edges of this grid's cells. A vertex or
 * edge counts as inside when any face touching it passes this grid's containment test.
 */
using System;
using System.Linq;
using System.Collections.Generic;

namespace Gamelogic.Grids
{
	[Serializable]
	public class PointyTriGrid<TCell> : AbstractSplicedGrid<TCell, PointyTriPoint, FlatHexPoint>, ISupportsEdgeGrid<FlatRhombPoint>, ISupportsVertexGrid<FlatHexPoint>
	{
		#region Constructors
		/// <summary>
		/// The default containment keeps cells whose base point falls in a width by height array
		/// rectangle; see DefaultContains.
		/// </summary>
		public PointyTriGrid(int width, int height) : this(width, height, x => DefaultContains(x, width, height))
		{
		}

		public PointyTriGrid(int width, int height, Func<PointyTriPoint, bool> isInside) : this(width, height, isInside, x => x, x => x)
		{
		}

		/// <summary>
		/// MoveBy places points and MoveBackBy undoes it, keeping the forward and inverse
		/// transforms paired.
		/// </summary>
		public PointyTriGrid(int width, int height, Func<PointyTriPoint, bool> isInside, PointyTriPoint offset) : this(width, height, isInside, x => x.MoveBy(offset), x => x.MoveBackBy(offset))
		{
		}
		
		/// <summary>
		/// The inverse translates by the negated hex offset, undoing the forward translation.
		/// </summary>
		public PointyTriGrid(int width, int height, Func<PointyTriPoint, bool> isInside, FlatHexPoint offset) : this(
	        width, height, isInside, 
			x => x.Translate(offset), 
			x => x.Translate(offset.Negate()))
		{
		}

		/// <summary>
		/// The 2 passed to the base is the number of triangles spliced onto each hex base point.
		/// </summary>
		public PointyTriGrid(int width, int height, Func<PointyTriPoint, bool> isInside,
							  Func<PointyTriPoint, PointyTriPoint> gridPointTransform,
							  Func<PointyTriPoint, PointyTriPoint> inverseGridPointTransform) : base(width, height, 2, isInside, gridPointTransform, inverseGridPointTransform)
		{
		}
		#endregion

		#region Overrides
		protected override void InitNeighbors()
		{
			// One list per triangle index, the first for index 0 and the second for index 1, each
			// holding three offsets, one per triangle side.
			neighborDirections = new IEnumerable<PointyTriPoint>[]
			                     {
									new PointList<PointyTriPoint> //Even
									{
										new PointyTriPoint(0, 0, 1),
										new PointyTriPoint(0, -1, 1),
										new PointyTriPoint(-1, 0, 1)
									},
									new PointList<PointyTriPoint> //Odd
									{
										new PointyTriPoint(1, 0, 1),
										new PointyTriPoint(0, 1, 1),
										new PointyTriPoint(0, 0, 1)
									}
			                     };
		}
		
		protected override PointyTriPoint MakePoint(FlatHexPoint basePoint, int index)
		{
			return new PointyTriPoint(basePoint.X, basePoint.Y, index);
		}
		
		protected override IGrid<TCell[], FlatHexPoint> MakeUnderlyingGrid(int width, int height)
		{
			// Each hex cell holds an array for the two triangles that share its base point.
			return new FlatHexGrid<TCell[]>(width, height);
		}
		
		/// <summary>
		/// Array and grid coordinates of base points are the hex grid's, since the triangles share
		/// its storage.
		/// </summary>
		public static FlatHexPoint GridPointFromArrayPoint(ArrayPoint point)
		{
			return FlatHexGrid<TCell>.GridPointFromArrayPoint(point);
		}
		public static ArrayPoint ArrayPointFromGridPoint(FlatHexPoint point)
		{
			return FlatHexGrid<TCell>.ArrayPointFromGridPoint(point);
		}
		#endregion
		
		#region ISupportsVertexGrid implementation
		public IGrid<TNewCell, FlatHexPoint> MakeVertexGrid<TNewCell>()
		{
			IEnumerable<FlatHexPoint>	vertices	= from x in this
													   from vertex in x.GetVertices()
											      	   select vertex;
			
			IntRect 					rect		= FlatHexGrid<TNewCell>.CalculateStorage(vertices);
			// The storage rectangle's offset is turned back into a hex grid point to serve as the
			// vertex grid's origin.
			FlatHexPoint				gridOrigin	= FlatHexGrid<TNewCell>.GridPointFromArrayPoint(rect.offset);
			
			// Subtracting each coordinate's parity moves the origin to even coordinates, e.g.
			// origin (3, 4) gives modOffset (1, 0) and offset (2, 4).
			FlatHexPoint				modOffset	= new FlatHexPoint(Mathi.Mod(gridOrigin.X, 2), 
																  Mathi.Mod(gridOrigin.Y, 2));
						
			FlatHexPoint				offset		= gridOrigin.Subtract(modOffset);
																 
			Func<FlatHexPoint, bool>	isInside	= IsInsideVertexGrid;

			// The grid is two larger than the bounding box in each direction; isInside then drops
			// vertices that touch no face of this grid.
			return new FlatHexGrid<TNewCell>(rect.dimensions.X + 2, rect.dimensions.Y + 2, isInside, offset);
			
		}
		#endregion
		#region ISupportsEdgeGrid implementation
		public IGrid<TNewCell, FlatRhombPoint> MakeEdgeGrid<TNewCell>()
		{
			PointyTriPoint				gridOrigin		= GridOrigin;
			
			IEnumerable<FlatRhombPoint>	edges			= from x in this
														     from edge in x.GetEdges()
													         select edge;
			
			IntRect 					rect			= FlatRhombGrid<TNewCell>.CalculateStorage(edges);
			// The edge grid is anchored at the edge anchor of the transformed origin, moved by
			// offset; isInside shifts each edge point by the same offset before testing it.
			FlatHexPoint				startAnchorPoint= gridOrigin.GetEdgeAnchor().BasePoint;
			FlatHexPoint				offset			= new FlatHexPoint(-2, 0);
			Func<FlatRhombPoint, bool>	isInside		= x => IsInsideEdgeGrid(x + offset);
			
			// Four extra columns and rows pad the bounding box of the collected edges.
			return new FlatRhombGrid<TNewCell>(rect.dimensions.X + 4, 
			                                   rect.dimensions.Y + 4, 
											   isInside, 
											   startAnchorPoint + offset);
									   
		}
		#endregion
		#region Properties
		protected PointyTriPoint GridOrigin
		{
			get 
			{
				// Gives where this grid's zero point lands after the grid point transform.
				return PointTransform(PointyTriPoint.Zero);
			}
		}
		#endregion

		#region Methods
		public override IGrid<NewCellType, PointyTriPoint> CloneStructure<NewCellType>()
		{
			// The clone is built through the constructor with this grid's size, containment test
			// and transforms, so it takes the shape but no cell values.
			return new PointyTriGrid<NewCellType>(width, height, contains, PointTransform, InversePointTransform);
		}
		
		public static PointyTriOp<TCell> BeginShape()
		{
			return new PointyTriOp<TCell>();
		}
		
		public override string ToString()
		{
			return this.ListToString();
		}
		
		public static IntRect CalculateStorage(IEnumerable<PointyTriPoint> points)
		{
			// First throws on an empty sequence, so points must hold at least one point.
			PointyTriPoint		first	= points.First();
			ArrayPoint	firstArrayPoint	= ArrayPointFromGridPoint(first.BasePoint);
			
			int xMin					= firstArrayPoint.X;
			int xMax					= firstArrayPoint.X;
			int yMin					= firstArrayPoint.Y;
			int yMax					= firstArrayPoint.Y;
		
			foreach (var p in points)
			{
				ArrayPoint	arrayPoint	= ArrayPointFromGridPoint(p.BasePoint);
			
				xMin					= Math.Min(xMin, arrayPoint.X);
				xMax					= Math.Max(xMax, arrayPoint.X);

				yMin					= Math.Min(yMin, arrayPoint.Y);
				yMax					= Math.Max(yMax, arrayPoint.Y);
			}
			
			ArrayPoint	offset			= new ArrayPoint(xMin, yMin);
			// Dimensions are max minus min, so a single point gives (0, 0), and array x running
			// from 2 to 5 gives width 3.
			ArrayPoint	dimensions		= new ArrayPoint(xMax - xMin, yMax - yMin);
			
			return new IntRect(offset, dimensions);
			
		}
		#endregion
		
		#region Shapes
		/// <summary>
		/// Each shape factory starts a PointyTriOp, applies one shape and finishes it with
		/// EndShape.
		/// </summary>
		public static PointyTriGrid<TCell> Rectangle(int width, int height)
		{
			return BeginShape().Rectangle(width, height).EndShape();
		}
		
		public static PointyTriGrid<TCell> FatRectangle(int width, int height)
		{
			return BeginShape().FatRectangle(width, height).EndShape();
		}
		
		public static PointyTriGrid<TCell> ThinRectangle(int width, int height)
		{
			return BeginShape().ThinRectangle(width, height).EndShape();
		}

		
		public static PointyTriGrid<TCell> Hexagon(int side)
		{
			return BeginShape().Hexagon(side).EndShape();	
		}
		
		public static PointyTriGrid<TCell> RightTriangle(int side)
		{
			return BeginShape().RightTriangle(side).EndShape();	
		}
		
		public static PointyTriGrid<TCell> LeftTriangle(int side)
		{
			return BeginShape().LeftTriangle(side).EndShape();	
		}
		
		public static PointyTriGrid<TCell> ParallelogramXY(int width, int height)
		{
			return BeginShape().ParallelogramXY(width, height).EndShape();	
		}
		
		public static PointyTriGrid<TCell> ParallelogramXZ(int width, int height)
		{
			return BeginShape().ParallelogramXZ(width, height).EndShape();	
		}
		
		public static PointyTriGrid<TCell> Star(int side)
		{
			return BeginShape().Star(side).EndShape();	
		}
		
		public static PointyTriGrid<TCell> Default(int width, int height)
		{
			return BeginShape().Default(width, height).EndShape();	
		}
		
		public static PointyTriGrid<TCell> Single()
		{
			return BeginShape().Single().EndShape();
		}
		
		public static PointyTriGrid<TCell> SingleGroup()
		{
			return BeginShape().SingleGroup().EndShape();
		}
		#endregion
		#region Default contains
		
		public static bool DefaultContains(PointyTriPoint point, int width, int height)
		{
			ArrayPoint arrayPoint = ArrayPointFromGridPoint(point.BasePoint);			
			// Only the base point is tested, so both triangles of a hex point are in or out
			// together; e.g. width 4 and height 3 keep array point (3, 2) but not (4, 0).
			return arrayPoint.X >= 0 && arrayPoint.X < width && arrayPoint.Y >= 0 && arrayPoint.Y < height;
		}
		
		#endregion
		#region Contains for subgrids
		private bool IsInsideVertexGrid(FlatHexPoint vertexPoint)
		{
			// A vertex belongs to the vertex grid when any triangle touching it is in this grid.
			IEnumerable<PointyTriPoint>	faces	= ((IVertex<PointyTriPoint>) vertexPoint).GetVertexFaces();
			return faces.Any(contains);
		}
		
		
		private bool IsInsideEdgeGrid(FlatRhombPoint edgePoint)
		{
			// An edge belongs to the edge grid when any triangle on either side of it is in this
			// grid.
			IEnumerable<PointyTriPoint>	faces	= ((IEdge<PointyTriPoint>) edgePoint).GetEdgeFaces();
			return faces.Any(contains);
		}
		
		#endregion
	}
}
