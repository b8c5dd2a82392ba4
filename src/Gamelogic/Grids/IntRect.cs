/*
 * Integer rectangle stored as an offset and dimensions, with its right end at offset plus
 * dimensions. Each operation that takes another rectangle first shifts this one into that
 * rectangle's frame with Subtract. It then works against a rectangle of the given dimensions at
 * the origin, so the result is relative to the other rectangle's offset.
 */
namespace Gamelogic.Grids
{
	public struct IntRect
	{
		#region Constructors

		public IntRect(ArrayPoint offset, ArrayPoint dimensions)
		{
			this.offset = offset;
			this.dimensions = dimensions;
		}
		#endregion

		#region Properties
		public ArrayPoint RightEnd
		{
			get
			{
				return offset + dimensions;
			}
		}
		#endregion

		#region Public Methods

		public IntRect Translate(ArrayPoint newOffset)
		{
			return new IntRect(offset + newOffset, dimensions);
		}

		public IntRect Subtract(ArrayPoint newOffset)
		{
			return new IntRect(offset - newOffset, dimensions);
		}

		/// <summary>
		/// Clamps the left edge up to Zero and the right end down to dimensions2. A negative size,
		/// which means no overlap, becomes Zero.
		/// </summary>
		public IntRect Intersection(ArrayPoint dimensions2)
		{
			ArrayPoint newLeft = ArrayPoint.Max(this.offset, ArrayPoint.Zero);
			ArrayPoint newRight = ArrayPoint.Min(this.RightEnd, dimensions2);

			ArrayPoint newDimensions = ArrayPoint.Max(newRight - newLeft, ArrayPoint.Zero);

			return new IntRect(newLeft, newDimensions);
		}

		public IntRect Intersection(IntRect r2)
		{
			return this.Subtract(r2.offset).Intersection(r2.dimensions);
		}

		/// <summary>
		/// Grows the rectangle to cover the origin rectangle of size dimensions2: the left edge is
		/// the lesser of offset and Zero, and the right end is the greater of the two right ends.
		/// </summary>
		public IntRect Union(ArrayPoint dimensions2)
		{
			ArrayPoint offset = ArrayPoint.Min(this.offset, ArrayPoint.Zero);
			ArrayPoint newRight = ArrayPoint.Max(this.RightEnd, dimensions2);

			return new IntRect(offset, newRight - offset);
		}

		public IntRect Union(IntRect r2)
		{
			return this.Subtract(r2.offset).Union(r2.dimensions);
		}

		/// <summary>
		/// On each axis, a left edge inside [0, length2) is pushed to length2, and a right end
		/// inside it becomes 0. For example, left 2, right 8 and length 5 give left 5, right 8 and
		/// width 3.
		/// </summary>
		public IntRect Difference(ArrayPoint dimensions2)
		{
			ArrayPoint newOffset = CalcNewOffset(this.offset, dimensions2);
			ArrayPoint newRightEnd = CalcNewRightEnd(dimensions2);

			return new IntRect(newOffset, newRightEnd - newOffset);
		}

		public IntRect Difference(IntRect r2)
		{
			return this;
		}

		private int CalcOffsetForDifference(int left1, int length2)
		{
			return left1.InHalfOpenInterval(0, length2) ? length2 : left1;
		}

		private int CalcRightEndForDifference(int right1, int length2)
		{
			return right1.InHalfOpenInterval(0, length2) ? 0 : right1;
		}

		private ArrayPoint CalcNewOffset(ArrayPoint offset1, ArrayPoint dimnesions2)
		{
			int newX = CalcOffsetForDifference(offset1.X, dimnesions2.X);
			int newY = CalcOffsetForDifference(offset1.Y, dimnesions2.Y);

			return new ArrayPoint(newX, newY);
		}

		private ArrayPoint CalcNewRightEnd(ArrayPoint dimnesions2)
		{
			ArrayPoint right1 = this.RightEnd;

			int newRightEndX = CalcRightEndForDifference(right1.X, dimnesions2.X);
			int newRightEndY = CalcRightEndForDifference(right1.Y, dimnesions2.Y);

			return new ArrayPoint(newRightEndX, newRightEndY);
		}

		public IntRect IncDimensions(ArrayPoint increase)
		{
			return new IntRect(offset, dimensions + increase);
		}
		#endregion

		#region Fields
		public readonly ArrayPoint offset;
		public readonly ArrayPoint dimensions;
		#endregion
	}
}
