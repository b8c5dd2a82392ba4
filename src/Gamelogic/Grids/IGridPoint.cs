namespace Gamelogic.Grids
{
    /// <summary>
    /// An interface that should be implemented by all points passed to grids. This interface forces
    /// equality behavior on the implementing points.
    /// </summary>
    public interface IGridPoint<TPoint> : System.IEquatable<TPoint>
        where TPoint : IGridPoint<TPoint>
    {
        /// <summary>
        /// Gets a unique default hash point against which to test equality for the implementing point.
        /// </summary>
		/// <returns>The hash code for this point.</returns>
		int GetHashCode();

        /// <summary>
        /// Converts the value of this instance to its equivalent string representation.
        /// </summary>
		/// <returns>The string representation of this point.</returns>
		string ToString();

        /// <summary>
        /// Calculates the distance between this point and another as the shortest 
        /// number of moves it would take to travel:
        /// <br />
        /// <br />
        /// <list type="bullet">
        /// <item>from one point to another in the direction of a neighbor.</item>
        /// <item>from one point to the other.</item>
        /// </list>
        /// </summary>
		/// <param name="other">Other point to find the distance to.</param>
		int DistanceFrom(TPoint other);
    }
}
