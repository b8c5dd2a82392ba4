/*
 * Stores the cells of a pointy hex grid in a rectangular array by shifting X by half the row
 * index, so each hex row fills one array row. Membership comes from an isInside predicate plus a
 * point transform and its inverse, all handed to the base class; the default predicate accepts the
 * width by height array rectangle. Shapes are built through the PointyHexOp builder. The grid can
 * also derive vertex and edge grids sized to cover every cell's vertices or edges, which accept a
 * point when any adjacent face is inside this grid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Gamelogic.Grids
{
	[Serializable]
	public class PointyHexGrid<TCell> :
		AbstractUniformGrid<TCell, PointyHexPoint>,
		IEvenGrid<TCell, PointyHexPoint, PointyHexPoint>,
		ISupportsVertexGrid<FlatTriPoint>,
		ISupportsEdgeGrid<PointyRhombPoint>
	{
		#region Constructors
		/// <summary>
		/// Uses DefaultContains, so the shape is the width by height rectangle in array
		/// coordinates.
		/// </summary>
		public PointyHexGrid(int width, int height) 
			: this(
				width, 
				height, 
				x => DefaultContains(x, width, height)
			)
		{}

		public PointyHexGrid(int width, int height, Func<PointyHexPoint, bool> isInside) 
			: this(
				width, 
				height, 
				isInside, 
				x => x,
				x => x
			)
		{}

		/// <summary>
		/// Moves grid points by offset on the way in and passes MoveBackBy as the inverse
		/// transform.
		/// </summary>
		public PointyHexGrid(int width, int height, Func<PointyHexPoint, bool> isInside, PointyHexPoint offset)
			: this(
				width, 
				height, 
				isInside,
				x => x.MoveBy(offset),
				x => x.MoveBackBy(offset)
			)
		{}

		public PointyHexGrid(int width, int height, Func<PointyHexPoint, bool> isInside, Func<PointyHexPoint, PointyHexPoint> gridPointTransform, Func<PointyHexPoint, PointyHexPoint> inverseGridPointTransform)
			: base (width, height, isInside, gridPointTransform, inverseGridPointTransform)
		{}
		#endregion
		
		#region From PosNeighborsGrid
		protected override void InitNeighbors()
		{
			// Order matters: GetPrincipleNeighborDirections takes the first half (East, NorthEast,
			// NorthWest), and the other three point the opposite ways.
			neighborDirections = new PointList<PointyHexPoint>
			{
				PointyHexPoint.East,
				PointyHexPoint.NorthEast,
				PointyHexPoint.NorthWest,
				PointyHexPoint.West,
				PointyHexPoint.SouthWest,
				PointyHexPoint.SouthEast,
			};
		}
		#endregion
		
		#region From BasePointSytem
		protected override PointyHexPoint PointFromArrayPoint(int aX, int aY)
		{
			return GridPointFromArrayPoint(new ArrayPoint(aX, aY));
		}

		protected override ArrayPoint ArrayPointFromPoint(int hX, int hY)
		{
			return ArrayPointFromPoint(new PointyHexPoint(hX, hY));
		}
		
		protected override ArrayPoint ArrayPointFromPoint(PointyHexPoint hexPoint)
		{
			return ArrayPointFromGridPoint(hexPoint);
		}
		#endregion
		
		#region Grid - Array
		/// <summary>
		/// This is the inverse of ArrayPointFromGridPoint: Y is kept and the same Div(Y, 2) term is
		/// subtracted, so array (3, 5) gives grid (1, 5).
		/// </summary>
		public static PointyHexPoint GridPointFromArrayPoint(ArrayPoint point)
		{
			return new PointyHexPoint(point.X - Mathi.Div(point.Y, 2), point.Y);
		}

		/// <summary>
		/// Removes the row slant so each hex row starts at a fixed array column; grid (1, 5) gives
		/// array (3, 5).
		/// </summary>
		public static ArrayPoint ArrayPointFromGridPoint(PointyHexPoint point)
		{
			return new ArrayPoint(point.X + Mathi.Div(point.Y, 2), point.Y);
		}
		#endregion
		
		public IEnumerable<PointyHexPoint> GetPrincipleNeighborDirections()
		{
			// Six directions halved gives three, one from each opposite pair.
			return neighborDirections.Take(neighborDirections.Count() / 2);
		}
		
		#region Overriden Methods
		protected PointyHexPoint GridOrigin
		{
			// Grid zero passed through the transform given at construction.
			get { return PointTransform(PointyHexPoint.Zero); }
		}

		public override IGrid<NewCellType, PointyHexPoint> CloneStructure<NewCellType>()
		{
			// Copies only the structure (size, predicate and transforms) for another cell type.
			return new PointyHexGrid<NewCellType>(Width, Height, contains, PointTransform, InversePointTransform);
		}
		#endregion

		#region Shortcuts
		public static PointyHexOp<TCell> BeginShape()
		{
			return new PointyHexOp<TCell>();
		}
		#endregion
		
		#region Generated ToString
		public override string ToString()
		{
			return this.ListToString();
		}
		#endregion

		#region Show Candidates Static Functions
		
		
		/// <summary>
		/// Finds the bounding box of the points' base points in array space; First throws on an
		/// empty sequence.
		/// </summary>
		public static IntRect CalculateStorage(IEnumerable<PointyHexPoint> points)
		{
		    PointyHexPoint firstPoint = points.First();
		    ArrayPoint p = ArrayPointFromGridPoint(firstPoint.BasePoint);
		    
		    int minAX = p.X;
		    int maxAX = p.X;
		    
		    int minAY = p.Y;
		    int maxAY = p.Y;
		    
		    foreach(var hexPoint in points)
		    {
		        p = ArrayPointFromGridPoint(hexPoint.BasePoint);
		     
		        minAX = Mathf.Min(minAX, p.X);
		        maxAX = Mathf.Max(maxAX, p.X);
		        
		        minAY = Mathf.Min(minAY, p.Y);
		        maxAY = Mathf.Max(maxAY, p.Y);
		    }
		
		    // Dimensions are max minus min, so a single point gives (0, 0) placed at its own array
		    // position.
		    var dimensions = new ArrayPoint(maxAX - minAX, maxAY - minAY);
		    var offset = new ArrayPoint(minAX, minAY);
		
		    return new IntRect(offset, dimensions);
		}
		#endregion

		#region Factory Methods
		public static PointyHexGrid<TCell> Rectangle(int width, int height)
		{
			// Every factory starts a PointyHexOp shape, applies one shape step and ends it to
			// build the grid.
			return BeginShape().Rectangle(width, height).EndShape();
		}

		public static PointyHexGrid<TCell> Hexagon(int side)
		{
			return BeginShape().Hexagon(side).EndShape();
		}
		
		public static PointyHexGrid<TCell> Hexagon(PointyHexPoint centre, int side)
		{
			return BeginShape().Hexagon(centre, side).EndShape();
		}

		public static PointyHexGrid<TCell> Parallelogram(int width, int height)
		{
			return BeginShape().Parallelogram(width, height).EndShape();
		}

		public static PointyHexGrid<TCell> UpTriangle(int side)
		{
			return BeginShape().UpTriangle(side).EndShape();
		}

		public static PointyHexGrid<TCell> DownTriangle(int side)
		{
			return BeginShape().DownTriangle(side).EndShape();
		}

		public static PointyHexGrid<TCell> Diamond(int side)
		{
			return BeginShape().Diamond(side).EndShape();
		}

		public static PointyHexGrid<TCell> ThinRectangle(int width, int height)
		{
			return BeginShape().ThinRectangle(width, height).EndShape();
		}

		public static PointyHexGrid<TCell> FatRectangle(int width, int height)
		{
			return BeginShape().FatRectangle(width, height).EndShape();
		}

		public static PointyHexGrid<TCell> Default(int width, int height)
		{
			return BeginShape().Default(width, height).EndShape();
		}

		public static PointyHexGrid<TCell> Single()
		{
			return BeginShape().Single().EndShape();
		}

		public static bool DefaultContains(PointyHexPoint point, int width, int height)
		{
			var ap = ArrayPointFromGridPoint(point);

			// With width 4 and height 2, grid (-1, 1) maps to array (-1 + Div(1, 2), 1) and is
			// inside only if that X lies in 0 to 3.
			return ap.X >= 0 && ap.X < width && ap.Y >= 0 && ap.Y < height;
		}
		#endregion

		#region Vertex and Face Grids
		bool IsInsideVertexGrid(FlatTriPoint vertexPoint)
		{
			// A vertex belongs to the vertex grid when any hex that shares it passes this grid's
			// contains predicate.
			var facePoints = ((IVertex<PointyHexPoint>) vertexPoint).GetVertexFaces();

			return facePoints.Any(contains);
		}

		bool IsInsideEdgeGrid(PointyRhombPoint edgePoint)
		{
			var facePoints = ((IEdge<PointyHexPoint>) edgePoint).GetEdgeFaces();

			return facePoints.Any(contains);
		}

		public IGrid<TNewCell, FlatTriPoint> MakeVertexGrid<TNewCell>()
		{
			// Flattens the vertices of every cell; shared vertices repeat, which the bounding box
			// computation tolerates.
			var bigPoints = 
				from thisP in this
				from p in thisP.GetVertices()
				select p;

			var storage = FlatTriGrid<TNewCell>.CalculateStorage(bigPoints);

			var hp = FlatTriGrid<TNewCell>.GridPointFromArrayPoint(storage.offset);
			// Rounds the corner down to even coordinates, for example (3, 4) becomes (2, 4). The
			// extra 2 per dimension leaves room for this shift and for the max-minus-min extent.
			var offset = new PointyHexPoint(Mathi.Mod(hp.X, 2), Mathi.Mod(hp.Y, 2));
			var newOffset = hp.Subtract(offset);

			var dimensions = new ArrayPoint(storage.dimensions.X + 2, storage.dimensions.Y + 2);

			return new FlatTriGrid<TNewCell>(dimensions.X, dimensions.Y, IsInsideVertexGrid, newOffset);

		}

		public IGrid<TNewCell, PointyRhombPoint> MakeEdgeGrid<TNewCell>()
		{
			// Same construction as MakeVertexGrid, but over each cell's edges and in rhomb grid
			// array space.
			var bigPoints = 
				from thisP in this
				from p in thisP.GetEdges()
				select p;

			var storage = PointyRhombGrid<TNewCell>.CalculateStorage(bigPoints);
			var hp = PointyRhombGrid<TNewCell>.GridPointFromArrayPoint(storage.offset);
			var offset = new PointyHexPoint(Mathi.Mod(hp.X, 2), Mathi.Mod(hp.Y, 2));
			var newOffset = hp.Subtract(offset);

			var dimensions = new ArrayPoint(storage.dimensions.X + 2, storage.dimensions.Y + 2);

			// An edge is kept when any hex on either side of it is in this grid.
			return new PointyRhombGrid<TNewCell>(dimensions.X, dimensions.Y, x => IsInsideEdgeGrid(x), newOffset);

		}
		#endregion
	}
}
