/*
 * Containers for game statistics. Per-game stats hold a value and its maximum, global stats add
 * veteran counterparts, and the global set also carries a surname.
 */
using UnityEngine;
namespace Vietnam.GameSystems
{
	[System.Serializable]
	public class LocalStat
	{
		public int Value = 0;
		public int MaxValue = 0;
	}

	[System.Serializable]
	public class LocalGameStats
	{
		public LocalStat[] Stat;
	}

	[System.Serializable]
	public class GlobalStat
	{
		public int Value = 0;
		public int MaxValue = 0;
		public int VeteranValue = 0;
		public int MaxVeteranValue = 0;
	}

	public class GlobalGameStats
	{
		public string Surname;
		public GlobalStat[] Stat;
	}

}
