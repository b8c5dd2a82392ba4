using System;

namespace Gamelogic.Grids
{
	/// <summary>
	/// Represents a pair of elements.
	/// </summary>
	[Immutable]
	public struct Tuple<T1,T2>
	{
		/// <summary>
		/// Both fields are readonly, so a pair never changes after construction.
		/// </summary>
		public readonly T1 item1;
		public readonly T2 item2;

		public Tuple (T1 item1, T2 item2)
		{
			this.item1 = item1;
			this.item2 = item2;
		}
	}
}
