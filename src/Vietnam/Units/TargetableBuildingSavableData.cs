/*
 * Serializable save record that adds a building's health to the base building save data.
 */
namespace Vietnam.Units
{
	[System.Serializable]
	public class TargetableBuildingSavableData : BuildingSavableData
	{
		public int Health;
	}
}
