/*
 * Extends TileObjectSavableData with a unit's remaining moves, current mission, several flags and
 * a float orientation.
 */
namespace Vietnam.Units
{
	public class UnitSavableData : TileObjectSavableData
	{
		// Save data
		public int MovesLeft;
		public UnitMission CurrentMission;
		public bool Active;
		public bool HasAttacked;
		public bool MovingForFree;
		public bool SuppressCombat;
		public bool SkippedTurn;
		public float Orientation;
	}
}
