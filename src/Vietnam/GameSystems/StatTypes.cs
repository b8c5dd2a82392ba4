/*
 * Names two sets of stats: global stats kept across games, and local stats for one game. Each enum
 * ends in a Count member equal to the number of entries before it, 14 and 13, so it can size an
 * array.
 */
namespace Vietnam.GameSystems
{
	public enum GlobalStatType
	{
		GamesCompleted = 0,
		GameVictories = 1,
		DecisiveVictories = 2,
		ConsecutiveVictories = 3,
		ConsecutiveDecisiveVictories = 4,
		NVAKills = 5,
		VCKills = 6,
		MinesCleared = 7,
		InfantryVictories = 8,
		ArtilleryVictories = 9,
		MechInfantryVictories = 10,
		ArmourVictories = 11,
		InfantryHeals = 12,
		Rank = 13,
		Count = 14
	}

	public enum LocalStatType
	{
		VeryLowHMTurns = 0,
		HelicoptersLost = 1,
		RangerKills = 2,
		ConsecutiveCobraStrikes = 3,
		ConsecutiveF4Strikes = 4,
		ConsecutiveInfantryVictories = 5,
		ConsecutiveARVNVictories = 6,
		ConsecutiveVictories = 7,
		ConsecutiveNVAKillsByInfantry = 8,
		ConsecutiveVCKillsByInfantry = 9,
		ARVNVictories = 10,
		LowHMTurns = 11,
		HighHMTurns = 12,
		Count = 13
	}

	/// <summary>
	/// Holds four Steam stat names for one stat: plain and veteran, each with a maximum variant.
	/// </summary>
	public struct SteamStatDefinition
	{
		public string StatName;
		public string VeteranStatName;
		public string MaxStatName;
		public string MaxVeteranStatName;
	}
}
