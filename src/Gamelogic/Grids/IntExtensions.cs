/*
 * Range test used by IntRect, with the bottom inclusive and the top exclusive.
 */
namespace Gamelogic.Grids
{
	static class IntExtensions
	{
		#region Public Methods

		public static bool InHalfOpenInterval(this int n, int closedBottom, int openTop)
		{
			return closedBottom <= n && n < openTop;
		}
		#endregion
	}
}
