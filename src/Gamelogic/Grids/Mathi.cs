/*
 * Integer helpers for negative inputs, where a C# cast and / truncate toward zero.
 */
namespace Gamelogic.Grids
{
	public static class Mathi
	{
		#region Methods
		public static int FloorToInt(float x)
		{
			int i = (int)x;

			// A negative fraction needs one step down: -1.5 casts to -1, then becomes -2.
			if (i > x)
			{
				i--;
			}

			return i;
		}

		public static int Mod(int m, int n)
		{
			if (m >= 0)
				return m % n;

			return ((m - 2 * m * n) % n);
		}

		public static int Div(int m, int n)
		{
			if (m >= 0)
				return m / n;

			// For example, Div(-7, 2): -7/2 is -3, and -3*2 is not -7, so the result is -4.
			int result = m / n;

			if (result * n == m)
			{
				return result;
			}

			return result - 1;
		}
		#endregion
	}
}
